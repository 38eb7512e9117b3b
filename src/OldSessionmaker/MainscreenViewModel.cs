/*
 * Keeps the edited session's files in a working folder under persistentDataPath and moves them in
 * and out of it. Images and the audio file are copied in, overwriting same-named files. Open
 * replaces the working folder with the folder lying beside an opened core file.
 * ExportTransmittableSession zips the model's session data with the working folder's audio and
 * pictures. The model records only the audio file's name, so export resolves it against
 * WorkingFolder; pictures come from listing sublimpics/, not from the model.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using OldSessionmaker;
using UnityEngine;

namespace TorradorSessionmaker
{
    /// <summary>
    /// The session being edited: its SessionModel, and its working folder under
    /// persistentDataPath that holds the audio file and sublimpics/.
    /// </summary>
    public class MainscreenViewModel : MonoBehaviour
    {
        /// <summary>
        /// One name serves the working folder, the archive, its core entry and the folder entry
        /// inside it, so all of them match.
        /// </summary>
        public const string TransmittableName = "TransmittableSession";

        public SessionModel Model = new SessionModel();

        public string WorkingFolder
        {
            get { return Application.persistentDataPath + "/" + TransmittableName; }
        }

        private string PicturesFolder
        {
            get { return WorkingFolder + "/sublimpics"; }
        }

        public void CopyImagesToSession(string[] paths)
        {
            Directory.CreateDirectory(PicturesFolder);
            foreach (var path in paths)
            {
                // Only the file name is kept, so two pictures with the same name from different
                // folders end up as one file, the later copy winning.
                File.Copy(path, PicturesFolder + "/" + Path.GetFileName(path), true);
            }
        }

        public string[] GetSublimPictures()
        {
            if (!Directory.Exists(PicturesFolder))
            {
                // A session with no pictures copied yet exports none.
                return new string[0];
            }
            return Directory.GetFiles(PicturesFolder).OrderBy(p => p).ToArray();
        }

        public void RemoveSubliminalPicture(string fileName)
        {
            // fileName is joined to the pictures folder, so it must be a bare name as
            // GetSublimPictures' paths reduce to, not a full path.
            File.Delete(PicturesFolder + "/" + fileName);
        }

        /// <summary>Copies the audio file into the working folder; the model names it.</summary>
        public void SetAudioFile(string path)
        {
            Directory.CreateDirectory(WorkingFolder);
            var name = Path.GetFileName(path);
            File.Copy(path, WorkingFolder + "/" + name, true);
            // Only the name is stored; export joins it to WorkingFolder.
            Model.AudioFile = name;
        }

        /// <summary>
        /// Opens NAME.mmmcore (the session and its folder NAME/ become the working copy) or
        /// NAME.mmmfinal (only name, description and icon). True for a finalized session.
        /// </summary>
        public bool Open(string path)
        {
            var formatter = new BinaryFormatter();
            formatter.Binder = new TorradorFileHandler.SessionTypeBinder();
            using (var stream = File.OpenRead(path))
            {
                // The comparison is case-sensitive, so ".MMMFINAL" takes the core branch below.
                if (Path.GetExtension(path) == ".mmmfinal")
                {
                    Model.LoadSessionFromFinalData((FinalSessionDescription)formatter.Deserialize(stream));
                    // A finalized session leaves the working folder untouched.
                    return true;
                }
                Model.LoadSessionFromData((Session)formatter.Deserialize(stream));
            }

            // For /x/foo.mmmcore the session folder is /x/foo.
            var sessionFolder = Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path));
            // a session opened where it lies in the working folder is its own working copy
            if (Path.GetFullPath(sessionFolder) == Path.GetFullPath(WorkingFolder))
            {
                // Going on would delete the very folder the files are copied from.
                return false;
            }
            if (Directory.Exists(WorkingFolder))
            {
                // Deleting first keeps files of the previous session from surviving into this one.
                Directory.Delete(WorkingFolder, true);
            }
            Directory.CreateDirectory(WorkingFolder);
            if (Directory.Exists(sessionFolder))
            {
                foreach (var file in Directory.GetFiles(sessionFolder, "*", SearchOption.AllDirectories))
                {
                    // Subfolders are kept: /x/foo/sublimpics/a.png becomes
                    // WorkingFolder/sublimpics/a.png.
                    var target = WorkingFolder + "/" + Path.GetRelativePath(sessionFolder, file);
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(file, target, true);
                }
            }
            return false;
        }

        /// <summary>
        /// Writes TransmittableSession.torrador into persistentDataPath: the core (Session, then
        /// SessionAddendumV1) and the folder with the audio file and sublimpics/.
        /// </summary>
        public string ExportTransmittableSession()
        {
            var session = Model.CreateSessionData();
            // Version 1 tells readers that an addendum follows the core on the same stream.
            session.formatVersion = 1;
            var archivePath = Application.persistentDataPath + "/" + TransmittableName + ".torrador";
            // ZipFile.Open in Create mode fails on an existing file, so the old archive is removed
            // first.
            File.Delete(archivePath);
            using (var archive = ZipFile.Open(archivePath, ZipArchiveMode.Create))
            {
                using (var core = archive.CreateEntry(TransmittableName + ".mmmcore").Open())
                {
                    var formatter = new BinaryFormatter();
                    formatter.Serialize(core, session);
                    // The addendum is written with its default lengths of zero.
                    formatter.Serialize(core, new SessionAddendumV1());
                }
                // The explicit folder entry makes the folder exist on extraction even with no
                // audio or pictures.
                archive.CreateEntry(TransmittableName + "/");
                var audioPath = WorkingFolder + "/" + session.audiofile.Path;
                // A missing or unnamed audio file is skipped without an error.
                if (!string.IsNullOrEmpty(session.audiofile.Path) && File.Exists(audioPath))
                {
                    archive.CreateEntryFromFile(audioPath, TransmittableName + "/" + session.audiofile.Path);
                }
                foreach (var picture in GetSublimPictures())
                {
                    archive.CreateEntryFromFile(picture, TransmittableName + "/sublimpics/" + Path.GetFileName(picture));
                }
            }
            return archivePath;
        }
    }
}
