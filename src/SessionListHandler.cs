/*
 * Builds the library list from the embedded sessions plus every stored session core, then fills a
 * scroll view with one button per entry. Loading runs synchronously on enable; the buttons are
 * then created by a coroutine, one per frame. File sessions are read as a core object optionally
 * followed by an addendum. A descriptor is made with title, icon and a length that is the largest
 * of the audio, mind-sync custom and text-script lengths, or -1 if none is set.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SessionListHandler : MonoBehaviour {
    private List<SessionContainer.SessionDescriptor> sessionList;

    public List<SessionContainer.SessionDescriptor> hardcodedSessions;
    public List<SessionContainer.SessionDescriptor> purchasedSessions;

    public Transform ScrollviewContentRoot;
    public Object SessionItemButtonPrefab;
    public const string version1PathSuffixOld = "v1Sessions";

    private void OnEnable() {
        LoadSessionList();
        StartCoroutine(RepopulateLibraryView());
    }

    private IEnumerator RepopulateLibraryView() {
        ClearList();
        // The yield before each item spreads button creation over frames: ten sessions take ten
        // frames plus the final one.
        for (var index = 0; index < sessionList.Count; index++) {
            yield return null;
            var sessionDescriptor = sessionList[index];
            // The prefab is instantiated under the content root; the cast requires
            // SessionItemButtonPrefab to be a GameObject.
            var newButton = Instantiate(SessionItemButtonPrefab, ScrollviewContentRoot) as GameObject;
            newButton.SetActive(true);

            var sessionContainer = newButton.GetComponent<SessionContainer>();
            sessionContainer.session = sessionDescriptor;

            var image = newButton.transform.Find("Image").GetComponent<Image>();
            image.sprite = sessionDescriptor.Icon;

            var text = newButton.GetComponentInChildren<TextMeshProUGUI>();
            text.text = sessionDescriptor.Title;
        }

        yield return null;
    }

    private void ClearList() {
        // Children are destroyed from the last index down, so removals never shift an index still
        // to be visited.
        for (var i = ScrollviewContentRoot.childCount - 1; i >= 0; i--) {
            Destroy(ScrollviewContentRoot.GetChild(i).gameObject);
        }
    }

    private void LoadSessionList() {
        sessionList = new List<SessionContainer.SessionDescriptor>();
        // The embedded sessions come first; AddRange copies their entries into a new list, so
        // adding file sessions later leaves hardcodedSessions unchanged.
        sessionList.AddRange(GetEmbeddedSession());

        var basePathOld = Application.persistentDataPath + "/" + version1PathSuffixOld;
        var basePath = Application.persistentDataPath + "/" + TorradorGlobals.version1PathSuffix;
        if (Directory.Exists(basePathOld)) {
            // A folder under the old name is moved to the current name before listing, so older
            // installs are picked up.
            Directory.Move(basePathOld, basePath);
        }

        if (!Directory.Exists(basePath)) {
            return;
        }

        var files = FileManagement.ListFiles(basePath, true, false);
        foreach (var name in files) {
            // Only names whose extension is exactly ".mmmcore" are read, and the comparison is
            // case-sensitive.
            if (!".mmmcore".Equals(Path.GetExtension(name))) {
                continue;
            }

            var completeName = basePath + "/" + name;
            try {
                var formatter = new BinaryFormatter();
                formatter.Binder = new TorradorFileHandler.SessionTypeBinder();
                var stream = File.Open(completeName, FileMode.Open);

                Session_1_1 mySession = null;

                {
                    try {
                        var loadedCore = (Session) formatter.Deserialize(stream);

                        // An addendum is read only when the core says format version 1 and the
                        // stream still has bytes after it; SessionManager writes files in that
                        // order.
                        if (loadedCore.formatVersion == 1 && stream.Position < stream.Length) {
                            var loadedAddendum = (SessionAddendumV1) formatter.Deserialize(stream);
                            mySession = new Session_1_1(loadedCore, loadedAddendum);
                        }
                        else {
                            mySession = new Session_1_1(loadedCore, null);
                        }
                    }
                    catch (System.Exception e) {
                        // Context: a core without Addendum is read above with an empty one;
                        //          a damaged .mmcore file is logged here and left out.
                        Debug.LogError(e.Message);
                    }
                }
                stream.Close();

                var newDescriptor = new SessionContainer.SessionDescriptor();

                newDescriptor.isStandAloneScene = false;
                // If the inner catch fired, mySession is still null here, and the resulting
                // exception is caught by the outer handler, so that file gets no entry.
                newDescriptor.Title = mySession.Name;
                newDescriptor.Description = mySession.Description;
                newDescriptor.filename = name;
                newDescriptor.Icon = LoadIconFromSession(mySession.getSessionCore());
                // Example: Audiolength 300, CustomLength 0 and textscriptLength 420 give Length
                // 420. If all three are zero or less, Length becomes -1.
                if (mySession.Audiolength <= 0 && mySession.mindSyncSettings.CustomLength <= 0 && mySession.textscriptLength <= 0) {
                    newDescriptor.Length = -1;
                } else {
                    newDescriptor.Length = Mathf.Max(mySession.mindSyncSettings.CustomLength,Mathf.Max(mySession.Audiolength, mySession.textscriptLength));
                }

                sessionList.Add(newDescriptor);
            }
            catch (System.Exception e) {
                System.Console.WriteLine(e);
            }
        }
    }

    private Sprite LoadIconFromSession(Session data) {
        var iconFromSession = data.ContainsIconPng;
        if (!iconFromSession) {
            return null;
        }

        var iconData = data.IconData;
        // The 2x2 texture is only a placeholder: LoadImage replaces its size and content with the
        // PNG from the core.
        var tex = new Texture2D(2, 2);
        tex.LoadImage(iconData);
        // The sprite covers the whole texture, and Vector2.zero puts its pivot at the bottom-left
        // corner.
        return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.zero);
    }

    private List<SessionContainer.SessionDescriptor> GetEmbeddedSession() {
        return hardcodedSessions;
    }
}
