/*
 * Builds and parses fixed-layout byte packets for private voice chat invites and leaves, private
 * text chat request, accept and reject, loudspeaker mic grant and release, raised-hand signals and
 * their cancellation, voice chat state, and heart emotes. Each send method writes its fields at a
 * running offset into a byte array sized to the sum of the field widths. It then passes the array
 * to OnUserUnicast (addressed by the target's characterId from RoomInfoManager), OnNearcast or
 * EntityNearcast. The matching receive method reads the same fields in the same order and widths
 * from the given offset, filters by comparing uuids with the local character uuid, and hands the
 * result to singleton managers. Send and receive layouts must stay identical, so any change to a
 * field's order or width has to be made on both sides.
 */
using IwSdk.Common.Constant;
using UnityEngine;
using Delta;
using Delta.Avatar;
using Delta.Avatar.Animation;
using static Delta.Avatar.Communicator;
using Delta.Core.Utility;
using Delta.Core.Language;
using Delta.Network.Container;
using Delta.Network.RealTime;
using Delta.Ui;
using Delta.Ui.Common;
using Delta.Ui.World;
using ImageDistribution;
using UnityEngine.Events;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Rect = UnityEngine.Rect;
using Delta.Ui.GameMenu;
using Newtonsoft.Json.Linq;
using Delta.Ui.GameMenu.VoiceChat;
using RoomSceneCharaInfo = Delta.Network.Container.RoomUserinfo;
using System.Linq;
using Valve.VR;
using Transform = UnityEngine.Transform;


namespace Delta.Network.RealTime
{
    using Utility = Delta.Core.Utility;
    public partial class MunObjSync : MonoBehaviour
    {
        //-----------------------------------------------------------------
        // For LoudSpeakVoiceVChat
        //-----------------------------------------------------------------

        #region LoudSpeakVoiceChat

        public void RpcSend_PrivateVoiceChat_Apply(string from_uuid, string to_uuid, int roomId, string roomUUID, string channelId)
        {
            // The size is the sum of the field widths: 2 (version) + 64 + 64 (two uuids) + 4
            // (roomId) + 64 (roomUUID) + 200 (channelId) = 398, so ofs ends at exactly 398 after
            // the last write. Adding a field means growing this size and also extending the reads
            // in RpcReceive_PrivateVoiceChat_Apply.
            var data = new byte[398]; // 2 + 64 * 2 + 4 + 64 + 200
            uint ofs = 0;
            // The version is written as 0 here and in the other versioned packets. Receivers read
            // it into a local, but no branch in this file depends on it.
            MrsGen.set_u16(data, ofs, 0); ofs += 2;        // packet_version[u16]
            // Each string takes a fixed 64-byte slot, and ofs advances by the slot width rather
            // than the string's length, so the receiver's offsets stay aligned for any uuid.
            MrsGen.set_str(data, ofs, from_uuid, 64); ofs += 64;// from_uuid[64]
            MrsGen.set_str(data, ofs, to_uuid, 64); ofs += 64;// to_uuid[64]
            MrsGen.set_i32(data, ofs, roomId); ofs += 4;        // roomId[i32]
            MrsGen.set_str(data, ofs, roomUUID, 64); ofs += 64;// roomUUID[64]
            MrsGen.set_str(data, ofs, channelId, 200); ofs += 200;// channelId[200]

            // The null-conditional makes a missing RoomInfoManager behave the same as an unknown
            // to_uuid: both yield null.
            RoomUserinfo targetUserinfo = Utility.SingletonMonoBehaviour<RoomInfoManager>.Instance?.GetRoomUserinfo(to_uuid);
            // When the recipient is not in the room's user list, the packet is dropped without any
            // error or log.
            if (targetUserinfo == null)
                return;

            // Unicast is addressed by the recipient's characterId cast to ulong. The NearcastType
            // value selects which receive method handles the bytes on the other end.
            OnUserUnicast((ulong)targetUserinfo.characterId, (int)MunObjSync.NearcastType.PRIVATEVOICECHAT_APPLY, data);
        }
        // 個人チャット申請情報受け取り 
        private void RpcReceive_PrivateVoiceChat_Apply(byte[] _data, uint _ofs)
        {
            // If any link in the chain is null, the local uuid becomes "". In that case the
            // to_uuid check below rejects every packet except one whose to_uuid is also empty.
            var localuserUuid = Utility.SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";

            var from_uuid = "";// from_uuid[64]
            var to_uuid = "";// to_uuid[64]
            var roomId = 0;//roomId[i32]
            var roomUUID = "";// roomUUID[64]
            var channelId = "";// channelId[200]

            // The reads mirror RpcSend_PrivateVoiceChat_Apply exactly: 2, 64, 64, 4, 64 and 200
            // bytes, in that order.
            var version = MrsGen.get_u16(_data, _ofs); _ofs += 2;         // packet_version[u16]
            MrsGen.get_str(_data, _ofs, ref from_uuid, 64); _ofs += 64;   // from_uuid[64]
            MrsGen.get_str(_data, _ofs, ref to_uuid, 64); _ofs += 64;   // to_uuid[64]
            roomId = MrsGen.get_i32(_data, _ofs); _ofs += 4;   // roomId[i32]
            MrsGen.get_str(_data, _ofs, ref roomUUID, 64); _ofs += 64;   // roomUUID[64]
            MrsGen.get_str(_data, _ofs, ref channelId, 200); _ofs += 200;  // channelId[200]

            // The packet was unicast, but this check still makes the handler act only when the
            // local character is the addressee.
            if (localuserUuid != to_uuid) return;

            // 送り主の名前を取る
            RoomUserinfo senderUserinfo = Utility.SingletonMonoBehaviour<RoomInfoManager>.Instance.GetRoomUserinfo(from_uuid);
            // The invite is only surfaced when the sender is still known to RoomInfoManager,
            // because the sender's display name is taken from that entry.
            if (senderUserinfo != null)
            {
                // The log entry gathers the room and channel identifiers, both uuids, a localized
                // message and the sender's name. It is passed together with the sender's room
                // entry to PrivateVoiceChatManager.RecvPrivateVoiceChatInvite.
                PrivateVoiceChatLogInfo info = new PrivateVoiceChatLogInfo();
                info.id = PrivateVoiceChatLogId.RecvApply;
                info.roomId = roomId;
                info.roomUUID = roomUUID;
                info.channelId = channelId;
                info.from_uuid = from_uuid;
                info.to_uuid = to_uuid;
                info.msg = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_munobjsync_3_1");
                info.name = senderUserinfo.name;
                string json = JsonUtility.ToJson(info);
                Utility.SingletonMonoBehaviour<PrivateVoiceChatManager>.Instance.RecvPrivateVoiceChatInvite(senderUserinfo, info);
            }
        }
        #endregion
        /// <summary>
        /// A leave is nearcast rather than unicast, so every client in range gets it, and each one
        /// decides locally whether to react.
        /// </summary>
        public void RpcSend_PrivateVoiceChat_Leave(string uuid, string channelId)
        {
            // 2 (version) + 64 (uuid) + 200 (channelId) = 266 bytes.
            var data = new byte[266]; // 2 + 64 + 200
            uint ofs = 0;
            MrsGen.set_u16(data, ofs, 0); ofs += 2;        // packet_version[u16]
            MrsGen.set_str(data, ofs, uuid, 64); ofs += 64;// uuid[64]
            MrsGen.set_str(data, ofs, channelId, 200); ofs += 200;// channelId
            OnNearcast(this, (int)MunObjSync.NearcastType.PRIVATEVOICECHAT_LEAVE, 0, data, false, true);
        }

