/*
 * Plays whole sessions from the hub and checks what they show and sound like: script text timing,
 * a script that fails to parse, text and picture subliminals, the mind-sync tones, strobe and beat
 * curve, and the embedded session. Most tests build a session with Files, hand it to Play, then
 * advance time with "wait" commands and read UI objects by name. The audio tests send output to a
 * WAV file through Recorded, decode its 16-bit samples, and measure each channel with a Goertzel
 * filter (Strength) or by counting zero crossings (Pitch). PlayerPrefs and AudioSource.OutputPath
 * are shared across a test, and Recorded resets the output path in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class SessionContentTests : EngineTest
    {
        /// <summary>
        /// The file is always written as S while the click uses session.Name, so callers pass
        /// sessions named S. Every timing below counts from the end of the final one-second wait.
        /// </summary>
        void Play(Session session)
        {
            Files.Write("S", session, new SessionAddendumV1());
            Host.Start("hub");
            Run("wait 0.5", $"click \"{session.Name}\"", "click PlayButton", "wait 1");
        }

        static string Text(string name) => Find<TextMeshProUGUI>(name).text;

        [Fact]
        public void ScriptLinesAppearAtTheirStartForTheirStay()
        {
            // Each line is "start | stay | text", and a blank line between entries is allowed.
            // Cumulative waits after Play are 4.6, 6.1, 8.1 and 9.6 s, against windows of 1–3 s
            // for first and 4.5–5.5 s for second. The expected blank, first, blank, second order
            // therefore only holds if the script clock starts a few seconds after Play returns.
            Play(Files.Session("S", "1 | 2 | first\n\n4.5 | 1 | second"));
            Run("wait 4.6");
            Assert.Equal("", Text("ScriptText"));
            Run("wait 1.5");
            Assert.Equal("first", Text("ScriptText"));
            Run("wait 2");
            Assert.Equal("", Text("ScriptText"));
            Run("wait 1.5");
            Assert.Equal("second", Text("ScriptText"));
        }

        [Fact]
        public void ASessionWhoseScriptDoesNotParseRunsWithoutIt()
        {
            // The second line starts at 3 while the first still stays until 5, which the parser
            // rejects as an overlap. The session keeps its custom length of 4.
            var session = Files.Session("S", "0 | 5 | a\n3 | 1 | overlaps", 4);
            session.mindSyncSettings.UseSlowStrobe = true;
            Play(session);
            Run("wait 6");
            Assert.Equal("", Text("ScriptText"));
            // After 10 s in total the session has ended on its own length and control is back in
            // the hub, even though the script was dropped.
            Run("wait 4");
            Assert.Equal("hub", Engine.ActiveScene);
        }

        /// <summary>
        /// A length of -1 marks a script that InitWithTextScript must reject. For accepted scripts
        /// the length is the last start plus its stay: 1 + 1 = 2, and 2 + 0.5 = 2.5, with CRLF
        /// endings, blank lines and leading spaces in the text allowed. The rejected rows are a
        /// comma decimal, an overlap, text that is only spaces, and a fourth field.
        /// </summary>
        [Theory]
        [InlineData("0 | 1 | a\n1 | 1 | b", 2f)]
        [InlineData("0 | 1.5 | a\r\n\r\n2 | 0.5 |  b", 2.5f)]
        [InlineData("0 | 1,5 | a", -1f)]
        [InlineData("0 | 2 | a\n1 | 1 | b", -1f)]
        [InlineData("0 | 1 |  ", -1f)]
        [InlineData("0 | 1 | a | b", -1f)]
        public void ScriptParserRules(string script, float length)
        {
            var presenter = new GameObject("p").AddComponent<HypnoScriptPresenter>();
            Assert.Equal(length >= 0, presenter.InitWithTextScript(script));
            // Length is compared only for accepted scripts, within three decimal places.
            if (length >= 0) Assert.Equal(length, presenter.getLength(), 3);
        }

        [Fact]
        public void TextAndPictureSubliminalsAppearAndFadeWithTheSessionSettings()
        {
            var session = Files.Session("S", customLength: 100);
            session.mindSyncSettings.UseSlowStrobe = true;
            // The blank line and the trailing newline produce no entries, so the second subliminal
            // shown is "two".
            session.textSubliminals = new Session.TextSubliminals { Subliminals = "one\n\ntwo\n" };
            session.TextSubliminalsSettings = new Session.SubliminalSettings
                { StayMin = 0.5f, StayMax = 0.5f, ScaleMin = 2, ScaleMax = 3, FadeInTime = 0.2f, FadeOutTime = 0.2f, MaxOpacity = 0.6f, Interval = 2 };
            // Pictures share the text settings, so both are at MaxOpacity at the same moment.
            session.ImageSubliminalsSettings = session.TextSubliminalsSettings;
            Files.Png(Path.Combine(Files.Sessions, "S", "sublimpics", "wide.png"), 40, 20);
            Play(session);
            var text = Find<TextMeshProUGUI>("SubliminalText");
            Run("wait 1.95");
            Assert.Equal("one", text.text);
            Assert.Equal(0.6f, text.color.a, 2);
            Assert.InRange(text.transform.localScale.x, 2, 3);
            var picture = UnityEngine.Object.FindObjectOfType<PictureSubliminal>();
            Assert.Equal(0.6f, picture.GetComponent<Renderer>().material.color.a, 2);
            // wide.png is 40×20, so the picture keeps its aspect ratio of height over width, 0.5.
            Assert.Equal(0.5f, picture.transform.localScale.y / picture.transform.localScale.x, 3);
            Run("wait 0.7");
            Assert.Equal(0f, text.color.a, 2);
            Run("wait 2");
            Assert.Equal("two", text.text);
        }

        /// <summary>
        /// Goertzel filter over one interleaved stereo channel: starting at channel and stepping by
        /// 2 visits only that channel's samples. The resulting magnitude at frequency is divided by
        /// the frame count, samples.Length / 2, so windows of equal length compare directly.
        /// </summary>
        static float Strength(float[] samples, int channel, double frequency)
        {
            double k = 2 * Math.Cos(2 * Math.PI * frequency / AudioSource.OutputRate), s1 = 0, s2 = 0;
            for (int i = channel; i < samples.Length; i += 2) { var s0 = samples[i] + k * s1 - s2; s2 = s1; s1 = s0; }
            return (float)Math.Sqrt(s1 * s1 + s2 * s2 - k * s1 * s2) / (samples.Length / 2);
        }

        /// <summary>
        /// The session lasts 30 s: the beat starts at wake, falls to a trance of 4 over 8 s, and
        /// rises again over the last 4 s. The strobe is on only when asked for.
        /// </summary>
        static Session MindSync(bool strobe, float baseFrequency = 200, float wake = 20)
        {
            var session = Files.Session("S", customLength: 30);
            var m = session.mindSyncSettings;
            m.UseBinauralBeats = true; m.UseSlowStrobe = strobe;
            m.BinauralBaseFrequency = baseFrequency; m.WakeFrequency = wake; m.TranceFrequency = 4; m.BringDownTime = 8; m.WakeUpTime = 4;
            return session;
        }

        /// <summary>Plays the session for 15 s and reads back what was written to UNITY_AUDIO_OUT, from the first sound on.</summary>
        float[] Recorded(Session session)
        {
            var wav = Path.Combine(Data, "out.wav");
            AudioSource.OutputPath = wav;
            try
            {
                Play(session);
                Run("wait 15");
                AudioSource.WriteOutput();
            }
            finally { AudioSource.OutputPath = null; }
            var bytes = File.ReadAllBytes(wav);
            // Skips the 44-byte canonical WAV header and reads interleaved 16-bit samples, scaled
            // by 32768 into [-1, 1).
            var samples = Enumerable.Range(0, (bytes.Length - 44) / 2).Select(i => BitConverter.ToInt16(bytes, 44 + 2 * i) / 32768f).ToArray();
            // The index of the first audible sample is rounded down to an even number so the left
            // channel stays on even indices; a first sound at index 7 skips 6. With silence
            // throughout, FindIndex returns -1, and -1 / 2 * 2 is 0, so nothing is skipped.
            return samples.Skip(Array.FindIndex(samples, v => Math.Abs(v) > 1e-3) / 2 * 2).ToArray();
        }

        [Fact]
        public void MindSyncWritesTheTwoTonesAndMovesTheBeatFromWakeToTrance()
        {
            var samples = Recorded(MindSync(false));
            // Skipping from × 48000 × 2 samples starts at second from. Take(48000) then keeps
            // 24000 stereo frames, half a second at 48000 frames per second.
            float[] Window(float from) => samples.Skip((int)(from * 48000) * 2).Take(48000).ToArray();
            var early = Window(0);
            // Each channel must carry its expected tone at least five times more strongly than the
            // tone it would have at trance. Here that is 198 on the left and 202 on the right,
            // which is 200 ∓ 4/2.
            Assert.True(Strength(early, 0, 190.4) > 5 * Strength(early, 0, 198), "left is base - beat/2");
            Assert.True(Strength(early, 1, 209.6) > 5 * Strength(early, 1, 202), "right is base + beat/2");
            var trance = Window(9);
            // By 9 s the 8 s bring-down is over, so the trance pair now dominates.
            Assert.True(Strength(trance, 0, 198) > 5 * Strength(trance, 0, 190.4));
            Assert.True(Strength(trance, 1, 202) > 5 * Strength(trance, 1, 209.6));
            Assert.False(Find<CanvasGroup>("Strobe").alpha > 0);
        }

        /// <summary>A channel's frequency from its rising zero crossings, interpolated between samples.</summary>
        static double Pitch(float[] samples, int channel)
        {
            double firstCrossing = -1, lastCrossing = 0;
            int crossings = 0;
            for (int i = channel + 2; i < samples.Length; i += 2)
                if (samples[i - 2] < 0 && samples[i] >= 0)
                {
                    // For channel 1, i is odd and i / 2 still truncates to the frame index. The
                    // crossing is placed by linear interpolation: with previous -0.1 and current
                    // 0.3, it lies 0.3 / 0.4 = 0.75 frames before that frame.
                    lastCrossing = i / 2 - samples[i] / (double)(samples[i] - samples[i - 2]);
                    if (crossings++ == 0) firstCrossing = lastCrossing;
                }
            // Counts crossings − 1 whole periods between the first and last crossing, turns that
            // into periods per frame, and multiplies by the output rate.
            return (crossings - 1) / (lastCrossing - firstCrossing) * AudioSource.OutputRate;
        }

        [Fact]
        public void TheTwoTonesPlayTheirExactPitch()
        {
            // With wake equal to trance at 4, the beat stays at 4 the whole time, so the channels
            // sit at 300 ∓ 2. Only the first 4 s of stereo frames are measured.
            var samples = Recorded(MindSync(false, 300, 4)).Take(4 * 48000 * 2).ToArray();
            Assert.Equal(298, Pitch(samples, 0), 0.3);
            Assert.Equal(302, Pitch(samples, 1), 0.3);
        }

        [Fact]
        public void PreferencesSwitchTonesAndStrobe()
        {
            PlayerPrefs.SetInt("BrainSyncSfx", 0);
            Play(MindSync(true));
            Run("wait 5");
            var mindSync = Obj("MindSync");
            Assert.False(mindSync.GetComponent<AudioSource>().isPlaying);
            var strobe = Find<CanvasGroup>("Strobe");
            // Ten readings 0.05 s apart must show exactly two distinct strobe alphas, so the
            // strobe keeps flashing while the tones are muted.
            var seen = Enumerable.Range(0, 10).Select(_ => { Run("wait 0.05"); return strobe.alpha; }).Distinct().Count();
            Assert.Equal(2, seen);
            PlayerPrefs.SetInt("BrainSyncSfx", 1);
            PlayerPrefs.SetInt("BrainSyncVfx", 0);
            // Escape leaves the session and the wait returns to the hub, so the replay reads the
            // changed preferences.
            Run("key Escape", "wait 2", "click S", "click PlayButton", "wait 6");
            Assert.True(Obj("MindSync").GetComponent<AudioSource>().isPlaying);
            Assert.Equal(0, Find<CanvasGroup>("Strobe").alpha);
        }

        [Fact]
        public void BeatFrequencyTurningPoints()
        {
            var sync = new GameObject("m").AddComponent<BrainSyncDown>();
            var s = MindSync(false).mindSyncSettings;
            // In trance the beat oscillates ±1 around 4 with a 4 s period.
            s.ShouldOscillateInTrance = true; s.OscillationFrequencyRange = 1; s.OscillationTime = 4;
            sync.InitFromFileSettings(s);
            sync.SetSessionTime(30);
            // Expected trace: the beat falls linearly from 20 to 4 over 8 s, so 12 at 4 s. It
            // peaks at 5 at 9 s, dips to 3 at 11 s and is back at 4 at 26 s, where the 4 s wake-up
            // toward 20 at 30 s begins.
            Assert.Equal(20, sync.GetBeatFrequency(0), 3);
            Assert.Equal(12, sync.GetBeatFrequency(4), 3);
            Assert.Equal(4, sync.GetBeatFrequency(8), 3);
            Assert.Equal(5, sync.GetBeatFrequency(9), 3);
            Assert.Equal(3, sync.GetBeatFrequency(11), 3);
            Assert.Equal(4, sync.GetBeatFrequency(26), 3);
            Assert.Equal(20, sync.GetBeatFrequency(30), 3);
            // With a session time of -1 there is no wake-up, so 30 s still yields the trance
            // value.
            sync.SetSessionTime(-1);
            Assert.Equal(4, sync.GetBeatFrequency(30), 3);
        }

        [Fact]
        public void TheEmbeddedSessionRunsItsScriptForItsLengthAndReturns()
        {
            Host.Start("hub");
            Run("wait 0.5", "click \"Embedded session\"", "click PlayButton", "wait 1");
            Assert.Equal("embedded", Engine.ActiveScene);
            // Six seconds after the click the embedded script shows its first text, and the
            // picture subliminal uses the placeholder texture.
            Run("wait 5");
            Assert.Equal("Welcome", Text("ScriptText"));
            Assert.Equal("placeholder", UnityEngine.Object.FindObjectOfType<PictureSubliminal>().GetComponent<Renderer>().material.mainTexture.name);
            // The session is still running 24 s after the click and back in the hub 2 s later.
            Run("wait 18");
            Assert.Equal("embedded", Engine.ActiveScene);
            Run("wait 2");
            Assert.Equal("hub", Engine.ActiveScene);
        }
    }
}
