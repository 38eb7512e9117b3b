/*
 * Binds the Sessionmaker's main screen to a MainscreenViewModel. ShowModel copies the model into
 * the input fields and child panels, ReadModel copies them back, and button handlers open
 * sessions, choose audio and icon, switch spiral, or send. Sending reads the panels into the
 * model, has the view model export a transmittable session, and passes this view to
 * TORRADORServer. The server then reports back through the three IMainView methods at the end. The
 * looping toggle is wired at Start so the mind-sync options follow it.
 */
using System.IO;
using OldSessionmaker;
using TMPro;
using TORRADOR;
using UnityEngine;
using UnityEngine.UI;

namespace TorradorSessionmaker
{
    /// <summary>
    /// The Sessionmaker's main screen: its own fields, the panels, and the actions of its buttons.
    /// Fills the panels from the SessionModel and the SessionModel back from the panels.
    /// </summary>
    public class MainscreenView : MonoBehaviour, IMainView
    {
        [SerializeField] private MainscreenViewModel viewModel;
        [SerializeField] private TMP_InputField TitleInput;
        [SerializeField] private TMP_InputField DescriptionInput;
        [SerializeField] private TMP_InputField SubliminalsInput;
        [SerializeField] private TextMeshProUGUI AudioFileText;
        [SerializeField] private Toggle LoopingToggle;

        [SerializeField] private MindSyncOptionsHandler mindSyncOptions;
        [SerializeField] private TextScriptHandler textScript;
        [SerializeField] private SubliminalSettingsManager textSubliminalSettings;
        [SerializeField] private SubliminalSettingsManager imageSubliminalSettings;
        [SerializeField] private PictureSubliminalsHandler pictureSubliminals;
        [SerializeField] private SessionIconHandler iconHandler;
        [SerializeField] private SpiralChooser spiralChooser;

        [SerializeField] private TORRADORServer server;
        [SerializeField] private TextMeshProUGUI NetworkStatusText;
        [SerializeField] private TextMeshProUGUI TransmissionStatusText;

        void Start()
        {
            ShowModel();
            // The listener is added after ShowModel, so the initial isOn assignment does not
            // trigger it.
            LoopingToggle.onValueChanged.AddListener(isOn => mindSyncOptions.SetOptionsForLoopingSession(isOn));
        }

        /// <summary>Fills every field and panel from the model.</summary>
        public void ShowModel()
        {
            var model = viewModel.Model;
            TitleInput.text = model.Title;
            DescriptionInput.text = model.Description;
            SubliminalsInput.text = model.Subliminals;
            AudioFileText.text = model.AudioFile;
            LoopingToggle.isOn = model.IsLooping;
            mindSyncOptions.SetMindSyncSettings(model.MindSyncSettings);
            // This is called directly because assigning isOn the value it already has raises no
            // onValueChanged event.
            mindSyncOptions.SetOptionsForLoopingSession(model.IsLooping);
            textScript.SetText(model.TextScript);
            textSubliminalSettings.SetSettings(model.TextSubliminalsSettings);
            imageSubliminalSettings.SetSettings(model.ImageSubliminalsSettings);
            iconHandler.SetIcon(model.IconSprite);
            spiralChooser.SetSpiral(model.HypnoticEffect);
        }

        /// <summary>Fills the model from every field and panel.</summary>
        public void ReadModel()
        {
            // The audio file is not read back here; it changes only through SetAudioFile in
            // OnClickChooseAudio.
            var model = viewModel.Model;
            model.Title = TitleInput.text;
            model.Description = DescriptionInput.text;
            model.Subliminals = SubliminalsInput.text;
            model.IsLooping = LoopingToggle.isOn;
            model.MindSyncSettings = mindSyncOptions.GetMindSyncSettings();
            model.TextScript = textScript.GetText();
            model.TextSubliminalsSettings = textSubliminalSettings.GetSettings();
            model.ImageSubliminalsSettings = imageSubliminalSettings.GetSettings();
            model.IconSprite = iconHandler.GetIcon();
            model.HypnoticEffect = spiralChooser.GetCurrentSpiralName();
        }

        public void OnClickOpen()
        {
            NativeFileDialog.OpenMultipleFilesPanel("Open session", Application.persistentDataPath,
                new[] { "mmmcore", "mmmfinal" }, (canceled, paths) =>
                {
                    // Only paths[0] is used, even though the dialog allows several files.
                    if (canceled) return;
                    var finalized = viewModel.Open(paths[0]);
                    // When Open returns true, only title, description and icon are refreshed and
                    // the icon handler is made non-interactive. Otherwise every panel is refilled
                    // from the model and the picture list is rebuilt.
                    if (finalized)
                    {
                        TitleInput.text = viewModel.Model.Title;
                        DescriptionInput.text = viewModel.Model.Description;
                        iconHandler.SetIcon(viewModel.Model.IconSprite);
                    }
                    else
                    {
                        ShowModel();
                        // the working folder now holds the opened session's pictures
                        pictureSubliminals.UpdateList();
                    }
                    iconHandler.SetInteractable(!finalized);
                });
        }

        public void OnClickChooseAudio()
        {
            NativeFileDialog.OpenMultipleFilesPanel("Audio file", Application.persistentDataPath,
                new[] { "wav", "ogg", "mp3" }, (canceled, paths) =>
                {
                    if (canceled) return;
                    viewModel.SetAudioFile(paths[0]);
                    AudioFileText.text = viewModel.Model.AudioFile;
                });
        }

        public void OnClickChooseIcon()
        {
            NativeFileDialog.OpenMultipleFilesPanel("Icon", Application.persistentDataPath,
                new[] { "png", "jpg" }, (canceled, paths) =>
                {
                    if (canceled) return;
                    // LoadImage replaces the 2x2 size with that of the decoded image, so the
                    // sprite rect covers the whole picture, with the pivot at the bottom-left
                    // corner.
                    var texture = new Texture2D(2, 2);
                    texture.LoadImage(File.ReadAllBytes(paths[0]));
                    iconHandler.SetIcon(Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero));
                });
        }

        public void OnClickClearIcon()
        {
            iconHandler.SetIcon(null);
        }

        public void OnClickNextSpiral()
        {
            spiralChooser.NextSpiral();
        }

        public void OnClickPreviousSpiral()
        {
            spiralChooser.PreviousSpiral();
        }

        public void OnClickSend()
        {
            // ReadModel runs first so the export sees the panels' current values.
            ReadModel();
            viewModel.ExportTransmittableSession();
            // From here the server drives the status texts through UpdateNetworkStatus and
            // UpdateTransmissionStatus, and ends the connection through SetTransmissionDone.
            server.SearchForClient(this);
        }

        public void OnClickLeave()
        {
            // The server is shut down before quitting, just as it is when a transmission finishes.
            server.ShutDown();
            Application.Quit();
        }

        public void UpdateNetworkStatus(string status)
        {
            NetworkStatusText.text = status;
        }

        public void UpdateTransmissionStatus(string status)
        {
            TransmissionStatusText.text = status;
        }

        public void SetTransmissionDone()
        {
            server.ShutDown();
        }
    }
}
