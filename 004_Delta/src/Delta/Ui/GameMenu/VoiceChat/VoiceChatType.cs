/*
 * None is -1, so a zero-initialized value means OpenVoiceChat, not None.
 */
namespace Delta.Ui.GameMenu.VoiceChat
{
    public enum VoiceChatType : int
    {
        OpenVoiceChat = 0,
        PrivateVoiceChat = 1,
        AreaVoiceChat = 2,
        None = -1,
    }
}
