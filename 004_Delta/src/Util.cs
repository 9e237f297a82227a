/*
 * Converts audio samples between floats near the range -1 to 1, signed 16-bit and 8-bit integers,
 * and little-endian byte pairs, with a few small math helpers. The array methods run each element
 * through the scalar converters, applying offsets and an optional gain.
 */
using System;
using System.IO;
using UnityEngine;

class Util {
    /// <summary>
    /// Fills dest_buf from index 0, two bytes per sample with the low byte first, and throws if it
    /// holds fewer than num * 2 bytes.
    /// </summary>
    static public void FloatToBytes(byte[] dest_buf, float[] data, int ofs, int num, float multiply) {
        int fmt_size = num * 2;
        if (dest_buf.Length < fmt_size) {
            throw (new Exception ());
        }

        for (int i = 0; i < num; i++) {
            short val;

            val = FloatToS16 (data [i + ofs] * multiply);
            BitConverter.GetBytes (val);
            dest_buf [i * 2] = (byte)(val & 0xff);
            dest_buf [i * 2 + 1] = (byte)((val >> 8) & 0xff);
        }
    }

    static public void FloatToS16(short[] dest_buf, float[] data, int destofs, int origofs, int num, float multiply) {
        for (int i = 0; i < num; i++) {
            dest_buf [i + destofs] = FloatToS16 (data [i + origofs] * multiply);
        }
    }

    /// <summary>
    /// Scales by 32768, clamps, then rounds half away from zero; for example 0.5 gives 16384 and
    /// 0.0001 gives 3.2787, then 3.7787, truncated to 3.
    /// </summary>
    static public short FloatToS16(float v) {
        v *= 32768.0f;
        v = Math.Min (v, 32767.0f);
        v = Math.Max (v, -32768.0f);

        return (short)(v + 0.5 * Math.Sign (v));
    }

    static public float S16ToFloat(short s) {
        return (float)s * (1 / 32768.0f);
    }

    static public float S8ToFloat(sbyte sb) {
        return (float)sb * (1 / 128.0f);
    }

    static public void S16ToFloat(float[] dest, short[] from, int destofs, int origofs, int num, float multiply) {
        for (int i = 0; i < num; i++) {
            dest [i + destofs] = S16ToFloat (from [i + origofs]) * multiply;
        }
    }

    /// <summary>
    /// Here num counts bytes, so it must be even; for example bytes 0x00, 0x80 form -32768, giving
    /// -1.0.
    /// </summary>
    static public float[] BytesToFloat(byte[] data, int ofs, int num) {
        if (num % 2 > 0) {
            throw new System.Exception ("bytestofloat: invalid data len:" + num.ToString ());
        }

        float[] fbuf = new float[num / 2];

        for (int i = 0; i < num / 2; i++) {
            short val = (short)(data [ofs + i * 2] | (data [ofs + i * 2 + 1] << 8));

            fbuf [i] = S16ToFloat (val);
        }

        return fbuf;
    }

    /// <summary>
    /// Here num counts samples; BlockCopy copies num * 2 raw bytes.
    /// </summary>
    static public void BytesToS16LE(short[] dest, byte[] from, int num) {
        Buffer.BlockCopy (from, 0, dest, 0, num * 2);
    }

    static public void S8ToFloat(float[] dest, sbyte[] from) {
        for (int i = 0; i < from.Length; i++) {
            dest [i] = S8ToFloat (from [i]);
        }
    }

    /// <summary>
    /// Appends raw 16-bit samples with no header, each written low byte first by BinaryWriter.
    /// </summary>
    static public void DebugAppendPCMFile(string filename, short[] array) {
        using (FileStream fs = new FileStream(filename, FileMode.Append, FileAccess.Write, FileShare.None))
        using (var binaryWriter = new BinaryWriter(fs))
        {
            for (int i = 0; i < array.Length; i++) {
                binaryWriter.Write(array[i]);
            }
        }
    }

    static public float Ease(float x) {
        // Maps 0, 0.5 and 1 to about -0.9993, 0 and 0.9993.
        return (float)Math.Tanh (-4.0f + x * 8);
    }

    static public float DecibelToLinear(float db) {
        // Amplitude decibels, so 0 dB gives 1 and -20 dB gives 0.1.
        return Mathf.Pow(10, db / 20.0f);
    }
}
