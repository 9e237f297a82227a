/*
 * Applies real-time messages for one networked character. Incoming byte payloads are decoded with
 * MrsGen at fixed field offsets and applied to the name plate, the room owner list, movement
 * speed, chair state, mic and camera state, the default avatar cache and the waiting-line manager.
 * Outgoing counterparts are encoded the same way and sent with EntityNearcast, EntityBroadcast or
 * OnNearcast. Each send and receive pair must keep the same field order and widths, or the
 * receiver reads shifted fields. Recv_ChatText routes a chat message through slash-command
 * handling, the block list, direct-message and area-move handling, the speech callout and finally
 * the RTLogManager log.
 */
using Delta.Avatar;
using Delta.Avatar.Animation;
using Delta.Avatar.Default;
using Delta.Core.GameTime;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network;
using Delta.Network.Container;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;
using Delta.Ui.World;
using Delta.VtClient.Gimmick;
using Delta.WaitingLine;
using IwSdk.Component.Gimmick.Gadget;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Timeline;
using Delta.VtClient;


namespace Delta.Network.RealTime
{
    /// <summary>
    /// Mrs of MunObj response
    /// </summary>
    public partial class MunObjSync : MonoBehaviour
    {
        /// <summary>
        /// Reads three fixed 64-byte string slots (key, user name, comment) and then a u64 user id,
        /// all relative to ofs. For example, with ofs = 10 the key is at 10, the name at 74, the
        /// comment at 138 and the id at 202. Each call appends a new StackUserElement to the room's
        /// stack user list without checking for an existing entry. When a default avatar request is
        /// pending, the avatar is requested after the identity fields are set.
        /// </summary>
        public async void RpcRecv_CharacterInfo(byte[] _data, uint ofs)
        {
            string key = "";
            MrsGen.get_str(_data, ofs, ref key, 64);
            ofs += 64;

            string username = "";
            MrsGen.get_str(_data, ofs, ref username, 64);
            ofs += 64;

            string commentText = "";
            MrsGen.get_str(_data, ofs, ref commentText, 64);
            ofs += 64;

            ulong userId = MrsGen.get_u64(_data, ofs);

            // CharacterID must be assigned before the avatar request below, because that request
            // passes CharacterID.
            CharacterName = username;
            CharacterID = key;
            UserID = userId;

            // Name plate updates and the face picture request happen only when a name plate
            // exists; the main menu and the stack list are updated either way.
            if (namePlate != null)
            {
                namePlate.CreateVoiceChatInfo(key, IsParallelStaff());
                namePlate.SetName(username, key);
                namePlate.SetCommentText(commentText, avatarObj != null);
                SingletonMonoBehaviour<FacePictureLoader>.Instance.Request(key);
            }

            MainMenu.Instance.UpdateName(key, username);

            StackUserElement stackelm = new StackUserElement();
            stackelm.username = username;
            stackelm.useruuid = key;
            SingletonMonoBehaviour<RoomInfoManager>.Instance.stackUserList.Add(stackelm);

            if (defaultAvatarCreateRequest_)
            {
                // The flag is cleared before the await, so a second character-info message that
                // arrives while the request is in flight does not start another request.
                defaultAvatarCreateRequest_ = false;

                await SingletonMonoBehaviour<IW_Bridge>.Instance.RequestAvatarAsync(
                    EntityID, avatarCode,
                    avatarVersion,
                    IW_Bridge.CONFIG.RETURNOBJ,
                    gameObject,
                    null,
                    CharacterID);

                // Runs only after the awaited avatar request has completed.
                UpdateAvatarControl();
            }
        }

        /// <summary>
        /// Payload from offset 0: u64 character id (8 bytes), a 64-byte uuid slot that begins with
        /// a u32 length, a bool owner flag at 72, i32 room id at 73 and i32 event id at 77. The
        /// character id is added to or removed from JoinRoomInfo.ownerCharacterIds according to the
        /// flag. The authority refresh and the area check at the end run even when the list did not
        /// change.
        /// </summary>
        public void RpcRecv_ChangeAuthorityInfo(byte[] _data)
        {
            uint ofs = 0;

            //char_id取得
            ulong char_id = 0;
            {
                char_id = MrsGen.get_u64(_data, ofs);
                ofs += 8;
            }

            //uuid取得
            uint strlen_ = 0;
            {
                strlen_ = MrsGen.get_u32(_data, ofs);

                // The string is decoded only when its declared length fits in the buffer. The
                // cursor then moves past the whole 64-byte slot, whatever the length value is.
                if ((long)ofs + 4 + strlen_ <= _data.Length)
                {
                    MrsGen.UTF8.GetString(_data, (int)ofs + 4, (int)strlen_);
                }
                ofs += 64;
            }

            bool isOwner = false;
            isOwner = MrsGen.get_bool(_data, ofs);
            ofs += 1;

            int roomId = MrsGen.get_i32(_data, ofs);
            ofs += 4;

            //eventId
            int eventId = MrsGen.get_i32(_data, ofs);
            ofs += 4;


            // The array is copied into a list and a new array is stored back, so the stored array
            // is replaced rather than changed in place.
            List<int> ownerCharacterIds = new List<int>(SingletonMonoBehaviour<UserInfoManager>.getInstance.UserInfo.JoinRoomInfo.ownerCharacterIds);

            if (isOwner)
            {
                // The Contains checks keep ids unique. A repeated grant or revoke for the same
                // character leaves the stored array untouched.
                if(!ownerCharacterIds.Contains((int)char_id))
                {
                    ownerCharacterIds.Add((int)char_id);
                    SingletonMonoBehaviour<UserInfoManager>.getInstance.UserInfo.JoinRoomInfo.ownerCharacterIds = ownerCharacterIds.ToArray();
                }

            }
            else
            {
                if(ownerCharacterIds.Contains((int)char_id))
                {
                    ownerCharacterIds.Remove((int)char_id);
                    SingletonMonoBehaviour<UserInfoManager>.getInstance.UserInfo.JoinRoomInfo.ownerCharacterIds = ownerCharacterIds.ToArray();
                }
            }

            // Re-evaluates the user's authority and the world authority areas from the owner list
            // as it now stands.
            SingletonMonoBehaviour<UserInfoManager>.getInstance.UserAuthorityUpdate();
            IW_BridgeGimmick.instance.WorldAuthorityAreaCheck();
        }

