/*
 * Decodes 16-bit signed PCM bytes, two per sample in machine byte order, into floats from -1 up to
 * just under 1; an odd last byte is ignored.
 */
using System;
using UnityEngine;

public class VirtualHumanVoiceInput
{
    // 16bitのbyte配列をFloatに変換
    public float[] DecodeToFloatArray(byte[] audioData)
    {
        int bitScale = 2; // 16bitなので2byte
        int floatCount = audioData.Length / bitScale;
        float[] floatData = new float[floatCount];

        // 量子化されたデータから音声データを復元しています
        for (int i = 0; i < floatCount; i++)
        {
            float data = BitConverter.ToInt16(audioData, i * bitScale) / 32768f;
            floatData[i] = data;
        }

        return floatData;
    }
}
