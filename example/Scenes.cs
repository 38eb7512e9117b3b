// The host's part: each scene of the app built in code, with the inspector values and UI events
// that the scene files would hold. No project logic lives here.
using System.Collections.Generic;
using System.IO;
using OldSessionmaker;
using TMPro;
using TorradorSessionmaker;
using UIWidgets;
using UnityEngine;
using UnityEngine.UI;
using static Example.Build;

namespace Example
{
    public static class Scenes
    {
        public const string EmbeddedScene = "embedded";
        public static readonly string[] SpiralNames = { "Classic", "Tunnel", "Vortex" };

        public static void Register()
        {
            if (LayerMask.NameToLayer("LeftEye") < 0) LayerMask.Declared.AddRange(new[] { "", "", "LeftEye", "RightEye" });
            Resources.Root = Path.Combine(System.AppContext.BaseDirectory, "Resources");
            Engine.RegisterScene("splash", Splash);
            Engine.RegisterScene("hub", Hub);
            Engine.RegisterScene("player", () => Player(false));
            Engine.RegisterScene(EmbeddedScene, () => Player(true));
            Engine.RegisterScene("sessionmaker", Sessionmaker);
        }

        static void Splash()
        {
            var canvas = Go("Canvas", null, false);
            Fader(canvas.transform);
            var group = Go("Splash", canvas.transform).Add<CanvasGroup>();
            group.alpha = 0;
            Label("Logo", group.transform, "Splash");
            group.gameObject.Add<Splashscreen>().Set("OverallCanvasGroup", group).Set("TimeBeforeLoadingHub", 1f);
            Go("GeneralManager").Add<GeneralManager>();
            Go("SceneManager").Add<TorradorSceneManager>();
            canvas.SetActive(true);
        }