        /// <summary>
        /// Sends the jump start as three floats x, y, z after AdjustAreaDist(..., true).
        /// RpcRecv_JumpInfo reverses this with AdjustAreaDist(..., false).
        /// </summary>
        public void RpcSend_JumpInfo(Vector3 _jumpStartPos)
        {
            Vector3 jumpStartPos = _jumpStartPos;

            Vector3 adjustPos = AdjustAreaDist(jumpStartPos, true);

            var data = new byte[JUMP_LEN];
            uint ofs = 0;
            MrsGen.set_f32(data, ofs, adjustPos.x); ofs += MrsGen.F32_LEN;
            MrsGen.set_f32(data, ofs, adjustPos.y); ofs += MrsGen.F32_LEN;
            MrsGen.set_f32(data, ofs, adjustPos.z); ofs += MrsGen.F32_LEN;
            EntityNearcast(NearcastType.JUMP_INFO, data, 0.0f);
        }

        /// <summary>
        /// Updates the local walk and run speeds before sending the rate. For example, a rate of
        /// 1.5 gives moveSpeed = MOVE_SPEED * 1.5. The receiver replaces a rate of zero or less
        /// with 1.0, but this sender stores the rate as given.
        /// </summary>
        public void RpcSend_MoveSpeedRate(float rate)
        {
            moveSpeedRate = rate;
            moveSpeed = MoveManager.MOVE_SPEED * moveSpeedRate;
            runSpeed = MoveManager.RUN_SPEED * moveSpeedRate;
            byte[] createData = new byte[MrsGen.F32_LEN];
            MrsGen.set_f32(createData, 0, rate);
            EntityNearcast(NearcastType.MOVE_SPEED_RATE, createData, 0.0f);
        }

        /// <summary>
        /// Sends the left/right input mode as an i32. RpcRecv_MovelrInputInfo casts it back to
        /// AppConfig.LRInputOperation.
        /// </summary>
        public void RpcSend_MovelrInputInfo(int type)
        {
            byte[] createData = new byte[MrsGen.I32_LEN];
            MrsGen.set_i32(createData, 0, type);
            EntityNearcast(NearcastType.MOVE_LR_INPUT, createData, 0.0f);
        }

        /// <summary>
        /// 着座フラグを更新し他ユーザーにシェア
        /// </summary>
        /// <param name="onChair">着座フラグ</param>
        public void RpcSend_OnChair(bool onChair)
        {
            // The local flag is set before sending. The message goes out with EntityBroadcast,
            // unlike the nearcasts used elsewhere in this class.
            isOnChair = onChair;
            var createData = new byte[MrsGen.BOOL_LEN];
            MrsGen.set_bool(createData, 0, isOnChair);
            EntityBroadcast(NearcastType.CHAIR_SYNC, createData, 0.0f);
        }
        
        /// <summary>
        /// Forwards the message and the channel, as an int, to OnShowChatMessageScreen subscribers;
        /// nothing happens when there are none.
        /// </summary>
        public void OnShowChatScrenn(ClientReceiver.ChannelType type, string msg)
        {
            OnShowChatMessageScreen?.Invoke(msg, (int)type, this);
        }

