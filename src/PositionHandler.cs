using UnityEngine;

/// <summary>
/// Tilts its object about X by the "PositionAngle" preference (degrees; negative leans back).
/// </summary>
public class PositionHandler : MonoBehaviour, iSettingsDependency
{
    void Start()
    {
        ReloadPlayerSettings();
    }

    public void ReloadPlayerSettings()
    {
        var angle = PlayerPrefs.GetInt(SettingsUiManager.PositionAnglePrefString, 0);
        transform.localRotation = Quaternion.Euler(angle, 0, 0);
    }
}
