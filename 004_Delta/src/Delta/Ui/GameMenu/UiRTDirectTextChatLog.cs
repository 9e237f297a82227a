using System.Collections.Generic;
using Delta.Core.Utility;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// The direct (private) text chat log: every message sent to or received from a partner, and
    /// the partner whose conversation is open (userUUID, empty when none is).
    /// </summary>
    public class UiRTDirectTextChatLog : SingletonMonoBehaviour<UiRTDirectTextChatLog>
    {
        private readonly List<NodeElement> logs_ = new List<NodeElement>();

        public List<NodeElement> getLogObjList
        {
            get { return logs_; }
        }

        public string userUUID { get; private set; } = "";

        public string userName { get; private set; } = "";

        /// <summary>
        /// Adds a message. One to or from the partner whose conversation is open is read at once;
        /// a message read from the saved log keeps the unread flag it was saved with.
        /// </summary>
        public void LogSet(string msg_uuid, string senduuid, string sendname, string receiveuuid, string receivename, string msg, string unixtime, bool unreadflag, bool isNew, bool sysmsgflag)
        {
            bool open = !string.IsNullOrEmpty(userUUID) && (senduuid == userUUID || receiveuuid == userUUID);
            logs_.Add(new NodeElement
            {
                msgUUID = msg_uuid,
                sendUUID = senduuid,
                sendName = sendname,
                receiveUUID = receiveuuid,
                receiveName = receivename,
                msg = msg,
                unixtime = unixtime,
                unread = unreadflag && !(isNew && open),
                sysmsg = sysmsgflag,
            });
        }

        /// <summary>
        /// Opens the conversation with uuid (empty closes it); its messages become read.
        /// </summary>
        public void SetUserUUID(string uuid, string name)
        {
            userUUID = uuid ?? "";
            userName = name ?? "";
            UpdateUserUUID(userUUID);
        }

        /// <summary>
        /// Called when something changed with partner uuid: if that conversation is open, its
        /// messages are read.
        /// </summary>
        public void UpdateUserUUID(string uuid)
        {
            if (string.IsNullOrEmpty(uuid) || uuid != userUUID)
            {
                return;
            }
            foreach (var node in logs_)
            {
                if (node.sendUUID == uuid || node.receiveUUID == uuid)
                {
                    node.unread = false;
                }
            }
        }

        public void AllRead()
        {
            foreach (var node in logs_)
            {
                node.unread = false;
            }
        }

        /// <summary>
        /// A partner renamed: the name shows on their messages and, if open, on the conversation.
        /// </summary>
        public void UpdateName(string uuid, string name)
        {
            foreach (var node in logs_)
            {
                if (node.sendUUID == uuid)
                {
                    node.sendName = name;
                }
                if (node.receiveUUID == uuid)
                {
                    node.receiveName = name;
                }
            }
            if (uuid == userUUID)
            {
                userName = name;
            }
        }

        /// <summary>
        /// A reported message leaves the log.
        /// </summary>
        public void ReportSlotNode(string msg_uuid)
        {
            logs_.RemoveAll(node => node.msgUUID == msg_uuid);
        }

        /// <summary>
        /// On the first join since a disconnection no conversation is open; a repeated join keeps
        /// the open one.
        /// </summary>
        public void WorldJoinSetUp(bool joinedRoom)
        {
            if (!joinedRoom)
            {
                SetUserUUID("", "");
            }
        }
    }
}