        /// <summary>
        /// The sender is judged by the send_uuid in the message, not by this entity. Slash "all"
        /// commands become a toast and attention text and return early. Messages from blocked
        /// characters are dropped. Direct messages go to the direct chat log or the area-move popup
        /// and return before logging. Any other message is added to RTLogManager, with a callout
        /// shown where the branch rules allow.
        /// </summary>
        public void Recv_ChatText(ulong userID, ClientReceiver.ChannelType type, string msg)
        {
            // メッセージ
            IWClient.TextChatMessage chatMessage = null;
            // When msg is not valid TextChatMessage JSON, the raw text is kept and a message is
            // built around it. Its uuid is the string hash of "userId-unixTime", and its other
            // fields are empty, so to_uuid is "" and the message is treated as non-direct.
            try
            {
                chatMessage = JsonUtility.FromJson<IWClient.TextChatMessage>(msg);
                msg = chatMessage.text;
            }
            catch (Exception e)
            {
                // JSONから変換失敗したらここに入る
                // 一時対処でシステムメッセージUUID等セット処理追加
                string sysUUID = string.Format("{0}-{1}", userID.ToString(), SingletonMonoBehaviour<GameTimeManager>.Instance.GetGameUnixTime()).GetHashCode().ToString();
                chatMessage = new IWClient.TextChatMessage(sysUUID, msg, "", "", "", "", false);
                Debug.LogWarning(e);
            }

            // These log parameters start from this entity's type and are overwritten by the branch
            // taken below.
            ulong logParamCharactorId = 0;
            string logParamCharactorUuid = null;
            ENTITY_TYPE logParamEntityType = EntityType;

            string myCharacterUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;

            bool isOtherSend = false;
            string sendCharactorUuid = this?.CharacterID ?? "";
            RTLogCommandId commandId = RTLogCommandId.None;

            // A message whose sender differs from the logged-in character counts as another
            // player's chat, even when it arrives on this player's own entity. When the login uuid
            // is null, this override is skipped.
            if (myCharacterUuid != null && myCharacterUuid != chatMessage.send_uuid) {
                // 他者チャット
                logParamEntityType = ENTITY_TYPE.OtherPlayerCharacter;
                isOtherSend = true;
                sendCharactorUuid = chatMessage.send_uuid;
            }

            // Own-character branch: the log identity comes from the login info. GetRTLogCommandId
            // classifies the text and writes back the text to use through its out parameter.
            if (logParamEntityType == ENTITY_TYPE.MyPlayerCharacter)
            {
                if (chatMessage.systemLogtype == UiRTLogNode.SystemLogtype.Behavior) { ActionLogger.MessageFormat("Receive RiseHand SystemText By MySelf : send user name : {0} / send user id : {1} / send text msg : {2}", chatMessage.my_name, chatMessage.send_uuid, chatMessage.text); }
                //自キャラからのテキストチャットメッセージ
                //スラッシュコマンド
                LoginInfomation loginInfo = SingletonMonoBehaviour<UserInfoManager>.getInstance?.UserInfo?.LoginInfo;
                if (loginInfo != null)
                {
                    logParamCharactorId = (ulong)loginInfo.characterId;
                    logParamCharactorUuid = loginInfo.characterUuid;
                }

                // 自キャラのログをセットするときは RTLogCommandId を取得する
                commandId = RTLogManager.Instance.GetRTLogCommandId(logParamCharactorUuid, msg, out msg);

                switch(commandId)
                {
                    case RTLogCommandId.All:
                        // "/all notoast " must be tested before "/all ", because the longer text
                        // also starts with "/all ". For example, "/all notoast Hi" becomes "Hi"
                        // here; with the checks reversed, it would become "notoast Hi".
                        if(msg.StartsWith("/all notoast "))
                        {
                            msg = msg.Replace("/all notoast ", "");
                        }
                        else if (msg.StartsWith("/eventall notoast "))
                        {
                            msg = msg.Replace("/eventall notoast ", "");
                        }
                        else if (msg.StartsWith("/all "))
                        {
                            msg = msg.Replace("/all ", "");
                        }
                        else if (msg.StartsWith("/eventall "))
                        {
                            msg = msg.Replace("/eventall ", "");
                        }
                        // A toast appears only when noToastCheck is off, a toast manager exists,
                        // and the message has something besides spaces. The attention text is set
                        // in every case, and the return skips both the callout and the log entry.
                        if (!SingletonMonoBehaviour<AttentionManager>.Instance.noToastCheck && SingletonMonoBehaviour<ToastMessageManager>.HasInstance && !string.IsNullOrEmpty(msg.Replace(" ", "")))
                        {
                            SingletonMonoBehaviour<ToastMessageManager>.Instance.Show(msg);
                        }
                        SingletonMonoBehaviour<AttentionManager>.Instance.SetText(AttentionManager.TextId.System, msg);
                        return;
                }
            }
            else if (logParamEntityType == ENTITY_TYPE.OtherPlayerCharacter)
            {
                // Other-player branch: blocked senders are dropped silently. The check uses the
                // message's sender uuid when it differs from the local character, and otherwise
                // uses this entity's CharacterID.
                if (chatMessage.systemLogtype == UiRTLogNode.SystemLogtype.Behavior) { ActionLogger.MessageFormat("Receive RiseHand SystemText By Others : send user name : {0} / send user id : {1} / send text msg : {2}", chatMessage.my_name,chatMessage.send_uuid,chatMessage.text); }
                //他者からのテキストチャットメッセージ
                if (isOtherSend)
                {
                    if (SingletonMonoBehaviour<ReportManager>.Instance.IsExistBlockList(chatMessage.send_uuid))
                    {
                        return;
                    }
                }
                else if (CharacterID != null &&SingletonMonoBehaviour<ReportManager>.Instance.IsExistBlockList(CharacterID))
                {
                    return;
                }

                // 他者のログをセットするときは RTLogCommandId を取得する
                commandId = RTLogManager.Instance.GetRTLogCommandId(sendCharactorUuid, msg, out msg);

                switch (commandId)
                {
                    // Same prefix stripping, toast and attention handling as in the own-character
                    // branch, with the same early return.
                    case RTLogCommandId.All:
                        if (msg.StartsWith("/all notoast "))
                        {
                            msg = msg.Replace("/all notoast ", "");
                        }
                        else if (msg.StartsWith("/eventall notoast "))
                        {
                            msg = msg.Replace("/eventall notoast ", "");
                        }
                        else if (msg.StartsWith("/all "))
                        {
                            msg = msg.Replace("/all ", "");
                        }
                        else if (msg.StartsWith("/eventall "))
                        {
                            msg = msg.Replace("/eventall ", "");
                        }
                        if (!SingletonMonoBehaviour<AttentionManager>.Instance.noToastCheck && SingletonMonoBehaviour<ToastMessageManager>.HasInstance && !string.IsNullOrEmpty(msg.Replace(" ","")))
                        {
                            SingletonMonoBehaviour<ToastMessageManager>.Instance.Show(msg);
                        }
                        SingletonMonoBehaviour<AttentionManager>.Instance.SetText(AttentionManager.TextId.System, msg);
                        return;
                    default:
                        // A plain callout is shown only for an ordinary message (no command) that
                        // is not direct and whose sender matches the local character.
                        if (commandId == RTLogCommandId.None && chatMessage.to_uuid == "" && !isOtherSend)
                        {
                            ShowChatText(msg, (int)type);
                        }
                        break;
                }

                // Logs under this entity's UserID. The uuid is the message sender's uuid when the
                // sender is someone other than the local character.
                logParamCharactorId = UserID;
                logParamCharactorUuid = sendCharactorUuid;

                if (isOtherSend)
                {
                    logParamCharactorUuid = chatMessage.send_uuid;
                }
            }

            // Direct message. In the Ticket flow, a "/areamove" message is acted on only by its
            // addressee, and it never reaches either log.
            if (chatMessage.to_uuid != "")
            {
                if (AppConfig.flowType == AppConfig.FlowType.Ticket && msg.StartsWith("/areamove"))
                {//エリア移動
                    if (chatMessage.to_uuid != (SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? ""))
                    {//エリア移動と知らずにこのメッセージを受け取ったユーザー
                        return;
                    }

                    // Parses "/areamove <roomUuid> <gimmick>". For example, " R1 G1" yields
                    // roomuuid "R1": the space at index 0 is skipped and the loop stops at the
                    // space at index 3. Removing "R1" leaves "  G1".
                    string areamove = msg.Replace("/areamove", "");//エリア移動のプレフィックスは消す
                    string roomuuid = "";
                    string gimmick = "";
                    EventTicketInfo eventTicket = SingletonMonoBehaviour<UserInfoManager>.Instance?.eventTicketInfo;
                    EventAreaInfo areainfo = null;

                    //エリア移動スラッシュコマンド分解処理
                    //エリアuuidを抜き出し
                    for (int m = 0; m < areamove.Length; m++)
                    {
                        string word = areamove.Substring(m, 1);
                        if (word == " ")
                        {
                            if (m == 0) { continue; }
                            else { break; }
                        }
                        else
                        {
                            roomuuid += word;
                        }
                    }
                    if (!string.IsNullOrEmpty(roomuuid)) { areamove = areamove.Replace(roomuuid, ""); }

                    //空白以下のギミック名を抜き出し
                    for (int m = 0; m < areamove.Length; m++)
                    {
                        string word = areamove.Substring(m, 1);
                        if (word == " ")
                        {
                            switch (m)
                            {
                                case 0:
                                    continue;
                                case 1:
                                    continue;
                                default:
                                    break;
                            }
                            break;
                        }

                        gimmick += word;
                    }
                    //エリア移動スラッシュコマンド分解処理ここまで

                    if (eventTicket == null)
                    {
                        return;
                    }

                    //該当するエリアUUIDがプレイヤーの持つエリアリストにあるかどうか
                    for (int a = 0; a < eventTicket.eventAreaInfos.Length; a++)
                    {
                        string area = eventTicket.eventAreaInfos[a]?.roomUuid ?? "";

                        if (roomuuid == area)
                        {
                            areainfo = eventTicket.eventAreaInfos[a];
                            break;
                        }
                    }

                    if (areainfo == null)
                    {
                        return;
                    }
					
					//エリア確認ポップアップ出確認
					FrontierNetworkManager.Instance.joinSpawnObjName = gimmick;
					Common2ButtonPopup popup = (Common2ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button", false, false);
					popup?.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                                      Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_munobjsync_1_1"),
                                      new Common2ButtonPopup.Param(
                                          Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"),
                                          () =>
                                          {
                                              AreaDetail areaDetailPopup = (AreaDetail)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/AreaDetail", false, false);
                                              areaDetailPopup.transform.localScale = Vector3.zero;
                                              areaDetailPopup.isFocusClose = true;
                                              areaDetailPopup.InitializeEventAreaInfo(areainfo, null, 0, null, null);
                                              areaDetailPopup.GoWorld();
                                          }, true, "se_common_ok"),
                                           new Common2ButtonPopup.Param(
                                                Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"),
												() => { FrontierNetworkManager.Instance.joinSpawnObjName = ""; }, true, "se_common_cancel"));
					return;
				}

                // Other direct messages are written to the direct chat log. A callout appears only
                // when the message is addressed to the local character, this entity is another
                // player, and the sender differs from the local character.
                SingletonMonoBehaviour<UiRTDirectTextChatLog>.Instance.LogSet(chatMessage.uuid, chatMessage.send_uuid, chatMessage.my_name, chatMessage.to_uuid, chatMessage.to_name, chatMessage.text, "", true, true, chatMessage != null ? chatMessage.isSystemMessage : false);
                if (chatMessage.to_uuid == (SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "")
                    && EntityType == ENTITY_TYPE.OtherPlayerCharacter)
                {
                    if (isOtherSend)
                    {
                        ShowChatText(msg, (int)type);
                    }
                }
                return;
            }
            else
            {
                // Public messages show a callout over other players' avatars, except for system
                // messages.
                if (EntityType == ENTITY_TYPE.OtherPlayerCharacter && !chatMessage.isSystemMessage)
                {
                    ShowChatText(msg, (int)type);
                }
            }

            // ログ出力
            long time = SingletonMonoBehaviour<GameTimeManager>.Instance.GetGameUnixTime();
            RTLogData data = new RTLogData(
                0, EntityID, (int)logParamEntityType,
                logParamCharactorId, logParamCharactorUuid,
                string.Empty,
                (ushort)NearcastType.CHAT_TEXT,
                null,
                msg,
                chatMessage.uuid,
                time, commandId, chatMessage.isSystemMessage, chatMessage.systemLogtype);
            if (isOtherSend)
            {
                data.SetAccountName(chatMessage.my_name);
            }
            // b_value marks personal-channel messages.
            data.b_value = (type == ClientReceiver.ChannelType.C_PERSONAL) ? true : false;
            // The log type is the channel value plus one, so RTLogType must stay one step ahead of
            // ChannelType. For example, channel value 0 maps to RTLogType 1.
            RTLogType logType = (RTLogType)Enum.ToObject(typeof(RTLogType), (int)type + 1);

            RTLogManager.Instance.Add(logType, data);
        }

