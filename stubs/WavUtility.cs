// Stands in for the WavUtility script: an AudioClip to and from 16-bit PCM WAV bytes.
using System;
using System.IO;
using System.Text;
using UnityEngine;

public class WavUtility
{
    public static byte[] FromAudioClip(AudioClip audioClip)
    {
        var samples = new float[audioClip.samples * audioClip.channels];
        audioClip.GetData(samples, 0);
        using (var stream = new MemoryStream())
        using (var writer = new BinaryWriter(stream))
        {
            int dataSize = samples.Length * 2;
            writer.Write(Encoding.ASCII.GetBytes("RIFF"));
            writer.Write(36 + dataSize);
            writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            writer.Write(16);
            writer.Write((short)1);
            writer.Write((short)audioClip.channels);
            writer.Write(audioClip.frequency);
            writer.Write(audioClip.frequency * audioClip.channels * 2);
            writer.Write((short)(audioClip.channels * 2));
            writer.Write((short)16);
            writer.Write(Encoding.ASCII.GetBytes("data"));
            writer.Write(dataSize);
            foreach (var s in samples) writer.Write((short)(Mathf.Clamp(s, -1f, 1f) * short.MaxValue));
            return stream.ToArray();
        }
    }

    /// <summary>Reads a PCM WAV file of 8, 16, 24 or 32-bit samples.</summary>
    public static AudioClip ToAudioClip(byte[] fileBytes, int offsetSamples = 0, string name = "wav")
    {
        int channels = BitConverter.ToInt16(fileBytes, 22);
        int frequency = BitConverter.ToInt32(fileBytes, 24);
        int bits = BitConverter.ToInt16(fileBytes, 34);
        // Chunks after "fmt " are walked until "data".
        int pos = 12;
        while (Encoding.ASCII.GetString(fileBytes, pos, 4) != "data") pos += 8 + BitConverter.ToInt32(fileBytes, pos + 4);
        int size = Math.Min(BitConverter.ToInt32(fileBytes, pos + 4), fileBytes.Length - pos - 8);
        int bytesPerSample = bits / 8;
        var data = new float[size / bytesPerSample];
        for (int i = 0; i < data.Length; i++)
        {
            int at = pos + 8 + i * bytesPerSample;
            data[i] = bits == 8 ? (fileBytes[at] - 128) / 128f
                : bits == 16 ? BitConverter.ToInt16(fileBytes, at) / 32768f
                : bits == 24 ? (fileBytes[at] | fileBytes[at + 1] << 8 | (sbyte)fileBytes[at + 2] << 16) / 8388608f
                : BitConverter.ToInt32(fileBytes, at) / 2147483648f;
        }
        var clip = AudioClip.Create(name, data.Length / channels, channels, frequency, false);
        clip.SetData(data, offsetSamples);
        return clip;
    }
}