        static void Hub()
        {
            Go("GeneralManager").Add<GeneralManager>();
            var root = Go("Hub", null, false);
            var rig = Go("CameraRig", root.transform);
            rig.Add<PositionHandler>();
            var camera = MainCamera(rig.transform);
            var gazer = Go("Gazer", camera.transform);
            var pointer = Go("Pointer", gazer.transform);
            Go("GazeProgress", pointer.transform).Add<MeshRenderer>();
            var staredown = gazer.Add<Staredown>();
            staredown.Pointer = pointer.transform;
            staredown.MaxDistance = 50;
            staredown.LayerMask = 1 << UiLayer;

            var left = Go("LeftHand", root.transform).Add<VrHandRepresentation>();
            Go("Model", left.transform);
            var right = Go("RightHand", root.transform).Add<VrHandRepresentation>();
            Go("Model", right.transform);
            root.Add<TorradorVrManager>().Set("LeftRemote", left).Set("RightRemote", right).Set("controllerFadeOutSeconds", 5f);
            root.Add<CurvedUI.CurvedUIRaycaster>();
            root.Add<MouseRayToCuiController>().CuiRaycaster = root.GetComponent<CurvedUI.CurvedUIRaycaster>();
            root.Add<QuitOnEscape>();
            var hubScenes = root.Add<HubSceneManager>();

            var canvas = Go("Canvas", root.transform);
            Fader(canvas.transform);

            // Library
            var library = Go("Library", canvas.transform);
            var content = Go("Content", library.transform);
            var info = Go("SessionInfo", canvas.transform, false);
            var item = Element("SessionItem", library.transform, false).gameObject;
            Element("Image", item.transform);
            Label("Title", item.transform);
            var container = item.Add<SessionContainer>();
            var presenter = info.Add<SessionInfoPresenter>();
            item.Add<Button>().onClick.AddListener(() =>
            {
                info.SetActive(true);
                container.SetInfoToSessionPresenter(presenter);
            });
            var list = library.Add<SessionListHandler>();
            list.ScrollviewContentRoot = content.transform;
            list.SessionItemButtonPrefab = item;
            list.hardcodedSessions = new List<SessionContainer.SessionDescriptor>
            {
                new SessionContainer.SessionDescriptor
                {
                    filename = EmbeddedScene, Title = "Embedded session", Description = "A short session built into the app.",
                    Length = 20, isStandAloneScene = true, customSessionFeatures = "text script, binaural beats, picture subliminals"
                }
            };

            // Session details
            var deletePanel = Go("DeletePanel", canvas.transform, false);
            Label("Title", deletePanel.transform);
            Element("Image", deletePanel.transform);
            var deleter = deletePanel.Add<SessionDeleteInfoPresenter>();
            deleter.HubScenManager = hubScenes;
            deleter.OnDeleteStart = new UnityEngine.Events.UnityEvent();
            deleter.OnDeleteFinished = new UnityEngine.Events.UnityEvent();
            deleter.OnDeleteFinished.AddListener(() =>
            {
                deletePanel.SetActive(false);
                info.SetActive(false);
                library.SetActive(false);
                library.SetActive(true);
            });
            VrButton("ConfirmDeleteButton", deletePanel.transform, deleter.OnDeleteButton, "Delete");
            VrButton("CancelDeleteButton", deletePanel.transform, () => deletePanel.SetActive(false), "Cancel");

            var settings = Go("CustomSettings", info.transform);
            VrToggle("Toggle_Override", settings.transform, presenter.UpdateOverrideToggle);
            VrToggle("Toggle_Loop", settings.transform, presenter.UpdateLoopToggle);
            VrToggle("Toggle_NoMenu", settings.transform, presenter.UpdateNoMenuToggle);
            var icon = Element("Icon", info.transform);
            presenter.HubScenManager = hubScenes;
            presenter.Set("titleText", Label("SessionTitle", info.transform)).Set("descriptionText", Label("Description", info.transform))
                .Set("iconImage", icon).Set("featuresText", Label("Features", info.transform)).Set("lengthText", Label("Length", info.transform))
                .Set("deleteButton", VrButton("DeleteButton", info.transform, () =>
                {
                    deletePanel.SetActive(true);
                    presenter.OnDeleteButton(deleter);
                }, "Delete").gameObject);
            VrButton("PlayButton", info.transform, presenter.OnPlayButton, "Play");

            // Import from a file
            var import = Go("ImportPanel", canvas.transform, false);
            var chooser = Go("FileChooser", import.transform).Add<FileChooser>();
            var browse = import.Add<SessionFileBrowseManager>();
            browse.myFilechooser = chooser;
            browse.OpenResultStatus = Label("ImportStatus", import.transform);
            browse.NoPermissionText = Label("NoPermission", import.transform, "No permission to read files");

            // Receive over the network
            var receive = Go("ReceivePanel", canvas.transform, false);
            var client = receive.Add<TorradorClient>();
            client.fileTransferServer = Go("FileTransfer", receive.transform).Add<FileTransferServer>();
            client.StatusText = Label("ReceiveStatus", receive.transform);
            VrButton("CloseReceiveButton", receive.transform, () => receive.SetActive(false), "Close");

            // Settings
            var settingsPanel = Go("Settings", canvas.transform);
            var settingsUi = settingsPanel.Add<SettingsUiManager>();
            settingsUi.Set("GazeButtonsToggle", VrToggle("GazeButtonsToggle", Go("GazeRow", settingsPanel.transform).transform, settingsUi.UpdateGazeToggle))
                .Set("BrainSyncVfxToggle", VrToggle("BrainSyncVfxToggle", Go("VfxRow", settingsPanel.transform).transform, settingsUi.UpdateBrainSyncVfxToggle))
                .Set("BrainSyncSfxToggle", VrToggle("BrainSyncSfxToggle", Go("SfxRow", settingsPanel.transform).transform, settingsUi.UpdateBrainSyncSfxToggle))
                .Set("StartWithWarningToggle", VrToggle("StartWithWarningToggle", Go("WarningRow", settingsPanel.transform).transform, settingsUi.UpdateStartWithWarningToggle))
                .Set("LockSpiralToHeadToggle", VrToggle("LockSpiralToggle", Go("LockSpiralRow", settingsPanel.transform).transform, settingsUi.UpdateLockSpiralToggle));
            VrButton("UprightButton", settingsPanel.transform, settingsUi.SetPositionUpright, "Upright");
            VrButton("LaidbackButton", settingsPanel.transform, settingsUi.SetPositionLaidback, "Laid back");
            VrButton("BedButton", settingsPanel.transform, settingsUi.SetPositionBed, "Bed");
            VrButton("UpButton", settingsPanel.transform, settingsUi.AdjustPositionUp, "Up");
            VrButton("DownButton", settingsPanel.transform, settingsUi.AdjustPositionDown, "Down");

            // Menu
            var menu = Go("Menu", canvas.transform);
            VrButton("LibraryButton", menu.transform, () => { library.SetActive(false); library.SetActive(true); }, "Library");
            var importButton = VrButton("ImportButton", menu.transform, () => { import.SetActive(false); import.SetActive(true); }, "Import");
            importButton.isMouseClickable = false;
            VrButton("ReceiveButton", menu.transform, () => receive.SetActive(true), "Receive");

            // Scenery
            var water = Go("Water", root.transform);
            water.transform.localPosition = new Vector3(0, -1, 0);
            water.Add<SimpleWaterHeightAnimator>().Set("HeightVariance", 0.5f).Set("WaveTime", 2f);
            Go("AndroidOnly", root.transform).Add<PlatformDependendGameObject>().Set("activeOnMaskInclusion", true)
                .Set("platformFilterMask", new List<RuntimePlatform> { RuntimePlatform.Android });
            var sounds = Go("TestSounds", root.transform);
            sounds.transform.position = new Vector3(1, 2, 3);
            var test = sounds.Add<TestScript>();
            test.testSound1 = new SoundFXRef { name = "test1", clip = AudioClip.Create("test1", 48000, 1, 48000, false) };
            test.testSound2 = new SoundFXRef { name = "test2", clip = AudioClip.Create("test2", 48000, 1, 48000, false) };

            root.SetActive(true);
        }

