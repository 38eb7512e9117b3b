/*
 * Runs a sessionmaker sender and a headset receiver in one process. Both sides read
 * Application.persistentDataPath, so the tests switch it between the sender's Data folder and the
 * receiver's headset folder. Receiver wires a TorradorClient by hand, and Until pumps engine
 * frames until a condition holds or 10 s pass. The tests cover a full send and a second send that
 * replaces the first, a search with nothing to find, and a damaged archive.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class TransferTests : EngineTest
    {
        string ClientData => Path.Combine(Data, "headset");

        /// <summary>The hub's receive panel with its own data folder, beside whatever serves.</summary>
        TorradorClient Receiver()
        {
            // Every later read of the persistent data path, including the receiver's, now uses the
            // headset folder.
            Application.persistentDataPath = ClientData;
            var panel = new GameObject("Receiver");
            // The panel stays inactive while its fields are wired, so the client's Awake and
            // OnEnable run only once it is activated with everything set.
            panel.SetActive(false);
            var client = panel.AddComponent<TorradorClient>();
            client.fileTransferServer = new GameObject("ClientTransfer").AddComponent<FileTransferServer>();
            client.fileTransferServer.transform.SetParent(panel.transform);
            client.StatusText = new GameObject("Status").AddComponent<TextMeshProUGUI>();
            panel.SetActive(true);
            return client;
        }

        static void Until(Func<bool> done)
        {
            var clock = Stopwatch.StartNew();
            // Each pass advances one 1/30 s frame and sleeps 5 ms. A timeout returns without
            // failing, leaving the following asserts to report it.
            while (!done() && clock.ElapsedMilliseconds < 10000) { Engine.Frame(1 / 30f); Thread.Sleep(5); }
        }

        [Fact]
        public void TheSessionmakerSendsAndTheHeadsetReceives()
        {
            Files.Wav(Path.Combine(Data, "in", "tone.wav"), 1, 300);
            Files.Png(Path.Combine(Data, "in", "p.png"), 4, 4);
            Host.Start("sessionmaker");
            Run("type Title Sent", "type Script 0 | 2 | hello", $"pick {Data}/in/tone.wav", "click AudioButton",
                $"pick {Data}/in/p.png", "click AddPicturesButton", "click SendButton");
            // The sender reports loopback and broadcast addresses and its port.
            Assert.Equal("Local IP: 127.0.0.1; Broadcast IP: 127.0.0.255; Port: 47111", Find<TextMeshProUGUI>("NetworkStatus").text);
            Assert.Equal("ready for transmission ...", Find<TextMeshProUGUI>("TransmissionStatus").text);
            var client = Receiver();
            Assert.StartsWith("Searching ...", client.StatusText.text);
            Until(() => client.StatusText.text.Contains("successfully"));
            Assert.Equal("Download complete, session added successfully\nLocal IP: 127.0.0.1; Broadcast IP: 127.0.0.255", client.StatusText.text);
            Until(() => Find<TextMeshProUGUI>("TransmissionStatus").text == "Upload complete");
            Assert.Equal("Upload complete", Find<TextMeshProUGUI>("TransmissionStatus").text);
            var sessions = Path.Combine(ClientData, ".v1Sessions");
            Assert.Equal("Sent", Files.Read("TransmittableSession").Item1.Name);
            Assert.True(File.Exists(Path.Combine(sessions, "TransmittableSession", "tone.wav")));
            Assert.True(File.Exists(Path.Combine(sessions, "TransmittableSession", "sublimpics", "p.png")));
            // After the import the received archive is no longer in the headset folder.
            Assert.False(File.Exists(Path.Combine(ClientData, "TransmittableSession.torrador")));

            // a second session from the same window replaces the first, with exactly its own pictures
            Application.persistentDataPath = Data;
            // Switching back to Data makes the sessionmaker's picture folder and send work on the
            // sender side again.
            Files.Png(Path.Combine(Data, "in", "q.png"), 4, 4);
            Run("click p.png", "click DeletePictureButton", $"pick {Data}/in/q.png", "click AddPicturesButton", "type Title Second", "click SendButton");
            Assert.Equal("ready for transmission ...", Find<TextMeshProUGUI>("TransmissionStatus").text);
            Application.persistentDataPath = ClientData;
            // Deactivating and reactivating the panel starts a new search for the second send.
            client.gameObject.SetActive(false);
            client.gameObject.SetActive(true);
            Until(() => client.StatusText.text.Contains("successfully"));
            Until(() => Find<TextMeshProUGUI>("TransmissionStatus").text == "Upload complete");
            Assert.Equal("Second", Files.Read("TransmittableSession").Item1.Name);
            // The replaced session holds only q.png; the deleted p.png does not carry over.
            Assert.Equal(new[] { "q.png" }, Directory.GetFiles(Path.Combine(sessions, "TransmittableSession", "sublimpics")).Select(Path.GetFileName));
        }

        [Fact]
        public void WithNothingToFindTheSearchRepeatsUntilClosed()
        {
            var client = Receiver();
            // With no sender the client keeps searching.
            Run("wait 4");
            Assert.Equal(TorradorClient.NetworkState.Searching, client.currentState);
            // The timer is read at 4 s and at 6 s, near 1 and then near 4, so it restarted between
            // the two reads.
            Assert.InRange(client.timer, 0.5f, 1.5f);
            Run("wait 2");
            Assert.InRange(client.timer, 3.5f, 4.5f);
            client.gameObject.SetActive(false);
            // Deactivating the panel returns the client to the None state.
            Assert.Equal(TorradorClient.NetworkState.None, client.currentState);
        }

        [Fact]
        public void ADamagedArchiveFailsToBeRead()
        {
            // The damaged archive is placed in Data, where this server runs before Receiver
            // switches the path.
            File.WriteAllText(Path.Combine(Data, "TransmittableSession.torrador"), "damaged");
            new GameObject("Server").AddComponent<FileTransferServer>();
            var client = Receiver();
            // The client ends in None after the failed read, and its status reports the read
            // error.
            Until(() => client.currentState == TorradorClient.NetworkState.None);
            Assert.StartsWith("Download failed, error in reading file", client.StatusText.text);
        }
    }
}
