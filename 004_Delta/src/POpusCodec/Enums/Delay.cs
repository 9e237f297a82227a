/*
 * Frame durations stored as counts of half milliseconds, for example 20 ms is 40 and 2.5 ms is 5.
 */
namespace POpusCodec.Enums
{
    public enum Delay
    {
        Delay2dot5ms = 5,
        Delay5ms = 10,
        Delay10ms = 20,
        Delay20ms = 40,
        Delay40ms = 80,
        Delay60ms = 120
    }
}
