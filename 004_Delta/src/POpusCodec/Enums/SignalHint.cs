/*
 * Signal type hint where Auto is the Opus auto value -1000, and Voice and Music are 3001 and 3002.
 */
namespace POpusCodec.Enums
{
    public enum SignalHint
    {
        Auto = -1000,
        Voice = 3001,
        Music = 3002
    }
}
