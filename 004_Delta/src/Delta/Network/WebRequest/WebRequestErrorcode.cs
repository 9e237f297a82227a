namespace Delta.Network.WebRequest
{
    /// <summary>
    /// Error codes of the web API's room answers the client handles by name (the room errors are the
    /// 2000s, as the web API stand-in answers them: 2001 is a room that does not exist).
    /// </summary>
    public static class WebRequestErrorcode
    {
        public const int SGuestRoomNotFound = 2001;
        public const int PasswordNotMatch = 2002;
        public const int EventWasOver = 2003;
        public const int NeedEventTicket = 2004;
    }
}
