/*
 * Social relation categories as ints; Friend is 0, so it is the default value.
 */
namespace Delta.Ui.GameMenu
{
    public enum SocialType : int
    {
        Friend = 0,
        Favorite = 1,
        Blocked = 2,
        Requested = 3,
        Unkown = 4,
    }
}
