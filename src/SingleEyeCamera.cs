/*
 * When the component starts, the attached camera is set to render into only the left or right eye
 * of a stereo display, as chosen in the inspector.
 */
using UnityEngine;

public class SingleEyeCamera : MonoBehaviour
{
    public enum Eye
    {
        Left,
        Right
    }

    public Eye RenderOnlyToEye;

    // Use this for initialization
    void Start ()
    {
        Camera cam = GetComponent<Camera>();
        cam.stereoTargetEye = (RenderOnlyToEye == Eye.Left ? StereoTargetEyeMask.Left : StereoTargetEyeMask.Right);
    }
}
