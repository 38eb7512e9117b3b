/*
 * Plays one session by driving its audio, hypno script, mind-sync, spiral and subliminal
 * components from a single countdown. The session comes either from a core file through
 * initFromSessionFile or from components set in the inspector, handled in Start. Both paths end in
 * SetTimerFromSessionLength, which picks the session length, sets the timer to SecondsToStart and
 * lets Update run. Update counts that pre-start delay down, starts the session, then counts the
 * session length down and either restarts or quits. Older cores without stored lengths get those
 * lengths filled in on first start and are written back to disk.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using RuntimeAudioClipLoader;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SessionManager : MonoBehaviour {
    //Indicates wether a session should be restarted when the timer runs out
    public bool SessionIsLooping;
    /// <summary>
    /// The delay, in seconds, before the session starts; SetTimerFromSessionLength copies it into
    /// timer.
    /// </summary>
    public float SecondsToStart = 5;

    //Refferences to the functional parts of a session. They will start to function when assigned
    public AudioSource AudioFile;
    public HypnoScriptPresenter HypnoScript;
    public TextSubliminalsManager TextSubliminalsManager;
    public BrainSyncDown MindSyncManager;
    public SpiralChanger SpiralChanger;
    public PictureSubliminalManager PictureSubliminalManager;

    //The timer to keep track of how long a session runs
    [SerializeField] private float sessionLength;
    /// <summary>
    /// The timer holds the pre-start delay first and the session length after StartSession. Update
    /// ignores it while it is zero or below.
    /// </summary>
    private float timer = 0;
    private bool sessionRunning;
    /// <summary>
    /// Update does nothing until a length has been chosen and this has been set.
    /// </summary>
    private bool initialized;

    //used to trigger the hardcoded text/hypnoscript from HypnoScriptPresenter
    [SerializeField] private bool OverrideForHardCodedSession;
    private bool hypnoScriptLoaded = false;

    /// <summary>
    /// This stays null for sessions set up in the inspector; StartSession only reads it when
    /// OverrideForHardCodedSession is off.
    /// </summary>
    private Session_1_1 session = null;
    private string sessionFile;

    private void Start() {
        /*If at least one of the session parts is assigned, the session will run,
         * otherwise if specified a hardcoded script will be loaded and the timer set from its length
         */
        if ((AudioFile != null && AudioFile.clip != null) || HypnoScript != null) {
            //if the hypnoscript is assigned and we want to call a hardcoded, we do so now
            if (HypnoScript != null && OverrideForHardCodedSession) {
                // OverrideForHardCodedSession lets SetTimerFromSessionLength use the script length
                // even though hypnoScriptLoaded is false.
                HypnoScript.LoadHardCodedSession();
                SetTimerFromSessionLength();
            }
        }
        else {
            //assign session length to time length of the audio file, otherwise no session will be loaded
            if (OverrideForHardCodedSession && sessionLength > 0) {
                timer = 1;
                // There is neither a clip nor a script here, so an inspector sessionLength of at
                // least 1 is kept as the length.
                SetTimerFromSessionLength();
                initialized = true;
            }
        }
    }

    public void initFromSessionFile(string sessionFile) {
        this.sessionFile = sessionFile;
        var path = Application.persistentDataPath + "/" + TorradorGlobals.version1PathSuffix;
        var sessionFilePath = path + "/" + sessionFile;
        var sessionExtractedPath = path + "/" + Path.GetFileNameWithoutExtension(sessionFilePath) + "/";

        var formatter = new BinaryFormatter();
        formatter.Binder = new TorradorFileHandler.SessionTypeBinder();
        var stream = File.Open(sessionFilePath, FileMode.Open);

        Session_1_1 myLoadedSession = null;
        Session mySession;
        try {
            mySession = (Session) formatter.Deserialize(stream);

            // This follows the same core-then-addendum reading rule as the library list; without
            // an addendum, Session_1_1 is built from the core alone.
            if (mySession.formatVersion == 1 && stream.Position < stream.Length) {
            var myLoadedSessionAddendum = (SessionAddendumV1) formatter.Deserialize(stream);
                myLoadedSession = new Session_1_1(mySession, myLoadedSessionAddendum);
            }
            else {
                myLoadedSession = new Session_1_1(mySession, null);
            }
        }
        catch (Exception e) {
            // Context: a core without Addendum is read above with an empty one;
            //          a damaged .mmcore file is logged here.
            Debug.LogError(e.Message);
        }
        session = myLoadedSession;

        stream.Close();
        // GeneralManager holds the override toggles from the session info panel, and an active
        // override replaces the file's looping flag.
        var generalManager = FindObjectOfType<GeneralManager>();

        SessionIsLooping = session.IsLooping;
        if (generalManager.overrideIsSet) {
            SessionIsLooping = generalManager.overrideShouldLoop;
        }
        // if no hypnoknob setting is stored in the session, the default dynamic spiral stays active
        if (!string.IsNullOrEmpty(session.HypnoticEffect)) {
            SpiralChanger.SetSpiral(session.HypnoticEffect);
        }

        var mindsyncSettings = session.mindSyncSettings;
        // the settings carry CustomLength, which sets the session's length whether or not tones or strobe run
        MindSyncManager.InitFromFileSettings(mindsyncSettings);
        // The settings are passed in before this check, and the deactivated component is then
        // skipped by StartSession and RestartSession through isActiveAndEnabled.
        if (!(mindsyncSettings.UseBinauralBeats || mindsyncSettings.UseSlowStrobe)) {
            MindSyncManager.gameObject.SetActive(false);
        }

        // Subliminal text
        if (session.textSubliminals != null && !String.IsNullOrEmpty(session.textSubliminals.Subliminals)) {
            var txtSublims = session.textSubliminals;
            TextSubliminalsManager.SetupWithNewSublims(txtSublims.Subliminals);
            if (session.TextSubliminalsSettings != null) {
                TextSubliminalsManager.SetSubliminalSettings(session.TextSubliminalsSettings);
            }
            TextSubliminalsManager.gameObject.SetActive(true);
        }
        else {
            // Only the component is disabled here; the GameObject's active state is left as it is.
            TextSubliminalsManager.enabled = false;
        }

        // Subliminal picture folder
        if (Directory.Exists(sessionExtractedPath + "sublimpics/")) {
            var smallImagesPathes = new List<string>();
            smallImagesPathes.AddRange(Directory.GetFiles(sessionExtractedPath + "sublimpics/"));
            if (smallImagesPathes.Count > 0) {
                PictureSubliminalManager.LoadSubliminalPictures(smallImagesPathes.ToArray());
                if (session.ImageSubliminalsSettings != null) {
                    PictureSubliminalManager.SetSubliminalSettings(session.ImageSubliminalsSettings);
                }
                PictureSubliminalManager.gameObject.SetActive(true);
            }
            else {
                PictureSubliminalManager.enabled = false;
            }
        }
        else {
            PictureSubliminalManager.enabled = false;
        }

        bool hypnoTextExist = !String.IsNullOrEmpty(session.textScript);
        HypnoScript.gameObject.SetActive(hypnoTextExist);
        // if there is no hynoTextScript, we are missing the following step
        // that controls the session length
        if (hypnoTextExist) {
            // The script length counts toward the session length only when InitWithTextScript
            // reports success.
            hypnoScriptLoaded = HypnoScript.InitWithTextScript(session.textScript);
        }

        if (session.audiofile != null && !string.IsNullOrEmpty(session.audiofile.Path)) {
            // The audio path is relative to the extracted folder: "x.mmmcore" with Path
            // "track.ogg" gives base/x/track.ogg.
            var audiofilepath = sessionExtractedPath + session.audiofile.Path;
            Debug.Log("audiofilepath: " + audiofilepath);
            var extension = Path.GetExtension(audiofilepath);

            if (!string.IsNullOrEmpty(extension)) {
                // The extension is lower-cased, so ".MP3" matches too, and all three supported
                // types use the same loader. The coroutine finishes setup once the clip exists.
                switch (extension.ToLowerInvariant()) {
                    case ".ogg":
                        StartCoroutine(LoadClipViaRacl(audiofilepath));
                        break;
                    case ".mp3":
                        StartCoroutine(LoadClipViaRacl(audiofilepath));
                        break;
                    case ".wav":
                        StartCoroutine(LoadClipViaRacl(audiofilepath));
                        break;
                    default:
                        Debug.Log("unsupported file type: " + extension);
                        break;
                }
            }
        }
        else {
            // With no audio nothing will load asynchronously, so the length is settled now from
            // the script or mind-sync settings.
            sessionLength = 0;
            SetTimerFromSessionLength();
            initialized = true;
        }
    }

    // Update is called once per frame
    private void Update() {
        if (!initialized) {
            return;
        }

        // Trace with SecondsToStart 5 and sessionLength 400: after 5 s StartSession sets the timer
        // to 400, and after 400 more seconds the session either restarts for another 400 or quits.
        if (timer > 0) {
            timer -= Time.deltaTime;
            if (timer <= 0) {
                if (!sessionRunning) {
                    StartSession();
                }
                else {
                    sessionRunning = false;
                    if (SessionIsLooping) {
                        RestartSession();
                        timer = sessionLength;
                    }
                    else {
                        QuitSession();
                    }
                }
            }
        }
    }

    private void QuitSession() {
        var quitSessionOnEscape = FindObjectOfType<QuitSessionOnEscape>();
        // Quit
        if (quitSessionOnEscape) {
            // After quitting, the timer stays at or below zero, so Update does nothing further
            // even if no QuitSessionOnEscape was found.
            quitSessionOnEscape.ExitSession();
        }
    }

    private void RestartSession() {
        sessionRunning = true;
        timer = sessionLength;
        if (AudioFile != null) {
            AudioFile.Play();
        }

        if (HypnoScript != null) {
            HypnoScript.RestartScript();
        }

        if (MindSyncManager != null && MindSyncManager.isActiveAndEnabled) {
            // Looping sessions hand -1 to mind-sync instead of the length. Hardcoded sessions use
            // a different start call.
            MindSyncManager.SetSessionTime(SessionIsLooping ? -1 : sessionLength);

            if (OverrideForHardCodedSession) {
                MindSyncManager.HardcodedSessionStartNow();
            }
            else {
                MindSyncManager.StartNow();
            }
        }
    }

    private void StartSession() {
        // A file session with all three stored lengths at zero or less has its lengths measured
        // from the loaded components before starting.
        if (!OverrideForHardCodedSession && session.Audiolength <= 0 &&
            session.mindSyncSettings.CustomLength <= 0 && session.textscriptLength <= 0) {
            // seems to be an old core file. give needed values to run

            if (AudioFile != null && AudioFile.clip != null) {
                session.Audiolength = AudioFile.clip.length;
            }

            if (HypnoScript != null && hypnoScriptLoaded) {
                session.textscriptLength = HypnoScript.getLength();
            }

            session.mindSyncSettings.CustomLength = MindSyncManager.GetCustomLength();

            // Setting formatVersion to 1 makes later readers look for the addendum written below.
            session.formatVersion = 1;

            // save it
            var path = Application.persistentDataPath + "/" + TorradorGlobals.version1PathSuffix;

            var sessionFilePath = path + "/" + sessionFile;

            var formatter = new BinaryFormatter();
            // Truncate requires the file to exist and empties it. The core is written first and
            // the addendum after it, which is the order both readers deserialize.
            var stream = File.Open(sessionFilePath, FileMode.Truncate);
            formatter.Serialize(stream, session.getSessionCore());
            formatter.Serialize(stream, session.getAddedndumV1());
            stream.Close();
        }

        sessionRunning = true;
        // From here the timer counts the session length instead of the pre-start delay.
        timer = sessionLength;
        if (AudioFile != null) {
            AudioFile.Play();
        }

        if (HypnoScript != null) {
            HypnoScript.RestartScript();
        }

        if (MindSyncManager != null && MindSyncManager.isActiveAndEnabled) {
            MindSyncManager.SetSessionTime(SessionIsLooping ? -1 : sessionLength);

            if (OverrideForHardCodedSession) {
                MindSyncManager.HardcodedSessionStartNow();
            }
            else {
                MindSyncManager.StartNow();
            }
        }
    }

    private IEnumerator LoadClipViaRacl(string audiofilepath) {
        var clip = Manager.Load(audiofilepath, true, true, true);

        // wait for loader to load its data
        yield return null;

        // The clip is assigned one frame after Manager.Load is called, and its length then feeds
        // SetTimerFromSessionLength.
        AudioFile.clip = clip;
        SetTimerFromSessionLength();
        initialized = true;
        
        if (!initialized) {
            StartCoroutine(loadClip(audiofilepath));
        }
    }

    private IEnumerator loadClip(string path) {
        var uri = new Uri(path);
        var urlpath = uri.AbsoluteUri;
        Debug.Log("urlpath: " + urlpath);

        if (Uri.TryCreate(urlpath, UriKind.Absolute, out var uriResult)) {
            var www = new WWW(urlpath);
            var clip = www.GetAudioClip(false);

            while (clip.loadState != AudioDataLoadState.Loaded) {
                Debug.Log($"loading file... {clip.loadState}");
                yield return www;
            }

            AudioFile.clip = clip;
            SetTimerFromSessionLength();
            initialized = true;
        }
        else {
            Debug.LogError($"loadClip of \"{path}\" failed");
        }
    }

    private void SetTimerFromSessionLength() {
        // The clip length comes first, and a loaded script can only raise it through Math.Max.
        // Example: a 312.5 s clip and a 400 s script give 400.
        if (AudioFile != null && AudioFile.clip != null) {
            sessionLength = AudioFile.clip.length;

            Debug.Log("setting sessionLength from audioclip: " + sessionLength);

            initialized = true;
        }

        if (HypnoScript != null) {
            if (hypnoScriptLoaded || OverrideForHardCodedSession) {
                sessionLength = Math.Max(sessionLength, HypnoScript.getLength());

                Debug.Log("setting sessionLength from MAX(HypnoScript,audioclip): " + sessionLength);

                initialized = true;
            }
        }

        // Below 1 second, the mind-sync custom length is used, and if that is also below 1 the
        // length falls back to 600 seconds. Example: no clip, no script and a custom length of 900
        // give 900.
        if (sessionLength < 1) {
            sessionLength = MindSyncManager.GetCustomLength();

            if (sessionLength < 1) {
                sessionLength = 600;
            }

            Debug.Log("setting sessionLength: " + sessionLength);

            initialized = true;
        }

        // Every call restarts the pre-start countdown, because the timer is reset to
        // SecondsToStart whatever length was chosen.
        timer = SecondsToStart;
    }
}
