/*
 * Shows an incoming private voice chat invitation: Open fills a small profile with the sender's
 * details and wires the button to hand the invite's sender, room and channel to the
 * PrivateVoiceChatManager's RecvApply. The node shares two lists on that manager singleton. It
 * removes itself from the invite list when destroyed, and Close drops the first entry of the node
 * data list, which GetHeadNodeData reads. PrivateVoiceChatLogInfo is the serializable record
 * holding those invite fields.
 */
using Delta.Core;
using Delta.Core.Api;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Extensions;
using FirebaseStorageTools;
using System;
using System.Collections.Generic;
using System.Linq;

using UniRx;
using UnityEngine;

namespace Delta.Ui.GameMenu
{
    public class PrivateVoiceChatInvite : ReceiveInviteRequestBase
    {
        /// <summary>
        /// Removes only the first entry that is this same object, and stops enumerating right after
        /// the removal so the changed collection is not iterated further.
        /// </summary>
        void OnDestroy()
        {
            foreach (PrivateVoiceChatInvite _pvci in SingletonMonoBehaviour<PrivateVoiceChatManager>.Instance.getPvciList)
            {
                if (_pvci == this)
                {
                    SingletonMonoBehaviour<PrivateVoiceChatManager>.Instance.getPvciList.Remove(_pvci);
                    break;
                }
            }
        }


        public override void Open(NodeData _data)
        {
            base.Open(_data);

            if (headertext != null)
            {
                headertext.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_privatevoicechatinvite_3_1");
            }

            NodeProfileSmall.ProfileInfo info = new NodeProfileSmall.ProfileInfo();
            // The localized text is a format string that receives two arguments: the name colour
            // from AppConfig and the sender's name.
            info.name = string.Format(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_privatevoicechatinvite_4_1"), AppConfig.OtherNameTextColor, _data.RoomUserInfo.name);
            info.uuId = _data.RoomUserInfo.characterUuid;
            info.isOfficial = _data.RoomUserInfo.isOfficial;
            info.isOnline = _data.RoomUserInfo.isOnline;

            nodeProfileSmall.SetInfo(info);

            if (button != null)
            {

                // The lambda captures _data, so a press applies with the room and channel given to
                // this Open call.
                button.AddAction(() =>
                {

                    SingletonMonoBehaviour<PrivateVoiceChatManager>.Instance.RecvApply(_data.PrivateVoiceChatLogInfo.from_uuid, _data.PrivateVoiceChatLogInfo.roomId, _data.PrivateVoiceChatLogInfo.roomUUID, _data.PrivateVoiceChatLogInfo.channelId);
                });
            }
        }

        public override void Close()
        {
            base.Close();

            // FirstOrDefault is null on an empty list, so nothing is removed then; a null first
            // entry is also left in place.
            if (SingletonMonoBehaviour<PrivateVoiceChatManager>.Instance.getNodeDataList != null
                && SingletonMonoBehaviour<PrivateVoiceChatManager>.Instance.getNodeDataList.FirstOrDefault() != null
            )
            {
                SingletonMonoBehaviour<PrivateVoiceChatManager>.Instance.getNodeDataList.RemoveAt(0);
            }
        }

        /// <summary>
        /// Closes only when the given channel equals this invite's channel. It calls base.Close
        /// directly, so, unlike Close(), it leaves the node data list unchanged.
        /// </summary>
        public void Close(string _channelId)
        {
            if (myNodeData == null || myNodeData.PrivateVoiceChatLogInfo == null)
            {
                return;
            }

            if (_channelId == myNodeData.PrivateVoiceChatLogInfo.channelId)
            {
                base.Close();
            }
        }

        public NodeData GetHeadNodeData()
        {
            NodeData _nodeData = null;

            // Returns null when the list is empty.
            if (SingletonMonoBehaviour<PrivateVoiceChatManager>.Instance.getNodeDataList.Count > 0)
            {
                _nodeData = SingletonMonoBehaviour<PrivateVoiceChatManager>.Instance.getNodeDataList[0];
            }

            return _nodeData;
        }
    }


    /// <summary>
    /// Fields default to empty strings and a room id of zero until they are filled.
    /// </summary>
    [Serializable]
    public class PrivateVoiceChatLogInfo
    {
        public PrivateVoiceChatLogId id;
        public int roomId = 0;
        public string roomUUID = "";
        public string channelId = "";
        public string from_uuid = "";
        public string to_uuid = "";
        public string msg = "";
        public string name = "";
    }
}
