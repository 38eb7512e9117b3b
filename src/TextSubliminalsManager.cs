/*
 * Cycles through the non-empty lines of a subliminal text, showing one every Interval seconds at a
 * random scale. Each line fades its alpha in, holds, and fades out through DOTween.
 * SetupWithNewSublims loads the lines and SetSubliminalSettings copies a session's timings, and
 * each of them resets the countdown. Update does nothing while no lines are loaded.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DG.Tweening;
using TMPro;
using UnityEngine;

/// <summary>
/// Shows a session's subliminal statements in turn every Interval seconds: fade in, stay, fade
/// out, at MaxAlpha and a random scale; the text counterpart of PictureSubliminalManager.
/// </summary>
public class TextSubliminalsManager : MonoBehaviour
{
    public TextMeshProUGUI SubliminalText;
    public float Interval = 1.0f;
    public float FadeInTime = 0.1337f;
    public float FadeOutTime = 0.1337f;
    public float StayTime = 0.1337f;
    /// <summary>
    /// A value of -1 means unset: ShowNextStatement uses StayTime unless StayTimeMin is positive.
    /// </summary>
    public float StayTimeMin = -1f;
    public float StayTimeMax = -1f;
    public float MaxAlpha = 1.0f;
    public float minScale = 1.0f;
    public float maxScale = 2.0f;

    private List<string> statements = new List<string>();
    private int nextStatement;
    private float countDown;

    void Start()
    {
        DOTween.Init();
        SetAlpha(0);
    }

    public void SetupWithNewSublims(string text)
    {
        // Whitespace-only lines are dropped, but kept lines are not trimmed.
        statements = Regex.Split(text, "\r\n|\r|\n").Where(line => line.Trim().Length > 0).ToList();
        nextStatement = 0;
        countDown = Interval;
    }

    public void SetSubliminalSettings(Session.SubliminalSettings settings)
    {
        FadeInTime = settings.FadeInTime;
        FadeOutTime = settings.FadeOutTime;
        StayTimeMin = settings.StayMin;
        StayTimeMax = settings.StayMax;
        MaxAlpha = settings.MaxOpacity;
        Interval = settings.Interval;
        minScale = settings.ScaleMin;
        maxScale = settings.ScaleMax;
        countDown = Interval;
    }

    void Update()
    {
        if (statements.Count == 0)
        {
            return;
        }
        countDown -= Time.deltaTime;
        if (countDown < 0)
        {
            // Adding Interval instead of resetting keeps the average rate when a frame overshoots:
            // a countdown of -0.02 with Interval 1 becomes 0.98.
            countDown += Interval;
            ShowNextStatement();
        }
    }

    private void ShowNextStatement()
    {
        var stayTime = StayTime;
        // as in PictureSubliminalManager, a stay range from the session replaces the default
        if (StayTimeMin > 0)
        {
            stayTime = Random.Range(StayTimeMin, StayTimeMax);
        }

        SubliminalText.text = statements[nextStatement];
        // After the last statement this wraps back to the first.
        nextStatement = (nextStatement + 1) % statements.Count;
        SubliminalText.transform.localScale = Vector3.one * Random.Range(minScale, maxScale);

        SetAlpha(0);
        DOTween.ToAlpha(() => SubliminalText.color, c => SubliminalText.color = c, MaxAlpha, FadeInTime);
        // Both tweens start now, and the fade-out waits for FadeInTime plus the stay time. With
        // 0.1 s in, 0.5 s stay and 0.1 s out, the text is hidden 0.7 s after it appears.
        DOTween.ToAlpha(() => SubliminalText.color, c => SubliminalText.color = c, 0f, FadeOutTime).SetDelay(FadeInTime + stayTime);
    }

    private void SetAlpha(float alpha)
    {
        var color = SubliminalText.color;
        color.a = alpha;
        SubliminalText.color = color;
    }
}
