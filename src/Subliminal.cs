using UnityEngine;

/// <summary>The base of the subliminal elements that a session shows.</summary>
public class Subliminal : MonoBehaviour
{
}
