namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// A character's friendStatus as the profile API sends it: 0 for friends (as the social lists
    /// read it), 1 for a request sent, 2 for a request received (as the friend request list reads
    /// it, PopupProfileSocialList), 9 when there is none.
    /// </summary>
    public enum FriendStatusType : int
    {
        Communication = 0,
        Request = 1,
        Requested = 2,
        MyInfo = 9,
    }
}