        public void ShowChatText(string _text, int _callout)
        {
            // The AppConfig showChatCallout setting turns off all callouts. A missing textChatText
            // is also a no-op.
            if (!AppConfig.Instance.showChatCallout)
            {
                return;
            }
            textChatText?.ShowText(_text, _callout, false);
        }

        /// <summary> 
        /// 行動中の吹き出しを隠す
        /// </summary>
        public void HideChatText()
        {
            textChatText?.HideText();
        }

        /// <summary>
        /// Besides the nearcast, in Private voice-chat mode the same payload is unicast with id 302
        /// to each private-chat participant. Participants not found in the room info are skipped.
        /// </summary>
        public void RpcSend_MicIcon(bool vcMicMute)
        {
            var createData = new byte[MrsGen.BOOL_LEN];
            MrsGen.set_bool(createData, 0, vcMicMute);
            EntityNearcast(NearcastType.MIC, createData, 0.0f);

            if (GetVoiceChatMode() == UserInfoManager.VoiceChatMode.Private)
            {
                foreach (PrivateVoiceChatManager.ParticipationInfo info in SingletonMonoBehaviour<PrivateVoiceChatManager>.Instance.participationInfos)
                {
                    var roomUserInfo = SingletonMonoBehaviour<RoomInfoManager>.Instance.GetRoomUserinfo(info.uuid);
                    if (roomUserInfo != null)
                    {
                        OnUserUnicast((ulong)roomUserInfo.characterId, 302, createData);
                    }
                }
            }
        }

