/*
 * Byte-backed log category: Usual, Room, Guild or Private, numbered 0 to 3.
 */
namespace Delta.Network.RealTime
{
    public enum RTLogType : byte
    {
        Usual = 0,
        Room = 1,
        Guild = 2,
        Private = 3,
    }
}
