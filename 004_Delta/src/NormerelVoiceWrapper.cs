/*
 * Measures the microphone level of each buffer before encoding and then passes the buffer to the
 * base encoder unchanged.
 */
using UnityEngine;
using PelnoTia.VoiceChat;

public class NormerelVoiceWrapper : NormerelVoice
{
    /// <summary>
    /// 入力ボリュームの最小値(dB)
    /// </summary>
    public const float MIC_VOLUME_MIN = -30.0f;

    /// <summary>
    /// 入力ボリュームの最大値(dB)
    /// </summary>
    public const float MIC_VOLUME_MAX = 40.0f;

    /// <summary>
    /// 現在の入力ボリューム(dB)
    /// </summary>
    public float MicVolume { get; private set; }

    public override bool OnPreEncode(float[] voice, int channels, int samplingRate)
    {
        float sumValue = 0;
        for (int i = 0; i < voice.Length; i++)
        {
            sumValue += voice[i] * voice[i];
        }
        // RMS is taken over every sample, with channels interleaved, and expressed in dB relative
        // to 0.01. An RMS of 0.01 gives 0 dB and 0.1 gives 20 dB. Silence gives negative infinity,
        // and an empty buffer gives NaN. MIC_VOLUME_MIN and MIC_VOLUME_MAX are not applied here.
        float rms = Mathf.Sqrt(sumValue / voice.Length);
        MicVolume = 20 * Mathf.Log10(rms / 0.01f);

        return base.OnPreEncode(voice, channels, samplingRate);
    }
}