        public void RpcRecv_MicIcon(byte[] _data)
        {
            bool vcMicMute = MrsGen.get_bool(_data, 0);
            isMicMuted_ = vcMicMute;
            // With no name plate, the comparison is null against an enum value, which is false, so
            // loudspeaker mode counts as off.
            bool isLoudMode = namePlate?.voiceChatInfo.voiceChatMode == UserInfoManager.VoiceChatMode.Loudspeaker;
            SetVoiceChatInfoMicMuted(vcMicMute, isLoudMode);
        }

        /// <summary>
        /// Unlike RpcSend_MicIcon, this also updates this entity's own camera-muted display.
        /// </summary>
        public void RpcSend_CamIcon(bool camMute)
        {
            var createData = new byte[MrsGen.BOOL_LEN];
            MrsGen.set_bool(createData, 0, camMute);
            EntityNearcast(NearcastType.CAM, createData, 0.0f);
            SetVoiceChatInfoCamMuted(camMute);
        }

        public void RpcRecv_CamIcon(byte[] _data)
        {
            bool camMute = MrsGen.get_bool(_data, 0);
            isCamMuted_ = camMute;
            SetVoiceChatInfoCamMuted(camMute);
        }

        /// <summary>
        /// The horizontal flag is at byte 0 and the vertical flag at byte 1, matching
        /// RpcRecv_CamFlip.
        /// </summary>
        public void RpcSend_CamFlip(bool flipH, bool flipV)
        {
            var createData = new byte[MrsGen.BOOL_LEN * 2];
            MrsGen.set_bool(createData, 0, flipH);
            MrsGen.set_bool(createData, 1, flipV);
            EntityNearcast(NearcastType.CAM_FLIP, createData, 0.0f);
        }

        public void RpcRecv_CamFlip(byte[] _data)
        {
            bool flipH = MrsGen.get_bool(_data, 0);
            bool flipV = MrsGen.get_bool(_data, 1);
            SetVoiceChatInfoCamFlip(flipH, flipV);
        }

        /// <summary>
        /// Width at offset 0 and height at offset 4, both i32.
        /// </summary>
        public void RpcSend_CamResolution(int w, int h)
        {
            var createData = new byte[MrsGen.I32_LEN * 2];
            MrsGen.set_i32(createData, 0, w);
            MrsGen.set_i32(createData, 4, h);
            EntityNearcast(NearcastType.CAM_RESOLUTION, createData, 0.0f);
        }

        public void RpcRecv_CamResolution(byte[] _data)
        {
            int w = MrsGen.get_i32(_data, 0);
            int h = MrsGen.get_i32(_data, 4);
            SetVoiceChatInfoCamResolution(w, h);
        }

        /// <summary>
        /// Layout: uuid in an STR_LEN slot followed by an i64 time, which
        /// RpcRecv_DefaultAvatarLastUpdateTime reads in the same order.
        /// </summary>
        public void RpcSend_DefaultAvatarLastUpdateTime(string uuid, long lastUpdateTime)
        {
            uint ofs = 0;
            var createData = new byte[MrsGen.STR_LEN + MrsGen.I64_LEN];

            MrsGen.set_str(createData, ofs, uuid, MrsGen.STR_LEN);
            ofs += MrsGen.STR_LEN;
            MrsGen.set_i64(createData, ofs, lastUpdateTime);
            ofs += MrsGen.I64_LEN;

            EntityNearcast(NearcastType.DEFAULTAVATAR_LASTUPDATETIME, createData, 0.0f);
        }

