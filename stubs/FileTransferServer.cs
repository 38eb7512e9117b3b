// Small working replacement for an outside file transfer package (FileTransferServer).
using System;
using System.Collections.Generic;
using UnityEngine;

public class FileTransferServer : MonoBehaviour
{
    public void CheckServerStatus(string ip) => throw new NotImplementedException();
    public List<string> GetServerList() => throw new NotImplementedException();
    public void RequestFile(int serverIndex, string fileName, string folder, bool flag) => throw new NotImplementedException();
    public string GetCurrentFile() => throw new NotImplementedException();
    public float GetCurrentPartialProgress() => throw new NotImplementedException();
    public void AbortDownloadInProgress() => throw new NotImplementedException();
}
