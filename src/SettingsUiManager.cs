/*
 * Stores five on/off settings and a seat angle in PlayerPrefs and keeps the VR toggles in step
 * with them. Each toggle handler writes its toggle as 1 or 0 and then calls ReloadToggleStates,
 * which reads all five keys back into the toggles. The angle methods write one shared key and then
 * call SendSettingsEventToClass, which tells every PositionHandler found in the scene to reload
 * its settings. The gaze handler tells every Staredown the same way. The key strings are public
 * static, so other classes can read the same entries.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class SettingsUiManager : MonoBehaviour
{
    /// <summary>
    /// These defaults are used only when the matching PlayerPrefs key has no stored value, so
    /// GazeButtons and LockSpiralToHead start off and the other three start on.
    /// </summary>
    [SerializeField] private bool GazeButtonsDefault;
    [SerializeField] private bool BrainSyncVfxDefault = true;
    [SerializeField] private bool BrainSyncSfxDefault = true;
    [SerializeField] private bool StartWithWarningDefault = true;
    [SerializeField] private bool LockSpiralToHeadDefault;

    [SerializeField] private VrUGuiToggle GazeButtonsToggle;
    [SerializeField] private VrUGuiToggle BrainSyncVfxToggle;
    [SerializeField] private VrUGuiToggle BrainSyncSfxToggle;
    [SerializeField] private VrUGuiToggle StartWithWarningToggle;
    [SerializeField] private VrUGuiToggle LockSpiralToHeadToggle;

    /// <summary>
    /// Renaming any of these keys means values already saved under the old name are no longer read.
    /// </summary>
    public static string gazeButtonsPrefString = "GazeButtons";
    public static string brainSyncVfxPrefString = "BrainSyncVfx";
    public static string brainSyncSfxPrefString = "BrainSyncSfx";
    public static string startWithWarningPrefString = "StartWithWarning";
    public static string lockSpiralToHeadPrefString = "LockSpiralToHead";

    public static string PositionAnglePrefString = "PositionAngle";
    /// <summary>
    /// Preset angles are written as they stand, without passing through the Min/Max clamp. Upright
    /// defaults to 0, the same value the adjust methods fall back to when nothing is stored.
    /// </summary>
    [SerializeField] int PositionAngleUpright;
    [SerializeField] int PositionAngleLaidback = -25;
    [SerializeField] int PositionAngleBed = -75;
    [SerializeField] int PositionAngleFinetune = 5;
    [SerializeField] int PositionAngleMin = -85;
    [SerializeField] int PositionAngleMax = 10;

    // Use this for initialization
    public void Start ()
    {
        ReloadToggleStates();
    }

    /// <summary>
    /// Reloads all the toggle states from the PlayerPrefs file, or uses the default values if that doesn't exist.
    /// </summary>
    private void ReloadToggleStates()
    {
        // Each stored value is shown as on when it is above 0, so any positive value counts as on.
        LoadValueForToggle(GazeButtonsToggle, gazeButtonsPrefString, GazeButtonsDefault);
        LoadValueForToggle(BrainSyncVfxToggle, brainSyncVfxPrefString, BrainSyncVfxDefault);
        LoadValueForToggle(BrainSyncSfxToggle, brainSyncSfxPrefString, BrainSyncSfxDefault);
        LoadValueForToggle(StartWithWarningToggle, startWithWarningPrefString, StartWithWarningDefault);
        LoadValueForToggle(LockSpiralToHeadToggle, lockSpiralToHeadPrefString, LockSpiralToHeadDefault);

        // make sure this setting doesn't even show up when viewing on daydream since the spiral always moves to your head on daydream+cardboard platforms.
        TorradorVrManager vrManager = FindObjectOfType<TorradorVrManager>();
        // A missing or destroyed manager tests false, so the row stays visible. Hiding the
        // toggle's parent removes the whole row, not just the checkbox. The toggle's stored value
        // is still loaded before the row is hidden.
        if (vrManager && vrManager.CurrentVrPlatform == TorradorVrManager.VrPlatform.DAYDREAM)
            LockSpiralToHeadToggle.transform.parent.gameObject.SetActive(false);
    }

    /// <summary>
    /// All five toggles are written in one pass, but no listeners are notified and the angle is
    /// left alone.
    /// </summary>
    public void SaveAllPrefs()
    {
        PlayerPrefs.SetInt(gazeButtonsPrefString, GazeButtonsToggle.IsOn ? 1 : 0);
        PlayerPrefs.SetInt(brainSyncVfxPrefString, BrainSyncVfxToggle.IsOn ? 1 : 0);
        PlayerPrefs.SetInt(brainSyncSfxPrefString, BrainSyncSfxToggle.IsOn ? 1 : 0);
        PlayerPrefs.SetInt(startWithWarningPrefString, StartWithWarningToggle.IsOn ? 1 : 0);
        PlayerPrefs.SetInt(lockSpiralToHeadPrefString, LockSpiralToHeadToggle.IsOn ? 1 : 0);
    }

    /// <summary>
    /// Of the toggle handlers, only this one notifies other objects, here each Staredown instance.
    /// </summary>
    public void UpdateGazeToggle()
    {
        PlayerPrefs.SetInt(gazeButtonsPrefString, GazeButtonsToggle.IsOn ? 1 : 0);
        SendSettingsEventToClass<Staredown>();
        // Rereading every key makes all toggles show the stored values after the write.
        ReloadToggleStates();
    }

    public void UpdateBrainSyncVfxToggle()
    {
        PlayerPrefs.SetInt(brainSyncVfxPrefString, BrainSyncVfxToggle.IsOn ? 1 : 0);
        ReloadToggleStates();
    }

    public void UpdateBrainSyncSfxToggle()
    {
        PlayerPrefs.SetInt(brainSyncSfxPrefString, BrainSyncSfxToggle.IsOn ? 1 : 0);
        ReloadToggleStates();
    }

    public void UpdateStartWithWarningToggle()
    {
        PlayerPrefs.SetInt(startWithWarningPrefString, StartWithWarningToggle.IsOn ? 1 : 0);
        ReloadToggleStates();
    }

    public void UpdateLockSpiralToggle()
    {
        PlayerPrefs.SetInt(lockSpiralToHeadPrefString, LockSpiralToHeadToggle.IsOn ? 1 : 0);
        ReloadToggleStates();
    }

    public void SetPositionUpright()
    {
        PlayerPrefs.SetInt(PositionAnglePrefString, PositionAngleUpright);
        SendSettingsEventToClass<PositionHandler>();
    }

    public void SetPositionLaidback()
    {
        PlayerPrefs.SetInt(PositionAnglePrefString, PositionAngleLaidback);
        SendSettingsEventToClass<PositionHandler>();
    }

    public void SetPositionBed()
    {
        PlayerPrefs.SetInt(PositionAnglePrefString, PositionAngleBed);
        SendSettingsEventToClass<PositionHandler>();
    }

    public void AdjustPositionUp()
    {
        // With no angle stored, the step starts from 0.
        int prefVal = PlayerPrefs.GetInt(PositionAnglePrefString, 0);
        // Adding tilts the seat upright-ward because lower angles lean further back; with
        // finetune 5, -25 becomes -20.
        prefVal += PositionAngleFinetune;
        // Clamp to [Min, Max]; with defaults -85 and 10, a stored 8 plus 5 stays at 10.
        prefVal = Mathf.Max(PositionAngleMin, Mathf.Min(PositionAngleMax, prefVal));
        PlayerPrefs.SetInt(PositionAnglePrefString, prefVal);
        SendSettingsEventToClass<PositionHandler>();
    }

    public void AdjustPositionDown()
    {
        int prefVal = PlayerPrefs.GetInt(PositionAnglePrefString, 0);
        // Subtracting moves toward Min; -83 minus 5 clamps to -85.
        prefVal -= PositionAngleFinetune;
        prefVal = Mathf.Max(PositionAngleMin, Mathf.Min(PositionAngleMax, prefVal));
        PlayerPrefs.SetInt(PositionAnglePrefString, prefVal);
        SendSettingsEventToClass<PositionHandler>();
    }

    /// <summary>
    /// FindObjectsOfType returns only active objects of type T. Each result is cast to
    /// iSettingsDependency, so every object found must implement that interface before
    /// ReloadPlayerSettings can be called on it.
    /// </summary>
    private void SendSettingsEventToClass<T>() where T : UnityEngine.Object
    {
        T[] arrayOfObjects = FindObjectsOfType<T>();
        foreach(T thing in arrayOfObjects)
        {
            iSettingsDependency settingsListener = (iSettingsDependency)thing;
            settingsListener.ReloadPlayerSettings();
        }
    }


    /// <summary>
    /// For example, a default of true gives a fallback of 1, so a missing key shows the toggle on,
    /// while a stored 0 still turns it off.
    /// </summary>
    private void LoadValueForToggle(VrUGuiToggle toggle, string prefString, bool defaultBool)
    {
        int defaultInt = defaultBool ? 1 : 0;
        int prefVal = PlayerPrefs.GetInt(prefString, defaultInt);
        toggle.IsOn = prefVal > 0;
    }
}
