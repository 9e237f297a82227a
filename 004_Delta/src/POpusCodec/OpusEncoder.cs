// Stands in for the POpusCodec plug-in's OpusEncoder, over the Concentus Opus codec.
using System;
using Concentus;
using Concentus.Enums;
using POpusCodec.Enums;

namespace POpusCodec
{
    public class OpusEncoder
    {
        private readonly IOpusEncoder encoder;
        private readonly int channels;
        private readonly byte[] packet = new byte[4000];

        public OpusEncoder(SamplingRate samplingRate, Channels channels, int bitrate, OpusApplicationType applicationType, Delay encoderDelay)
        {
            this.channels = (int)channels;
            encoder = OpusCodecFactory.CreateEncoder((int)samplingRate, this.channels, (OpusApplication)applicationType);
            encoder.Bitrate = bitrate;
        }

        public bool DtxEnabled
        {
            get { return encoder.UseDTX; }
            set { encoder.UseDTX = value; }
        }

        /// <summary>Encodes the samples as one packet; their count per channel must be an Opus frame size.</summary>
        public byte[] Encode(short[] pcm)
        {
            int length = encoder.Encode(pcm, pcm.Length / channels, packet, packet.Length);
            return packet.AsSpan(0, length).ToArray();
        }
    }
}
