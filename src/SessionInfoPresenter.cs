/*
 * Fills a session detail panel from a descriptor, lists the session's features, and forwards play,
 * delete and override choices. SetInfo must run after OnEnable, which finds the three override
 * toggles by child name. SetInfo stores the descriptor, builds the features line and resets the
 * toggles. For file sessions the features line comes from reading the stored session core. Each
 * toggle handler copies all three toggle states into the scene's GeneralManager, and
 * SessionManager reads the override and loop flags when a file session starts.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SessionInfoPresenter : MonoBehaviour {
    public HubSceneManager HubScenManager;

    [SerializeField] private GameObject deleteButton;
    [SerializeField] private TextMeshProUGUI titleText;
    [SerializeField] private TextMeshProUGUI descriptionText;
    [SerializeField] private Image iconImage;
    [SerializeField] private TextMeshProUGUI featuresText;
    [SerializeField] private TextMeshProUGUI lengthText;

    private GameObject toggleOverrideGameObject;
    private GameObject toggleLoopGameObject;
    private GameObject toggleNoMenuGameObject;
    private VrUGuiToggle toggleOverride;
    private VrUGuiToggle toggleLoop;
    private VrUGuiToggle toggleNoMenu;

    private string filename;

    private bool isStandAloneScene;
    private SessionContainer.SessionDescriptor session;

    public void OnEnable() {
        var editOptions = transform.Find("CustomSettings");
        toggleOverrideGameObject = editOptions.Find("Toggle_Override").gameObject;
        toggleLoopGameObject = editOptions.Find("Toggle_Loop").gameObject;
        toggleNoMenuGameObject = editOptions.Find("Toggle_NoMenu").gameObject;
        toggleOverride = toggleOverrideGameObject.GetComponentInChildren<VrUGuiToggle>();
        toggleLoop = toggleLoopGameObject.GetComponentInChildren<VrUGuiToggle>();
        toggleNoMenu = toggleNoMenuGameObject.GetComponentInChildren<VrUGuiToggle>();
    }

    public void SetInfo(SessionContainer.SessionDescriptor info) {
        session = info;
        titleText.text = info.Title;
        descriptionText.text = info.Description;
        iconImage.sprite = info.Icon;
        filename = info.filename;
        isStandAloneScene = info.isStandAloneScene;
        lengthText.text = info.getLengthFormatted();

        featuresText.text = CreateFeaturesText();

        // Standalone scenes get no delete button, so only file-based sessions can reach the delete
        // panel from here.
        deleteButton.SetActive(!isStandAloneScene);

        // hide/show some options depending on session type
        toggleOverride.IsOn = false;
        toggleLoop.IsOn = false;
        toggleNoMenu.IsOn = false;
        // The override toggle appears only for file sessions. The loop and no-menu toggles start
        // hidden and are shown by UpdateOverrideToggle once override is switched on.
        toggleOverrideGameObject.SetActive(!isStandAloneScene);
        toggleLoopGameObject.SetActive(false);
        toggleNoMenuGameObject.SetActive(false);
        // This pushes the reset state (all three false), so an override chosen for a previously
        // shown session doesn't carry over.
        UpdateOverrideSettingsInGeneralManager();
    }

    private string CreateFeaturesText() {
        // Standalone scenes have no core file, so their features text comes directly from the
        // descriptor.
        if (session.isStandAloneScene) {
            return session.customSessionFeatures;
        }

        var filename = session.filename;

        var basePath = Application.persistentDataPath + "/" + TorradorGlobals.version1PathSuffix;
        var sessionFilePath = basePath + "/" + filename;
        var sessionExtractedPath =
            basePath + "/" + Path.GetFileNameWithoutExtension(sessionFilePath) + "/";

        var formatter = new BinaryFormatter();
        formatter.Binder = new TorradorFileHandler.SessionTypeBinder();
        using var stream = File.Open(sessionFilePath, FileMode.Open);

        // Only the first serialized object, the core, is read here; any addendum stored after it
        // is not needed for the feature list.
        var myLoadedSession = (Session) formatter.Deserialize(stream);

        stream.Close();

        var features = new List<string>();

        if (!string.IsNullOrEmpty(myLoadedSession.textScript)) {
            features.Add("text script");
        }

        if (myLoadedSession.mindSyncSettings != null) {
            if (myLoadedSession.mindSyncSettings.UseSlowStrobe) {
                features.Add("strobe effect");
            }

            if (myLoadedSession.mindSyncSettings.UseBinauralBeats) {
                features.Add("binaural beats");
            }

            if (myLoadedSession.mindSyncSettings.UseIsochronicTones) {
                features.Add("isochronic tones");
            }
        }

        if (myLoadedSession.audiofile != null && !string.IsNullOrEmpty(myLoadedSession.audiofile.Path)) {
            features.Add("recorded audiofile");
        }

        if (myLoadedSession.textSubliminals != null &&
            !string.IsNullOrEmpty(myLoadedSession.textSubliminals.Subliminals)) {
            features.Add("text subliminals");
        }

        // Picture subliminals are detected from files in the extracted folder's sublimpics
        // subfolder, not from the core. An empty folder counts as no pictures.
        if (Directory.Exists(sessionExtractedPath + "sublimpics/")) {
            var smallImagesPathes = new List<string>();
            smallImagesPathes.AddRange(Directory.GetFiles(sessionExtractedPath + "sublimpics/"));
            if (smallImagesPathes.Count > 0) {
                features.Add("picture subliminals");
            }
        }

        // The text is "None" when no feature was found.
        if (features.Count == 0) {
            return "None";
        }

        // The features are joined with ", "; for example ["text script", "binaural beats"] becomes
        // "text script, binaural beats".
        var retWithCommas = new StringBuilder();
        retWithCommas.Append(features[0]);
        if (features.Count > 1) {
            for (var i = 1; i < features.Count; i++) {
                retWithCommas.Append(", " + features[i]);
            }
        }

        return retWithCommas.ToString();
    }


    /// <summary>
    /// Standalone scenes load by name through LoadSession; file sessions go through LoadPlayer with
    /// the stored core filename.
    /// </summary>
    public void OnPlayButton() {
        if (isStandAloneScene) {
            HubScenManager.LoadSession(filename);
        }
        else {
            HubScenManager.LoadPlayer(filename);
        }
    }


    public void OnDeleteButton(SessionDeleteInfoPresenter sdip) {
        // Passes the descriptor currently shown, so the delete panel acts on the same session.
        sdip.SetInfo(session);
    }

    public void UpdateOverrideToggle() {
        var toggleActive = toggleOverride.IsOn;
        // The loop and no-menu choices are only visible while override is on. Switching override
        // off hides them but leaves their IsOn values as they were.
        toggleLoopGameObject.SetActive(toggleActive);
        toggleNoMenuGameObject.SetActive(toggleActive);
        UpdateOverrideSettingsInGeneralManager();
    }

    private void UpdateOverrideSettingsInGeneralManager() {
        // GeneralManager is looked up on every change, and all three flags are written together,
        // whichever toggle changed.
        var generalManager = FindObjectOfType<GeneralManager>();
        generalManager.overrideIsSet = toggleOverride.IsOn;
        generalManager.overrideNoMenu = toggleNoMenu.IsOn;
        generalManager.overrideShouldLoop = toggleLoop.IsOn;
    }

    public void UpdateNoMenuToggle() {
        UpdateOverrideSettingsInGeneralManager();
    }

    public void UpdateLoopToggle() {
        UpdateOverrideSettingsInGeneralManager();
    }
}
