// Plain stand-in for the Unity engine: audio clips and sources. Each frame a playing source's
// samples (its clip's, else silence) pass through the OnAudioFilterRead of the components on its
// GameObject, as Unity's audio thread does; where UNITY_AUDIO_OUT names a file, the mix is written
// there as a 48 kHz stereo WAV (the audio device's stand-in).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum AudioDataLoadState { Unloaded, Loading, Loaded, Failed }

    public class AudioClip : Object
    {
        internal float[] data = new float[0];
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 48000;
        public int samples => data.Length / channels;
        public float length => (float)samples / frequency;
        public AudioDataLoadState loadState { get; internal set; } = AudioDataLoadState.Loaded;

        /// <summary>
        /// The stream argument is ignored and the samples always sit in an allocated buffer; in
        /// Unity it marks a clip whose samples come from a read callback.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };

        public bool SetData(float[] source, int offsetSamples)
        {
            Array.Copy(source, 0, data, offsetSamples * channels, Math.Min(source.Length, data.Length - offsetSamples * channels));
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        public const int OutputRate = 48000;
        static readonly List<float> mix = new List<float>();
        static double pendingFrames;

        public AudioClip clip;
        public float volume = 1f;
        public bool isPlaying { get; private set; }
        public float time { get; set; }

        public void Play() { isPlaying = true; time = 0; }
        public void Stop() => isPlaying = false;

        internal override string Describe() =>
            $"{(isPlaying ? "playing" : "stopped")} clip {clip?.name} at {transform.position} time {time:F2} volume {volume}";

        /// <summary>The file the mix goes to (UNITY_AUDIO_OUT), or null.</summary>
        public static string OutputPath { get; set; } = Environment.GetEnvironmentVariable("UNITY_AUDIO_OUT");

        internal static void Reset() { mix.Clear(); pendingFrames = 0; }

        internal static void Tick(float dt)
        {
            pendingFrames += dt * OutputRate;
            int frames = (int)pendingFrames;
            pendingFrames -= frames;
            var sum = new float[frames * 2];
            foreach (var source in Engine.Live<AudioSource>().Where(s => s.isPlaying && s.isActiveAndEnabled).ToList())
            {
                var buffer = new float[frames * 2];
                var c = source.clip;
                for (int i = 0; c != null && i < frames; i++)
                {
                    int index = (int)((source.time + (double)i / OutputRate) * c.frequency);
                    if (index >= c.samples) break;
                    buffer[2 * i] = c.data[index * c.channels] * source.volume;
                    buffer[2 * i + 1] = c.data[index * c.channels + c.channels - 1] * source.volume;
                }
                foreach (var b in source.GetComponents<Behaviour>().Where(b => b.isActiveAndEnabled))
                    if (Engine.Method(b.GetType(), "OnAudioFilterRead") != null) Engine.Call(b, "OnAudioFilterRead", buffer, 2);
                for (int i = 0; i < sum.Length; i++) sum[i] += buffer[i];
                source.time += (float)frames / OutputRate;
                if (c != null && source.time >= c.length) source.isPlaying = false;
            }
            if (OutputPath != null) mix.AddRange(sum);
        }

        /// <summary>Writes the mix to OutputPath as a 16-bit 48 kHz stereo WAV.</summary>
        public static void WriteOutput()
        {
            if (OutputPath == null) return;
            using var w = new BinaryWriter(File.Create(OutputPath));
            int bytes = mix.Count * 2;
            w.Write("RIFF".ToCharArray()); w.Write(36 + bytes); w.Write("WAVEfmt ".ToCharArray());
            w.Write(16); w.Write((short)1); w.Write((short)2); w.Write(OutputRate); w.Write(OutputRate * 4); w.Write((short)4); w.Write((short)16);
            w.Write("data".ToCharArray()); w.Write(bytes);
            foreach (var s in mix) w.Write((short)(Math.Clamp(s, -1f, 1f) * 32767));
        }
    }

    /// <summary>Old web loader; the project's audio goes through RuntimeAudioClipLoader instead.</summary>
    public class WWW
    {
        readonly string url;
        public WWW(string url) { this.url = url; }
        /// <summary>
        /// Only the local path of the URL is read, at once and from disk; Unity's WWW downloads the
        /// URL, over HTTP too, before the clip is ready.
        /// </summary>
        public AudioClip GetAudioClip(bool threeD) => RuntimeAudioClipLoader.Manager.Load(new Uri(url).LocalPath, false, true, false);
    }
}
