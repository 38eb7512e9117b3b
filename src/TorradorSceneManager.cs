using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Changes scenes behind the scene's ScreenFader: fade out, load; the new scene's fader fades it in.
/// </summary>
public class TorradorSceneManager : MonoBehaviour
{
    private static TorradorSceneManager instance;

    public float FadeTime = 0.5f;

    public static TorradorSceneManager GetInstance()
    {
        if (instance == null)
        {
            instance = new GameObject("TorradorSceneManager").AddComponent<TorradorSceneManager>();
        }
        return instance;
    }

    void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// onLoaded runs once the new scene is loaded and its objects have started.
    /// </summary>
    public void TransitionTo(string sceneName, Action onLoaded = null)
    {
        var fader = FindObjectOfType<ScreenFader>();
        if (fader == null)
        {
            StartCoroutine(Load(sceneName, onLoaded));
            return;
        }
        fader.ShowLoadingSpinner();
        fader.FadeOut(FadeTime, () => StartCoroutine(Load(sceneName, onLoaded)));
    }

    private IEnumerator Load(string sceneName, Action onLoaded)
    {
        SceneManager.LoadScene(sceneName);
        yield return null;
        if (onLoaded != null)
        {
            onLoaded();
        }
    }

    /// <summary>A copy of prefab in the current scene.</summary>
    public GameObject InstantiateSceneObject(GameObject prefab)
    {
        return Instantiate(prefab);
    }
}
