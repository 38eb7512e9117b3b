// Small working replacements for outside packages that can't be had (each says what it stands in
// for), and stand-ins for devices and OS dialogs whose answers come from the host.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using UnityEngine;

/// <summary>Replacement for a native zip plugin: extracts with System.IO.Compression.</summary>
public static class lzip
{
    /// <summary>Extracts zipFile into outPath, overwriting; 1 on success, a negative value on failure.
    /// progress[0] counts the extracted entries.</summary>
    public static int decompress_File(string zipFile, string outPath, int[] progress)
    {
        try
        {
            using var archive = ZipFile.OpenRead(zipFile);
            var root = Path.GetFullPath(outPath);
            foreach (var entry in archive.Entries)
            {
                var target = Path.GetFullPath(Path.Combine(root, entry.FullName));
                if (entry.FullName.EndsWith("/")) Directory.CreateDirectory(target);
                else
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    entry.ExtractToFile(target, true);
                }
                if (progress != null && progress.Length > 0) progress[0]++;
            }
            return 1;
        }
        catch (FileNotFoundException) { return -1; }
        catch (Exception) { return -2; }
    }
}

/// <summary>Stand-in for the Cardboard viewer's magnet button (a device): the host fires it.</summary>
public class CardboardMagnetSensor : MonoBehaviour
{
    public static event Action OnCardboardTrigger;
    public static void Trigger() => OnCardboardTrigger?.Invoke();
    internal static void Reset() => OnCardboardTrigger = null;
}

/// <summary>Stand-in for an outside file browser panel: the host's `pick` answers it.</summary>
public class FileChooser : MonoBehaviour
{
    public Action<string> callbackYes;
}

/// <summary>Stand-in for the OS file dialog: answers with what the host picked beforehand
/// (`pick`), and is canceled when nothing was picked.</summary>
public static class NativeFileDialog
{
    public static string[] NextAnswer;

    public static void OpenMultipleFilesPanel(string title, string directory, string[] extensions, Action<bool, string[]> callback)
    {
        var answer = NextAnswer;
        NextAnswer = null;
        callback(answer == null || answer.Length == 0, answer ?? new string[0]);
    }
}

/// <summary>Attribute of an outside audio manager that shows a note in Unity's inspector.</summary>
[AttributeUsage(AttributeTargets.Field)]
public class InspectorNote : Attribute
{
    public InspectorNote(string title, string note) { }
}

/// <summary>Replacement for an outside audio manager's sound reference: plays its clip through the
/// engine stand-in's audio at a position. The clip is a blank placeholder (the art is missing).</summary>
[Serializable]
public class SoundFXRef
{
    public string name = "";
    public AudioClip clip;
    GameObject player;

    public void PlaySoundAt(Vector3 position, float delay = 0f, float volume = 1f, float pitch = 1f)
    {
        if (player == null) player = new GameObject("SoundFX " + name);
        var source = player.GetComponent<AudioSource>() ?? player.AddComponent<AudioSource>();
        player.transform.position = position;
        source.clip = clip ?? AudioClip.Create(name, AudioSource.OutputRate, 1, AudioSource.OutputRate, false);
        source.volume = volume;
        source.Play();
    }
}

namespace CurvedUI
{
    /// <summary>Replacement for an outside curved-UI raycaster: finds UI elements under a screen point.</summary>
    public class CurvedUIRaycaster : MonoBehaviour
    {
        public List<GameObject> GetObjectsUnderScreenPos(Vector2 pos) =>
            FindObjectsOfType<UnityEngine.UI.Graphic>().Select(g => g.gameObject).Distinct()
                .Where(go => go.transform is RectTransform r && r.Contains(pos)).ToList();
    }
}

namespace UIWidgets
{
    /// <summary>Replacement for an outside list widget's item description.</summary>
    public class ListViewIconsItemDescription
    {
        public Sprite Icon;
        public string Name;
    }

    /// <summary>Replacement for an outside list widget's item.</summary>
    public class ListViewItem
    {
    }

    /// <summary>Replacement for an outside list widget: its entries, and selecting one raises OnSelect.</summary>
    public class ListViewIcons : MonoBehaviour
    {
        public List<ListViewIconsItemDescription> DataSource = new List<ListViewIconsItemDescription>();
        public int SelectedIndex = -1;
        public event Action<int, ListViewItem> OnSelect;

