/*
 * Tests drive the engine through text commands passed to Run and check how the VR manager reacts.
 * They cover platform and controller detection, hand visibility and which hand the Gazer follows,
 * trigger hysteresis, quitting on Back, gaze-dwell activation, and frame-rate and quality
 * adjustment. Each test starts a scene with Host.Start and sends commands such as headset, hand,
 * axis, look and wait. It then asserts on manager state, scene objects, PlayerPrefs or XR
 * settings.
 */
using Example;
using UnityEngine;
using UnityEngine.XR;
using Xunit;
using Platform = TorradorVrManager.VrPlatform;

namespace Tests
{
    public class VrTests : EngineTest
    {
        /// <summary>
        /// The manager is looked up again on every access, so after a scene restart it returns the
        /// instance in the new scene.
        /// </summary>
        TorradorVrManager Manager => Object.FindObjectOfType<TorradorVrManager>();
        /// <summary>
        /// Only the first child's active flag is read, so a hand counts as shown even if its root
        /// stays active while the visual child is hidden.
        /// </summary>
        static bool Shown(string hand) => Obj(hand).transform.GetChild(0).gameObject.activeSelf;

        /// <summary>
        /// The model, not only the device, decides the result. For example, OpenVR yields VIVE,
        /// OCULUS or MIXED_REALITY depending on the model, and oculus with the same device yields a
        /// Go or a GearVR remote.
        /// </summary>
        [Theory]
        [InlineData("oculus", "Oculus Go", Platform.OCULUS, TorradorVrManager.ControllerType.OCULUS_GO_REMOTE)]
        [InlineData("oculus", "Samsung GearVR", Platform.OCULUS, TorradorVrManager.ControllerType.GEARVR_REMOTE)]
        [InlineData("daydream", "Pixel", Platform.DAYDREAM, TorradorVrManager.ControllerType.DAYDREAM_REMOTE)]
        [InlineData("cardboard", "phone", Platform.CARDBOARD, TorradorVrManager.ControllerType.UNKNOWN)]
        [InlineData("OpenVR", "Vive MV", Platform.VIVE, TorradorVrManager.ControllerType.UNKNOWN)]
        [InlineData("OpenVR", "Oculus Rift S", Platform.OCULUS, TorradorVrManager.ControllerType.OCULUS_GO_REMOTE)]
        [InlineData("OpenVR", "Lenovo Explorer", Platform.MIXED_REALITY, TorradorVrManager.ControllerType.UNKNOWN)]
        [InlineData("none", "", Platform.NONE, TorradorVrManager.ControllerType.UNKNOWN)]
        public void PlatformFromDeviceAndModel(string device, string model, Platform platform, TorradorVrManager.ControllerType controller)
        {
            Host.Start("hub");
            // Before any headset command, no platform is set.
            Assert.Equal(Platform.NONE, Manager.CurrentVrPlatform);
            // The model is quoted so that multi-word names such as "Oculus Rift S" stay a single
            // argument.
            Run($"headset {device} \"{model}\"");
            Assert.Equal(platform, Manager.CurrentVrPlatform);
            Assert.Equal(controller, Manager.GetControllerType());
            // The manager also has to log the detected pair in exactly this form.
            Assert.Contains($"platform: {platform} controller: {controller}", Output.ToString());
        }

        /// <summary>As on a real headset, the device is there during the splash, before the hub starts.</summary>
        void StartWithHeadset(string model)
        {
            Host.Start("splash");
            // Four seconds is long enough for the splash to hand over to the hub.
            Run($"headset oculus \"{model}\"", "wait 4");
            Assert.Equal("hub", Engine.ActiveScene);
        }

