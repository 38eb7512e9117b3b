/*
 * Finds a file transfer server on the local subnet by broadcasting, downloads one session archive
 * from it and installs it. TorradorClient's Update runs a state machine from Searching to
 * TryingToDownload to Downloading and back to None, polling FileTransferServer each frame and
 * writing progress to a two-line status text. TorradorFileHandler then checks the archive,
 * replaces any folder of the same name, extracts it, decrypts and extracts any finalized sessions
 * it carried, and reads the session metadata through SessionTypeBinder.
 */
using System;
using UnityEngine;
using TMPro;

public class TorradorClient : MonoBehaviour
{
    /// <summary>
    /// Connected is never set in this class, and Update treats it like None.
    /// </summary>
    public enum NetworkState
    {
        None,
        Searching,
        TryingToDownload,
        Connected,
        Downloading
    }

    public FileTransferServer fileTransferServer;
    public float timer;
    public TextMeshProUGUI StatusText;
    public NetworkState currentState;
    public string broadcastIp;
    public string Port = "47111";
    public float TimeForResendingServerSearch = 5.0f;
    private string transmissionStatusText = string.Empty;
    private string networkStatusText = string.Empty;

    void OnEnable()
    {
        // A leftover archive is removed before a new download starts.
        if (System.IO.File.Exists(Application.persistentDataPath + "/TransmittableSession.torrador"))
        {
            System.IO.File.Delete(Application.persistentDataPath + "/TransmittableSession.torrador");
        }

        // Replaces the last octet of the local IPv4 address with 255, so a.b.c.d becomes
        // a.b.c.255; an address with fewer than three dots throws here.
        string[] splitip = Network.player.ipAddress.Split('.');
        broadcastIp = splitip[0] + "." + splitip[1] + "." + splitip[2] + ".255";
        UpdateNetworkStatus("Local IP: " + Network.player.ipAddress + "; Broadcast IP: " + broadcastIp);

        SearchForServer();
    }

    void OnDisable()
    {
        // Disabling stops polling and aborts any transfer, and enabling again restarts the search
        // from scratch.
        currentState = NetworkState.None;
        fileTransferServer.AbortDownloadInProgress();
    }

    private void SearchForServer()
    {
        ServerSearchBroadcast();
        currentState = NetworkState.Searching;
        UpdateTransmissionStatus("Searching ...");
    }

    private void UpdateStatusText()
    {
        if (StatusText == null) return;

        // Transmission state goes on the first line and network details on the second; without a
        // StatusText the strings are kept but not shown.
        string statusStr = transmissionStatusText + "\n" + networkStatusText;
        StatusText.text = statusStr;
    }

    private void UpdateNetworkStatus(string status)
    {
        networkStatusText = status;
        UpdateStatusText();
    }

    private void UpdateTransmissionStatus(string status)
    {
        transmissionStatusText = status;
        UpdateStatusText();
    }

    void ServerSearchBroadcast()
    {
        // Each broadcast resets the timer, so the search repeats every
        // TimeForResendingServerSearch seconds until a server answers.
        timer = TimeForResendingServerSearch;
        fileTransferServer.CheckServerStatus(broadcastIp);
    }

