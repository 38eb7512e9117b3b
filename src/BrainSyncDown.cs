/*
 * Computes a beat frequency from a running clock and pushes it into the Sinus tone generator and a
 * strobe canvas group. Settings come either from a file through InitFromFileSettings or from the
 * serialized HardcodedSettings. Begin resets the clock, strobe phase and outputs, and Update then
 * advances the clock each frame. GetBeatFrequency reads the settings and sessionTime fields on
 * every call, so SetSessionTime takes effect immediately, even mid-session.
 */
using UnityEngine;

/// <summary>
/// Mind sync: a beat frequency that goes from WakeFrequency down to TranceFrequency over
/// BringDownTime seconds, stays there (swinging by OscillationFrequencyRange over OscillationTime
/// when asked), and rises back to WakeFrequency over the last WakeUpTime seconds of the session.
/// The beat drives the Sinus tones (with the BrainSyncSfx preference on) and the strobe (with
/// BrainSyncVfx on).
/// </summary>
public class BrainSyncDown : MonoBehaviour
{
    public AudioSource ToneSource;
    public Sinus Tones;
    public CanvasGroup Strobe;
    public float StrobeMaxAlpha = 1f;

    [SerializeField] private Session.MindSyncSettings HardcodedSettings = new Session.MindSyncSettings();

    private Session.MindSyncSettings settings;
    /// <summary>
    /// A value of -1 means there is no known end; GetBeatFrequency ramps back up only when this is
    /// positive.
    /// </summary>
    private float sessionTime = -1;
    private float clock;
    private float strobePhase;
    private bool running;
    private bool useTones;
    private bool useStrobe;

    public float CurrentBeatFrequency { get; private set; }

    public void InitFromFileSettings(Session.MindSyncSettings newSettings)
    {
        settings = newSettings;
    }

    /// <summary>Seconds the session runs, -1 while looping (it then never wakes up).</summary>
    public void SetSessionTime(float seconds)
    {
        sessionTime = seconds;
    }

    public float GetCustomLength()
    {
        return settings != null ? settings.CustomLength : 0f;
    }

    public void StartNow()
    {
        Begin(settings);
    }

    public void HardcodedSessionStartNow()
    {
        settings = HardcodedSettings;
        Begin(settings);
    }

    private void Begin(Session.MindSyncSettings mindSync)
    {
        clock = 0;
        strobePhase = 0;
        // With null settings the component stays idle: Update returns at once, so UpdateBeat never
        // reaches GetBeatFrequency.
        running = mindSync != null;
        if (!running) return;

        // Tones play only if the session asks for binaural or isochronic tones and the sfx
        // preference is above zero; the preference counts as 1 when it has never been stored. The
        // strobe follows the same rule with the vfx preference.
        useTones = (mindSync.UseBinauralBeats || mindSync.UseIsochronicTones) &&
                   PlayerPrefs.GetInt(SettingsUiManager.brainSyncSfxPrefString, 1) > 0;
        useStrobe = mindSync.UseSlowStrobe && PlayerPrefs.GetInt(SettingsUiManager.brainSyncVfxPrefString, 1) > 0;

        Tones.enabled = useTones;
        if (useTones)
        {
            Tones.BaseFrequency = mindSync.BinauralBaseFrequency;
            Tones.useBinaureals = mindSync.UseBinauralBeats;
            Tones.useIsochronics = mindSync.UseIsochronicTones;
            ToneSource.Play();
        }
        else
        {
            ToneSource.Stop();
        }
        // The strobe starts dark; when useStrobe is off it stays at 0, because UpdateBeat never
        // touches it.
        Strobe.alpha = 0;
        UpdateBeat();
    }

    void Update()
    {
        if (!running) return;
        clock += Time.deltaTime;
        UpdateBeat();
    }

    private void UpdateBeat()
    {
        CurrentBeatFrequency = GetBeatFrequency(clock);
        if (useTones)
        {
            Tones.BinauralFrequency = CurrentBeatFrequency;
        }
        if (useStrobe)
        {
            // The phase advances by the beat cycles elapsed this frame and wraps at 1, so the
            // strobe is lit for the first half of each cycle. For example, at 10 Hz and 0.02 s per
            // frame the phase steps by 0.2, giving about three lit frames and two dark ones per
            // cycle.
            strobePhase = (strobePhase + CurrentBeatFrequency * Time.deltaTime) % 1f;
            Strobe.alpha = strobePhase < 0.5f ? StrobeMaxAlpha : 0f;
        }
    }

    public float GetBeatFrequency(float time)
    {
        var s = settings;
        float frequency;
        // The bring-down is linear from wake to trance: WakeFrequency 10, TranceFrequency 4 and
        // BringDownTime 60 give 7 Hz at 30 s. With BringDownTime 0 this branch is skipped, because
        // a clock starting at 0 is never below 0, so there is no division by zero.
        if (time < s.BringDownTime)
        {
            frequency = Mathf.Lerp(s.WakeFrequency, s.TranceFrequency, time / s.BringDownTime);
        }
        else
        {
            frequency = s.TranceFrequency;
            // A sine with amplitude OscillationFrequencyRange and period OscillationTime swings
            // around the trance frequency, starting at phase zero when the bring-down ends; the >
            // 0 check avoids dividing by zero.
            if (s.ShouldOscillateInTrance && s.OscillationTime > 0)
            {
                frequency += s.OscillationFrequencyRange *
                             Mathf.Sin(2 * Mathf.PI * (time - s.BringDownTime) / s.OscillationTime);
            }
        }

        // The wake-up blends whatever the earlier phase produced toward WakeFrequency over the
        // last WakeUpTime seconds. With sessionTime 600 and WakeUpTime 60 it starts at 540 and is
        // halfway at 570. Mathf.Lerp clamps t, so past sessionTime the result stays at
        // WakeFrequency.
        var wakeUpStart = sessionTime - s.WakeUpTime;
        if (sessionTime > 0 && s.WakeUpTime > 0 && time > wakeUpStart)
        {
            frequency = Mathf.Lerp(frequency, s.WakeFrequency, (time - wakeUpStart) / s.WakeUpTime);
        }
        return frequency;
    }
}
