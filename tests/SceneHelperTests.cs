/*
 * Checks small scene helpers: the bobbing water, the eye cameras, the sleep timeout, tunnel and
 * spiral motion, objects filtered by platform, and the test-sound keys. Each test sets up through
 * the host and asserts positions, components or logged output after fixed waits.
 */
using System.Collections.Generic;
using Example;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class SceneHelperTests : EngineTest
    {
        [Fact]
        public void RotatorsWaterEyeCamerasAndSleep()
        {
            // This non-default timeout is what ResetSleepTimeout is expected to restore after the
            // player sets NeverSleep.
            Screen.sleepTimeout = 120;
            Files.Write("S", Files.Session("S", customLength: 100), new SessionAddendumV1());
            Host.Start("hub");
            var water = Obj("Water").transform;
            // low starts above the expected range and high below it, so both end at sampled
            // values; 90 steps of 0.05 cover 4.5 s.
            float low = 0, high = -2;
            for (int i = 0; i < 90; i++) { Run("wait 0.05"); low = Mathf.Min(low, water.localPosition.y); high = Mathf.Max(high, water.localPosition.y); }
            Assert.Equal(-1.25f, low, 2);
            Assert.Equal(-0.75f, high, 2);
            Run("click S", "click PlayButton", "wait 1", "click NextSpiralButton", "wait 0.5");
            Assert.Equal(StereoTargetEyeMask.Left, Find<Camera>("LeftEyeCamera").stereoTargetEye);
            Assert.Equal(StereoTargetEyeMask.Right, Find<Camera>("RightEyeCamera").stereoTargetEye);
            Assert.Equal(SleepTimeout.NeverSleep, Screen.sleepTimeout);
            Object.FindObjectOfType<SleepManager>().ResetSleepTimeout();
            Assert.Equal(120, Screen.sleepTimeout);
            var material = Find<Renderer>("Tunnel").material;
            // Offsets just under 1 must wrap back near 0 after 0.1 s rather than grow past 1.
            material.mainTextureOffset = new Vector2(0.999f, 0.99f);
            Run("wait 0.1");
            Assert.InRange(material.mainTextureOffset.x, 0f, 0.02f);
            Assert.InRange(material.mainTextureOffset.y, 0f, 0.1f);
            Run("click PreviousSpiralButton", "wait 0.5");
            var classic = Obj("Classic").transform;
            var before = classic.localEulerAngles.z;
            Run("wait 1");
            // Mathf.Repeat folds the angle change into 0..360, so a turn across 360 still reads as
            // 90 degrees in one second.
            Assert.Equal(90, Mathf.Repeat(classic.localEulerAngles.z - before, 360), 0);
        }

        [Theory]
        [InlineData(true, RuntimePlatform.Android, true)]
        [InlineData(true, RuntimePlatform.LinuxPlayer, false)]
        public void PlatformDependentObjects(bool activeOnMaskInclusion, RuntimePlatform platform, bool active)
        {
            // The platform is put back to LinuxPlayer in finally, even when an assertion fails.
            Application.platform = platform;
            try
            {
                var go = new GameObject("filtered");
                go.AddComponent<PlatformDependendGameObject>().Set("activeOnMaskInclusion", activeOnMaskInclusion)
                    .Set("platformFilterMask", new List<RuntimePlatform> { RuntimePlatform.Android });
                // One 1/30 s frame lets the component act before activeSelf is read.
                Engine.Frame(1 / 30f);
                Assert.Equal(active, go.activeSelf);
            }
            finally { Application.platform = RuntimePlatform.LinuxPlayer; }
        }

        [Fact]
        public void KeysOneAndTwoPlayTheTestSounds()
        {
            Host.Start("hub");
            Run("key Alpha1", "key Alpha2", "show");
            Assert.Contains("SoundFX test1: playing clip test1 at (1.00, 2.00, 3.00)", Output.ToString());
            Assert.Contains("SoundFX test2: playing clip test2 at (5.00, 0.00, 0.00)", Output.ToString());
        }
    }
}
