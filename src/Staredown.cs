using UnityEngine;

/// <summary>
/// The gaze pointer: OldStaredown's dwell, and activation by the VR manager's fire input (which
/// also makes the hand whose trigger was released the main hand), moved between the camera and a
/// hand, switched off and on, and without dwell when the "GazeButtons" preference is off.
/// </summary>
public class Staredown : OldStaredown, iSettingsDependency
{
    private TorradorVrManager vrManager;

    void Awake()
    {
        ReloadPlayerSettings();
    }

    private TorradorVrManager VrManager()
    {
        if (vrManager == null)
        {
            vrManager = FindObjectOfType<TorradorVrManager>();
        }
        return vrManager;
    }

    protected override bool FireInput()
    {
        return VrManager().GetInput(TorradorVrManager.UnifiedInput.FIRE);
    }

    protected override void OnDwellActivated()
    {
        VrManager().OnStareDownStart();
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
