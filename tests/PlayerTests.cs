/*
 * Plays sessions in the player scene by driving the hub through host commands. It checks start
 * timing, looping, which length a session runs for, rewriting of old cores, the ways back to the
 * hub and spiral switching. Play is the shared entry: it ends about one second after the play
 * click, with the player scene active. The waits below count on roughly four seconds passing
 * before a session's own length starts.
 */
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class PlayerTests : EngineTest
    {
        void Play(string title)
        {
            Host.Start("hub");
            // The title is quoted so that names with spaces, like Embedded session, reach click as
            // one argument.
            Run("wait 0.5", "click \"" + title + "\"", "click PlayButton", "wait 1");
            Assert.Equal("player", Engine.ActiveScene);
        }

        static bool Playing => Object.FindObjectOfType<SessionManager>().AudioFile.isPlaying;

        [Fact]
        public void PlayRunsForTheAudioLengthAfterSecondsToStartThenReturnsToTheHub()
        {
            var session = Files.Session("Waves", audio: "waves.wav");
            session.HypnoticEffect = "Vortex";
            Files.Write("Waves", session, new SessionAddendumV1());
            Files.Wav(Path.Combine(Files.Sessions, "Waves", "waves.wav"), 3, 440);
            Play("Waves");
            Assert.True(Obj("Vortex").activeSelf);
            Assert.Throws<System.ArgumentException>(() => Obj("Classic"));
            // Counting Play's one second, the audio is silent five seconds after the click and
            // playing by six.
            Run("wait 4");
            Assert.False(Playing);
            Run("wait 1");
            Assert.True(Playing);
            Assert.Equal(3f, Object.FindObjectOfType<SessionManager>().AudioFile.clip.length, 2);
            // The scene is still player eight seconds after the click and back in the hub by ten,
            // so the 3 s clip ends in between.
            Run("wait 2");
            Assert.Equal("player", Engine.ActiveScene);
            Run("wait 2");
            Assert.Equal("hub", Engine.ActiveScene);
        }

        [Fact]
        public void LoopingSessionsStartAgain()
        {
            Files.Write("Loop", Files.Session("Loop", customLength: 2), new SessionAddendumV1());
            Files.Write("Once", Files.Session("Once", customLength: 2), new SessionAddendumV1());
            Host.Start("hub");
            // Once lasts 2 s, so still being in the player after 15 s shows that the override loop
            // toggle took effect.
            Run("wait 0.5", "click Once", "click Toggle_Override", "click Toggle_Loop", "click PlayButton", "wait 15");
            Assert.Equal("player", Engine.ActiveScene);
            // With the override cleared, only the Loop core's own IsLooping flag can keep the next
            // run going. The player is entered directly through TransitionTo and
            // initFromSessionFile, without the hub.
            Object.FindObjectOfType<GeneralManager>().overrideIsSet = false;
            var looping = Files.Session("Loop", customLength: 2);
            looping.IsLooping = true;
            Files.Write("Loop", looping, new SessionAddendumV1());
            TorradorSceneManager.GetInstance().TransitionTo("player", () => Object.FindObjectOfType<SessionManager>().initFromSessionFile("Loop.mmmcore"));
            Run("wait 15");
            Assert.Equal("player", Engine.ActiveScene);
        }

        [Fact]
        public void SessionLengthIsAudioElseScriptElseCustomLengthElse600()
        {
            Files.Write("Script", Files.Session("Script", "0 | 2 | a\n3 | 4 | b", 30), new SessionAddendumV1());
            // CustomLength without beats or strobe
            Files.Write("Custom", Files.Session("Custom", customLength: 9), new SessionAddendumV1());
            // a core without its addendum
            Files.Write("Bare", Files.Session("Bare"));
            // Script ends at 7 s (its last line, 3 | 4, ends at 3 + 4) even though its custom
            // length is 30. Custom uses 9, and Bare, which lacks an addendum, falls back to 600.
            foreach (var (title, seconds) in new[] { ("Script", 7f), ("Custom", 9f), ("Bare", 600f) })
            {
                Play(title);
                // This checks half a second before the expected end, which includes the four
                // seconds before the length starts; for Script the wait is 10.5.
                Run($"wait {4 + seconds - 0.5f}");
                Assert.Equal("player", Engine.ActiveScene);
                Run("wait 2");
                Assert.Equal("hub", Engine.ActiveScene);
            }
        }

        [Fact]
        public void AnOldCoreIsWrittenBackWithItsMeasuredLengths()
        {
            var old = Files.Session("Old", "0 | 1.5 | old");
            // Playing this version 0 core without mind-sync settings must rewrite it as version 1
            // and add an addendum holding the measured script length of 1.5.
            old.formatVersion = 0;
            old.mindSyncSettings = null;
            Files.Write("Old", old);
            Play("Old");
            Run("wait 5");
            var (core, addendum) = Files.Read("Old");
            Assert.Equal(1, core.formatVersion);
            Assert.Equal(1.5f, addendum.textscriptLength);
            Run("wait 3", "click LibraryButton", "wait 0.5", "click Old");
            Assert.Equal("1 second", Find<TMPro.TextMeshProUGUI>("Length").text);
        }

        [Fact]
        public void EscapeLeaveAndAnyInputGoBackToTheHub()
        {
            Files.Write("S", Files.Session("S", customLength: 100), new SessionAddendumV1());
            Play("S");
            Run("key Escape", "wait 1.5");
            Assert.Equal("hub", Engine.ActiveScene);
            // no magnet handler of the left scene stays behind
            var magnet = (System.Delegate)typeof(CardboardMagnetSensor).GetField("OnCardboardTrigger", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Assert.All(magnet?.GetInvocationList() ?? new System.Delegate[0], handler => Assert.True((Object)handler.Target));
            Run("wait 0.5", "click S", "click PlayButton", "wait 1", "click LeaveButton", "wait 1.5");
            Assert.Equal("hub", Engine.ActiveScene);
            Run("wait 0.5", "click \"Embedded session\"", "click PlayButton", "wait 1");
            Assert.Equal("embedded", Engine.ActiveScene);
            // Split yields one more piece than there are matches, so the difference between two
            // calls counts hub loads.
            int HubLoads() => Output.ToString().Split("scene: hub").Length;
            var loads = HubLoads();
            Run("key Escape", "wait 1");
            Assert.Equal("hub", Engine.ActiveScene);
            Assert.Equal(loads + 1, HubLoads());
            Run("wait 0.5", "click \"Embedded session\"", "click PlayButton", "wait 1", "magnet");
            Assert.Equal("hub", Engine.ActiveScene);
            // the left sessions no longer listen to the magnet
            Run("wait 0.5", "click S", "click PlayButton", "wait 1", "magnet", "wait 1");
            Assert.Equal("player", Engine.ActiveScene);
        }

        [Fact]
        public void SpiralsSwitchBehindTheFaderAndWrap()
        {
            Files.Write("S", Files.Session("S", customLength: 100), new SessionAddendumV1());
            Play("S");
            Assert.True(Obj("Classic").activeSelf);
            Run("click PreviousSpiralButton", "click PreviousSpiralButton", "wait 0.5");
            Assert.True(Obj("Vortex").activeSelf);
            Run("click NextSpiralButton", "wait 0.5");
            Assert.True(Obj("Classic").activeSelf);
            Run("click NextSpiralButton", "wait 0.5", "click NextSpiralButton", "wait 0.5");
            Assert.True(Obj("Vortex").activeSelf);
        }
    }
}
