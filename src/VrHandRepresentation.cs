using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A tracked controller; the child objects it has on Awake are the visible model (what is
/// attached later, like the gaze pointer, is not).
/// </summary>
public class VrHandRepresentation : MonoBehaviour
{
    private readonly List<GameObject> model = new List<GameObject>();
    private bool visible = true;

    void Awake()
    {
        for (var i = 0; i < transform.childCount; i++)
        {
            model.Add(transform.GetChild(i).gameObject);
        }
    }

    public void SetVisibility(bool visibility)
    {
        visible = visibility;
        foreach (var part in model)
        {
            part.SetActive(visibility);
        }
    }

    public bool IsVisible()
    {
        return visible;
    }
}
