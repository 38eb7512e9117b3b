/*
 * Shows a session's title and icon in a delete confirmation panel and, when confirmed, removes the
 * session's stored file together with the folder named after that file without its extension.
 */
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SessionDeleteInfoPresenter : MonoBehaviour {
    public HubSceneManager HubScenManager;
    private TextMeshProUGUI titleText;
    private Image iconImage;

    private string filename;

    private bool isStandAloneScene;

    public void OnEnable() {
        // Children are looked up by name on every enable, so SetInfo only works after OnEnable has
        // run.
        titleText = transform.Find("Title").GetComponent<TextMeshProUGUI>();
        iconImage = transform.Find("Image").GetComponent<Image>();
    }

    public void SetInfo(SessionContainer.SessionDescriptor info) {
        titleText.text = info.Title;
        iconImage.sprite = info.Icon;
        filename = info.filename;
        isStandAloneScene = info.isStandAloneScene;
    }

    public UnityEvent OnDeleteStart;
    public UnityEvent OnDeleteFinished;

    public void OnDeleteButton() {
        OnDeleteStart.Invoke();
        var path = Application.persistentDataPath + "/" + TorradorGlobals.version1PathSuffix;

        // With no session folder at all this returns before OnDeleteFinished is raised.
        if (!Directory.Exists(path)) {
            return;
        }

        var filename = path + "/" + this.filename;
        // Example: filename "a.mmmcore" gives the file base/a.mmmcore and the folder base/a. Both
        // must exist, otherwise nothing is deleted.
        var correspondingCoreDirectoryPath = path + "/" + Path.GetFileNameWithoutExtension(filename);

        if (File.Exists(filename) && Directory.Exists(correspondingCoreDirectoryPath)) {
            Debug.Log("correctly identified files");
            Debug.Log("TODO: remove core file and path for " + this.filename);
            File.Delete(filename);
            Directory.Delete(correspondingCoreDirectoryPath, true);
        } else {
            Debug.Log("NOT correctly identified files");
        }

        OnDeleteFinished.Invoke();
    }
}
