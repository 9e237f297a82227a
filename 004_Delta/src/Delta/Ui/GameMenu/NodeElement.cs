namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// One message of the direct (private) text chat log.
    /// </summary>
    public class NodeElement
    {
        public string msgUUID;
        public string sendUUID;
        public string sendName;
        public string receiveUUID;
        public string receiveName;
        public string msg;
        public string unixtime;
        public bool unread;
        public bool sysmsg;
    }
}
