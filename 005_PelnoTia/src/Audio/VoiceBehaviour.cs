/*
 * Unity component base exposing a voice stream's channel count, sampling rate, bits per sample and
 * bit rate, settable only by derived or same-assembly code.
 */
using UnityEngine;

namespace Audio
{
    public abstract class VoiceBehaviour : MonoBehaviour
    {
        public int Channels { get; protected internal set; }

        public int SamplingRate { get; protected internal set; }

        public int BitsPerSample { get; protected internal set; }

        public int BitRate { get; protected internal set; }
    }
}
