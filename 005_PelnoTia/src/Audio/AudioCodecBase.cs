/*
 * Abstract decoder contract: Initialize configures channels, rates and frame duration, Decode
 * turns a byte packet of the given length into float samples, optionally reusing a supplied buffer
 * and reporting the count, and Reset clears state.
 */
namespace Audio
{
    internal abstract class AudioCodecBase
    {
        public abstract ItemKind GetCodecInfo();
        public abstract bool Initialize(int channels, int samplingRate, int bitsPerSample, int bitRate, int frameSizeMs);
        public abstract void Reset();
        public abstract float[] Decode(byte[] data, int length, float[] buffer, out int sampleCount);
        public abstract bool IsInitialized();

        public int ChannelCount { get; protected internal set; }

        public int FrameSize { get; protected internal set; }

        public int BitRate { get; protected internal set; }

        public int Complexity { get; protected internal set; }
    }
}