        // 受け取りで退出する
        private void RpcReceive_PrivateVoiceChat_Leave(byte[] _data, uint _ofs)
        {
            // The local uuid falls back to "" when user or login info is missing, so the self-echo
            // check below then only matches a packet carrying an empty uuid.
            var localuserUuid = Utility.SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";

            var uuid = "";              // uuid[64]
            var channelId = "";

            // The reads mirror RpcSend_PrivateVoiceChat_Leave: 2, 64 and 200 bytes.
            var version = MrsGen.get_u16(_data, _ofs); _ofs += 2;         // packet_version[u16]
            MrsGen.get_str(_data, _ofs, ref uuid, 64); _ofs += 64;   // uuid[64]
            MrsGen.get_str(_data, _ofs, ref channelId, 200); _ofs += 200;  // channelId[200]

            // A client that receives its own leave does nothing. Every other client forwards the
            // leaving uuid and channel to PrivateVoiceChatManager.RecvLeave.
            if (localuserUuid == uuid) return;

            Utility.SingletonMonoBehaviour<PrivateVoiceChatManager>.Instance.RecvLeave(uuid, channelId);
        }

        #region TextChat
        // リクエスト送信
        public void RpcSend_PrivateTextChat_Request(string from_uuid, string to_uuid)
        {
            // 2 + 64 = 66 bytes. Only from_uuid goes on the wire; to_uuid is used only to find the
            // recipient's characterId.
            var data = new byte[66]; // 2 + 64
            uint ofs = 0;
            MrsGen.set_u16(data, ofs, 0); ofs += 2;
            MrsGen.set_str(data, ofs, from_uuid, 64); ofs += 64;
            // If the target is not in the room's user list, nothing is sent.
            RoomUserinfo targetUserinfo = Utility.SingletonMonoBehaviour<RoomInfoManager>.Instance.GetRoomUserinfo(to_uuid);
            if (targetUserinfo != null)
            {
                OnUserUnicast((ulong)targetUserinfo.characterId, (int)MunObjSync.NearcastType.PRIVATETEXTCHAT_REQUEST, data);
            }
        }

        // リクエスト受信
        private void RpcReceive_PrivateTextChat_Request(byte[] _data, uint _ofs)
        {
            var localuserUuid = Utility.SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid;
            var from_uuid = "";              // uuid[64]
            var to_uuid = "";
            // The layout is a 2-byte version followed by a 64-byte from_uuid. Request, accept and
            // reject all share this 66-byte shape and are told apart only by their NearcastType.
            var version = MrsGen.get_u16(_data, _ofs); _ofs += 2;         // packet_version[u16]
            MrsGen.get_str(_data, _ofs, ref from_uuid, 64); _ofs += 64;   // from_uuid[64]

            // 送り主の名前を取る
            RoomUserinfo senderUserinfo = Utility.SingletonMonoBehaviour<RoomInfoManager>.Instance.GetRoomUserinfo(from_uuid);
            // The request is handled only when the requester is found in RoomInfoManager.
            if (senderUserinfo != null)
            {
                PrivateTextChatLogInfo info = new PrivateTextChatLogInfo();
                info.id = PrivateTextChatLogId.RecvRequest;
                info.from_uuid = from_uuid;
                info.to_uuid = to_uuid;
                info.msg = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_munobjsync_3_1");
                info.name = senderUserinfo.name;
                // Receiving a request answers it straight away through
                // PrivateTextChatManager.SendAccept with the requester's uuid, without any prompt
                // in this method.
                Utility.SingletonMonoBehaviour<PrivateTextChatManager>.Instance.SendAccept(from_uuid);
            }
        }
        #endregion
        #region TextChat


