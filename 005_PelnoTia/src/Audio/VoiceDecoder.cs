/*
 * Owns one native libopus decoder handle. Initialize, also reached through Init, destroys any
 * earlier handle, creates a new one and records channel count, frame size and bit rate. Decode
 * writes into a caller's float buffer, and Free resets codec history but keeps the handle. Reset,
 * Clear and the finalizer destroy the handle, and Decode returns null until Initialize succeeds
 * and after Reset.
 */
using System;
using PelnoTia.VoiceChat.Codec.Opus;

namespace Audio
{
    /// <summary>
    /// Decoder over the native libopus decoder.
    /// </summary>
    internal class VoiceDecoder : AudioCodecBase
    {
        private IntPtr m_decoder = IntPtr.Zero;

        ~VoiceDecoder()
        {
            this.Reset();
        }

        public override ItemKind GetCodecInfo()
        {
            return ItemKind.Secondary;
        }

        public bool Init(int channels, int samplingRate, int bitsPerSample, int bitRate, int frameSizeMs)
        {
            return this.Initialize(channels, samplingRate, bitsPerSample, bitRate, frameSizeMs);
        }

        public override bool Initialize(int channels, int samplingRate, int bitsPerSample, int bitRate, int frameSizeMs)
        {
            // Released first so that re-initializing does not leak the earlier native decoder.
            this.Reset();
            IntPtr error;
            this.m_decoder = OpusApi.opus_decoder_create(samplingRate, channels, out error);
            // On failure the error code is dropped and the earlier settings remain, while
            // IsInitialized reports false.
            if (this.m_decoder == IntPtr.Zero)
            {
                return false;
            }
            this.ChannelCount = channels;
            // Samples per channel in one frame: 48000 Hz and 20 ms give 960, so GetBufferSize is
            // 1920 for stereo.
            this.FrameSize = samplingRate * frameSizeMs / 1000;
            this.BitRate = bitRate;
            return true;
        }

        public override bool IsInitialized()
        {
            return this.m_decoder != IntPtr.Zero;
        }

        /// <summary>
        /// Floats in one decoded frame (all channels).
        /// </summary>
        public int GetBufferSize()
        {
            return this.FrameSize * this.ChannelCount;
        }

        public override float[] Decode(byte[] data, int length, float[] buffer, out int sampleCount)
        {
            sampleCount = 0;
            if (this.m_decoder == IntPtr.Zero)
            {
                return null;
            }
            // Frame capacity is the buffer's length per channel. The final 0 turns off forward
            // error correction, and libopus returns samples per channel or a negative error.
            int decoded = OpusApi.opus_decode_float(this.m_decoder, data, length, buffer, buffer.Length / this.ChannelCount, 0);
            if (decoded < 0)
            {
                return null;
            }
            sampleCount = decoded * this.ChannelCount;
            return buffer;
        }

        /// <summary>
        /// Releases the native decoder.
        /// </summary>
        public override void Reset()
        {
            if (this.m_decoder != IntPtr.Zero)
            {
                OpusApi.opus_decoder_destroy(this.m_decoder);
                this.m_decoder = IntPtr.Zero;
            }
        }

        public void Clear()
        {
            this.Reset();
        }

        /// <summary>
        /// Drops the decoder's history (after a pause or stop); the decoder stays usable.
        /// </summary>
        public void Free()
        {
            if (this.m_decoder != IntPtr.Zero)
            {
                OpusApi.opus_decoder_ctl(this.m_decoder, CTLs.OPUS_RESET_STATE);
            }
        }
    }
}