        [Fact]
        public void HandsShowWhenMovedFadeWhenStillAndTheLastTriggerReleasedLeads()
        {
            Host.Start("hub");
            Run("hand right 0 1 0", "wait 0.5");
            // With no headset reported, a hand pose does not make the hand visible.
            Assert.False(Shown("RightHand"));
            StartWithHeadset("Oculus Rift");
            Run("hand right 0.3 1 0", "hand left -0.3 1 0");
            Assert.True(Shown("RightHand") && Shown("LeftHand"));
            // The Gazer starts parented to the right hand.
            Assert.Equal("RightHand", Obj("Gazer").transform.parent.gameObject.name);
            // Pressing the left trigger fully and then easing it to 0.2 counts as a release, and
            // the last hand whose trigger was released takes the Gazer.
            Run("axis Oculus_TriggerLeft 1", "axis Oculus_TriggerLeft 0.2", "wait 0.1");
            Assert.Equal("LeftHand", Obj("Gazer").transform.parent.gameObject.name);
            // Once tracking is lost, the left hand hides and the Gazer falls back to the right
            // hand.
            Run("hand left lost", "wait 0.1");
            Assert.False(Shown("LeftHand"));
            Assert.Equal("RightHand", Obj("Gazer").transform.parent.gameObject.name);
            Run("hand left -0.3 1 0");
            Assert.True(Shown("LeftHand"));
            // After 4.5 s, the left hand has stayed still and fades, while the right hand has just
            // moved and stays shown.
            Run("wait 4.5", "hand right 0 1.5 0", "wait 1");
            Assert.False(Shown("LeftHand"));
            Assert.True(Shown("RightHand"));
            Assert.Equal("RightHand", Obj("Gazer").transform.parent.gameObject.name);
            // After entering the embedded session and returning to the hub, the right hand still
            // shows once it moves.
            Run("click \"Embedded session\"", "click PlayButton", "wait 1", "magnet", "wait 1", "hand right 0.3 1.5 0");
            Assert.Equal("hub", Engine.ActiveScene);
            Assert.True(Shown("RightHand"));
        }

        [Fact]
        public void TheReleasedTriggerPressesTheGazedButton()
        {
            StartWithHeadset("Oculus Quest");
            Run("look LaidbackButton", "axis Oculus_TriggerRight 1", "axis Oculus_TriggerRight 0", "wait 0.1");
            // Releasing the trigger while looking at LaidbackButton stores -25 as PositionAngle.
            Assert.Equal(-25, PlayerPrefs.GetInt("PositionAngle", 0));
        }

        /// <summary>
        /// Inputs are ORed every frame, so an input that lasts a single frame stays latched until
        /// the test clears it.
        /// </summary>
        class InputProbe : MonoBehaviour
        {
            public TorradorVrManager Manager;
            public bool Fire, Back;
            void Update()
            {
                Fire |= Manager.GetInput(TorradorVrManager.UnifiedInput.FIRE);
                Back |= Manager.GetInput(TorradorVrManager.UnifiedInput.BACK);
            }
        }

        [Fact]
        public void TriggerHysteresisAndButtons()
        {
            Host.Start("hub");
            Run("headset OpenVR \"Vive\"");
            var probe = new GameObject("probe").AddComponent<InputProbe>();
            probe.Manager = Manager;
            // Dropping from 0.95 to 0.3 or 0.5 does not count as a release, so FIRE stays false.
            foreach (var axis in new[] { 0.95f, 0.3f, 0.95f, 0.5f }) Run($"axis Oculus_TriggerRight {axis}");
            Assert.False(probe.Fire);
            // A value of 0.24 is low enough to release, so FIRE fires.
            Run("axis Oculus_TriggerRight 0.24");
            Assert.True(probe.Fire);
            probe.Fire = false;
            // After a release, 0.8 does not count as a new press, so falling to 0.1 gives no FIRE.
            // The press level therefore lies between 0.8 and 0.95.
            Run("axis Oculus_TriggerRight 0.8", "axis Oculus_TriggerRight 0.1");
            Assert.False(probe.Fire);
            // The Fire1 button and the Escape key feed FIRE and BACK directly, without hysteresis.
            Run("button Fire1");
            Assert.True(probe.Fire);
            Assert.False(probe.Back);
            Run("key Escape");
            Assert.True(probe.Back);
        }