        // 承認送信
        public void RpcSend_PrivateTextChat_Accept(string from_uuid, string to_uuid)
        {
            // Same 66-byte layout as the request; only the NearcastType differs.
            var data = new byte[66]; // 2 + 64
            uint ofs = 0;
            MrsGen.set_u16(data, ofs, 0); ofs += 2;
            MrsGen.set_str(data, ofs, from_uuid, 64); ofs += 64;
            RoomUserinfo targetUserinfo = Utility.SingletonMonoBehaviour<RoomInfoManager>.Instance.GetRoomUserinfo(to_uuid);
            if (targetUserinfo != null)
            {
                // Sent only when the target was found in the room's user list.
                OnUserUnicast((ulong)targetUserinfo.characterId, (int)MunObjSync.NearcastType.PRIVATETEXTCHAT_ACCEPT, data);
            }
        }

        // 承認受信
        private void RpcReceive_PrivateTextChat_Accept(byte[] _data, uint _ofs)
        {
            var localuserUuid = Utility.SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid;
            var from_uuid = "";              // uuid[64]
            // Reads the version and the 64-byte from_uuid, matching
            // RpcSend_PrivateTextChat_Accept.
            var version = MrsGen.get_u16(_data, _ofs); _ofs += 2;         // packet_version[u16]
            MrsGen.get_str(_data, _ofs, ref from_uuid, 64); _ofs += 64;   // from_uuid[64]

            // 登録されていなければOKにする
            PrivateTextChatManager.ParticipationInfo info = Utility.SingletonMonoBehaviour<PrivateTextChatManager>.Instance.GetParticipationInfo(from_uuid);
            // A repeated accept from a uuid that already has participation info is ignored. Only
            // the first one reaches CommonAccept, called here with an empty string and true.
            if (info == null)
            {
                Utility.SingletonMonoBehaviour<PrivateTextChatManager>.Instance.CommonAccept(from_uuid, "", true);
            }
        }
        #endregion
        #region TextChat
        // 拒否送信
        public void RpcSend_PrivateTextChat_Reject(string from_uuid, string to_uuid)
        {
            // Same 66-byte layout as the request and accept packets.
            var data = new byte[66]; // 2 + 64
            uint ofs = 0;
            MrsGen.set_u16(data, ofs, 0); ofs += 2;
            MrsGen.set_str(data, ofs, from_uuid, 64); ofs += 64;
            RoomUserinfo targetUserinfo = Utility.SingletonMonoBehaviour<RoomInfoManager>.Instance.GetRoomUserinfo(to_uuid);
            if (targetUserinfo != null)
            {
                OnUserUnicast((ulong)targetUserinfo.characterId, (int)MunObjSync.NearcastType.PRIVATETEXTCHAT_REJECT, data);
            }
        }

        // 拒否受信
        private void RpcReceive_PrivateTextChat_Reject(byte[] _data, uint _ofs)
        {
            var localuserUuid = Utility.SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid;
            var from_uuid = "";              // uuid[64]
            var version = MrsGen.get_u16(_data, _ofs); _ofs += 2;         // packet_version[u16]
            MrsGen.get_str(_data, _ofs, ref from_uuid, 64); _ofs += 64;   // from_uuid[64]

            // A reject is forwarded to PrivateTextChatManager.RecvReject with no check on the
            // recipient or the sender's room entry.
            Utility.SingletonMonoBehaviour<PrivateTextChatManager>.Instance.RecvReject(from_uuid);
        }
        #endregion
        #region LoudSpeakVoiceChat
        // LoudSpeaker許可申請
        public void RpcSend_LoudSpeakerVoiceChatGrant(string uuid, string from_uuid, int micIndex, int areaId, bool raisedHandEnable = false)
        {
            // 2 + 64 + 64 + 4 + 4 + 2 = 140 bytes; the bool occupies a 2-byte slot.
            var data = new byte[140]; // 2 + 64 * 2 + 4 + 4 + 2

            uint ofs = 0;
            MrsGen.set_u16(data, ofs, 0); ofs += 2;      //formのバージョン（とりあえず0を代入しておく）
            MrsGen.set_str(data, ofs, uuid, 64); ofs += 64;
            MrsGen.set_str(data, ofs, from_uuid, 64); ofs += 64;    // 自身のuuid

            MrsGen.set_i32(data, ofs, micIndex); ofs += 4; // 話者が選んだマイクのインデックス
            MrsGen.set_i32(data, ofs, areaId); ofs += 4; // 話者の現在位置するエリアID
            // The bool is written into 2 bytes so that the receiver's get_bool followed by a
            // 2-byte advance stays aligned.
            MrsGen.set_bool(data, ofs, raisedHandEnable); ofs += 2;// 挙手機能の有効状態

            // The grant is nearcast to everyone in range. Every receiver parses it, but only the
            // client whose character uuid equals uuid goes on to take the mic.
            OnNearcast(this, (int)MunObjSync.NearcastType.LOUDSPEAKERVOICECHAT_GRANT, 0, data, false, true);

            // The names are looked up only for the action log and fall back to "" when either user
            // is unknown.
            string myName = Utility.SingletonMonoBehaviour<RoomInfoManager>.Instance?.GetRoomUserinfo(from_uuid)?.name ?? "";
            Utility.ActionLogger.MessageFormat("SendGrantLoudSpeakerMic : Grant from user name : {0} / Grant from user id : {1}", myName, from_uuid);
            // 発話を要求した相手の名前を受け取る
            string grantName = Utility.SingletonMonoBehaviour<RoomInfoManager>.Instance?.GetRoomUserinfo(uuid)?.name ?? "";
            Utility.ActionLogger.MessageFormat("SendGrantLoudSpeakerMic : Grant to user name : {0} / Grant to user id : {1}", grantName, uuid);
        }

