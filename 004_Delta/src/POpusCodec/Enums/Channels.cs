/*
 * Channel counts whose values equal the number of channels, 1 or 2.
 */
namespace POpusCodec.Enums
{
    public enum Channels
    {
        Mono = 1,
        Stereo = 2
    }
}
