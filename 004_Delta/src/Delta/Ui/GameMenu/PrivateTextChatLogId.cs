/*
 * Log entry ids for private text chat requests and applies, with None as the zero default.
 */
namespace Delta.Ui.GameMenu
{
    public enum PrivateTextChatLogId : int
    {
        None = 0,
        SendRequest = 1,
        RecvRequest = 2,
        SendApply = 3,
        RecvApply = 4,
    }
}