        static void Player(bool embedded)
        {
            Go("GeneralManager").Add<GeneralManager>();
            var root = Go("Player", null, false);
            var camera = MainCamera(root.transform);
            var leftEye = Go("LeftEyeCamera", camera.transform);
            leftEye.Add<Camera>();
            leftEye.Add<SingleEyeCamera>().RenderOnlyToEye = SingleEyeCamera.Eye.Left;
            var rightEye = Go("RightEyeCamera", camera.transform);
            rightEye.Add<Camera>();
            rightEye.Add<SingleEyeCamera>().RenderOnlyToEye = SingleEyeCamera.Eye.Right;
            root.Add<SleepManager>();
            var canvas = Go("Canvas", root.transform);
            var fader = Fader(canvas.transform);

            // the root stands at the head, the spirals in front of it
            var spiralRoot = Go("Spirals", root.transform);
            foreach (var name in SpiralNames)
            {
                var spiral = Go(name, spiralRoot.transform, false);
                spiral.transform.localPosition = new Vector3(0, 0, 5);
                spiral.Add<MeshRenderer>();
                if (name == "Tunnel") spiral.Add<SimpleTextureRotator>().rotation = new Vector2(0.1f, 0.5f);
                else spiral.Add<SimpleRotator>().rotation = new Vector3(0, 0, name == "Classic" ? 90 : -45);
            }
            var changer = spiralRoot.Add<SpiralChanger>().Set("ScreenFader", fader);
            var fx = spiralRoot.Add<FxPositionManager>();
            root.Add<CardboardMagnetSensor>();
            // the stand-alone session ends on any input; the player realigns the spiral
            if (embedded) root.Add<QuitSessionOnAnyInput>();
            else root.Add<RealignOnButtonPress>().positionManager = fx;

            // in the stand-alone session any input already leaves it
            var exit = root.Add<QuitSessionOnEscape>();
            exit.checkInput = !embedded;

            var audio = Go("SessionAudio", root.transform).Add<AudioSource>();
            var script = Go("Script", canvas.transform).Add<HypnoScriptPresenter>();
            script.Set("ScriptText", Label("ScriptText", script.transform));
            var textSublims = Go("TextSubliminals", canvas.transform).Add<TextSubliminalsManager>();
            textSublims.SubliminalText = Label("SubliminalText", textSublims.transform);
            var mindSync = Go("MindSync", root.transform);
            var brainSync = mindSync.Add<BrainSyncDown>();
            brainSync.ToneSource = mindSync.Add<AudioSource>();
            brainSync.Tones = mindSync.Add<Sinus>();
            brainSync.Strobe = Go("Strobe", canvas.transform).Add<CanvasGroup>();
            brainSync.Strobe.alpha = 0;

            var prefab = Engine.MakeAsset(Go("SublimPic"));
            prefab.Add<MeshRenderer>();
            prefab.Add<PictureSubliminal>();
            var pictures = Go("PictureSubliminals", root.transform).Add<PictureSubliminalManager>();
            pictures.SublimPicPrefab = prefab;

            var manager = Go("SessionManager", root.transform).Add<SessionManager>();
            manager.AudioFile = audio;
            manager.HypnoScript = script;
            manager.TextSubliminalsManager = textSublims;
            manager.MindSyncManager = brainSync;
            manager.SpiralChanger = changer;
            manager.PictureSubliminalManager = pictures;

            if (embedded)
            {
                manager.Set("OverrideForHardCodedSession", true).Set("sessionLength", 20f);
                script.Set("HardCodedScript", "0 | 3 | Welcome\n4 | 3 | Breathe in and out\n8 | 4 | Let go");
                brainSync.Set("HardcodedSettings", new Session.MindSyncSettings
                {
                    UseBinauralBeats = true, BinauralBaseFrequency = 200, WakeFrequency = 14, TranceFrequency = 6,
                    BringDownTime = 10, WakeUpTime = 5
                });
                pictures.OverrideForHardcoded = true;
                textSublims.enabled = false;
            }

            var menu = Go("Menu", canvas.transform);
            VrButton("NextSpiralButton", menu.transform, changer.NextSpiral, "Next spiral");
            VrButton("PreviousSpiralButton", menu.transform, changer.PreviousSpiral, "Previous spiral");
            VrButton("LeaveButton", menu.transform, exit.ExitSession, "Leave");
            root.SetActive(true);
        }

