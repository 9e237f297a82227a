/*
 * None is -1, so a zero-initialized State is Wait, not None.
 */
namespace Delta.Ui.GameMenu
{
    public enum State : int
    {
        None = -1,
        Wait = 0,
        Play = 1,
    }
}
