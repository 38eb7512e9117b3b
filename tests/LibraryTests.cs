/*
 * Drives the hub scene's session library through host command strings (wait, click, pick) and
 * checks what the library shows and writes to disk. Each test first lays out session cores,
 * addenda, folders or archives with the Files helpers, then starts the hub and reads back titles,
 * detail texts, import status lines and the sessions folder. The tests cover taking over an old
 * sessions folder, the details pane and its override toggles, deletion, and import of plain,
 * finalized, damaged and disallowed archives.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class LibraryTests : EngineTest
    {
        string Text(string name) => Find<TMPro.TextMeshProUGUI>(name).text;

        /// <summary>
        /// The assertions compare whole arrays, so they also pin the order in which the containers
        /// come back.
        /// </summary>
        string[] Titles() => Object.FindObjectsOfType<SessionContainer>().Select(c => c.session.Title).ToArray();

        [Fact]
        public void LibraryListsSessionsWithIconAndLength()
        {
            // The hub is expected to take over the v1Sessions folder under Data: after start the
            // folder is gone and its readable sessions are listed.
            var old = Path.Combine(Data, "v1Sessions");
            var withIcon = Files.Session("Iconic", customLength: 30);
            withIcon.ContainsIconPng = true;
            withIcon.IconData = new Texture2D(3, 5).EncodeToPNG();
            // The addendum's Audiolength of 90 is what the library reports as Length, not the
            // customLength of 30.
            Files.Write("Iconic", withIcon, new SessionAddendumV1 { Audiolength = 90 }, old);
            Files.Write("Unknown", Files.Session("Unknown"), new SessionAddendumV1(), old);
            // Broken is not serialized data at all, and Foreign holds a type the reader refuses,
            // so neither may be listed.
            File.WriteAllText(Path.Combine(old, "Broken.mmmcore"), "no session");
            // an old core without mind-sync settings, and no session data
            var noSync = Files.Session("NoSync");
            noSync.mindSyncSettings = null;
            Files.Write("NoSync", noSync, new SessionAddendumV1(), old);
            File.WriteAllBytes(Path.Combine(old, "Foreign.mmmcore"), Files.Serialized(new System.Collections.ArrayList { 1 }));
            // Console output goes to a StringWriter and is restored in finally, so a failing start
            // cannot leave later tests writing into this buffer.
            var console = new StringWriter();
            var stdout = System.Console.Out;
            System.Console.SetOut(console);
            try { Host.Start("hub"); Run("wait 1"); }
            finally { System.Console.SetOut(stdout); }
            Assert.Contains("Type not allowed: System.Collections.ArrayList", console.ToString());
            Assert.False(Directory.Exists(old));
            Assert.Equal(new[] { "Embedded session", "Iconic", "NoSync", "Unknown" }, Titles());
            var iconic = Object.FindObjectsOfType<SessionContainer>().Single(c => c.session.Title == "Iconic");
            // The icon was encoded from a 3x5 texture, so a height of 5 shows the PNG reached the
            // list entry's Image sprite.
            Assert.Equal(5, iconic.transform.Find("Image").GetComponent<UnityEngine.UI.Image>().sprite.texture.height);
            Assert.Equal(90, iconic.session.Length);
            Run("click Unknown");
            Assert.Equal("Unknown, play once to determine", Text("Length"));
        }

        [Fact]
        public void DetailsShowTextsFeaturesAndOverrideToggles()
        {
            var session = Files.Session("Rich", "0 | 2 | hi", 65, "a.ogg");
            session.mindSyncSettings.UseSlowStrobe = session.mindSyncSettings.UseIsochronicTones = true;
            session.textSubliminals = new Session.TextSubliminals { Subliminals = "calm" };
            Files.Write("Rich", session, new SessionAddendumV1());
            Files.Png(Path.Combine(Files.Sessions, "Rich", "sublimpics", "p.png"), 2, 2);
            Files.Write("Plain", Files.Session("Plain", customLength: 3661), new SessionAddendumV1());
            Host.Start("hub");
            Run("wait 1", "click Rich");
            Assert.Equal("Rich description", Text("Description"));
            // 65 seconds is shown as one minute plus five seconds.
            Assert.Equal("1 minute, 5 seconds", Text("Length"));
            Assert.Equal("text script, strobe effect, isochronic tones, recorded audiofile, text subliminals, picture subliminals", Text("Features"));
                        // Obj is expected to throw because the Loop toggle cannot be reached until
                        // Override is clicked.
                        Assert.Throws<System.ArgumentException>(() => Obj("Toggle_Loop"));
            Run("click Toggle_Override", "click Toggle_Loop");
            var manager = Object.FindObjectOfType<GeneralManager>();
            Assert.True(manager.overrideIsSet && manager.overrideShouldLoop && !manager.overrideNoMenu);
            // Selecting another session clears the override chosen for the previous one.
            Run("click Plain");
            Assert.Equal("None", Text("Features"));
            // 3661 = 3600 + 60 + 1, hence three singular units.
            Assert.Equal("1 hour, 1 minute, 1 second", Text("Length"));
            Assert.False(manager.overrideIsSet);
            Run("click \"Embedded session\"");
            Assert.Throws<System.ArgumentException>(() => Obj("Toggle_Override"));
            Assert.Throws<System.ArgumentException>(() => Obj("DeleteButton"));
        }

        [Fact]
        public void DeleteRemovesCoreAndFolderAndRefreshes()
        {
            Files.Write("Gone", Files.Session("Gone"), new SessionAddendumV1());
            Files.Write("Stays", Files.Session("Stays"), new SessionAddendumV1());
            // Stays keeps its core but loses its folder before the hub starts; deleting it later
            // must leave the core in place.
            Directory.Delete(Path.Combine(Files.Sessions, "Stays"));
            Host.Start("hub");
            Run("wait 1", "click Gone", "click DeleteButton", "click ConfirmDeleteButton", "wait 1");
            Assert.False(File.Exists(Path.Combine(Files.Sessions, "Gone.mmmcore")) || Directory.Exists(Path.Combine(Files.Sessions, "Gone")));
            Assert.Equal(new[] { "Embedded session", "Stays" }, Titles());
            Run("click Stays", "click DeleteButton", "click ConfirmDeleteButton", "wait 1");
            Assert.True(File.Exists(Path.Combine(Files.Sessions, "Stays.mmmcore")));
        }

        [Fact]
        public void ImportAddsPlainAndFinalizedSessionsAndRefusesBrokenFiles()
        {
            // The archive holds a core plus an empty folder entry X/; the core's title, Imported,
            // differs from the file name.
            Files.Zip(Path.Combine(Data, "X.torrador"), ("X.mmmcore", Files.Serialized(Files.Session("Imported"), new SessionAddendumV1())), ("X/", null));
            var inner = Path.Combine(Data, "inner.zip");
            Files.Zip(inner, ("F.mmmcore", Files.Serialized(Files.Session("Final"), new SessionAddendumV1())), ("F/", null));
            // For the finalized form, the inner zip is passed through FileManagement.Decrypt with
            // a key made from the session name Final and a fixed suffix. It is stored beside a
            // .mmmfinal description naming that session, and the import is expected to recover the
            // inner zip from it.
            var key = System.Text.Encoding.UTF32.GetBytes("Final" + "MindMelt");
            Files.Zip(Path.Combine(Data, "F.torrador"),
                ("F.mmmfinal", Files.Serialized(new FinalSessionDescription { Name = "Final" })),
                ("F.mmmmm", FileManagement.Decrypt(File.ReadAllBytes(inner), key)));
            File.WriteAllText(Path.Combine(Data, "Broken.torrador"), "not a zip");
            Host.Start("hub");
            Run("wait 1", "click ImportButton", $"pick {Data}/X.torrador");
            Assert.Equal("Status: Done. Session added successfully", Text("ImportStatus"));
            Run("click ImportButton", $"pick {Data}/F.torrador");
            Assert.Equal("Status: Done. Session added successfully", Text("ImportStatus"));
            // The imported entries are named as in the archives (X and F), not after the session
            // titles.
            Assert.Equal(new[] { "F", "F.mmmcore", "X", "X.mmmcore" }, Directory.GetFileSystemEntries(Files.Sessions).Select(Path.GetFileName).OrderBy(n => n));
            Run("click ImportButton", $"pick {Data}/Broken.torrador");
            Assert.Equal("Status: Opening file failed, error while reading file", Text("ImportStatus"));
            Run("click LibraryButton", "wait 1");
            Assert.Equal(new[] { "Embedded session", "Final", "Imported" }, Titles());
        }

        [Fact]
        public void AnImportUnderAnExistingNameReplacesItsFolderOnceTheArchiveOpens()
        {
            Files.Write("X", Files.Session("Old"), new SessionAddendumV1());
            var pictures = Path.Combine(Files.Sessions, "X", "sublimpics");
            Files.Png(Path.Combine(pictures, "old.png"), 2, 2);
            // The damaged archive has the same name, X, so any replacement made before the archive
            // opens would show up as a lost old.png.
            Directory.CreateDirectory(Path.Combine(Data, "damaged"));
            File.WriteAllText(Path.Combine(Data, "damaged", "X.torrador"), "not a zip");
            Files.Zip(Path.Combine(Data, "X.torrador"), ("X.mmmcore", Files.Serialized(Files.Session("New"), new SessionAddendumV1())),
                ("X/sublimpics/new.png", new Texture2D(2, 2).EncodeToPNG()));
            Host.Start("hub");
            Run("click ImportButton", $"pick {Data}/damaged/X.torrador");
            Assert.True(File.Exists(Path.Combine(pictures, "old.png")));
            Run("click ImportButton", $"pick {Data}/X.torrador");
            // After a good import the folder holds only the archive's picture; the old one is
            // removed, not merged.
            Assert.Equal(new[] { "new.png" }, Directory.GetFiles(pictures).Select(Path.GetFileName));
        }

        [Fact]
        public void ImportRefusesTypesOutsideTheSessionData()
        {
            // This is a valid zip whose core serializes an ArrayList; it must get the same status
            // as an unreadable file, and the type must be logged.
            Files.Zip(Path.Combine(Data, "Evil.torrador"), ("Evil.mmmcore", Files.Serialized(new System.Collections.ArrayList { 1 })), ("Evil/", null));
            Host.Start("hub");
            var console = new StringWriter();
            var stdout = System.Console.Out;
            System.Console.SetOut(console);
            try { Run("click ImportButton", $"pick {Data}/Evil.torrador"); }
            finally { System.Console.SetOut(stdout); }
            Assert.Equal("Status: Opening file failed, error while reading file", Text("ImportStatus"));
            Assert.Contains("Type not allowed: System.Collections.ArrayList", console.ToString());
        }
    }
}
