/*
 * Sampling rates in hertz, where each value is the rate itself, for example 48000.
 */
namespace POpusCodec.Enums
{
    public enum SamplingRate
    {
        Sampling08000 = 8000,
        Sampling12000 = 12000,
        Sampling16000 = 16000,
        Sampling24000 = 24000,
        Sampling48000 = 48000
    }
}