        // LoudSpeaker許可受信
        private void RpcReceive_LoudSpeakerVoiceChatGrant(byte[] _data, uint _ofs)
        {
            var localuserUuid = Utility.SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo?.LoginInfo?.characterUuid ?? "";
            var uuid = "";
            var from_uuid = ""; // 送られて来たuuid
            // These -1 and false defaults are always overwritten by the reads below.
            var micIndex = -1;
            var areaId = -1; // 付与者のAreaId
            var raisedHandEnable = false;

            // The reads mirror RpcSend_LoudSpeakerVoiceChatGrant: 2, 64, 64, 4, 4 and 2 bytes.
            var version = MrsGen.get_u16(_data, _ofs); _ofs += 2;         // packet_version[u16]
            MrsGen.get_str(_data, _ofs, ref uuid, 64); _ofs += 64;
            MrsGen.get_str(_data, _ofs, ref from_uuid, 64); _ofs += 64;   // from_uuid[64]
            micIndex = MrsGen.get_i32(_data, _ofs); _ofs += 4; // 付与者の選んだマイクのインデックスを受け取る
            areaId = MrsGen.get_i32(_data, _ofs); _ofs += 4; // 付与者の現在位置するエリアIDを受け取る
            raisedHandEnable = MrsGen.get_bool(_data, _ofs); _ofs += 2;// 挙手機能の有効状態


            // 付与した相手の名前を受け取る
            AnimationEventManager animationEventManager = Utility.SingletonMonoBehaviour<AnimationEventManager>.Instance;
            // Every receiver, not just the granted user, updates AnimationEventManager's userName
            // and userID with the granted uuid. This happens before the local-user filter below.
            animationEventManager.userName = NameToUUIDConvert(uuid);
            animationEventManager.userID = uuid;
            // Only the granted user continues past this point.
            if (localuserUuid != uuid) return;

            // The granter's mic index, area id, uuid and raised-hand flag are passed to
            // LoudSpeakerVoiceChatManager.ReceiveGrantMic.
            Utility.SingletonMonoBehaviour<LoudSpeakerVoiceChatManager>.Instance.ReceiveGrantMic(micIndex, areaId, from_uuid, raisedHandEnable);

            string myName = Utility.SingletonMonoBehaviour<RoomInfoManager>.Instance?.GetRoomUserinfo(from_uuid)?.name ?? "";
            Utility.ActionLogger.MessageFormat("ReceiveGrantLoudSpeakerMic : Grant from user name : {0} / Grant from user id : {1}", myName, from_uuid);
            // 発話を要求した相手の名前を受け取る
            string grantName = Utility.SingletonMonoBehaviour<RoomInfoManager>.Instance?.GetRoomUserinfo(uuid)?.name ?? "";
            Utility.ActionLogger.MessageFormat("ReceiveGrantLoudSpeakerMic : Grant to user name : {0} / Grant to user id : {1}", grantName, uuid);
        }

        // LoudSpeaker開放送信
        public void RpcSend_LoudSpeakerVoiceChatRelease(string uuid, string from_uuid)
        {
            // 2 + 64 + 64 = 130 bytes.
            var data = new byte[130]; // 2 + 64 * 2

            uint ofs = 0;
            MrsGen.set_u16(data, ofs, 0); ofs += 2;      //formのバージョン（とりあえず0を代入しておく）
            MrsGen.set_str(data, ofs, uuid, 64); ofs += 64;
            MrsGen.set_str(data, ofs, from_uuid, 64); ofs += 64;    // 自身のuuid
            // Nearcast like the grant, so every receiver runs the UI cleanup in
            // RpcReceive_LoudSpeakerVoiceChatRelease, and only the released user calls
            // ReceiveReleaseMic.
            OnNearcast(this, (int)MunObjSync.NearcastType.LOUDSPEAKERVOICECHAT_RELEASE, 0, data, false, true);

            // There is no ?? fallback here, so an unknown user's name reaches the log as null.
            string myName = Utility.SingletonMonoBehaviour<RoomInfoManager>.Instance?.GetRoomUserinfo(from_uuid)?.name;
            Utility.ActionLogger.MessageFormat("SendReleaseLoudSpeakerMic : Release from user name : {0} / Release from user id : {1}", myName, from_uuid);
            // 開放を要求した相手の名前を受け取る
            string grantName = Utility.SingletonMonoBehaviour<RoomInfoManager>.Instance?.GetRoomUserinfo(uuid)?.name;
            Utility.ActionLogger.MessageFormat("SendReleaseLoudSpeakerMic : Release to user name : {0} / Release to user id : {1}", grantName, uuid);
        }

