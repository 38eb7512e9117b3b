/*
 * Shows one picture on this object's Renderer by tweening its material colour from transparent
 * white up to MaxAlpha and back with DOTween. SetTexture swaps the picture and sizes the object to
 * the texture's aspect ratio at a random scale between minScale and maxScale; Appear then plays
 * fade in, hold and fade out.
 */
using DG.Tweening;
using UnityEngine;

public class PictureSubliminal : Subliminal
{

    public enum Mode
    {
        Mode_Default
    }

    public Mode RenderMode = Mode.Mode_Default;
    public float FadeInTime = 0.1337f;
    public float FadeOutTime = 0.1337f;
    public float StayTime = 0.1337f;
    public float MaxAlpha = 1.0f;
    public float minScale = 1.0f;
    public float maxScale = 2.0f;

    void Start()
    {
        DOTween.Init();
        switch (RenderMode)
        {
            case Mode.Mode_Default:
                Material mat = GetComponent<Renderer>().material;
                // Starts at alpha 0 so nothing shows until Appear runs.
                mat.color = new Color(1, 1, 1, 0);
                break;
            default:
                break;
        }
    }

    public bool debugAppear = false;
    void Update()
    {
        // Setting debugAppear plays one appearance with this component's own timings and clears
        // itself.
        if (debugAppear)
        {
            debugAppear = false;
            Appear(FadeInTime, StayTime, FadeOutTime);
        }
    }

    public void Appear(float fadeIn, float stay, float fadeout)
    {
        switch (RenderMode)
        {
            case Mode.Mode_Default:
                Material mat = gameObject.GetComponent<Renderer>().material;
                DOTween.To(() => mat.color, x => mat.color = x, new Color(1, 1, 1, MaxAlpha), fadeIn);
                // The delay is stay + fadeIn, so the fade-out begins when the hold ends; fadeIn
                // 0.1, stay 0.2 and fadeOut 0.1 peak from 0.1 s to 0.3 s and are gone at 0.4 s.
                DOTween.To(() => mat.color, x => mat.color = x, new Color(1, 1, 1, 0), fadeout).SetDelay(stay + fadeIn);
                break;
        }
    }

    public void SetTexture(Texture texture2D)
    {
        switch (RenderMode)
        {
            case Mode.Mode_Default:
                var mat = gameObject.GetComponent<Renderer>().material;
                mat.mainTexture = texture2D;

                //scale quad depending on texture aspect ratio
                var height = texture2D.height;
                var width = texture2D.width;

                var randomScale = Random.Range(minScale, maxScale);

                if (height > width)
                {
                    // The scale is multiplied before dividing, so the ratio is computed in float;
                    // e.g. a 100×200 texture at scale 1.5 gives (0.75, 1.5, 1.5).
                    transform.localScale = new Vector3(randomScale * width / height, randomScale, randomScale);
                }
                else
                {
                    transform.localScale = new Vector3(randomScale, randomScale * height / width, randomScale);
                }

                break;

            default:
                break;
        }

    }


    public void Appear()
    {
        Appear(FadeInTime, StayTime, FadeOutTime);
    }
}