        public void RpcRecv_DefaultAvatarLastUpdateTime(byte[] data, uint ofs)
        {
            string uuid = "";
            MrsGen.get_str(data, ofs, ref uuid, MrsGen.STR_LEN);
            ofs += MrsGen.STR_LEN;
            long lastUpdateTime = MrsGen.get_i64(data, ofs);
            ofs += MrsGen.I64_LEN;

            // For parallel staff, a time equal to the cached one is ignored. All other receivers
            // always rewrite the cache and set the received flag.
            if (IsParallelStaff())
            {
                if (lastUpdateTime == SingletonMonoBehaviour<DefaultAvatarCache>.Instance.GetDefaultAvatarLastUpdateTimeCache(uuid))
                {
                    return;
                }
            }

            SingletonMonoBehaviour<DefaultAvatarCache>.Instance.SetDefaultAvatarLastUpdateTimeCache(uuid, lastUpdateTime);
            UUIDReceivedDefaultAvatarLastUpdateTime_ = true;
        }

        public void RpcSend_ARMode(bool mode)
        {
            var createData = new byte[MrsGen.BOOL_LEN];
            MrsGen.set_bool(createData, 0, mode);
            EntityNearcast(NearcastType.AR_MODE, createData, 0.0f);
        }

        public void RpcRecv_ARMode(byte[] _data)
        {
            bool mode = MrsGen.get_bool(_data, 0);
            SetARMode(mode);
        }

        /// <summary>
        /// 他ユーザー情報の制御をする関数
        /// </summary>
        /// <param name="_data">受信したパケット</param>
        public void RpcRecv_JumpInfo(byte[] _data)
        {
            // Packets shorter than JUMP_LEN are dropped, and so are jumps received while this
            // entity is seated.
            if (_data.Length < JUMP_LEN || isOnChair)
            {
                return;
            }
            uint ofs = 0;

            Vector3 jumpStartPos;
            jumpStartPos.x = MrsGen.get_f32(_data, ofs); ofs += MrsGen.F32_LEN;
            jumpStartPos.y = MrsGen.get_f32(_data, ofs); ofs += MrsGen.F32_LEN;
            jumpStartPos.z = MrsGen.get_f32(_data, ofs); ofs += MrsGen.F32_LEN;
            // Undoes the sender's AdjustAreaDist(..., true) and queues the start position in
            // jumpStartPositions_.
            jumpStartPos = AdjustAreaDist(jumpStartPos, false);
            jumpStartPositions_.Add(jumpStartPos);
        }

        public void RpcRecv_MoveSpeedRate(byte[] _data)
        {
            moveSpeedRate = MrsGen.get_f32(_data, 0);
            // A rate of zero or less would stop or reverse movement, so it falls back to 1.0. For
            // example, 0 resets the walk and run speeds to MoveManager's base values.
            if (moveSpeedRate <= 0f)
            {
                moveSpeedRate = 1.0f;
            }
            moveSpeed = MoveManager.MOVE_SPEED * moveSpeedRate;
            runSpeed = MoveManager.RUN_SPEED * moveSpeedRate;
        }

        public void RpcRecv_MovelrInputInfo(byte[] _data)
        {
            int type = MrsGen.get_i32(_data, 0);
            // The property is assigned only when the mode actually changes.
            if (avatarNavigator_.LRInputMove != (AppConfig.LRInputOperation)type)
            {
                avatarNavigator_.LRInputMove = (AppConfig.LRInputOperation)type;
            }
        }

        public void RpcRecv_ChairSync(byte[] _data)
        {
            SetRequestSitChair(MrsGen.get_bool(_data, 0));
        }

        /// <summary>
        /// 着座状態要求更新
        /// </summary>
        /// <param name="isChair">着座フラグ</param>
        private void SetRequestSitChair(bool isChair)
        {
            // Without an avatar there is nothing to animate, so the flag is set directly. A
            // request is recorded in either case.
            if (!avatarParam)
            {
                isOnChair = isChair;
            }

            // リクエスト更新
            requestSitChair_ = true;
            requestOnChair_ = isChair;
        }

        /// <summary>
        /// 着座状態更新
        /// </summary>
        /// <param name="isChair">着座フラグ</param>
        private void SetChairSync(bool isChair)
        {
            // フラグに変化がない場合は処理しない
            if (isOnChair == isChair)
            {
                return;
            }

            // 場に無い着座オブジェクトへの参照をクリア
            nearbyChair = null;

            // アバター有無チェック
            if (avatarParam && avatarParam.AnimationManager)
            {
                // 着座フラグ更新
                isOnChair = isChair;

                // IK更新
                avatarParam.IKSync = !isOnChair;

                AnimationParameterManager animationParamManager =
                    avatarParam.AnimationManager?.AnimationParamMgr;

                // 重力フラグ更新
                isGracityEnable = !isOnChair;
                // When standing up with gravity back on, a ray cast down from one unit above the
                // character snaps it to the ground. The mask ~(1 << layer) hits every layer except
                // Delta_Player, and triggers are ignored.
                if (isGracityEnable)
                {
                    Vector3 pos = transform.position;
                    int maskNoHit = ~(1 << LayerMask.NameToLayer("Delta_Player"));
                    if (Physics.Raycast(pos + Vector3.up, Vector3.down, out RaycastHit hit, float.MaxValue, maskNoHit, QueryTriggerInteraction.Ignore))
                    {
                        pos.y = hit.point.y;
                        transform.position = pos;
                    }
                }

                // アニメーション更新
                animationParamManager?.SetAnimationParameter(AnimationManager.AnimationParameterType.IsOnChair, isChair);
            }
        }