        // LoudSpeaker開放受信
        private void RpcReceive_LoudSpeakerVoiceChatRelease(byte[] _data, uint _ofs)
        {
            var localuserUuid = Utility.SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo?.LoginInfo?.characterUuid ?? "";
            var uuid = "";
            var from_uuid = ""; // 送られて来たuuid

            // The reads mirror RpcSend_LoudSpeakerVoiceChatRelease: 2, 64 and 64 bytes.
            var version = MrsGen.get_u16(_data, _ofs); _ofs += 2;         // packet_version[u16]
            MrsGen.get_str(_data, _ofs, ref uuid, 64); _ofs += 64;
            MrsGen.get_str(_data, _ofs, ref from_uuid, 64); _ofs += 64;

            // 挙手しているUiを取得
            AnimationEventManager animationEventManager = Utility.SingletonMonoBehaviour<AnimationEventManager>.Instance;
            // Raised-hand UI is only maintained for moderators, so non-moderators skip straight to
            // the shared updates below.
            if (UserInfoManager.getInstance.userRoomAuthority == IW_AuthorityType.MODERATOR)
            {
                if (animationEventManager.raisedHandsLog.ContainsKey(uuid))
                {
                    // A release clears the current raised-hand selection, whichever uuid it held.
                    animationEventManager.raiseHandUserUuid = "";
                    var uiNodeList = animationEventManager.raisedHandsLog[uuid];

                    // The loop runs backwards so that RemoveAt never shifts an element that has
                    // not been visited yet. For example, with three nodes where index 1 is
                    // removed, the loop still goes on to index 0 unchanged.
                    for (int uiIndex = uiNodeList.Count - 1; uiIndex >= 0; uiIndex--)
                    {
                        // The list holds components, and Unity's overloaded == also reports
                        // destroyed objects as null.
                        if (uiNodeList[uiIndex] == null)
                        {
                            // 何かしらの処理でUiが消されていた場合は配列から削除する
                            uiNodeList.RemoveAt(uiIndex);
                            continue;
                        }
                        // A node missing either button is hidden and dropped from the log, so
                        // later passes skip it.
                        if (uiNodeList[uiIndex].loudSpeakerButton == null || uiNodeList[uiIndex].loudSpeakerButton2 == null)
                        {
                            // loudSpeakerButtonが無いならその挙手Uiは表示しない
                            uiNodeList[uiIndex].gameObject.SetActive(false);
                            uiNodeList.RemoveAt(uiIndex);
                            continue;
                        }

                        // Each remaining node is reset to loudSpeakerButton shown and
                        // loudSpeakerButton2 hidden. RpcReceive_LoudSpeakerVoiceCancelMessage
                        // performs the same reset.
                        uiNodeList[uiIndex].loudSpeakerButton.SetActive(true);
                        uiNodeList[uiIndex].loudSpeakerButton2.SetActive(false);
                    }
                }
            }

            // Every receiver records the released uuid in AnimationEventManager, as the grant
            // handler does.
            animationEventManager.userName = NameToUUIDConvert(uuid);
            animationEventManager.userID = uuid;

            // When RemoveWebCamRelatedForChat returns false, the current webcam image for that
            // uuid is fetched and stored again in VoiceChatInfoManager.
            if (!Utility.SingletonMonoBehaviour<ImageDistribution.ImageDistributionServiceManager>.Instance.RemoveWebCamRelatedForChat(uuid, true))
            {
                WebCamImage image = Utility.SingletonMonoBehaviour<ImageDistribution.ImageDistributionServiceManager>.Instance.GetWebCamImage(uuid);
                Utility.SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.SetWebCamImage(uuid, image);
            }

            // Only the released user continues to ReceiveReleaseMic and the logging.
            if (localuserUuid != uuid) return;

            Utility.SingletonMonoBehaviour<LoudSpeakerVoiceChatManager>.Instance.ReceiveReleaseMic();

            string myName = Utility.SingletonMonoBehaviour<RoomInfoManager>.Instance?.GetRoomUserinfo(from_uuid)?.name;
            Utility.ActionLogger.MessageFormat("ReceiveReleaseLoudSpeakerMic : Release from user name : {0} / Release from user id : {1}", myName, from_uuid);
            // 開放を要求した相手の名前を受け取る
            string grantName = Utility.SingletonMonoBehaviour<RoomInfoManager>.Instance?.GetRoomUserinfo(uuid)?.name;
            Utility.ActionLogger.MessageFormat("ReceiveReleaseLoudSpeakerMic : Release to user name : {0} / Release to user id : {1}", grantName, uuid);
        }
        #endregion
        #region 挙手機能
        // 挙手機能
        public void RpcSend_RaisedHandText(string uuid, bool raisedHandEnable = false)
        {
            // 2 + 64 + 2 = 68 bytes; the bool uses a 2-byte slot.
            var data = new byte[68]; // 2 + 64 + 2
            uint ofs = 0;
            MrsGen.set_u16(data, ofs, 0); ofs += 2;      //formのバージョン（とりあえず0を代入しておく）
            MrsGen.set_str(data, ofs, uuid, 64); ofs += 64;
            MrsGen.set_bool(data, ofs, raisedHandEnable); ofs += 2;// 挙手機能の有効状態

            OnNearcast(this, (int)MunObjSync.NearcastType.RAISEDHANDTEXT, 0, data, false, true);
        }

