/*
 * Event lifecycle codes as ints, with Before at -1 so the zero default is Applying.
 */
namespace Delta.Ui.GameMenu
{
    enum EventStatus : int
    {
        Before = -1,
        Applying = 0,
        UnderReview = 1,
        Remand = 2,
        Open = 3,
        Stopping = 4,
        ApplySuspension = 5,
        ExaminationSuspension = 6,
        RemandStopped = 7,
    }
}