        public void RpcSend_VRMIsSync(bool vrmSync)
        {
            var createData = new byte[MrsGen.BOOL_LEN];

            MrsGen.set_bool(createData, 0, vrmSync);

            EntityNearcast(NearcastType.VRM_SYNC, createData, 0.0f);
        }

        public void RpcRecv_VRMIsSync(byte[] _data, uint ofs)
        {
        }

        /// <summary>
        /// Layout: u16 zero header, host uuid in an STR_LEN slot, u32 wait object id, i32 parameter
        /// length, then the parameter string. The length is the UTF-8 byte count plus
        /// VRM_FACERIG_MOUTH_LEN; for example, "abc" takes 3 + VRM_FACERIG_MOUTH_LEN bytes.
        /// </summary>
        public void RpcSend_SyncHost(string hostuuid, uint waitobjid, string syncparam)
        {
            int syncparamLen = MrsGen.UTF8.GetByteCount(syncparam) + VRM_FACERIG_MOUTH_LEN;

            int datalen = MrsGen.U16_LEN
                + MrsGen.STR_LEN
                + MrsGen.U32_LEN
                + MrsGen.I32_LEN
                + syncparamLen;

            var createData = new byte[datalen];

            uint ofs = 0;

            MrsGen.set_u16(createData, ofs, (ushort)0);
            ofs += MrsGen.U16_LEN;

            MrsGen.set_str(createData, ofs, hostuuid, (uint)MrsGen.STR_LEN);
            ofs += MrsGen.STR_LEN;

            MrsGen.set_u32(createData, ofs, waitobjid);
            ofs += MrsGen.U32_LEN;

            MrsGen.set_i32(createData, ofs, syncparamLen);
            ofs += MrsGen.I32_LEN;

            MrsGen.set_str(createData, ofs, syncparam, (uint)syncparamLen);
            ofs += (uint)syncparamLen;

            OnNearcast(this, (ushort)NearcastType.WAITING_LINE_HOST_SYNC, 0.0f, createData, false, false);
        }

        private void RpcReceive_SyncHost(byte[] _data, uint _ofs)
        {
            string characterUuid = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
            ushort wk;
            string hostuuid = "";
            uint waitobjid;
            string syncparam = "";
            int syncparamLen;

            wk = MrsGen.get_u16(_data, _ofs);
            _ofs += MrsGen.U16_LEN;

            MrsGen.get_str(_data, _ofs, ref hostuuid, (uint)MrsGen.STR_LEN);
            _ofs += MrsGen.STR_LEN;

            waitobjid = MrsGen.get_u32(_data, _ofs);
            _ofs += MrsGen.U32_LEN;

            syncparamLen = MrsGen.get_i32(_data, _ofs);
            _ofs += MrsGen.I32_LEN;

            // A negative length, or one that runs past the buffer, drops the message before any
            // string is read.
            if (syncparamLen < 0 || (long)_ofs + syncparamLen > _data.Length)
            {
                return;
            }

            MrsGen.get_str(_data, _ofs, ref syncparam, (uint)syncparamLen);

            // 自キャラ情報更新の場合はスルー
            if (characterUuid == hostuuid)
            {
                return;
            }

            SingletonMonoBehaviour<WaitingLineManager>.Instance.ReceiveSyncHostRPC(waitobjid, syncparam, hostuuid);
        }

        /// <summary>
        /// Layout: u16 zero header, host uuid, guest uuid, u32 wait object id, then the reference
        /// id as a decimal string in an STR_LEN slot. The receiver parses that string back with
        /// Convert.ToUInt64.
        /// </summary>
        public void RpcSend_JoinWaitingLine(string hostuuid, string guestuuid, uint waitobjid, ulong referenceid)
        {
            int datalen = MrsGen.U16_LEN
                + MrsGen.STR_LEN + MrsGen.STR_LEN
                + MrsGen.U32_LEN + MrsGen.STR_LEN;

            var createData = new byte[datalen];

            uint ofs = 0;

            MrsGen.set_u16(createData, ofs, (ushort)0);
            ofs += MrsGen.U16_LEN;

            MrsGen.set_str(createData, ofs, hostuuid, (uint)MrsGen.STR_LEN);
            ofs += MrsGen.STR_LEN;

            MrsGen.set_str(createData, ofs, guestuuid, (uint)MrsGen.STR_LEN);
            ofs += MrsGen.STR_LEN;

            MrsGen.set_u32(createData, ofs, waitobjid);
            ofs += MrsGen.U32_LEN;

            MrsGen.set_str(createData, ofs, referenceid.ToString(), (uint)MrsGen.STR_LEN);
            ofs += MrsGen.STR_LEN;

            OnNearcast(this, (ushort)NearcastType.WAITING_LINE_JOIN_GUEST, 0.0f, createData, false, false);
        }

