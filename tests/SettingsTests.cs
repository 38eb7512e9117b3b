/*
 * Checks the hub's preference toggles, the seat tilt buttons and spiral realignment. Toggles and
 * Keys pair by index, so the toggle at position i must store the PlayerPrefs key at position i.
 * Preferences are kept across an Engine.Reset, which acts as an app restart. The realign test
 * plays a session and moves the main camera by hand.
 */
using UnityEngine;
using UnityEngine.XR;
using Xunit;

namespace Tests
{
    public class SettingsTests : EngineTest
    {
        static bool IsOn(string toggle) => Find<VrUGuiToggle>(toggle).IsOn;
        static readonly string[] Toggles = { "GazeButtonsToggle", "BrainSyncVfxToggle", "BrainSyncSfxToggle", "StartWithWarningToggle", "LockSpiralToggle" };
        static readonly string[] Keys = { "GazeButtons", "BrainSyncVfx", "BrainSyncSfx", "StartWithWarning", "LockSpiralToHead" };

        [Fact]
        public void TogglesStoreTheirPreferenceAndKeepItAcrossARestart()
        {
            Host.Start("hub");
            // These are the defaults with no stored preferences.
            Assert.Equal(new[] { false, true, true, true, false }, System.Array.ConvertAll(Toggles, IsOn));
            for (int i = 0; i < Toggles.Length; i++)
            {
                var was = IsOn(Toggles[i]);
                Run("click " + Toggles[i]);
                // A click stores 1 for on and 0 for off. The -1 default makes a missing key fail
                // the check.
                Assert.Equal(was ? 0 : 1, PlayerPrefs.GetInt(Keys[i], -1));
                Assert.Equal(!was, IsOn(Toggles[i]));
            }
            Engine.Reset();
            // As in the base constructor, the scenes are registered again after the reset, before
            // the hub starts.
            Example.Scenes.Register();
            Host.Start("hub");
            // After the restart each toggle shows the flipped value it stored.
            Assert.Equal(new[] { true, false, false, false, true }, System.Array.ConvertAll(Toggles, IsOn));
        }

        [Fact]
        public void AnyPositiveStoredValueIsOnAndDaydreamHidesTheLockRow()
        {
            PlayerPrefs.SetInt("BrainSyncVfx", 7);
            // Any positive value counts as on, and -1 as off.
            PlayerPrefs.SetInt("GazeButtons", -1);
            XRSettings.enabled = true;
            // With a daydream device loaded, the lock row is not created at all.
            XRSettings.loadedDeviceName = "daydream";
            Host.Start("hub");
            Assert.True(IsOn("BrainSyncVfxToggle"));
            Assert.False(IsOn("GazeButtonsToggle"));
            Assert.Throws<System.ArgumentException>(() => Obj("LockSpiralRow"));
        }

        [Fact]
        public void SeatPresetsAndStepsWithinTheirLimits()
        {
            Host.Start("hub");
            var rig = Obj("CameraRig").transform;
            // Maps the rig's Euler x from [0, 360) into [-180, 180); for example 285 becomes
            // Repeat(465, 360) − 180 = -75.
            float Tilt() => Mathf.Repeat(rig.localEulerAngles.x + 180, 360) - 180;
            Run("click BedButton");
            Assert.Equal(-75, Tilt(), 2);
            // Three Down presses from the bed tilt of -75 end at -85, which is also stored.
            Run("click DownButton", "click DownButton", "click DownButton");
            Assert.Equal(-85, PlayerPrefs.GetInt("PositionAngle"));
            Assert.Equal(-85, Tilt(), 2);
            // Up leans the seat more upright
            Run("click LaidbackButton", "click UpButton");
            Assert.Equal(-20, Tilt(), 2);
            // Three Up presses from upright end at 10.
            Run("click UprightButton", "click UpButton", "click UpButton", "click UpButton");
            Assert.Equal(10, PlayerPrefs.GetInt("PositionAngle"));
            Assert.Equal(10, Tilt(), 2);
        }

        [Fact]
        public void RealignTurnsTheSpiralsToTheHeadAndLockFollowsIt()
        {
            Files.Write("S", Files.Session("S", customLength: 100), new SessionAddendumV1());
            Host.Start("hub");
            Run("wait 0.5", "click S", "click PlayButton", "wait 1");
            var head = Camera.main.transform;
            var spirals = Obj("Spirals").transform;
            head.rotation = Quaternion.Euler(0, 40, 0);
            Run("wait 0.5");
            // Turning the head alone leaves the spirals facing 0 until Space realigns them to the
            // head's yaw.
            Assert.Equal(0, spirals.eulerAngles.y, 2);
            Run("key Space");
            Assert.Equal(40, spirals.eulerAngles.y, 2);
            head.rotation = Quaternion.Euler(0, 70, 0);
            Run("magnet");
            // The magnet input moves the Classic spiral to 5 units in front of the head.
            Assert.Equal(0, Vector3.Distance(head.position + 5 * head.forward, Obj("Classic").transform.position), 3);
            // With the lock preference on, the spirals follow the head every frame: yaw -30 reads
            // 330, and pitch 10 is copied as well.
            PlayerPrefs.SetInt("LockSpiralToHead", 1);
            Run("key Escape", "wait 2", "click S", "click PlayButton", "wait 1");
            Camera.main.transform.rotation = Quaternion.Euler(10, -30, 0);
            Run("wait 0.1");
            Assert.Equal(330, Obj("Spirals").transform.eulerAngles.y, 2);
            Assert.Equal(10, Obj("Spirals").transform.eulerAngles.x, 2);
        }
    }
}
