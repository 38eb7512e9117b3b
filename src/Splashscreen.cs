/*
 * Fades a canvas group in over one second. If shouldGoToHub is set, it then waits
 * TimeBeforeLoadingHub seconds, fades the group out over one second and asks TorradorSceneManager
 * to move to the hub scene.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class Splashscreen : MonoBehaviour {

    [SerializeField] private CanvasGroup OverallCanvasGroup;
    private Staredown GazerObject;

    [SerializeField] private float TimeBeforeLoadingHub = 1f;

    private bool countdownCompleted;

    public bool shouldGoToHub = true;

    // Use this for initialization
    void Start () {
        // The scene's Staredown is switched off through its own SetActive call while the splash
        // runs.
        if(GazerObject == null)
            GazerObject = FindObjectOfType<Staredown>();
        if(GazerObject != null)
            GazerObject.SetActive(false);

        DOTween.Init();
        DOTween.To(() => OverallCanvasGroup.alpha, alpha => OverallCanvasGroup.alpha = alpha, 1f, 1f).OnComplete(ContinueAfterCountDown);
    }

    public void ContinueAfterCountDown()
    {
        if (shouldGoToHub)
            StartCoroutine(StartLoadingHub());

        // countdownCompleted is set whether or not the hub load was started.
        countdownCompleted = true;
    }

    private IEnumerator StartLoadingHub()
    {
        yield return new WaitForSeconds(TimeBeforeLoadingHub);
        DOTween.To(() => OverallCanvasGroup.alpha, alpha => OverallCanvasGroup.alpha = alpha, 0f, 1f).OnComplete(LoadHub);
    }

    private void LoadHub()
    {
        TorradorSceneManager.GetInstance().TransitionTo("hub");
    }
}
