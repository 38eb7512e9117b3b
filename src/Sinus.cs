/*
 * Writes a stereo sine tone in Unity's audio filter callback. With binaurals on, each ear is
 * shifted by half of BinauralFrequency in opposite directions. With isochronics on, the gain is
 * also modulated by a sine at BinauralFrequency.
 */
using UnityEngine;

public class Sinus : MonoBehaviour
{

    public bool useBinaureals = true;
    public double BaseFrequency = 440.0;
    public double BinauralFrequency = 20.0;
    public double gain = 0.05;

    /// <summary>
    /// This fixed rate turns hertz into the phase step per sample.
    /// </summary>
    private double sampling_frequency = 48000.0;

    public bool useIsochronics = false;
    private double incrementIso;
    private double phaseIso;

    private double incrementLeft;
    private double phaseLeft;
    private double incrementRight;
    private double phaseRight;

    public float Intensity = 1;

    void OnAudioFilterRead(float[] data, int channels)
    {
        double leftFrequency = BaseFrequency;
        double rightFrequency = BaseFrequency;

        if (useBinaureals)
        {
            // For example, base 440 with binaural 20 gives 430 Hz left and 450 Hz right, a 20 Hz
            // difference.
            leftFrequency = BaseFrequency - BinauralFrequency / 2.0;
            rightFrequency = BaseFrequency + BinauralFrequency / 2.0;
        }

        // The gain is capped at 1; for example, gain 0.05 with Intensity 40 gives 2.0, which is
        // cut to 1.0.
        double finalGain = gain * Intensity;
        if (finalGain > 1.0)
            finalGain = 1.0;

        double currentGain = finalGain;

        // This is the radians advanced per sample; 440 Hz at 48000 gives about 0.0576.
        incrementLeft = leftFrequency * 2.0 * System.Math.PI / sampling_frequency;
        incrementRight = rightFrequency * 2.0 * System.Math.PI / sampling_frequency;
        incrementIso = BinauralFrequency * 2.0 * Mathf.PI / sampling_frequency;

        // The loop steps one frame at a time and writes only the first two channels of each frame,
        // as left and right.
        for (int i = 0; i < data.Length; i = i + channels)
        {

            phaseLeft += incrementLeft;
            phaseRight += incrementRight;
            phaseIso += incrementIso;

            // The sine swings from -1 to 1, so the gain also goes negative, inverting the wave
            // during the lower half rather than only silencing it.
            if (useIsochronics)
                currentGain = finalGain * System.Math.Sin(phaseIso);

            data[i] = (float)(currentGain * System.Math.Sin(phaseLeft));
            data[i + 1] = (float)(currentGain * System.Math.Sin(phaseRight));

            // Wrapping the phase keeps the sine's argument small during long playback.
            if (phaseLeft > 2.0 * System.Math.PI)
                phaseLeft -= 2.0 * System.Math.PI;
            if (phaseRight > 2.0 * System.Math.PI)
                phaseRight -= 2.0 * System.Math.PI;



        }



    }
}
