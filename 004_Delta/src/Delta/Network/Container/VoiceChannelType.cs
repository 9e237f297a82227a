/*
 * Distinguishes a normal voice channel, value 0, from a private one, value 1.
 */
namespace Delta.Network.Container
{
    public enum VoiceChannelType
    {
        Normal = 0,
        Private = 1,
    }
}
