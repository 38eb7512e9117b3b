using System;

/// <summary>
/// A session as the headset stores it (.mmmcore, BinaryFormatter). Files written with
/// formatVersion 1 carry a SessionAddendumV1 after it.
/// </summary>
[Serializable]
public class Session
{
    [Serializable]
    public class AudioFile
    {
        public string Path;
    }

    [Serializable]
    public class TextSubliminals
    {
        public string Subliminals;
    }

    [Serializable]
    public class MindSyncSettings
    {
        public bool UseBinauralBeats;
        public bool UseSlowStrobe;
        public bool UseIsochronicTones;
        public float BinauralBaseFrequency;
        public float TranceFrequency;
        public float WakeFrequency;
        public int BringDownTime;
        public int WakeUpTime;
        public bool ShouldOscillateInTrance;
        public float OscillationFrequencyRange;
        public float OscillationTime;
        public float CustomLength;
    }

    [Serializable]
    public class SubliminalSettings
    {
        public float StayMin;
        public float StayMax;
        public float ScaleMin;
        public float ScaleMax;
        public float FadeInTime;
        public float FadeOutTime;
        public float MaxOpacity;
        public float Interval;
    }

    public string Name;
    public string Description;
    public AudioFile audiofile;
    public TextSubliminals textSubliminals;
    public string HypnoticEffect;
    public MindSyncSettings mindSyncSettings;
    public bool IsLooping;
    public string textScript;
    public bool ContainsIconPng;
    public byte[] IconData;
    public SubliminalSettings TextSubliminalsSettings;
    public SubliminalSettings ImageSubliminalsSettings;
    public int formatVersion;
}

/// <summary>Lengths measured once, stored after the core when formatVersion is 1.</summary>
[Serializable]
public class SessionAddendumV1
{
    public float Audiolength;
    public float textscriptLength;
}

/// <summary>A core with its addendum; a core read without one gets an empty addendum, and an old core
/// without mind-sync settings gets them all off (CustomLength 0), as the Sessionmaker writes them.</summary>
public class Session_1_1
{
    private readonly Session core;
    private readonly SessionAddendumV1 addendum;

    public Session_1_1(Session core, SessionAddendumV1 addendum)
    {
        this.core = core;
        this.addendum = addendum ?? new SessionAddendumV1();
        if (core.mindSyncSettings == null)
        {
            core.mindSyncSettings = new Session.MindSyncSettings();
        }
    }

    public Session getSessionCore() { return core; }
    public SessionAddendumV1 getAddedndumV1() { return addendum; }

    public string Name { get { return core.Name; } }
    public string Description { get { return core.Description; } }
    public Session.AudioFile audiofile { get { return core.audiofile; } }
    public Session.TextSubliminals textSubliminals { get { return core.textSubliminals; } }
    public string HypnoticEffect { get { return core.HypnoticEffect; } }
    public Session.MindSyncSettings mindSyncSettings { get { return core.mindSyncSettings; } }
    public bool IsLooping { get { return core.IsLooping; } }
    public string textScript { get { return core.textScript; } }
    public Session.SubliminalSettings TextSubliminalsSettings { get { return core.TextSubliminalsSettings; } }
    public Session.SubliminalSettings ImageSubliminalsSettings { get { return core.ImageSubliminalsSettings; } }
    public int formatVersion { get { return core.formatVersion; } set { core.formatVersion = value; } }
    public float Audiolength { get { return addendum.Audiolength; } set { addendum.Audiolength = value; } }
    public float textscriptLength { get { return addendum.textscriptLength; } set { addendum.textscriptLength = value; } }
}

/// <summary>The readable part of a finalized session (.mmmfinal) beside its encrypted archive.</summary>
[Serializable]
public class FinalSessionDescription
{
    public string Name;
    public string Description;
    public bool ContainsIconPng;
    public byte[] IconData;
}
