/*
 * Five event ticket kinds, numbered 0 to 4, with None as zero.
 */
namespace Delta.Network.Container
{
    public enum EventTicketType
    {
        None = 0,
        Official = 1,
        Organization = 2,
        Exam = 3,
        Bought = 4,
    }
}
