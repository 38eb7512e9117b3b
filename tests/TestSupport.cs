/*
 * Sets up every test with a reset engine, its own temporary data folder as the persistent data
 * path, and registered example scenes. It also builds session files in the binary layout the
 * headset reads. Parallel runs are disabled because the engine, PlayerPrefs and the persistent
 * data path are shared static state. Dispose fails the test if the engine logged any error, then
 * resets it and deletes the folder.
 */
using System;
using System.IO;
using Example;
using UnityEngine;
using Xunit;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>A fresh engine, a fresh data folder and the example's scenes for each test.</summary>
    public abstract class EngineTest : IDisposable
    {
        /// <summary>
        /// The host writes its log here; tests read it through Output.ToString().
        /// </summary>
        protected readonly StringWriter Output = new StringWriter();
        protected readonly Host Host;
        protected readonly string Data;

        protected EngineTest()
        {
            Engine.Reset();
            // A new GUID per test keeps data folders apart.
            Data = Path.Combine(Path.GetTempPath(), "torrador-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Data);
            Application.persistentDataPath = Data;
            Scenes.Register();
            // The host is created last, after the engine is reset and the scenes are registered.
            Host = new Host(Output);
        }

        protected void Run(params string[] commands)
        {
            foreach (var command in commands) Host.Execute(command);
        }

        protected static T Find<T>(string name) where T : Component => Obj(name).GetComponent<T>();
        /// <summary>
        /// Tests rely on this throwing ArgumentException when no object has the name.
        /// </summary>
        protected static GameObject Obj(string name) => Example.Host.Find(name);

        public void Dispose()
        {
            // Errors the engine logged during the test fail it here, before cleanup.
            Assert.Empty(Engine.Errors);
            Engine.Reset();
            // Deletes the whole data folder recursively.
            Directory.Delete(Data, true);
        }
    }
}

namespace Tests
{
    using System.IO.Compression;
    using System.Runtime.Serialization.Formatters.Binary;

    /// <summary>Session files as the headset stores them.</summary>
    public static class Files
    {
        /// <summary>
        /// The path is read at each call, so changing the persistent data path redirects Sessions,
        /// Write and Read.
        /// </summary>
        public static string Sessions => Path.Combine(Application.persistentDataPath, ".v1Sessions");

        /// <summary>
        /// formatVersion is 1, so Read expects an addendum right after the session in the file.
        /// </summary>
        public static Session Session(string name, string script = null, float customLength = 0, string audio = "") => new Session
        {
            Name = name, Description = name + " description", audiofile = new Session.AudioFile { Path = audio }, textScript = script,
            mindSyncSettings = new Session.MindSyncSettings { CustomLength = customLength }, formatVersion = 1
        };

        /// <summary>NAME.mmmcore (with an addendum unless null) and the folder NAME/ beside it.</summary>
        public static string Write(string file, Session session, SessionAddendumV1 addendum = null, string folder = null)
        {
            // Writes NAME.mmmcore and creates an empty NAME folder beside it, under Sessions
            // unless another folder is given.
            var dir = folder ?? Sessions;
            Directory.CreateDirectory(Path.Combine(dir, file));
            using (var stream = File.Create(Path.Combine(dir, file + ".mmmcore")))
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(stream, session);
                // The addendum follows the session in the same stream, which is the order Read
                // deserializes them in.
                if (addendum != null) formatter.Serialize(stream, addendum);
            }
            return Path.Combine(dir, file + ".mmmcore");
        }

        public static (Session, SessionAddendumV1) Read(string file)
        {
            using var stream = File.OpenRead(Path.Combine(Sessions, file + ".mmmcore"));
            var formatter = new BinaryFormatter();
            var session = (Session)formatter.Deserialize(stream);
            // The addendum is read only for format version 1; other versions return null.
            return (session, session.formatVersion == 1 ? (SessionAddendumV1)formatter.Deserialize(stream) : null);
        }

        public static void Png(string path, int width, int height)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Creates the directory first, then writes a new texture of the given size encoded as
            // PNG.
            File.WriteAllBytes(path, new Texture2D(width, height).EncodeToPNG());
        }

        /// <summary>A mono 16-bit WAV of a sine tone.</summary>
        public static void Wav(string path, float seconds, float frequency)
        {
            const int rate = 22050;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // n is the sample count: one second gives 22050 samples and 44100 data bytes.
            int n = (int)(seconds * rate);
            using var w = new BinaryWriter(File.Create(path));
            // The RIFF size is 36 plus the data bytes, e.g. 44136 for one second, followed by a
            // 16-byte fmt chunk.
            w.Write("RIFF".ToCharArray()); w.Write(36 + n * 2); w.Write("WAVEfmt ".ToCharArray()); w.Write(16);
            // PCM format 1, one channel, byte rate = rate × 2 and a block align of 2 for mono
            // 16-bit.
            w.Write((short)1); w.Write((short)1); w.Write(rate); w.Write(rate * 2); w.Write((short)2); w.Write((short)16);
            w.Write("data".ToCharArray()); w.Write(n * 2);
            // The amplitude is 8000 of the 32767 range.
            for (int i = 0; i < n; i++) w.Write((short)(Math.Sin(2 * Math.PI * frequency * i / rate) * 8000));
        }

        /// <summary>A zip of the given entries (name → bytes, or null for a folder).</summary>
        public static void Zip(string path, params (string name, byte[] data)[] entries)
        {
            using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
            foreach (var (name, data) in entries)
            {
                using var stream = zip.CreateEntry(name).Open();
                // An entry with null data is left empty.
                if (data != null) stream.Write(data);
            }
        }

        public static byte[] Serialized(params object[] graphs)
        {
            var stream = new MemoryStream();
            // Graphs are written back to back into one stream, the same layout Write produces.
            foreach (var graph in graphs) new BinaryFormatter().Serialize(stream, graph);
            return stream.ToArray();
        }
    }
}
