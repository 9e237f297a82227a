/*
 * Each member is a separate bit of a uint, so several log tabs can be OR-ed into one mask.
 */
namespace Delta.Ui.GameMenu
{
    [System.Serializable]
    public enum LogTabFlag : uint
    {
        All = 1u << 0,
        Chat = 1u << 1,
        Tip = 1u << 2,
        Log = 1u << 3
    }
}
