/*
 * Log entry ids for private voice chat applies and leaves, with None as the zero default.
 */
namespace Delta.Ui.GameMenu
{
    public enum PrivateVoiceChatLogId : int
    {
        None = 0,
        SendApply = 1,
        RecvApply = 2,
        SendLeave = 3,
        RecvLeave = 4
    }
}