        [Theory]
        [InlineData("daydream", true)]
        [InlineData("oculus", false)]
        public void BackQuitsOnDaydreamAndCardboard(string device, bool quits)
        {
            Host.Start("sessionmaker");
            // The sessionmaker scene gets its own manager, with the two hand representations set
            // by name.
            new GameObject("vr").AddComponent<TorradorVrManager>()
                .Set("LeftRemote", new GameObject("l").AddComponent<VrHandRepresentation>())
                .Set("RightRemote", new GameObject("r").AddComponent<VrHandRepresentation>());
            Run($"headset {device} x", "key Escape");
            // Escape quits on daydream but not on oculus.
            Assert.Equal(quits, Host.Quit);
        }

        [Fact]
        public void GazeDwellFireAndMouse()
        {
            Host.Start("hub");
            Run("headset oculus \"Oculus Rift\"", "look LibraryButton", "wait 3");
            int libraryLoads = 0;
            Obj("LibraryButton").GetComponent<VrUGuiButton>().OnActivate.AddListener(() => libraryLoads++);
            // Gaze dwell alone does not activate buttons until gaze buttons are toggled on.
            Run("look LibraryButton", "wait 3");
            Assert.Equal(0, libraryLoads);
            Run("button Fire1");
            Assert.Equal(1, libraryLoads);
            // After GazeButtonsToggle, 1.5 s of dwell is not enough, but 2.5 s in total is.
            Run("look GazeButtonsToggle", "button Fire1", "look LibraryButton", "wait 1.5");
            Assert.Equal(1, libraryLoads);
            Run("wait 1");
            Assert.Equal(2, libraryLoads);
            var gazer = Find<Staredown>("Gazer");
            // While the Gazer is inactive, neither dwell nor Fire1 activates the button.
            gazer.SetActive(false);
            Run("look UprightButton", "look LibraryButton", "wait 2.5", "button Fire1");
            Assert.Equal(2, libraryLoads);
            gazer.SetActive(true);
            // Looking away and back restarts the dwell timer.
            Run("look UprightButton", "look LibraryButton", "wait 2.5");
            Assert.Equal(3, libraryLoads);
            // A mouse click activates the button immediately.
            Run("look UprightButton", "mouse LibraryButton");
            Assert.Equal(4, libraryLoads);
            Run("mouse ImportButton");
            // A mouse click on ImportButton does not open the ImportPanel.
            Assert.False(Obj("Canvas").transform.Find("ImportPanel").gameObject.activeSelf);
        }

        [Fact]
        public void FrameRateTargetAndQualityAdjustment()
        {
            XRDevice.isPresent = true;
            XRDevice.refreshRate = 72;
            Host.Start("hub");
            // The target frame rate follows the reported refresh rate of 72.
            Assert.Equal(72, Application.targetFrameRate);
            for (int i = 0; i < 100; i++) Engine.Frame(1 / 50f);
            // Sustained 50 fps below the 72 target lowers the eye texture scale to 0.75. Another
            // 100 frames multiply it by 0.75 again, giving 0.5625.
            Assert.Equal(0.75f, XRSettings.eyeTextureResolutionScale, 3);
            for (int i = 0; i < 100; i++) Engine.Frame(1 / 50f);
            Assert.Equal(0.5625f, XRSettings.eyeTextureResolutionScale, 3);
            for (int i = 0; i < 400; i++) Engine.Frame(1 / 72f);
            // After frames at the target rate, resetQuality restores the full scale of 1.
            Manager.resetQuality();
            Assert.Equal(1f, XRSettings.eyeTextureResolutionScale);
            Engine.Reset();
            Scenes();
            // After Engine.Reset and a fresh start, the target frame rate is 30.
            Assert.Equal(30, Application.targetFrameRate);
        }

        void Scenes()
        {
            // Scenes are registered again before starting the hub.
            Example.Scenes.Register();
            Host.Start("hub");
        }
    }
}
