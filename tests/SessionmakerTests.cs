/*
 * Drives the sessionmaker scene, started in the constructor for every test, through named UI
 * commands. It checks validation marks, script length and error messages, numbers written with a
 * point in any culture, and subliminal settings. It also checks picture import, preview and
 * deletion, icon and spiral choice, opening saved and finalized sessions, and the SessionModel
 * round trip. Red reads a field's Image color as its error mark, and Field and Text read an input
 * field's and a label's text by object name.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using OldSessionmaker;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class SessionmakerTests : EngineTest
    {
        public SessionmakerTests() => Host.Start("sessionmaker");

        /// <summary>
        /// An error mark is full red with zero green; blue is not checked.
        /// </summary>
        static bool Red(string field) => Find<Image>(field).color.r == 1 && Find<Image>(field).color.g == 0;
        static string Text(string name) => Find<TextMeshProUGUI>(name).text;
        static string Field(string name) => Find<TMP_InputField>(name).text;

        [Fact]
        public void MindSyncFieldsAreMarkedAndEnabledByTheToggles()
        {
            // Before BinauralBeats is switched on, BaseTone accepts no input and is never marked,
            // whatever was typed into it.
            Run("type BaseTone 200");
            Assert.False(Find<TMP_InputField>("BaseTone").interactable);
            Assert.False(Red("BaseTone"));
            // "type CustomLength" with no value empties the field. Oscillate turns on the
            // oscillation fields so they are validated too.
            Run("click BinauralBeats", "type BaseTone -3", "type WakeFrequency 12", "type TranceFrequency 8",
                "type BringDownTime 2.5", "type WakeUpTime 30", "type CustomLength", "click Oscillate", "type OscillateRange 4", "type OscillateTime 1.5");
            // Each expected bool pairs with the field name at the same index: only BaseTone at -3,
            // BringDownTime at 2.5 and OscillateRange at 4 are marked. The empty CustomLength is
            // not marked.
            Assert.Equal(new[] { true, false, false, true, false, true, false, false },
                new[] { "BaseTone", "WakeFrequency", "TranceFrequency", "BringDownTime", "WakeUpTime", "OscillateRange", "OscillateTime", "CustomLength" }.Select(Red));
            Run("type OscillateRange 3.9", "type WakeFrequency x");
            // An oscillation range of 3.9 still stays marked.
            Assert.True(Red("OscillateRange"));
            // Looping disables WakeUpTime and clears its mark, even though its text is now
            // invalid.
            Run("click Looping", "type WakeUpTime x");
            Assert.False(Find<TMP_InputField>("WakeUpTime").interactable);
            Assert.False(Red("WakeUpTime"));
            // With binaural off, BaseTone is disabled again, while SlowStrobe alone keeps
            // TranceFrequency usable.
            Run("click BinauralBeats", "click SlowStrobe");
            Assert.False(Find<TMP_InputField>("BaseTone").interactable);
            Assert.True(Find<TMP_InputField>("TranceFrequency").interactable);
        }

        [Theory]
        [InlineData("0 | 5 | Hello\\n60 | World", "Length of Script: 1 minute and 5 seconds", "")]
        [InlineData("0 | 1 | a\\n\\n2 | 0.5 | b", "Length of Script: 2 seconds", "")]
        [InlineData("0 | 1", "Text cannot be parsed.", "Error in Line 1, invalid format")]
        [InlineData("x | 1 | a", "Text cannot be parsed.", "Error in Line 1, could not parse StartTime")]
        [InlineData("0 | 1,5 | a", "Text cannot be parsed.", "Error in Line 1, could not parse StayTime")]
        [InlineData("0 | 5 | a\\n\\n4 | 1 | b", "Text cannot be parsed.", "Error in Line 3, Line begins before last line finishes at 5")]
        [InlineData("0 | 5 |   ", "Text cannot be parsed.", "Error in Line 1, TextToDisplay is empty")]
        [InlineData("", "Text is empty, feature is unused.", "")]
        public void TextScriptLengthAndErrors(string typed, string length, string error)
        {
            // with auto-add on (the first case), Enter starts the next line with the last end time
            if (!typed.StartsWith("0 | 5 | Hello")) Run("click AutoAddSeconds");
            // The escaped \n in each row reaches the field as a line break; the culture test below
            // reads back a real newline from the field.
            Run("type Script " + typed);
            Assert.Equal(length, Text("ScriptLength"));
            Assert.Equal(error, Text("ScriptError"));
        }

        [Fact]
        public void AutoAddedSecondsUseAPointInAnyCulture()
        {
            var culture = CultureInfo.CurrentCulture;
            // German culture writes decimals with a comma, yet the auto-added start must still be
            // "2.5". The old culture is restored in finally so later tests are not affected.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try { Run("type Script 0 | 2.5 | Hello\\n1 | World"); }
            finally { CultureInfo.CurrentCulture = culture; }
            Assert.Equal("0 | 2.5 | Hello\n2.5 | 1 | World", Field("Script"));
            // 2.5 + 1 = 3.5 is shown as 3 seconds.
            Assert.Equal("Length of Script: 3 seconds", Text("ScriptLength"));
        }

        [Fact]
        public void SubliminalSettingsMarkMinAboveMaxAndRoundTrip()
        {
            // A minimum above its maximum marks both fields, and once they are equal neither is
            // marked.
            Run("type TextStayMin 3", "type TextStayMax 2");
            Assert.True(Red("TextStayMin") && Red("TextStayMax"));
            Run("type TextStayMax 3", "type PictureScaleMin 0");
            Assert.False(Red("TextStayMin") || Red("TextStayMax"));
            // A picture scale minimum of 0 is marked on its own.
            Assert.True(Red("PictureScaleMin"));
            var manager = Find<SubliminalSettingsManager>("TextSubliminalSettings");
            var settings = new Session.SubliminalSettings { StayMin = 0.25f, StayMax = 1.5f, ScaleMin = 1, ScaleMax = 2, FadeInTime = 0.1f, FadeOutTime = 0.2f, MaxOpacity = 0.75f, Interval = 3 };
            manager.SetSettings(settings);
            // SetSettings writes the value without a leading zero.
            Assert.Equal(".25", Field("TextStayMin"));
            var back = manager.GetSettings();
            // Every setting read back from the fields matches the value set, in this order.
            Assert.Equal(new[] { 0.25f, 1.5f, 1, 2, 0.1f, 0.2f, 0.75f, 3 },
                new[] { back.StayMin, back.StayMax, back.ScaleMin, back.ScaleMax, back.FadeInTime, back.FadeOutTime, back.MaxOpacity, back.Interval });
        }

        [Fact]
        public void PicturesAreCopiedListedPreviewedAndDeleted()
        {
            Files.Png(Path.Combine(Data, "in", "wide.png"), 40, 20);
            Files.Png(Path.Combine(Data, "in", "tall.png"), 10, 40);
            // Clicking without a picked file must not create the pictures folder.
            Run("click AddPicturesButton");
            Assert.False(Directory.Exists(Path.Combine(Data, "TransmittableSession", "sublimpics")));
            Run($"pick {Data}/in/wide.png {Data}/in/tall.png", "click AddPicturesButton", "wait 0.2");
            var list = Find<UIWidgets.ListViewIcons>("PictureList");
            // The list is ordered by name, not by pick order.
            Assert.Equal(new[] { "tall.png", "wide.png" }, list.DataSource.Select(d => d.Name));
            Run("click wide.png");
            // The preview scales the longer side to 200 and keeps the aspect: 40×20 becomes
            // 200×100, and 10×40 becomes 50×200.
            Assert.Equal(new Vector2(200, 100), Find<Image>("Preview").rectTransform.sizeDelta);
            Run("click tall.png");
            Assert.Equal(new Vector2(50, 200), Find<Image>("Preview").rectTransform.sizeDelta);
            var listed = list.DataSource.Select(d => d.Icon).ToArray();
            // The delete removes tall.png, the picture clicked last.
            Run("click DeletePictureButton", "wait 0.2");
            // the reload frees the old entries' pictures
            Assert.All(listed, sprite => Assert.False(sprite || sprite.texture));
            Assert.Equal(new[] { "wide.png" }, Directory.GetFiles(Path.Combine(Data, "TransmittableSession", "sublimpics")).Select(Path.GetFileName));
            Assert.Equal(new[] { "wide.png" }, list.DataSource.Select(d => d.Name));
        }

        [Fact]
        public void IconAndSpiral()
        {
            Files.Png(Path.Combine(Data, "icon.png"), 8, 8);
            Run($"pick {Data}/icon.png", "click IconButton");
            // Obj throws ArgumentException for a missing name, so this shows the "None" label is
            // gone once an icon is set.
            Assert.Throws<System.ArgumentException>(() => Obj("None"));
            Assert.Equal(8, Find<Image>("IconImage").sprite.texture.width);
            Run("click ClearIconButton");
            Assert.Equal("none", Find<Text>("None").text);
            var chooser = Object.FindObjectOfType<SpiralChooser>();
            Run("click PreviousSpiralButton");
            // Previous from the starting spiral gives Vortex, and Next returns to Classic.
            Assert.Equal("Vortex", chooser.GetCurrentSpiralName());
            Run("click NextSpiralButton");
            Assert.Equal("Classic", chooser.GetCurrentSpiralName());
            // Spiral names match case-sensitively; a failed SetSpiral leaves the preview sprite
            // named "none".
            Assert.False(chooser.SetSpiral("tunnel"));
            Assert.Equal("none", Find<Image>("SpiralPreview").sprite.name);
            Assert.True(chooser.SetSpiral("Tunnel"));
        }

        [Fact]
        public void OpenFillsEveryPanelOrOnlyTheFinalizedParts()
        {
            // The session is written into library with an addendum, and its audio file sits in the
            // folder named after it.
            var session = Files.Session("Opened", "0 | 4 | hi", 120, "a.wav");
            session.IsLooping = true;
            session.HypnoticEffect = "Vortex";
            session.textSubliminals = new Session.TextSubliminals { Subliminals = "be calm" };
            session.mindSyncSettings.UseSlowStrobe = true;
            session.mindSyncSettings.WakeFrequency = 14;
            session.ImageSubliminalsSettings = new Session.SubliminalSettings { Interval = 2 };
            session.ContainsIconPng = true;
            session.IconData = new Texture2D(6, 6).EncodeToPNG();
            var core = Files.Write("Opened", session, new SessionAddendumV1(), Path.Combine(Data, "library"));
            File.WriteAllText(Path.Combine(Data, "library", "Opened", "a.wav"), "audio");
            Run($"pick {core}", "click OpenButton", "wait 0.2");
            Assert.Equal(new[] { "Opened", "Opened description", "be calm", "0 | 4 | hi", "14", "120", "2" },
                new[] { "Title", "Description", "Subliminals", "Script", "WakeFrequency", "CustomLength", "PictureInterval" }.Select(Field));
            Assert.True(Find<Toggle>("Looping").isOn && Find<Toggle>("SlowStrobe").isOn);
            // Looping from the file disables WakeUpTime just as clicking it would.
            Assert.False(Find<TMP_InputField>("WakeUpTime").interactable);
            Assert.Equal("Vortex", Object.FindObjectOfType<SpiralChooser>().GetCurrentSpiralName());
            Assert.Equal(6, Find<Image>("IconImage").sprite.texture.width);
            Assert.Equal("a.wav", Text("AudioFile"));
            // Opening copies the audio file into the TransmittableSession folder.
            Assert.True(File.Exists(Path.Combine(Data, "TransmittableSession", "a.wav")));

            var final = Path.Combine(Data, "F.mmmfinal");
            // A .mmmfinal holds a FinalSessionDescription serialized like the core file.
            File.WriteAllBytes(final, Files.Serialized(new FinalSessionDescription { Name = "Final", Description = "sealed" }));
            Run($"pick {final}", "click OpenButton");
            // Only title and description change; the Script field still holds the previously
            // opened session's text.
            Assert.Equal(new[] { "Final", "sealed", "0 | 4 | hi" }, new[] { "Title", "Description", "Script" }.Select(Field));
            Assert.Equal("none", Find<Text>("None").text);
            // A finalized session has no icon: the icon button is disabled and the clear button is
            // absent.
            Assert.False(Find<Button>("IconButton").interactable);
            Assert.Throws<System.ArgumentException>(() => Obj("ClearIconButton"));
        }

        [Fact]
        public void SessionModelRoundTripKeepsEveryFieldAndTheIcon()
        {
            var model = new SessionModel { Title = "T", Description = "D", AudioFile = "a.ogg", Subliminals = "s", HypnoticEffect = "Tunnel", IsLooping = true, TextScript = "0 | 1 | x" };
            var texture = new Texture2D(2, 2);
            // LoadImage resizes the 2×2 texture to the encoded 5×3 picture, so the round trip
            // checks the icon's real size.
            texture.LoadImage(new Texture2D(5, 3).EncodeToPNG());
            model.IconSprite = Sprite.Create(texture, new Rect(0, 0, 5, 3), Vector2.zero);
            var data = model.CreateSessionData();
            // CreateSessionData always supplies mind-sync settings, even though the model never
            // set any.
            Assert.NotNull(data.mindSyncSettings);
            var copy = new SessionModel();
            copy.LoadSessionFromData(data);
            Assert.Equal(new object[] { "T", "D", "a.ogg", "s", "Tunnel", true, "0 | 1 | x", 5, 3 },
                new object[] { copy.Title, copy.Description, copy.AudioFile, copy.Subliminals, copy.HypnoticEffect, copy.IsLooping, copy.TextScript, copy.IconSprite.texture.width, copy.IconSprite.texture.height });
            data.ContainsIconPng = false;
            // Reloading with ContainsIconPng false clears the icon the copy already held.
            copy.LoadSessionFromData(data);
            Assert.Null(copy.IconSprite);
        }
    }
}
