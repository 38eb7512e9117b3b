/*
 * Bobs the object's local height with DOTween between StartY minus and StartY plus half of
 * HeightVariance, one swing at a time.
 */
using UnityEngine;

using DG.Tweening;

public class SimpleWaterHeightAnimator : MonoBehaviour {

    private float StartY;
    private float currentHeight;
    [SerializeField] private float HeightVariance;
    [SerializeField] private float WaveTime = 1;

	// Use this for initialization
	void Start () {
        StartY = transform.localPosition.y;
        currentHeight = StartY;
        DOTween.Init();
        // This ease type is a global DOTween default, so later tweens that set no ease of their
        // own also use InOutSine.
        DOTween.defaultEaseType = Ease.InOutSine;
        // The first tween covers only centre to lower peak, half the swing, so it runs for half of
        // WaveTime. For example, with StartY 0 and variance 2 it reaches -1 after WaveTime/2.
        DOTween.To(() => currentHeight, x => currentHeight = x, StartY - HeightVariance / 2f, WaveTime / 2f).OnComplete(OnOscillationPeak);
    }

    /// <summary>
    /// Each completion targets the opposite peak and starts a full-WaveTime tween that calls this
    /// method again, so the motion loops without end.
    /// </summary>
    private void OnOscillationPeak()
    {
        float target;
        if (currentHeight > StartY)
            target = StartY - HeightVariance / 2f;
        else
            target = StartY + HeightVariance / 2f;
        DOTween.To(() => currentHeight, x => currentHeight = x, target, WaveTime).OnComplete(OnOscillationPeak);
    }
	
	// Update is called once per frame
	void Update () {
        // The tween only changes currentHeight. Update copies it into the local y and keeps x and
        // z.
        Vector3 newPos = transform.localPosition;
        newPos = new Vector3(newPos.x, currentHeight, newPos.z);
        transform.localPosition = newPos;
    }
}