        // 挙手機能
        public void RpcReceive_RaisedHandText(byte[] _data, uint _ofs)
        {
            var uuid = "";              // uuid[64]
            var raisedHandEnable = false;
            // The reads mirror RpcSend_RaisedHandText: 2, 64 and 2 bytes.
            var version = MrsGen.get_u16(_data, _ofs); _ofs += 2;         // packet_version[u16]
            MrsGen.get_str(_data, _ofs, ref uuid, 64); _ofs += 64;   // uuid[64]
            raisedHandEnable = MrsGen.get_bool(_data, _ofs); _ofs += 2;// 挙手機能の有効状態

            // モデレータの場合
            AnimationEventManager animationEventManager = Utility.SingletonMonoBehaviour<AnimationEventManager>.Instance;
            // Only moderators update raiseHandUserUuid and the button state of the raised-hand
            // nodes.
            if (UserInfoManager.getInstance.userRoomAuthority == IW_AuthorityType.MODERATOR)
            {
                if (animationEventManager.raisedHandsLog.ContainsKey(uuid))
                {
                    // This toggles the selection. If uuid is already selected, it is cleared
                    // whatever the flag says; otherwise it is selected only when raisedHandEnable
                    // is true. For example, with "A" selected, a packet for A clears it, and a
                    // packet for B with false leaves "A" in place.
                    if (animationEventManager.raiseHandUserUuid == uuid)
                    {
                        animationEventManager.raiseHandUserUuid = "";
                    }
                    else if (raisedHandEnable == true)
                    {
                        animationEventManager.raiseHandUserUuid = uuid;
                    }
                    var uiNodeList = animationEventManager.raisedHandsLog[uuid];
                    // A backward pass with the same cleanup as the release handler, so removals do
                    // not skip entries.
                    for (int uiIndex = uiNodeList.Count - 1; uiIndex >= 0; uiIndex--)
                    {
                        if (uiNodeList[uiIndex] == null)
                        {
                            // 何かしらの処理でUiが消されていた場合は配列から削除する
                            uiNodeList.RemoveAt(uiIndex);
                            continue;
                        }
                        if (uiNodeList[uiIndex].loudSpeakerButton == null || uiNodeList[uiIndex].loudSpeakerButton2 == null)
                        {
                            // loudSpeakerButtonが無いならその挙手Uiは表示しない
                            uiNodeList[uiIndex].gameObject.SetActive(false);
                            uiNodeList.RemoveAt(uiIndex);
                            continue;
                        }

                        // 上に浮いている場合はボタンを戻す
                        if (uiNodeList[uiIndex].loudSpeakerButton.activeSelf == true)
                        {
                            uiNodeList[uiIndex].loudSpeakerButton.SetActive(false);
                            uiNodeList[uiIndex].loudSpeakerButton2.SetActive(true);
                        }
                        else if (uiNodeList[uiIndex].loudSpeakerButton2.activeSelf == true)
                        {
                            uiNodeList[uiIndex].loudSpeakerButton.SetActive(true);
                            uiNodeList[uiIndex].loudSpeakerButton2.SetActive(false);
                        }
                    }
                }
            }

            // Every receiver, moderator or not, adds the uuid to WipeVoiceChatUser.
            Utility.SingletonMonoBehaviour<WipeVoiceChatUser>.Instance.AddUser(uuid);
        }
        #endregion
        #region LoudSpeakVoiceChat
        // LoudSpeaker挙手出した送信
        public void RpcSend_LoudSpeakerVoiceChatMessage(string uuid, string grantoruuid)
        {
            // 2 + 64 + 64 = 130 bytes: the raising user's uuid, then the granter's uuid.
            var data = new byte[130]; // 2 + 64*2

            uint ofs = 0;
            MrsGen.set_u16(data, ofs, 0); ofs += 2;      //formのバージョン（とりあえず0を代入しておく）
            MrsGen.set_str(data, ofs, uuid, 64); ofs += 64;
            MrsGen.set_str(data, ofs, grantoruuid, 64); ofs += 64;    // 自身のuuid

            OnNearcast(this, (int)MunObjSync.NearcastType.LOUDSPEAKERVOICECHAT_CHATMESSAGE, 0, data, false, true);
        }
        // LoudSpeaker挙手出した受信
        public void RpcReceive_LoudSpeakerVoiceChatMessage(byte[] _data, uint _ofs)
        {
            var localuserUuid = Utility.SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo?.LoginInfo?.characterUuid ?? "";
            var uuid = "";
            var grantoruuid = ""; // 送られて来たuuid

            // The reads mirror RpcSend_LoudSpeakerVoiceChatMessage: 2, 64 and 64 bytes.
            var version = MrsGen.get_u16(_data, _ofs); _ofs += 2;         // packet_version[u16]
            MrsGen.get_str(_data, _ofs, ref uuid, 64); _ofs += 64;
            MrsGen.get_str(_data, _ofs, ref grantoruuid, 64); _ofs += 64;   // from_uuid[64]

            // For another user whose avatar is tracked in raisedHandOtherObj, the animator's
            // EmoteSpeed is set to 1.0. The local user's own avatar is excluded by the first
            // condition.
            if (localuserUuid != uuid && avatarParam.AnimationManager.raisedHandOtherObj.ContainsKey(uuid))
            {
                avatarParam.AnimationManager.raisedHandOtherObj[uuid].GetComponent<AnimationManager>().AvatarAnimator.SetFloat("EmoteSpeed", 1.0f);
            }

            // The user who raised the hand gets a localized system line in the chat input node.
            if (localuserUuid == uuid)
            {
                Utility.SingletonMonoBehaviour<AnimationEventManager>.Instance.nodeTextChatInput.SystemMessage(ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_raised_hand_4"), UiRTLogNode.SystemLogtype.None);
            }
            // From here on only the granter continues. It shows a toast with the raiser's name
            // formatted into the localized text for 5 seconds.
            if (grantoruuid != localuserUuid) return;
            var toastMessage = string.Format(ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_raised_hand_5"), NameToUUIDConvert(uuid));
            var toastMessageColor = AppConfig.OtherNameTextColor;
            Utility.SingletonMonoBehaviour<ToastMessageManager>.Instance.Show(toastMessage, 5.0f);
        }
        // LoudSpeaker挙手取り消し送信
        public void RpcSend_LoudSpeakerVoiceChatCancelMessage(string uuid, string grantoruuid)
        {
            // Same 130-byte layout as the raised-hand message; only the NearcastType differs.
            var data = new byte[130]; // 2 + 64*2

            uint ofs = 0;
            MrsGen.set_u16(data, ofs, 0); ofs += 2;      //formのバージョン（とりあえず0を代入しておく）
            MrsGen.set_str(data, ofs, uuid, 64); ofs += 64;
            MrsGen.set_str(data, ofs, grantoruuid, 64); ofs += 64;    // 自身のuuid

            OnNearcast(this, (int)MunObjSync.NearcastType.LOUDSPEAKERVOICECHAT_CHATCANCELMESSAGE, 0, data, false, true);
        }
        // LoudSpeaker挙手取り消し受信
        public void RpcReceive_LoudSpeakerVoiceCancelMessage(byte[] _data, uint _ofs)
        {
            var localuserUuid = Utility.SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo?.LoginInfo?.characterUuid ?? "";
            var uuid = "";
            var grantoruuid = ""; // 送られて来たuuid

            // The reads mirror RpcSend_LoudSpeakerVoiceChatCancelMessage: 2, 64 and 64 bytes.
            var version = MrsGen.get_u16(_data, _ofs); _ofs += 2;         // packet_version[u16]
            MrsGen.get_str(_data, _ofs, ref uuid, 64); _ofs += 64;
            MrsGen.get_str(_data, _ofs, ref grantoruuid, 64); _ofs += 64;   // from_uuid[64]

            // raisedHandOtherObj内のもののAnimationSpeedを戻す
            if (localuserUuid != uuid && avatarParam.AnimationManager.raisedHandOtherObj.ContainsKey(uuid))
            {
                avatarParam.AnimationManager.raisedHandOtherObj[uuid].GetComponent<AnimationManager>().AvatarAnimator.SetFloat("EmoteSpeed", 1.0f);
            }

            // モデレータの場合
            AnimationEventManager animationEventManager = Utility.SingletonMonoBehaviour<AnimationEventManager>.Instance;
            // Moderators reset the cancelling user's raised-hand nodes and clear the selection,
            // exactly as on release.
            if (UserInfoManager.getInstance.userRoomAuthority == IW_AuthorityType.MODERATOR)
            {
                if (animationEventManager.raisedHandsLog.ContainsKey(uuid))
                {
                    animationEventManager.raiseHandUserUuid = "";
                    var uiNodeList = animationEventManager.raisedHandsLog[uuid];
                    for (int uiIndex = uiNodeList.Count - 1; uiIndex >= 0; uiIndex--)
                    {
                        if (uiNodeList[uiIndex] == null)
                        {
                            // 何かしらの処理でUiが消されていた場合は配列から削除する
                            uiNodeList.RemoveAt(uiIndex);
                            continue;
                        }
                        if (uiNodeList[uiIndex].loudSpeakerButton == null || uiNodeList[uiIndex].loudSpeakerButton2 == null)
                        {
                            // loudSpeakerButtonが無いならその挙手Uiは表示しない
                            uiNodeList[uiIndex].gameObject.SetActive(false);
                            uiNodeList.RemoveAt(uiIndex);
                            continue;
                        }

                        uiNodeList[uiIndex].loudSpeakerButton.SetActive(true);
                        uiNodeList[uiIndex].loudSpeakerButton2.SetActive(false);
                    }
                }
            }

            // The granter is told of the cancel by a 5-second toast built from a different
            // localized text than the raise toast.
            if (grantoruuid == localuserUuid)
            {
                var toastMessage = string.Format(ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_raised_hand_6"), NameToUUIDConvert(uuid));
                var toastMessageColor = AppConfig.OtherNameTextColor;
                Utility.SingletonMonoBehaviour<ToastMessageManager>.Instance.Show(toastMessage, 5.0f);
            }

            // Only the user who cancelled goes on to release its mic through
            // LoudSpeakerVoiceChatManager.ReceiveReleaseMic.
            if (uuid != localuserUuid) return;// 送られてきたのが自分のUUIdではなかったら

            Utility.SingletonMonoBehaviour<LoudSpeakerVoiceChatManager>.Instance.ReceiveReleaseMic();

        }
        #endregion
        #region Voice Chat状態のパケット
        // Voice Chat状態パケット送信
        public void RpcSend_VoiceChatState(UserInfoManager.VoiceChatMode voiceChatMode, string channelId, MMVVServiceManager.ConnectionType primary_connectionType, MMVVServiceManager.ConnectionType secondary_connectionType)
        {
            // The length comes from VOICECHATSTATE_LEN. The writes below consume 200 + 4 + 2 + 4 +
            // 4 + 8 = 222 bytes, so that constant must be at least 222.
            var data = new byte[VOICECHATSTATE_LEN];
            uint ofs = 0;

            // This packet has no version prefix and starts directly with the 200-byte channel id,
            // so the receiver's offsets start there too.
            MrsGen.set_str(data, ofs, channelId, 200); ofs += 200;                                              // チャンネルID
            MrsGen.set_u32(data, ofs, (uint)voiceChatMode); ofs += 4;                                           // VoiceChatモード
            // The request flag is always sent as false, and the receiver reads it only to advance
            // past it.
            MrsGen.set_bool(data, ofs, false); ofs += 2;                                                        // 情報を要求するかどうか
            MrsGen.set_u32(data, ofs, (uint)primary_connectionType); ofs += 4;                                  // プライマリVoiceChat接続タイプ(Normal or LocalNetwork)
            MrsGen.set_u32(data, ofs, (uint)secondary_connectionType); ofs += 4;                                // セカンダリVoiceChat接続タイプ(Normal or LocalNetwork)
            // The timecode is always 0 here; the receiver reads it, but nothing below uses it.
            MrsGen.set_i64(data, ofs, 0); ofs += 8;                                             // timecode
            // EntityNearcast is used rather than OnNearcast, and the packet carries no uuid. The
            // receiver applies it to its own MunObjSync instance.
            EntityNearcast(MunObjSync.NearcastType.VOICECHATSTATE, data, 0);
        }

        // VoiceChat状態パケット受信
        private void RpcReceive_VoiceChatState(byte[] _data, uint _ofs)
        {
            var localuserUuid = Utility.SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid;

            var channelId = "";
            UserInfoManager.VoiceChatMode voiceChatMode = UserInfoManager.VoiceChatMode.Normal;
            MMVVServiceManager.ConnectionType primary_connectionType = MMVVServiceManager.ConnectionType.Normal;
            MMVVServiceManager.ConnectionType secondary_connectionType = MMVVServiceManager.ConnectionType.Normal;
            var timecode = 0L;

            // The reads mirror RpcSend_VoiceChatState: 200, 4, 2, 4, 4 and 8 bytes.
            MrsGen.get_str(_data, _ofs, ref channelId, 200); _ofs += 200;
            // Enums are carried as u32 and cast back without a range check, so an unknown value
            // becomes an unnamed enum value.
            voiceChatMode = (UserInfoManager.VoiceChatMode)MrsGen.get_u32(_data, _ofs); _ofs += 4;
            MrsGen.get_bool(_data, _ofs); _ofs += 2;
            primary_connectionType = (MMVVServiceManager.ConnectionType)MrsGen.get_u32(_data, _ofs); _ofs += 4;
            secondary_connectionType = (MMVVServiceManager.ConnectionType)MrsGen.get_u32(_data, _ofs); _ofs += 4;
            timecode = MrsGen.get_i64(_data, _ofs); _ofs += 8;

            // The decoded mode, channel and both connection types are applied to this instance's
            // namePlate.
            namePlate.SetVoiceChatInfo(voiceChatMode, channelId, primary_connectionType, secondary_connectionType);
        }
        #endregion
        #region Avatar.AnimationCommunicator
        // Avatar.AnimationCommunicator:ハートマーク送信
        public void RpcSend_CommunicationHeart(HeartId heartId)
        {
            // The packet is just a 4-byte heart id, with no version or uuid.
            var data = new byte[4]; // heartId[u32]
            uint ofs = 0;
            MrsGen.set_u32(data, ofs, (uint)heartId); ofs += 4;        // heartId[u32]

            EntityNearcast(MunObjSync.NearcastType.COMMUNICATION_HEART, data, 0);
        }

        // Avatar.AnimationCommunicator:ハートマーク受信
        private void RpcReceive_CommunicationHeart(byte[] _data, uint _ofs)
        {
            var heartId = HeartId.None;              // heartId[u32]
            // The u32 is cast straight to HeartId with no validation.
            heartId = (HeartId)MrsGen.get_u32(_data, _ofs); _ofs += 4;        // heartId[u32]
            // The decoded id is passed to SetCommunicatorHeartId on this instance.
            SetCommunicatorHeartId(heartId);
        }
        #endregion
    }
}
