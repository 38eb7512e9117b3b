using UnityEngine;

/// <summary>
/// Starts a session from the hub: a session file in the player scene, or a stand-alone scene.
/// </summary>
public class HubSceneManager : MonoBehaviour
{
    public string PlayerSceneName = "player";

    void Start()
    {
        // the hub shows the controllers of the platform it runs on
        FindObjectOfType<TorradorVrManager>().ShowControllers(true);
    }

    public void LoadPlayer(string fileName)
    {
        TorradorSceneManager.GetInstance().TransitionTo(PlayerSceneName,
            () => FindObjectOfType<SessionManager>().initFromSessionFile(fileName));
    }

    public void LoadSession(string sceneName)
    {
        TorradorSceneManager.GetInstance().TransitionTo(sceneName);
    }
}
