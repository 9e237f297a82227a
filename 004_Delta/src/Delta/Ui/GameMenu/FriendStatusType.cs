namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// A character's friendStatus as the profile API sends it: 0 for friends (as the social lists
    /// read it), 3 for a request received (as SocialType.Requested), 9 when there is none.
    /// </summary>
    public enum FriendStatusType : int
    {
        Communication = 0,
        Request = 1,
        Requested = 3,
        MyInfo = 9,
    }
}