        private void RpcReceive_JoinWaitingLine(byte[] _data, uint _ofs)
        {
            string myUuid = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
            ushort wk;
            string hostuuid = "";
            string guestuuid = "";
            uint waitobjid;
            string referenceid = "";

            wk = MrsGen.get_u16(_data, _ofs);
            _ofs += MrsGen.U16_LEN;

            MrsGen.get_str(_data, _ofs, ref hostuuid, (uint)MrsGen.STR_LEN);
            _ofs += MrsGen.STR_LEN;

            MrsGen.get_str(_data, _ofs, ref guestuuid, (uint)MrsGen.STR_LEN);
            _ofs += MrsGen.STR_LEN;

            waitobjid = MrsGen.get_u32(_data, _ofs);
            _ofs += MrsGen.U32_LEN;

            MrsGen.get_str(_data, _ofs, ref referenceid, (uint)MrsGen.STR_LEN);
            _ofs += MrsGen.STR_LEN;

            // 自キャラへ送信した場合のみ受信
            if (myUuid == guestuuid || myUuid != hostuuid)
            {
                return;
            }

            SingletonMonoBehaviour<WaitingLineManager>.Instance.ReceiveJoinWaitingLineRPC(guestuuid, waitobjid, Convert.ToUInt64(referenceid));
        }

        /// <summary>
        /// Same layout as the join message, without the reference id. Only the host acts on it.
        /// </summary>
        public void RpcSend_WaitingLineExit(string hostuuid, string guestuuid, uint waitobjid)
        {
            int datalen = MrsGen.U16_LEN
                + MrsGen.STR_LEN + MrsGen.STR_LEN
                + MrsGen.U32_LEN;

            var createData = new byte[datalen];

            uint ofs = 0;

            MrsGen.set_u16(createData, ofs, (ushort)0);
            ofs += MrsGen.U16_LEN;

            MrsGen.set_str(createData, ofs, hostuuid, (uint)MrsGen.STR_LEN);
            ofs += MrsGen.STR_LEN;

            MrsGen.set_str(createData, ofs, guestuuid, (uint)MrsGen.STR_LEN);
            ofs += MrsGen.STR_LEN;

            MrsGen.set_u32(createData, ofs, waitobjid);
            ofs += MrsGen.U32_LEN;

            OnNearcast(this, (ushort)NearcastType.WAITING_LINE_EXIT, 0.0f, createData, false, false);
        }

        private void RpcReceive_WaitingLineExit(byte[] _data, uint _ofs)
        {
            string myUuid = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
            ushort wk;
            string hostuuid = "";
            string guestuuid = "";
            uint waitobjid;

            wk = MrsGen.get_u16(_data, _ofs);
            _ofs += MrsGen.U16_LEN;

            MrsGen.get_str(_data, _ofs, ref hostuuid, (uint)MrsGen.STR_LEN);
            _ofs += MrsGen.STR_LEN;

            MrsGen.get_str(_data, _ofs, ref guestuuid, (uint)MrsGen.STR_LEN);
            _ofs += MrsGen.STR_LEN;

            waitobjid = MrsGen.get_u32(_data, _ofs);
            _ofs += MrsGen.U32_LEN;

            // 自キャラへ送信した場合のみ受信
            if (myUuid == guestuuid || myUuid != hostuuid)
            {
                return;
            }

            SingletonMonoBehaviour<WaitingLineManager>.Instance.ReceiveWaitingLineExit(guestuuid, waitobjid);
        }

        /// <summary>
        /// Layout: u16 zero header, host uuid, the guest waiting id as a decimal string, u32 wait
        /// object id, then the rearrange bool in a slot I16_LEN wide. The receiver advances by the
        /// same width.
        /// </summary>
        public void RpcSend_WaitingLineGuestRemove(string hostuuid, ulong guestwaitingid, uint waitobjid, bool rearrange)
        {
            int datalen = MrsGen.U16_LEN
                + MrsGen.STR_LEN + MrsGen.STR_LEN
                + MrsGen.U32_LEN
                + MrsGen.I16_LEN;

            var createData = new byte[datalen];

            uint ofs = 0;

            MrsGen.set_u16(createData, ofs, (ushort)0);
            ofs += MrsGen.U16_LEN;

            MrsGen.set_str(createData, ofs, hostuuid, (uint)MrsGen.STR_LEN);
            ofs += MrsGen.STR_LEN;

            MrsGen.set_str(createData, ofs, guestwaitingid.ToString(), (uint)MrsGen.STR_LEN);
            ofs += MrsGen.STR_LEN;

            MrsGen.set_u32(createData, ofs, waitobjid);
            ofs += MrsGen.U32_LEN;

            MrsGen.set_bool(createData, ofs, rearrange);
            ofs += MrsGen.I16_LEN;

            OnNearcast(this, (ushort)NearcastType.WAITING_LINE_GUEST_REMOVE, 0.0f, createData, false, false);
        }

        private void RpcReceive_WaitingLineGuestRemove(byte[] _data, uint _ofs)
        {
            string characterUuid = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
            ushort wk;
            string hostuuid = "";
            string guestwaitingid = "";
            uint waitobjid;
            bool rearrange;

            wk = MrsGen.get_u16(_data, _ofs);
            _ofs += MrsGen.U16_LEN;

            MrsGen.get_str(_data, _ofs, ref hostuuid, (uint)MrsGen.STR_LEN);
            _ofs += MrsGen.STR_LEN;

            MrsGen.get_str(_data, _ofs, ref guestwaitingid, (uint)MrsGen.STR_LEN);
            _ofs += MrsGen.STR_LEN;

            waitobjid = MrsGen.get_u32(_data, _ofs);
            _ofs += MrsGen.U32_LEN;

            rearrange = MrsGen.get_bool(_data, _ofs);
            _ofs += MrsGen.I16_LEN;

            // 自キャラ情報更新の場合はスルー
            if (characterUuid == hostuuid)
            {
                return;
            }

            SingletonMonoBehaviour<WaitingLineManager>.Instance.ReceiveWaitingLineGuestRemove(Convert.ToUInt64(guestwaitingid), waitobjid, rearrange);
        }
    }
}
