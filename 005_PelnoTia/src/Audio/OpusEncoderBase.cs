/*
 * Abstract Opus encoder contract: Initialize takes both the encode and capture sampling rates plus
 * application, signal, encode mode and complexity settings, Encode turns a float frame into a byte
 * packet with its valid length, and Reset clears state.
 */
using PelnoTia.VoiceChat.Codec.Opus;

namespace Audio
{
    internal abstract class OpusEncoderBase
    {
        public abstract ItemKind GetCodecInfo();
        public abstract bool Initialize(int channels, int samplingRate, int bitsPerSample, int bitRate, int bandwidth, int frameSizeMs, int captureSamplingRate, Application application, OpusSignal signal, EncodeMode encodeMode, int complexity);
        public abstract void Reset();
        public abstract byte[] Encode(float[] samples, out int length);

        public int ChannelCount { get; protected internal set; }

        public int FrameSize { get; protected internal set; }

        public int SampleRate { get; protected internal set; }

        public int Complexity { get; protected internal set; }
    }
}
