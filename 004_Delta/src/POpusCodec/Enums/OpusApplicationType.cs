/*
 * Opus application modes using the library's constants 2048, 2049 and 2051.
 */
namespace POpusCodec.Enums
{
    public enum OpusApplicationType
    {
        Voip = 2048,
        Audio = 2049, // OPUS_APPLICATION_AUDIO
        RestrictedLowDelay = 2051
    }
}
