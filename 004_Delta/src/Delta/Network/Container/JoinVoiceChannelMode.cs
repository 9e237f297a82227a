/*
 * Selects Force (0) or Check (1) as the mode for joining a voice channel.
 */
namespace Delta.Network.Container
{
    public enum JoinVoiceChannelMode
    {
        Force = 0,
        Check = 1,
    }
}
