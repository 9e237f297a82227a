/*
 * Two log command IDs: None as zero and All as one.
 */
namespace Delta.Network.RealTime
{
    public enum RTLogCommandId
    {
        None = 0,
        All = 1,
    }
}
