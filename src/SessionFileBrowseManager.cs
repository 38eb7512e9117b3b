/*
 * Each time it is enabled, it shows the file chooser with both status texts hidden and registers
 * CallbackYes. Choosing a file swaps the chooser for the status line, which reports whether
 * TorradorFileHandler.UnzipTemporaryFile succeeded.
 */
using TMPro;
using UnityEngine;

public class SessionFileBrowseManager : MonoBehaviour {
    public FileChooser myFilechooser;
    public TextMeshProUGUI OpenResultStatus;
    public TextMeshProUGUI NoPermissionText;

    private void OnEnable() {
        EnableFileBrowser();
    }

    private void EnableFileBrowser() {
        myFilechooser.gameObject.SetActive(true);
        OpenResultStatus.gameObject.SetActive(false);
        NoPermissionText.gameObject.SetActive(false);

        // This is reassigned on every enable, which replaces any callback set earlier.
        myFilechooser.callbackYes = CallbackYes;
    }

    private void CallbackYes(string s) {
        Debug.Log("Open clicked: " + s);

        myFilechooser.gameObject.SetActive(false);
        OpenResultStatus.gameObject.SetActive(true);
        // The status shows before unpacking starts and is overwritten with the result once the
        // call returns.
        UpdateStatus("Opening " + s);

        if (TorradorFileHandler.UnzipTemporaryFile(s)) {
            UpdateStatus("Done. Session added successfully");
        } else {
            UpdateStatus("Opening file failed, error while reading file");
        }
    }

    private void UpdateStatus(string status) {
        OpenResultStatus.text = "Status: " + status;
    }
}
