/*
 * Fades a UI Image by tweening its alpha with DOTween, to 1 with FadeOut and to 0 with FadeIn,
 * then runs an optional callback once. SetFaded jumps straight to either state, a spinner
 * CanvasGroup fades over 0.25 s, and autoFade starts a fade-in at Start.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ScreenFader : MonoBehaviour
{
    private bool isFading;
    private Image Image;
    [SerializeField]
    private CanvasGroup LoadingSpinner;
    [SerializeField]
    private bool autoFade;
    [SerializeField]
    private float autoFadeTime;
    private Action onFadedAction;

    private void Start()
    {
        DOTween.Init();
        Image = GetComponent<Image>();
        if (autoFade)
        {
            FadeIn(autoFadeTime);
        }
    }

    public void FadeOut(float fadeTime, Action onFaded = null)
    {
        // Only one callback is held: a second fade started before the first ends replaces it, so
        // whichever tween completes first runs the newer callback and the other finds none.
        onFadedAction = onFaded;
        DOTween.ToAlpha(() => Image.color, color => Image.color = color, 1f, fadeTime).OnComplete(FireOnFaded);
    }

    public void FadeIn(float fadeTime, Action onFaded = null)
    {
        onFadedAction = onFaded;
        DOTween.ToAlpha(() => Image.color, color => Image.color = color, 0f, fadeTime).OnComplete(FireOnFaded);
    }

    public void ShowLoadingSpinner()
    {
        DOTween.To(() => LoadingSpinner.alpha, alpha => LoadingSpinner.alpha = alpha, 1f, 0.25f);
    }

    public void HideLoadingSpinner()
    {
        DOTween.To(() => LoadingSpinner.alpha, alpha => LoadingSpinner.alpha = alpha, 0f, 0.25f);
    }

    private void FireOnFaded()
    {
        // The field is cleared before invoking, so a callback that starts another fade keeps the
        // callback it sets.
        var action = onFadedAction;
        onFadedAction = null;
        if (action != null)
        {
            action();
        }
    }

    public void SetFaded(bool fadeState)
    {
        Color color = Image.color;
        color.a = !fadeState ? 0f : 1f;
        Image.color = color;
    }
}
