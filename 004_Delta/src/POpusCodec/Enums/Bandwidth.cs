/*
 * Opus bandwidth settings whose values 1101 to 1105 match the Opus library's bandwidth constants.
 */
namespace POpusCodec.Enums
{
    public enum Bandwidth
    {
        Narrowband = 1101,
        Mediumband = 1102,
        Wideband = 1103,
        SuperWideband = 1104,
        Fullband = 1105
    }
}
