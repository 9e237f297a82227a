/*
 * NoForce is -1000, the Opus auto value; Mono and Stereo force 1 or 2 channels.
 */
namespace POpusCodec.Enums
{
    public enum ForceChannels
    {
        NoForce = -1000,
        Mono = 1,
        Stereo = 2
    }
}