    void Update()
    {      
        switch (currentState)
        {
            case NetworkState.None:
                break;
            case NetworkState.Searching:
                var servers = fileTransferServer.GetServerList();
                if (servers.Count > 0)
                {
                    Debug.Log(servers.Count);
                    currentState = NetworkState.TryingToDownload;
                    // The state moves on before the download is confirmed; TryingToDownload waits
                    // until the server reports this file as current.
                    fileTransferServer.RequestFile(0, "TransmittableSession.torrador",string.Empty,false);
                    UpdateTransmissionStatus("Trying to download session ..");
                }
                else
                {
                    timer -= Time.deltaTime;
                    if (timer <= 0f)
                    {
                        ServerSearchBroadcast();
                    }
                }
                break;
            case NetworkState.TryingToDownload:
                var currentFile = fileTransferServer.GetCurrentFile();
                // The literal comes first, so a null current file compares false instead of
                // throwing.
                if ("TransmittableSession.torrador".Equals(currentFile))
                {
                    currentState = NetworkState.Downloading;

                }
                break;
            case NetworkState.Downloading:
                var currentdownloadingFile = fileTransferServer.GetCurrentFile();
                var fileProgress = fileTransferServer.GetCurrentPartialProgress();
                Debug.Log("downloading file: " + fileProgress);
                // Above 0.99 the percentage is hidden while the transfer completes; e.g. 0.425
                // shows downloading file: 42.5%.
                if (fileProgress > 0.99f)
                {
                    UpdateTransmissionStatus("Trying to download session ....");
                }
                else
                {
                    UpdateTransmissionStatus("downloading file: " + fileProgress * 100f + "%");
                }

                // Finished only when the server reports no current file and progress has reached
                // 1.
                if (String.IsNullOrEmpty(currentdownloadingFile) && fileProgress >= 1f)
                {
                    Debug.Log("Download FINISHED!!!");

                    UpdateTransmissionStatus("Download complete, working...");
                    // The state drops to None first, so even an exception from the extraction
                    // below keeps this branch from running again next frame.
                    currentState = NetworkState.None;

                    if (TorradorFileHandler.UnzipTemporaryFile(Application.persistentDataPath + "/TransmittableSession.torrador"))
                    {
                        UpdateTransmissionStatus("Download complete, session added successfully");
                    }
                    else
                    {
                        UpdateTransmissionStatus("Download failed, error in reading file");
                    }


                    // The archive is deleted after either outcome.
                    System.IO.File.Delete(Application.persistentDataPath + "/TransmittableSession.torrador");
                }
                break;
            case NetworkState.Connected:
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

}

public static class TorradorFileHandler
{

    /// <summary>
    /// Returns true only when the archive opens, extraction returns 1, every finalized session
    /// inside extracts and the .mmmcore metadata deserializes; exceptions from
    /// HandleNewFinalizedSessions are not caught here and reach the caller.
    /// </summary>
    public static bool UnzipTemporaryFile(string sourcefile)
    {
        var path = Application.persistentDataPath + "/" + TorradorGlobals.version1PathSuffix;

        if (!System.IO.Directory.Exists(path))
        {
            System.IO.Directory.CreateDirectory(path);
        }

        // a session under the name of one already there replaces its folder whole, once the new archive opens
        try
        {
            // Opening and closing the archive first means an unreadable file returns false before
            // any existing folder is deleted; e.g. TransmittableSession.torrador maps to
            // .v1Sessions/TransmittableSession.
            System.IO.Compression.ZipFile.OpenRead(sourcefile).Dispose();
            var sessionFolder = path + "/" + System.IO.Path.GetFileNameWithoutExtension(sourcefile);
            if (System.IO.Directory.Exists(sessionFolder))
            {
                System.IO.Directory.Delete(sessionFolder, true);
            }
        }
        catch (Exception)
        {
            return false;
        }

        var progress = new int[1];
        // Only a return code of 1 counts as success.
        var returnCode = lzip.decompress_File(sourcefile, path, progress);
        Debug.Log("Tried to unzip session to " + path + "/");
        Debug.Log("unzipstatus: "+returnCode);

        if (returnCode != 1)
        {
            return false;
        }

        var finalizedSessionsUnpacked = HandleNewFinalizedSessions();
 
        if (!finalizedSessionsUnpacked)
        {
            return false;
        }

        try
        {
            var metaFileName = System.IO.Path.GetFileNameWithoutExtension(sourcefile);
            // The metadata sits beside the folder, e.g. .v1Sessions/TransmittableSession.mmmcore.
            var metaFilePath = path + "/" + System.IO.Path.GetFileNameWithoutExtension(sourcefile) + ".mmmcore";

            var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            // The binder makes deserialization throw on any type outside the allowed set, and the
            // catch below turns that into false.
            formatter.Binder = new SessionTypeBinder();
            using System.IO.FileStream fs = System.IO.File.Open(metaFilePath, System.IO.FileMode.Open);
            var session = (Session)formatter.Deserialize(fs);
            fs.Close();

            var sessionInfo = new SessionContainer.SessionDescriptor();
            sessionInfo.isStandAloneScene = false;
            sessionInfo.Title = session.Name;
            sessionInfo.Description = session.Description;
            sessionInfo.filename = metaFileName;
            return true;

        }
        catch (Exception e)
        {
            Console.WriteLine(e);
        }

        return false;
    }

    /// <summary>
    /// Handles each .mmmfinal file in the folder: it reads the description, decrypts the matching
    /// .mmmmm file into .mmmmmm with a key built from the description's name, and extracts that
    /// into the same folder. It returns false at the first failed extraction, after deleting that
    /// session's temporary files, and returns true when there are no .mmmfinal files.
    /// </summary>
    private static bool HandleNewFinalizedSessions()
    {
        var path = Application.persistentDataPath + "/" + TorradorGlobals.version1PathSuffix;

        var files = FileManagement.ListFiles(path, true, false);

        foreach (var file in files)
        {
            if (!".mmmfinal".Equals(System.IO.Path.GetExtension(file)))
            {
                continue;
            }

            var filepath = path + "/" + file;

            var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            formatter.Binder = new SessionTypeBinder();
            using System.IO.FileStream fs = System.IO.File.Open(filepath, System.IO.FileMode.Open);
            var meta = (FinalSessionDescription)formatter.Deserialize(fs);
            fs.Close();

            // The key is the UTF-32 bytes of the description's name followed by a fixed suffix,
            // four bytes per character.
            var ki = System.Text.Encoding.UTF32.GetBytes(meta.Name + "MindMelt");

            var sourceFileName = System.IO.Path.GetFileNameWithoutExtension(file);
            var sourceFilePath = path + "/" + sourceFileName;

            // E.g. for abc.mmmfinal, abc.mmmmm is decrypted into abc.mmmmmm, which is then
            // extracted.
            DecryptSession(sourceFilePath + ".mmmmm", ki);

            var progress = new int[1];
            var returnCode = lzip.decompress_File(sourceFilePath + ".mmmmmm", path, progress);
            Debug.Log("Tried to unzip session to " + path + "/");
            Debug.Log("unzipstatus: " + returnCode);

            if (returnCode != 1)
            {
                CleanUpFinalizeTempFiles(sourceFilePath);
                return false;
            }

            CleanUpFinalizeTempFiles(sourceFilePath);
        }

        return true;
    }

    /// <summary>
    /// Deletes the four files sharing a base name, with the .torrador, .mmmfinal, .mmmmm and
    /// .mmmmmm extensions; File.Delete ignores files that do not exist.
    /// </summary>
    private static void CleanUpFinalizeTempFiles(string name)
    {
        System.IO.File.Delete(name + ".torrador");
        System.IO.File.Delete(name + ".mmmfinal");
        System.IO.File.Delete(name + ".mmmmm");
        System.IO.File.Delete(name + ".mmmmmm");
    }


    /// <summary>
    /// Writes the decrypted bytes to the same path with an extra m appended and leaves the
    /// encrypted file in place.
    /// </summary>
    private static void DecryptSession(string filepath, byte[] ki)
    {
        byte[] file = System.IO.File.ReadAllBytes(filepath);
        System.IO.File.WriteAllBytes(filepath+"m", FileManagement.Decrypt(file, ki));
    }

    // Restricts deserialized types to the app's own data types and plain framework value and collection types.
    internal sealed class SessionTypeBinder : System.Runtime.Serialization.SerializationBinder
    {
        /// <summary>
        /// A type that does not resolve or is not allowed throws, which aborts the whole
        /// Deserialize call.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            var type = Type.GetType(typeName + ", " + assemblyName);
            if (type == null || !IsAllowed(type))
            {
                throw new System.Runtime.Serialization.SerializationException("Type not allowed: " + typeName);
            }
            return type;
        }

        private static bool IsAllowed(Type type)
        {
            // Arrays are judged by their element type, including nested arrays such as int[][].
            while (type.IsArray)
            {
                type = type.GetElementType();
            }

            // Delegates are rejected before the assembly check, so even delegate types from the
            // app's own assembly fail.
            if (typeof(Delegate).IsAssignableFrom(type))
            {
                return false;
            }

            if (type.Assembly == typeof(Session).Assembly)
            {
                return true;
            }

            // Outside the assembly that defines Session, only core library types can pass, and
            // only in the cases below.
            if (type.Assembly != typeof(object).Assembly)
            {
                return false;
            }

            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) ||
                type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(Guid))
            {
                return true;
            }

            // Generic collections pass only when every type argument passes too; e.g. List<string>
            // passes, while a Dictionary with a delegate value type fails.
            if (type.Namespace == "System.Collections.Generic")
            {
                if (type.IsGenericType)
                {
                    foreach (var argument in type.GetGenericArguments())
                    {
                        if (!IsAllowed(argument))
                        {
                            return false;
                        }
                    }
                }
                return true;
            }

            return false;
        }
    }
}
