using System;
using PelnoTia.VoiceChat.Codec.Opus;

namespace Audio
{
    /// <summary>
    /// Encoder over the native libopus encoder. Frames are captured at captureSamplingRate and
    /// encoded at samplingRate.
    /// </summary>
    internal class OpusEncoder : OpusEncoderBase
    {
        /// <summary>
        /// Largest packet libopus is advised to produce.
        /// </summary>
        public const int MaxPacketSize = 4000;

        private IntPtr m_encoder = IntPtr.Zero;
        private readonly byte[] m_output = new byte[MaxPacketSize];
        private int m_captureFrameSize;

        ~OpusEncoder()
        {
            this.Reset();
        }

        public override ItemKind GetCodecInfo()
        {
            return ItemKind.Primary;
        }

        public override bool Initialize(int channels, int samplingRate, int bitsPerSample, int bitRate, int bandwidth, int frameSizeMs, int captureSamplingRate, Application application, OpusSignal signal, EncodeMode encodeMode, int complexity)
        {
            this.Reset();
            IntPtr error;
            this.m_encoder = OpusApi.opus_encoder_create(samplingRate, channels, (int)application, out error);
            if (this.m_encoder == IntPtr.Zero)
            {
                return false;
            }
            if (OpusApi.opus_encoder_ctl(this.m_encoder, CTLs.OPUS_SET_BITRATE_REQUEST, bitRate) != 0
                || OpusApi.opus_encoder_ctl(this.m_encoder, CTLs.OPUS_SET_MAX_BANDWIDTH_REQUEST, bandwidth) != 0
                || OpusApi.opus_encoder_ctl(this.m_encoder, CTLs.OPUS_SET_SIGNAL_REQUEST, (int)signal) != 0
                || OpusApi.opus_encoder_ctl(this.m_encoder, CTLs.OPUS_SET_VBR_REQUEST, encodeMode == EncodeMode.CBR ? 0 : 1) != 0
                || OpusApi.opus_encoder_ctl(this.m_encoder, CTLs.OPUS_SET_VBR_CONSTRAINT_REQUEST, encodeMode == EncodeMode.CONSTRAINED_VBR ? 1 : 0) != 0
                || OpusApi.opus_encoder_ctl(this.m_encoder, CTLs.OPUS_SET_COMPLEXITY_REQUEST, complexity) != 0
                || OpusApi.opus_encoder_ctl(this.m_encoder, CTLs.OPUS_SET_LSB_DEPTH_REQUEST, bitsPerSample) != 0)
            {
                this.Reset();
                return false;
            }
            this.ChannelCount = channels;
            this.SampleRate = samplingRate;
            this.Complexity = complexity;
            this.FrameSize = samplingRate * frameSizeMs / 1000;
            this.m_captureFrameSize = captureSamplingRate * frameSizeMs / 1000;
            return true;
        }

        /// <summary>
        /// Releases the native encoder; Initialize must run again before the next Encode.
        /// </summary>
        public override void Reset()
        {
            if (this.m_encoder != IntPtr.Zero)
            {
                OpusApi.opus_encoder_destroy(this.m_encoder);
                this.m_encoder = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Encodes one frame at the encode rate; the returned array is reused by the next call.
        /// </summary>
        public override byte[] Encode(float[] samples, out int length)
        {
            length = 0;
            if (this.m_encoder == IntPtr.Zero || samples.Length < this.FrameSize * this.ChannelCount)
            {
                return null;
            }
            int written = OpusApi.opus_encode_float(this.m_encoder, samples, this.FrameSize, this.m_output, this.m_output.Length);
            if (written < 0)
            {
                return null;
            }
            length = written;
            return this.m_output;
        }

        /// <summary>
        /// Floats in one captured frame (all channels).
        /// </summary>
        public int GetCaptureFrameLength()
        {
            return this.m_captureFrameSize * this.ChannelCount;
        }

        /// <summary>
        /// Floats in one frame at the encode rate (all channels), the resampler's output size.
        /// </summary>
        public int GetEncodeFrameLength()
        {
            return this.FrameSize * this.ChannelCount;
        }

        /// <summary>
        /// Samples per channel in one captured frame, the step of the clip read position.
        /// </summary>
        public int GetCaptureFrameSize()
        {
            return this.m_captureFrameSize;
        }
    }
}
