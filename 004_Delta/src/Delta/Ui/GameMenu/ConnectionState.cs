/*
 * Four connection phases numbered 0 to 3, so the zero default is Disconnected.
 */
namespace Delta.Ui.GameMenu
{
    public enum ConnectionState : int
    {
        Disconnected = 0,
        Connecting = 1,
        Connected = 2,
        Disconnecting = 3,
    }
}
