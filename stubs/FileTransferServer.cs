// Small working replacement for an outside file transfer package (FileTransferServer): finds
// servers with a UDP status query to ip:port, serves the files of Application.persistentDataPath
// and fetches files over TCP on the same port. Socket work runs on background threads; the main
// thread reads the state. A process that can't bind the port works as a client only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;

public class FileTransferServer : MonoBehaviour
{
    const string Query = "FTS?", Answer = "FTS!";
    const int Port = 47111;

    readonly object gate = new object();
    readonly List<string> servers = new List<string>();
    UdpClient listener, queries;
    TcpListener files;
    Socket download;
    string root;
    string currentFile = "";
    float progress = -1;
    bool downloadEnded;
    int requestFrame;

    void OnEnable()
    {
        root = Application.persistentDataPath;
        // a new serving starts with no progress
        lock (gate) progress = -1;
        try
        {
            listener = new UdpClient(new IPEndPoint(IPAddress.Any, Port));
            files = new TcpListener(IPAddress.Any, Port);
            files.Start();
            // sockets are handed to their threads here, so a later OnDisable can't leave a thread without one
            var socket = listener.Client;
            int ownQueryPort = ((IPEndPoint)Queries().Client.LocalEndPoint).Port;
            var answer = Encoding.ASCII.GetBytes(Answer);
            // a server does not answer its own search
            Background(() => Receive(socket, (message, from) =>
            {
                if (message == Query && ((IPEndPoint)from).Port != ownQueryPort) socket.SendTo(answer, from);
            }));
            Background(ServeFiles);
        }
        catch (SocketException)
        {
            listener?.Dispose();
            listener = null;
            files = null;
            Debug.Log("FileTransferServer: port " + Port + " is taken, working as a client only");
        }
    }

    void OnDisable()
    {
        queries?.Dispose();
        queries = null;
        listener?.Dispose();
        files?.Stop();
        AbortDownloadInProgress();
        // cleared here, not on enabling: a search sent before this enables may already be answered
        lock (gate) servers.Clear();
    }

    void Update()
    {
        // The end of a download is published a frame after the caller has seen the file's name.
        lock (gate)
            if (downloadEnded && Time.frameCount >= requestFrame + 2)
            {
                downloadEnded = false;
                currentFile = "";
            }
    }

    public void CheckServerStatus(string ip)
    {
        var query = Encoding.ASCII.GetBytes(Query);
        try { Queries().Send(query, query.Length, new IPEndPoint(IPAddress.Parse(ip), Port)); }
        catch (SocketException e) { Debug.LogError("status query to " + ip + " failed: " + e.Message); }
    }

    public List<string> GetServerList()
    {
        lock (gate) return new List<string>(servers);
    }

    public void RequestFile(int serverIndex, string fileName, string folder, bool overwrite)
    {
        string server;
        lock (gate)
        {
            server = servers[serverIndex];
            currentFile = fileName;
            progress = 0;
            downloadEnded = false;
            requestFrame = Time.frameCount;
        }
        var target = Path.Combine(Application.persistentDataPath, folder ?? "", fileName);
        var client = download = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        Background(() =>
        {
            try
            {
                client.Connect(IPAddress.Parse(server), Port);
                using var stream = new NetworkStream(client);
                var request = Encoding.UTF8.GetBytes(fileName + "\n");
                stream.Write(request, 0, request.Length);
                var reader = new BinaryReader(stream);
                long length = reader.ReadInt64();
                if (length < 0) throw new FileNotFoundException(fileName);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                using var file = File.Create(target);
                var buffer = new byte[64 * 1024];
                for (long received = 0; received < length;)
                {
                    int n = stream.Read(buffer, 0, (int)Math.Min(buffer.Length, length - received));
                    if (n == 0) throw new EndOfStreamException();
                    file.Write(buffer, 0, n);
                    received += n;
                    lock (gate) progress = (float)received / length;
                }
                lock (gate) progress = 1;
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException)
            {
                Debug.LogError("download of " + fileName + " failed: " + e.Message);
            }
            finally
            {
                client.Dispose();
                lock (gate) downloadEnded = true;
            }
        });
    }

    public string GetCurrentFile()
    {
        lock (gate) return currentFile;
    }

    public float GetCurrentPartialProgress()
    {
        lock (gate) return progress;
    }

    public void AbortDownloadInProgress()
    {
        download?.Dispose();
        download = null;
        lock (gate) currentFile = "";
    }

    // The socket that searches, made on the first search (a caller may search before this enables).
    UdpClient Queries()
    {
        if (queries != null) return queries;
        queries = new UdpClient(new IPEndPoint(IPAddress.Any, 0)) { EnableBroadcast = true };
        var socket = queries.Client;
        Background(() => Receive(socket, (message, from) =>
        {
            if (message != Answer) return;
            var address = ((IPEndPoint)from).Address.ToString();
            lock (gate)
                if (!servers.Contains(address)) servers.Add(address);
        }));
        return queries;
    }

    static void Background(Action work) => new Thread(() => work()) { IsBackground = true }.Start();

    // Hands each datagram to handle until the socket is closed.
    static void Receive(Socket socket, Action<string, EndPoint> handle)
    {
        var buffer = new byte[64];
        try
        {
            while (true)
            {
                EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                int length = socket.ReceiveFrom(buffer, ref from);
                handle(Encoding.ASCII.GetString(buffer, 0, length), from);
            }
        }
        catch (Exception e) when (e is SocketException || e is ObjectDisposedException) { }
    }

    void ServeFiles()
    {
        var server = files;
        try
        {
            while (true)
            {
                var client = server.AcceptTcpClient();
                Background(() => Upload(client));
            }
        }
        catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException) { }
    }

    void Upload(TcpClient client)
    {
        using (client)
        {
            try
            {
                var stream = client.GetStream();
                var name = new StringBuilder();
                for (int b; (b = stream.ReadByte()) > 0 && b != '\n';) name.Append((char)b);
                var writer = new BinaryWriter(stream);
                var path = Path.Combine(root, Path.GetFileName(name.ToString()));
                if (!File.Exists(path)) { writer.Write(-1L); return; }
                var data = File.ReadAllBytes(path);
                writer.Write((long)data.Length);
                lock (gate) progress = 0;
                for (int sent = 0; sent < data.Length;)
                {
                    int n = Math.Min(64 * 1024, data.Length - sent);
                    stream.Write(data, sent, n);
                    sent += n;
                    lock (gate) progress = (float)sent / data.Length;
                }
                lock (gate) progress = 1;
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException)
            {
                Debug.LogError("upload failed: " + e.Message);
            }
        }
    }
}