        static void Sessionmaker()
        {
            var root = Go("Sessionmaker", null, false);
            MainCamera(root.transform);
            var viewModel = root.Add<MainscreenViewModel>();
            var canvas = Go("Canvas", root.transform).transform;

            var mindSync = Go("MindSyncOptions", canvas).Add<MindSyncOptionsHandler>();
            var inputs = new[] { "BaseTone", "WakeFrequency", "TranceFrequency", "BringDownTime", "WakeUpTime", "OscillateRange", "OscillateTime", "CustomLength" };
            foreach (var name in inputs)
            {
                var field = Field(name, mindSync.transform);
                field.onValueChanged.AddListener(_ => mindSync.ValidateInputs());
                mindSync.Set(name == "BaseTone" ? "BaseToneInput" : name + "Input", field);
            }
            foreach (var (name, fieldName) in new[] { ("BinauralBeats", "BinauralBeatsToggle"), ("SlowStrobe", "SlowStrobeToggle"), ("Isochronics", "UseIsochronicsToggle"), ("Oscillate", "OscillateToggle") })
            {
                var toggle = UiToggle(name, mindSync.transform);
                toggle.onValueChanged.AddListener(_ => mindSync.UpdateUiElementsBasedOnToggles());
                mindSync.Set(fieldName, toggle);
            }

            var scriptPanel = Go("TextScript", canvas);
            var scriptHandler = scriptPanel.Add<TextScriptHandler>();
            var scriptInput = Field("Script", scriptPanel.transform);
            scriptInput.onValueChanged.AddListener(_ => scriptHandler.OnInputValueChanged());
            scriptInput.onEndEdit.AddListener(_ => scriptHandler.OnEndEdit());
            scriptInput.onDeselect.AddListener(_ => scriptHandler.OnDeselect());
            scriptHandler.Set("ScriptingInput", scriptInput).Set("LengthInfo", Label("ScriptLength", scriptPanel.transform))
                .Set("ErrorMessage", Label("ScriptError", scriptPanel.transform)).Set("AutoAddSecondsToggle", UiToggle("AutoAddSeconds", scriptPanel.transform, true));

            var textSettings = SubliminalSettings("TextSubliminalSettings", "Text", canvas);
            var imageSettings = SubliminalSettings("PictureSubliminalSettings", "Picture", canvas);

            var picturesPanel = Go("Pictures", canvas);
            var listView = Go("PictureList", picturesPanel.transform).Add<ListViewIcons>();
            var preview = Element("Preview", picturesPanel.transform);
            preview.rectTransform.sizeDelta = new Vector2(200, 200);
            var pictures = picturesPanel.Add<PictureSubliminalsHandler>().Set("listViewIcons", listView).Set("PreviewImage", preview)
                .Set("mainscreenViewModel", viewModel);
            listView.OnSelect += pictures.OnItemSelected;
            UiButton("AddPicturesButton", picturesPanel.transform, pictures.OnClickAddPicture);
            UiButton("DeletePictureButton", picturesPanel.transform, pictures.OnClickDeletePicture);

            var iconPanel = Go("Icon", canvas);
            var iconButton = Element("IconButton", iconPanel.transform).gameObject;
            var noneText = Go("None", iconButton.transform).Add<Text>();
            noneText.text = "none";
            var sessionIconButton = iconButton.Add<SessionIconButton>().Set("IconImage", Element("IconImage", iconButton.transform, false)).Set("NoneText", noneText);
            var iconHandler = iconPanel.Add<SessionIconHandler>().Set("iconButton", sessionIconButton);

            var spiralPanel = Go("Spiral", canvas);
            var spirals = new List<SpiralChooser.SpiralPrefab>();
            foreach (var name in SpiralNames)
                spirals.Add(new SpiralChooser.SpiralPrefab { name = name, image = Sprite.Create(new Texture2D(1, 1) { name = name }, new Rect(0, 0, 1, 1), Vector2.zero) });
            var spiralPreview = Element("SpiralPreview", spiralPanel.transform);
            spiralPreview.sprite = Sprite.Create(new Texture2D(1, 1) { name = "none" }, new Rect(0, 0, 1, 1), Vector2.zero);
            var chooser = spiralPanel.Add<SpiralChooser>().Set("spiralPreviewImage", spiralPreview);
            chooser.Spirals = spirals.ToArray();

            var fileTransfer = Go("FileTransfer", root.transform, false).Add<FileTransferServer>();
            var server = root.Add<TORRADORServer>();
            server.fileTransferServer = fileTransfer;

            var view = Go("Main", canvas).Add<MainscreenView>();
            view.Set("viewModel", viewModel).Set("TitleInput", Field("Title", view.transform)).Set("DescriptionInput", Field("Description", view.transform))
                .Set("SubliminalsInput", Field("Subliminals", view.transform)).Set("AudioFileText", Label("AudioFile", view.transform))
                .Set("LoopingToggle", UiToggle("Looping", view.transform)).Set("mindSyncOptions", mindSync).Set("textScript", scriptHandler)
                .Set("textSubliminalSettings", textSettings).Set("imageSubliminalSettings", imageSettings).Set("pictureSubliminals", pictures)
                .Set("iconHandler", iconHandler).Set("spiralChooser", chooser).Set("server", server)
                .Set("NetworkStatusText", Label("NetworkStatus", view.transform)).Set("TransmissionStatusText", Label("TransmissionStatus", view.transform));
            iconButton.Add<Button>().onClick.AddListener(view.OnClickChooseIcon);
            iconHandler.Set("clearButton", UiButton("ClearIconButton", iconPanel.transform, view.OnClickClearIcon));
            UiButton("OpenButton", view.transform, view.OnClickOpen);
            UiButton("AudioButton", view.transform, view.OnClickChooseAudio);
            UiButton("NextSpiralButton", spiralPanel.transform, view.OnClickNextSpiral);
            UiButton("PreviousSpiralButton", spiralPanel.transform, view.OnClickPreviousSpiral);
            UiButton("PicturesButton", view.transform, () => picturesPanel.SetActive(true));
            UiButton("SendButton", view.transform, view.OnClickSend);
            UiButton("LeaveButton", view.transform, view.OnClickLeave);
            root.SetActive(true);
        }

        static SubliminalSettingsManager SubliminalSettings(string name, string prefix, Transform canvas)
        {
            var manager = Go(name, canvas).Add<SubliminalSettingsManager>();
            foreach (var (input, field) in new[] { ("StayMin", "StayTimeMinInput"), ("StayMax", "StayTimeMaxInput"), ("ScaleMin", "ScalingMinInput"),
                         ("ScaleMax", "ScalingMaxInput"), ("FadeIn", "FadeInInput"), ("FadeOut", "FadeOutInput"), ("MaxOpacity", "MaxOpacityInput"), ("Interval", "IntervalInput") })
            {
                var f = Field(prefix + input, manager.transform);
                f.onValueChanged.AddListener(_ => manager.ValidateInputs());
                manager.Set(field, f);
            }
            return manager;
        }
    }
}
