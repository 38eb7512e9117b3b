using UnityEngine;

/// <summary>
/// The gaze pointer: OldStaredown's dwell and Fire1 activation, moved between the camera and a
/// hand, switched off and on, and without dwell when the "GazeButtons" preference is off.
/// </summary>
public class Staredown : OldStaredown, iSettingsDependency
{
    void Awake()
    {
        ReloadPlayerSettings();
    }

    public void SetNewParent(Transform newParent, bool isHand)
    {
        transform.SetParent(newParent, false);
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;
    }

    public void SetActive(bool active)
    {
        enabled = active;
        Pointer.gameObject.SetActive(active);
    }

    public void ReloadPlayerSettings()
    {
        gazeActivation = PlayerPrefs.GetInt(SettingsUiManager.gazeButtonsPrefString, 0) > 0;
    }
}