        public ListViewIconsItemDescription SelectedItem =>
            SelectedIndex >= 0 && SelectedIndex < DataSource.Count ? DataSource[SelectedIndex] : null;

        internal override string Describe() => "entries " + string.Join(", ", DataSource.Select(d => d.Name)) + " selected " + SelectedItem?.Name;

        public void Select(int index)
        {
            SelectedIndex = index;
            OnSelect?.Invoke(index, new ListViewItem());
        }
    }
}

namespace RuntimeAudioClipLoader
{
    /// <summary>Replacement for an outside audio loader: decodes .wav (its header), .ogg (NVorbis) and
    /// .mp3 (NLayer) into an AudioClip.</summary>
    public static class Manager
    {
        public static AudioClip Load(string filePath, bool doStream = false, bool loadInBackground = true, bool useCache = true)
        {
            AudioClip clip;
            try
            {
                var name = Path.GetFileNameWithoutExtension(filePath);
                switch (Path.GetExtension(filePath).ToLowerInvariant())
                {
                    case ".ogg":
                        using (var vorbis = new NVorbis.VorbisReader(filePath))
                            clip = Decode(name, vorbis.Channels, vorbis.SampleRate, (b, n) => vorbis.ReadSamples(b, 0, n));
                        break;
                    case ".mp3":
                        using (var mp3 = new NLayer.MpegFile(filePath))
                            clip = Decode(name, mp3.Channels, mp3.SampleRate, (b, n) => mp3.ReadSamples(b, 0, n));
                        break;
                    default:
                        clip = LoadWav(name, File.ReadAllBytes(filePath));
                        break;
                }
            }
            catch (Exception e)
            {
                Debug.LogError("could not load " + filePath + ": " + e.Message);
                clip = AudioClip.Create(Path.GetFileNameWithoutExtension(filePath), 0, 1, 48000, false);
            }
            return clip;
        }

        static AudioClip Decode(string name, int channels, int rate, Func<float[], int, int> read)
        {
            var samples = new List<float>();
            var buffer = new float[4096 * channels];
            for (int n; (n = read(buffer, buffer.Length)) > 0;) samples.AddRange(buffer.Take(n));
            return Clip(name, channels, rate, samples.ToArray());
        }

        static AudioClip Clip(string name, int channels, int rate, float[] samples)
        {
            var clip = AudioClip.Create(name, samples.Length / channels, channels, rate, false);
            clip.SetData(samples, 0);
            return clip;
        }

        static AudioClip LoadWav(string name, byte[] bytes)
        {
            if (bytes.Length < 12 || System.Text.Encoding.ASCII.GetString(bytes, 0, 4) != "RIFF" || System.Text.Encoding.ASCII.GetString(bytes, 8, 4) != "WAVE")
                throw new InvalidDataException("not a RIFF/WAVE file");
            int format = 0, channels = 0, rate = 0, bits = 0;
            for (int pos = 12; pos + 8 <= bytes.Length;)
            {
                var id = System.Text.Encoding.ASCII.GetString(bytes, pos, 4);
                int size = BitConverter.ToInt32(bytes, pos + 4);
                int body = pos + 8;
                if (id == "fmt ")
                {
                    format = BitConverter.ToInt16(bytes, body); channels = BitConverter.ToInt16(bytes, body + 2);
                    rate = BitConverter.ToInt32(bytes, body + 4); bits = BitConverter.ToInt16(bytes, body + 14);
                }
                else if (id == "data")
                {
                    if (channels == 0) throw new InvalidDataException("data before fmt");
                    int width = bits / 8, count = Math.Min(size, bytes.Length - body) / width;
                    var samples = new float[count - count % channels];
                    for (int i = 0; i < samples.Length; i++)
                    {
                        int at = body + i * width;
                        samples[i] = format == 3 && bits == 32 ? BitConverter.ToSingle(bytes, at)
                            : bits == 8 ? (bytes[at] - 128) / 128f
                            : bits == 16 ? BitConverter.ToInt16(bytes, at) / 32768f
                            : bits == 24 ? ((bytes[at] | bytes[at + 1] << 8 | (sbyte)bytes[at + 2] << 16) / 8388608f)
                            : BitConverter.ToInt32(bytes, at) / 2147483648f;
                    }
                    return Clip(name, channels, rate, samples);
                }
                pos = body + size + (size & 1);
            }
            throw new InvalidDataException("no data chunk");
        }
    }
}
