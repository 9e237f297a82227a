/*
 * Pile-up tab kinds, each a single bit of a uint from bit 0 (RTLog) up to bit 6 (PrivateUserList),
 * so several tabs can be combined in one mask.
 */
namespace Delta.Ui.GameMenu
{
    [System.Serializable]
    public enum PileupTabFlag : uint
    {
        RTLog = 1u << 0,
        RoomUserList = 1u << 1,
        PrivateVoiceChatUserList = 1u << 2,
        Area = 1u << 3,
        Private = 1u << 4,
        AreaUserList = 1u << 5,
        PrivateUserList = 1u << 6
    }
}
