/*
 * Mutable voice settings: audible and conversational distances taken from MMVVAudioConst, a 24000
 * mic frequency, Opus 24 kHz sampling and 40 ms delay.
 */
namespace Delta.Core.Utility
{
    public class MMVVAudioParam
    {
        public int audibleDistance = MMVVAudioConst.Default_AudibleDistance;
        public int conversationalDistance = MMVVAudioConst.Default_ConversationalDistance;
        public int micFrequency = 24000;
        public POpusCodec.Enums.SamplingRate samplingRate = POpusCodec.Enums.SamplingRate.Sampling24000;
        public POpusCodec.Enums.Delay opusDelay = POpusCodec.Enums.Delay.Delay40ms;

        public MMVVAudioParam()
        {
            Reset();
        }

        /// <summary>
        /// Restores all five fields to the same values as the field initializers; the two places
        /// must be kept in step.
        /// </summary>
        public void Reset()
        {
            audibleDistance = MMVVAudioConst.Default_AudibleDistance;
            conversationalDistance = MMVVAudioConst.Default_ConversationalDistance;
            micFrequency = 24000;
            samplingRate = POpusCodec.Enums.SamplingRate.Sampling24000;
            opusDelay = POpusCodec.Enums.Delay.Delay40ms;
        }
    }
}
