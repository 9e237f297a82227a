// Stands in for the POpusCodec plug-in's OpusDecoder, over the Concentus Opus codec.
using System;
using System.Collections.Generic;
using Concentus;
using POpusCodec.Enums;

namespace POpusCodec
{
    public class OpusDecoder
    {
        /// <summary>When packets went missing, the decoder's concealment of them comes before the packet's samples.</summary>
        public bool enableRepeatOnPacketLoss;
        /// <summary>How many sequence numbers were skipped so far.</summary>
        public int seqnumSkippedCount;

        private const int MaxConcealedPackets = 5;
        private readonly IOpusDecoder decoder;
        private readonly int channels;
        private readonly float[] pcm;
        private int lastSeqnum = -1;
        private int lastFrameSize;

        public OpusDecoder(SamplingRate samplingRate, Channels channels)
        {
            this.channels = (int)channels;
            decoder = OpusCodecFactory.CreateDecoder((int)samplingRate, this.channels);
            // Room for 120 ms per channel, the longest Opus frame: 48000 Hz stereo gives 48000 ×
            // 120 / 1000 × 2 = 11520 floats.
            pcm = new float[(int)samplingRate * 120 / 1000 * this.channels];
        }

        public void ResetState()
        {
            decoder.ResetState();
            lastSeqnum = -1;
        }

        public float[] DecodePacketFloat(byte[] packet, int seqnum)
        {
            var samples = new List<float>();
            // Gap between 16-bit wrapping sequence numbers: last 65535 and now 1 gives ((1 −
            // 65535) & 0xFFFF) − 1 = 1 skipped. The first packet after construction or ResetState
            // counts none, and a repeated number gives −1.
            int skipped = lastSeqnum < 0 ? 0 : ((seqnum - lastSeqnum) & 0xFFFF) - 1;
            // Gaps of 0x8000 or more are taken as late or reordered packets and are neither
            // counted nor concealed.
            if (skipped > 0 && skipped < 0x8000)
            {
                seqnumSkippedCount += skipped;
                // At most five concealed frames, each as long as the last real frame, and none
                // before a packet has been decoded.
                for (int i = 0; enableRepeatOnPacketLoss && lastFrameSize > 0 && i < Math.Min(skipped, MaxConcealedPackets); i++)
                {
                    int concealed = decoder.Decode(ReadOnlySpan<byte>.Empty, pcm, lastFrameSize, false);
                    samples.AddRange(pcm.AsSpan(0, concealed * channels).ToArray());
                }
            }
            lastSeqnum = seqnum & 0xFFFF;
            // Decode returns samples per channel, which is kept as the length for later
            // concealment.
            lastFrameSize = decoder.Decode(packet, pcm, pcm.Length / channels, false);
            samples.AddRange(pcm.AsSpan(0, lastFrameSize * channels).ToArray());
            return samples.ToArray();
        }
    }
}
