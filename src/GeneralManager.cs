using UnityEngine;

/// <summary>
/// Lives across scene loads and carries the hub's override choices into the player scene.
/// </summary>
public class GeneralManager : MonoBehaviour
{
    public bool overrideIsSet;
    public bool overrideShouldLoop;
    public bool overrideNoMenu;
    public string HubSceneName = "hub";

    void Awake()
    {
        // The first instance is kept; a scene that brings its own copy later drops it.
        if (FindObjectsOfType<GeneralManager>().Length > 1)
        {
            Destroy(gameObject);
            return;
        }
        DontDestroyOnLoad(gameObject);
    }
}
