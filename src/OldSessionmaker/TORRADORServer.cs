/*
 * Runs the file-transfer server during a client search and reports its state to the main view.
 * SearchForClient activates the server, derives a broadcast address and starts pinging. Update
 * then repeats the status check every TimeToPing seconds and turns the server's progress into
 * status text. This continues until ShutDown stops the pinging and deactivates the server.
 */
using TORRADOR;
using System;
using UnityEngine;

namespace OldSessionmaker
{
    public class TORRADORServer : MonoBehaviour
    {
        public string Port = "47111";

        public FileTransferServer fileTransferServer;
        public float TimeToPing = 5f;
        public float timer;
        public bool pinging;

        public string broadcastIP;

        /// <summary>
        /// Starts far from any real progress value, so the first reading after SearchForClient
        /// always passes the tolerance check.
        /// </summary>
        private float lastProgress = -10;
        private const float TOLERANCE = 0.01f;

        private IMainView mainView;


        private int numClients;

        public void SearchForClient(IMainView mainView)
        {
            this.mainView = mainView;

            fileTransferServer.gameObject.SetActive(true);
            // a new serving shows its state from the start
            lastProgress = -10;

            string[] ipParts;

            NetworkPlayer player = Network.player;
            ipParts = player.ipAddress.Split('.');

            // Replaces the last part of the local IPv4 address with 255, so a.b.c.d becomes
            // a.b.c.255.
            broadcastIP = ipParts[0] + "." + ipParts[1] + "." + ipParts[2] + ".255";

            fileTransferServer.CheckServerStatus(broadcastIP);
            timer = TimeToPing;
            pinging = true;

            this.mainView.UpdateNetworkStatus("Local IP: " + Network.player.ipAddress + "; Broadcast IP: " + broadcastIP + "; Port: " + Port);

        }

        void Update()
        {

            if (!pinging) return;

            timer -= Time.deltaTime;
            if (timer < 0.0f)
            {
                timer = TimeToPing;
                fileTransferServer.CheckServerStatus(broadcastIP);
                
            }

            // Pinging goes on even without a view; only the status reporting below needs one.
            if (mainView == null) return;

            float newProgress = fileTransferServer.GetCurrentPartialProgress();
            // While progress stays at 1 or more, the finished upload is reported on every frame,
            // without the tolerance check.
            if (newProgress >= 1f)
            {
                mainView.UpdateTransmissionStatus("Upload complete");
                mainView.SetTransmissionDone();
                return;
            }

            //From computer to computer, the tolerance can be higher, only for tablets, there need to be lots of updates
            if (Math.Abs(lastProgress - newProgress) < TOLERANCE)
            {
                return;
            }

            lastProgress = newProgress;


            // A negative value shows the waiting message. Otherwise progress is shown as a
            // percentage, so 0.5 appears as "50".
            if (newProgress < 0)
            {
                mainView.UpdateTransmissionStatus("ready for transmission ...");
            }
            else
            {
                mainView.UpdateTransmissionStatus("progress (%): " + (newProgress * 100f).ToString("##.###"));
            }
             
        }

        public void ShutDown()
        {
            pinging = false;
            fileTransferServer.gameObject.SetActive(false);
        }
    }
}
