/*
 * Runs private voice chat between players. It asks the server to join or leave a private voice
 * channel, connects the PrivateWorld voice and image-chat connections, and keeps the participant
 * list in participationInfos_. A chat starts in one of two ways: SendApply creates or reuses a
 * channel and sends an apply RPC to the target, or RecvApply stores an incoming request in the
 * requestRoom fields that SendAccept and SendReject later read. Participant events from the voice
 * service manager are subscribed in Start and removed in OnDestroy, and they change the list only
 * while connectionState_ is Connected and the event's room id equals channelName_. Update
 * re-selects PrivateWorld transmission every few seconds. Incoming invites are cloned from a
 * template view into pvciList, with matching entries in nodeDataList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Delta.Ui.GameMenu
{
	/// <summary>
	/// Singleton component whose state lives in the instance fields declared at the bottom; server
	/// calls go through JoinVoiceChannel and LeaveVoiceChannel, and the connection fields are set
	/// or cleared inside their success callbacks.
	/// </summary>
	public class PrivateVoiceChatManager : Delta.Core.Utility.SingletonMonoBehaviour<PrivateVoiceChatManager>
	{
		/// <summary>
		/// Returns the serialized template invite view that AddInvite clones, not one of the cloned
		/// invites.
		/// </summary>
		public PrivateVoiceChatInvite getPrivateVoiceChatInvite
		{
			get { return privateVoiceChatInvite; }
		}
		/// <summary>
		/// Returns the live list of invite views, so callers see the clones AddInvite appends.
		/// </summary>
		public List<PrivateVoiceChatInvite> getPvciList
		{
			get { return pvciList; }
		}
		private void Start()
		{
			// Subscriptions happen only if the voice service manager singleton already exists when
			// Start runs; otherwise no participant events reach this component and the template
			// invite is not initialized.
			if (Delta.Core.Utility.SingletonMonoBehaviour<Delta.Core.Utility.MMVVServiceManager>.HasInstance)
			{
				Delta.Core.Utility.MMVVServiceManager mmvv_manager = Delta.Core.Utility.SingletonMonoBehaviour<Delta.Core.Utility.MMVVServiceManager>.Instance;
				if (mmvv_manager != null)
				{
					mmvv_manager.OnParticipantAddedEvent += OnParticipantAdded;
					mmvv_manager.OnParticipantRemovedEvent += OnParticipantRemoved;
				}

				// pvci初期化
				this.privateVoiceChatInvite.Initialize(null);
			}


			// The sound-end callbacks clear the isJoinSE and isLeaveSE guards, so a new join or
			// leave sound can start only after the previous one has reported its end; they are
			// wired whether or not the voice manager exists.
			JoinCallback += IsJoinSeSet;
			LeaveCallback += IsLeaveSeSet;
		}

		private void Update()
		{
			// Throttles the rest of Update: it returns until the measurer reports that
			// UpdateTimeSec (3 seconds) has passed, then resets it, so the transmission check
			// below runs about once every three seconds instead of every frame.
			if (!updateTimeMeasurer_.HasPassed(UpdateTimeSec)) return;
			updateTimeMeasurer_.Reset();

			// Area moves and pending room joins are skipped because the connection types are
			// changing then; the check resumes on a later tick.
			if (Delta.Ui.World.RoomManager.isMoveBetweenAreas) return;
			if (Delta.Ui.World.RoomManager.NowRequestJoin()) return;

			// All four conditions must hold: a RoomInfoManager exists and its room is entered, the
			// engine is logged in, and this manager is in a private chat.
			if (Delta.Core.Utility.SingletonMonoBehaviour<RoomInfoManager>.HasInstance &&
				Delta.Core.Utility.SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom &&
				cyvevik.MMVVEngineManager.Instance.loginState == cyvevik.MMVVEngineManager.LoginState.LoggedIn &&
				this.connectionState_ == ConnectionState.Connected)
			{
				// The self uuid falls back to an empty string, which matches no participant, so
				// the block below is skipped when login info is missing.
				string self_character_uuid = Delta.Core.Utility.SingletonMonoBehaviour<Delta.Avatar.UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
				PrivateVoiceChatManager.ParticipationInfo self_participationInfo = GetParticipationInfo(self_character_uuid);
				if (self_participationInfo != null)
				{
					Delta.Core.Utility.MMVVServiceManager.ConnectionType connectionType = Delta.Core.Utility.SingletonMonoBehaviour<Delta.Core.Utility.MMVVServiceManager>.Instance.GetConnectionTypeOfTransmitting();
					// Echo, both loudspeaker modes and PrivateWorld itself are left alone; any
					// other transmitting type, such as Normal, is replaced so the player's voice
					// goes to the private channel.
					if (connectionType != Delta.Core.Utility.MMVVServiceManager.ConnectionType.Echo &&
						connectionType != Delta.Core.Utility.MMVVServiceManager.ConnectionType.LoudspeakerWorld &&
						connectionType != Delta.Core.Utility.MMVVServiceManager.ConnectionType.LoudspeakerArea &&
						connectionType != Delta.Core.Utility.MMVVServiceManager.ConnectionType.PrivateWorld)
					{
						// With no PrivateWorld engine yet, the connection is opened on
						// channelName_. Otherwise the current type is pushed onto the manager's
						// stack before the switch, so it stays recorded there.
						if (Delta.Core.Utility.SingletonMonoBehaviour<Delta.Core.Utility.MMVVServiceManager>.Instance.GetMMVVEngine(Delta.Core.Utility.MMVVServiceManager.ConnectionType.PrivateWorld) == null)
						{
							Delta.Core.Utility.SingletonMonoBehaviour<Delta.Core.Utility.MMVVServiceManager>.Instance.Connect(Delta.Core.Utility.MMVVServiceManager.ConnectionType.PrivateWorld, this.channelName_);
						}
						else
						{
							Delta.Core.Utility.SingletonMonoBehaviour<Delta.Core.Utility.MMVVServiceManager>.Instance.PushStackTransmittingConnectionType(connectionType);
							Delta.Core.Utility.SingletonMonoBehaviour<Delta.Core.Utility.MMVVServiceManager>.Instance.SetTransmission(Delta.Core.Utility.MMVVServiceManager.ConnectionType.PrivateWorld);
						}

						// Image chat is connected on every pass through this branch, on the same
						// channel name as the voice connection.
						Delta.Core.Utility.SingletonMonoBehaviour<ImageDistribution.ImageDistributionServiceManager>.Instance.ConnectForChat(Delta.Core.Utility.MMVVServiceManager.ConnectionType.PrivateWorld, this.channelName_);
					}
				}
			}
		}

		/// <summary>
		/// Mirrors Start: the handlers are removed only if the voice service manager still exists,
		/// while the sound callbacks are always unhooked.
		/// </summary>
		private void OnDestroy()
		{
			if (Delta.Core.Utility.SingletonMonoBehaviour<Delta.Core.Utility.MMVVServiceManager>.HasInstance)
			{
				Delta.Core.Utility.MMVVServiceManager mmvv_manager = Delta.Core.Utility.SingletonMonoBehaviour<Delta.Core.Utility.MMVVServiceManager>.Instance;
				if (mmvv_manager != null)
				{
					mmvv_manager.OnParticipantAddedEvent -= OnParticipantAdded;
					mmvv_manager.OnParticipantRemovedEvent -= OnParticipantRemoved;
				}
			}

			JoinCallback -= IsJoinSeSet;
			LeaveCallback -= IsLeaveSeSet;
		}

			/// <summary>
			/// 参加メンバー追加
			/// </summary>
			/// <param name="roomId">ルームID</param>
			/// <param name="roomMember">参加メンバー管理情報インスタンス</param>
			private void OnParticipantAdded(string roomId, cyvevik.RoomMember roomMember)
		{
			UnityEngine.Debug.Log(string.Format("PrivateVoiceChat: OnParticipantAdded: {0}: {1}", roomId, roomMember.appUserIntId));

			// Events for other channels, or events that arrive while not Connected, are only
			// logged; the roomId from the voice service is compared with channelName_, the name
			// built by MakeChannelName, not with channelId_.
			if (this.connectionState_ == ConnectionState.Connected &&
				this.channelName_ == roomId)
			{
				// The UI list is refreshed before the participant is added below, so this refresh
				// shows the list as it was before this event.
				UpdatePrivateVoiceChatUserList();

				// The self check compares the member's integer id with the hash of the local
				// character uuid (see IsSelfUUID(uint)); the local player's own join adds nothing
				// here.
				if (!IsSelfUUID(roomMember.appUserIntId))
				{
					string character_uuid = roomMember.appUserId;
					string name = "";

					// The display name comes from the room's user info when the room knows that
					// user, otherwise from the name carried in the member's app data.
					Delta.Network.Container.RoomUserinfo roomUserinfo = Delta.Core.Utility.SingletonMonoBehaviour<RoomInfoManager>.Instance.GetRoomUserinfo(roomMember.appUserIntId);
					if (roomUserinfo != null)
					{
						name = roomUserinfo?.name ?? "";
					}
					else
					{
						name = roomMember.appData.userName;
					}

					// An existing VoiceChatInfo from VoiceChatInfoManager is reused. Only when
					// none exists is a new one built here from the member data, marked as not the
					// local player and present in the channel.
					Delta.Ui.GameMenu.VoiceChat.VoiceChatInfo voiceChatInfo = Delta.Core.Utility.SingletonMonoBehaviour<Delta.Ui.GameMenu.VoiceChat.VoiceChatInfoManager>.Instance.GetVoiceChatInfo(character_uuid);
					if (voiceChatInfo == null)
					{
						voiceChatInfo = new Delta.Ui.GameMenu.VoiceChat.VoiceChatInfo();
						voiceChatInfo.userBaseInfoDisplayController.uuid = character_uuid;
						voiceChatInfo.userBaseInfoDisplayController.name = name;
						voiceChatInfo.roomMember = roomMember;
						voiceChatInfo.isSelfPlayer = false;
						voiceChatInfo.isMicMuted = roomMember.appData.isMicMuted;
						voiceChatInfo.isExistChannelParticipant = true;
					}
					// Reused or new, the info is switched to private mode, with PrivateWorld as
					// base and primary connection and Normal as secondary.
					if (voiceChatInfo != null)
					{
						voiceChatInfo.base_connectionType = Delta.Core.Utility.MMVVServiceManager.ConnectionType.PrivateWorld;
						voiceChatInfo.primary_connectionType = Delta.Core.Utility.MMVVServiceManager.ConnectionType.PrivateWorld;
						voiceChatInfo.secondary_connectionType = Delta.Core.Utility.MMVVServiceManager.ConnectionType.Normal;
						voiceChatInfo.voiceChatMode = Delta.Avatar.UserInfoManager.VoiceChatMode.Private;
					}

					// Duplicate join events for the same uuid leave a single entry, because
					// GetParticipationInfo is checked first.
					if (GetParticipationInfo(character_uuid) == null)
					{
						this.participationInfos_.Add(new ParticipationInfo(character_uuid, name, voiceChatInfo));
					}

					string self_character_uuid = Delta.Core.Utility.SingletonMonoBehaviour<Delta.Avatar.UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
					// other stays true only if every entry's uuid equals the local uuid. For
					// example, with entries [self, A] the entry A sets it false and the join sound
					// plays; with no entries, or with only self, no sound plays.
					bool other = true;
					if (self_character_uuid != null)
					{
						foreach (ParticipationInfo info in participationInfos_)
						{
							if (info.uuid != self_character_uuid)
							{
								other = false;
							}
						}
					}
					if (!other)
					{
						JoinVoiceChannelSE();
					}

					// The share content manager is told about the new user through a coroutine
					// started on this component, so Unity stops it if this object is destroyed or
					// deactivated.
					StartCoroutine(Delta.Core.Utility.SingletonMonoBehaviour<Delta.Ui.GameMenu.ShareContent.ShareContentManager>.Instance.OnOthereUserJoin(Delta.Ui.GameMenu.ShareContent.ShareContentManager.ShareType.Private, character_uuid));
				}
			}
		}
		

		/// <summary>
		/// 参加メンバー削除
		/// </summary>
		/// <param name="roomId">ルームID</param>
		/// <param name="appUserId">appUserId</param>
		private void OnParticipantRemoved(string roomId, string appUserId)
		{
			UnityEngine.Debug.Log(string.Format("PrivateVoiceChat: OnParticipantRemoved: {0}: {1}", roomId, appUserId));

			if (this.connectionState_ == ConnectionState.Connected &&
				this.channelName_ == roomId)
			{
				// Here the app user id string is used directly as the character uuid, while the
				// add path uses the integer id for its self check.
				string character_uuid = appUserId;

				UpdatePrivateVoiceChatUserList();

				// When the removed id is the local player's own, nothing changes beyond the UI
				// refresh above.
				if (!IsSelfUUID(character_uuid))
				{
					// The loop breaks right after Remove, because continuing to enumerate a
					// List<T> after changing it throws InvalidOperationException; only the first
					// matching entry is removed.
					foreach (ParticipationInfo info in this.participationInfos_)
					{
						if (character_uuid == info.uuid)
						{
							this.participationInfos_.Remove(info);
							StartCoroutine(Delta.Core.Utility.SingletonMonoBehaviour<Delta.Ui.GameMenu.ShareContent.ShareContentManager>.Instance.OnOthereUserLeave(info.uuid));
							break;
						}
					}

					// The leave sound and webcam cleanup run even if no entry matched the uuid.
					LeaveVoiceChannelSE();
					Delta.Core.Utility.SingletonMonoBehaviour<ImageDistribution.ImageDistributionServiceManager>.Instance.RemoveWebCamRelatedForChat(character_uuid, true);
				}
			}
		}

		/// <summary>
		/// 状態クリア
		/// </summary>
		public void Clear()
		{
			// Resets the participants and the state without any server leave request or disconnect
			// call; ExecLeave is the path that does both.
			participationInfos_.Clear();
			this.connectionState_ = ConnectionState.Disconnected;

			// pvci　廃棄
			if (nodeDataList.FirstOrDefault() != null)
			{
				// Invite views are closed only when nodeDataList has a non-null first entry. Each
				// view runs CloseInviteView(5) as a coroutine, and then nodeDataList is emptied
				// while pvciList keeps its views.
				for (int pvci_index = 0; pvci_index < pvciList.Count; pvci_index++)
				{
					this.StartCoroutine(pvciList[pvci_index].CloseInviteView(5));
				}

				nodeDataList.Clear();
			}
		}

		/// <summary>
		/// ワールド移動でJoinが呼ばれた際に処理
		/// </summary>
        public void WorldJoinSetUp(bool reconnect = false)
		{
			// A reconnect leaves everything unchanged.
			if(reconnect)
			{
				return;
			}

			// After an area move while connected, the same room and channel are rejoined in Force
			// mode; the callback only logs, because roomId_ and channelId_ already hold these
			// values.
			if (Delta.Ui.World.RoomManager.isMoveBetweenAreas && this.connectionState_ == ConnectionState.Connected)
			{
				this.JoinVoiceChannel(
					Delta.Network.Container.JoinVoiceChannelMode.Force,
					this.roomId_,
					this.channelId_,
					() =>
					{
						UnityEngine.Debug.Log("JoinVoiceChannel : OK");
					}
				);
			}
		}

		//
		// プライベート会話（申請）
		//

		/// <summary>
		/// プライベート会話申請：送信
		/// </summary>
		public void SendApply(string to_uuid)
		{
			// If the confirmation popup is null, nothing happens. All checks and requests run
			// inside the OK handler, so they use the state at the moment the button is pressed,
			// not when SendApply was called.
			Delta.Ui.Common.Common2ButtonPopup popup = (Delta.Ui.Common.Common2ButtonPopup)Delta.Ui.Common.PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button");

			popup?.Initialize(
				Delta.Core.Utility.Singleton<Delta.Core.Language.ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
				Delta.Core.Utility.Singleton<Delta.Core.Language.ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_privatevoicechatmanager_1_1"),
				new Delta.Ui.Common.Common2ButtonPopup.Param(
					Delta.Core.Utility.Singleton<Delta.Core.Language.ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"),
					() =>
					{
						#region 申請対象に見えているかどうか
						// The target must appear in the room's user info; otherwise a notice is
						// shown and nothing is sent.
						if (Delta.Core.Utility.SingletonMonoBehaviour<RoomInfoManager>.Instance.GetRoomUserinfo(to_uuid) == null)
						{
							((Delta.Ui.Common.PopupCommonOk)Delta.Ui.Common.PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok")).Initialize(
							   Delta.Core.Utility.Singleton<Delta.Core.Language.ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
							   Delta.Core.Utility.Singleton<Delta.Core.Language.ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_privatevoicechatmanager_2_1"),
							   null);

							return;
						}
						#endregion

						#region 申請対象が運営者なら弾く
						bool isParallel = Delta.Core.Utility.SingletonMonoBehaviour<Delta.Device.MoveManager>.Instance.roomAllowData.parallelRoomNum != 0;     //parallelRoomNum == 0：非並行roomなので、0を送ってくる
						// Staff are refused only in parallel rooms, the only case in which
						// IsParallelStaff is consulted.
						if (isParallel &&
							Delta.Core.Utility.SingletonMonoBehaviour<RoomInfoManager>.Instance.IsParallelStaff(to_uuid))
						{
							((Delta.Ui.Common.PopupCommonOk)Delta.Ui.Common.PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok")).Initialize(
							  Delta.Core.Utility.Singleton<Delta.Core.Language.ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
							  "相手が運営のため\n申請できませんでした。",
							  null);

							return;
						}
						#endregion

						#region 申請対象がプライベート会話中かどうか
						// Scans every other avatar's sync component. If several carry the target
						// id, the last one's private speak flag wins, and a missing target leaves
						// the flag false.
						bool otherPrivateSpeak = false;

						UnityEngine.Transform ononTr = Delta.Core.Utility.SingletonMonoBehaviour<Delta.Avatar.OtherAvatarManager>.Instance.OtherList.transform;

						if (ononTr != null)
						{
							foreach (UnityEngine.Transform otherTrans in ononTr)
							{
								Delta.Network.RealTime.MunObjSync script = otherTrans.GetComponent<Delta.Network.RealTime.MunObjSync>();
								if (script.CharacterID == to_uuid)
									otherPrivateSpeak = script.getPrivateSpeakFlag;
							}
						}

						if (otherPrivateSpeak)
						{
							((Delta.Ui.Common.PopupCommonOk)Delta.Ui.Common.PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok")).Initialize(
							Delta.Core.Utility.Singleton<Delta.Core.Language.ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
							Delta.Core.Utility.Singleton<Delta.Core.Language.ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_privatevoicechatmanager_3_1"),
							null);

							return;
						}
						#endregion

						// When Connected, the target is invited into the current channel using the
						// stored room and channel fields, with no new server join. When
						// Disconnected, a new channel is created first. In the Connecting state
						// neither branch runs and pressing OK has no effect.
						if (connectionState_ == ConnectionState.Connected)
						{
							string from_uuid = Delta.Core.Utility.SingletonMonoBehaviour<Delta.Avatar.UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";

							Delta.Core.Utility.SingletonMonoBehaviour<Delta.Network.RealTime.NetworkPlayerManager>.Instance.SelfAvatar.RpcSend_PrivateVoiceChat_Apply(
								from_uuid,
								to_uuid,
								roomId_,
								roomUUID_,
								channelId_
							);


							((Delta.Ui.Common.PopupCommonOk)Delta.Ui.Common.PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok"))?.Initialize(
							    Delta.Core.Utility.Singleton<Delta.Core.Language.ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
								string.Format(Delta.Core.Utility.Singleton<Delta.Core.Language.ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_privatevoicechatmanager_4_1"), Delta.Core.Utility.SingletonMonoBehaviour<RoomInfoManager>.Instance.GetRoomUserinfo(to_uuid)?.name ?? ""));
						}
						else if (connectionState_ == ConnectionState.Disconnected)
						{
							// These values are captured now but written to the fields only inside
							// the join callback, so a failed join leaves the manager Disconnected
							// with its old fields.
							string from_uuid = Delta.Core.Utility.SingletonMonoBehaviour<Delta.Avatar.UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
							int roomId = (int)Delta.Core.Utility.SingletonMonoBehaviour<RoomInfoManager>.Instance.roomInfo.roomId;
							string roomUUID = cyvevik.MMVVEngineManager.Instance.room_uuid;
							// The channel id combines the sender uuid with the game time, for
							// example "abc-PVC-20240102030405", the hour on the 24-hour clock.
							string time_val = Delta.Core.GameTime.GameTimeManager.GetDateTimeByUnixTime(Delta.Core.Utility.SingletonMonoBehaviour<Delta.Core.GameTime.GameTimeManager>.Instance.GetGameUnixTime()).ToString("yyyyMMddHHmmss");  
							string channelId = string.Format("{0}-PVC-{1}", from_uuid, time_val);     

							// プライベート発言のエリア内であれば
							if(Delta.Core.Utility.SingletonMonoBehaviour<Delta.PrivateSpeakArea.PrivateSpeakAreaManager>.Instance.GetNowAreaChat())
							{
								((Delta.Ui.Common.PopupCommonOk)Delta.Ui.Common.PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok")).Initialize(
									Delta.Core.Utility.Singleton<Delta.Core.Language.ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
								   Delta.Core.Utility.Singleton<Delta.Core.Language.ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_privatevoicechatmanager_5_1"),
								   null);

								// The template view is told to close any invite for the new
								// channel id before returning; no server request has been made
								// yet.
								privateVoiceChatInvite.Close(channelId);

								return;
							}

							// Force mode is used when creating a channel, while SendAccept joins
							// in Check mode.
							JoinVoiceChannel(
								Delta.Network.Container.JoinVoiceChannelMode.Force,
								roomId,
								channelId,
								() =>
								{
									// State and channel fields are set before the RPC and the
									// connections, so Update and the participant events, which
									// require Connected and channelName_, apply as soon as the
									// voice service reports members.
									this.connectionState_ = ConnectionState.Connected;
									this.roomId_ = roomId;
									this.roomUUID_ = roomUUID;
									this.channelId_ = channelId;
									this.channelName_ = Delta.Core.Utility.SingletonMonoBehaviour<Delta.Core.Utility.MMVVServiceManager>.Instance.MakeChannelName(roomUUID_, channelId_);

									Delta.Core.Utility.SingletonMonoBehaviour<Delta.Network.RealTime.NetworkPlayerManager>.Instance.SelfAvatar.RpcSend_PrivateVoiceChat_Apply(
										from_uuid,
										to_uuid,
										roomId_,
										roomUUID_,
										channelId_
									);

									Delta.Core.Utility.SingletonMonoBehaviour<Delta.Core.Utility.MMVVServiceManager>.Instance.Connect(Delta.Core.Utility.MMVVServiceManager.ConnectionType.PrivateWorld, channelName_);
									Delta.Core.Utility.SingletonMonoBehaviour<ImageDistribution.ImageDistributionServiceManager>.Instance.ConnectForChat(Delta.Core.Utility.MMVVServiceManager.ConnectionType.PrivateWorld, channelName_);

									// Only the local player is added to participationInfos_ here;
									// the target is added later by OnParticipantAdded when it
									// joins the voice channel.
									Delta.Network.Container.RoomUserinfo roomUserinfo_0 = Delta.Core.Utility.SingletonMonoBehaviour<RoomInfoManager>.Instance.GetRoomUserinfo(from_uuid);
									Delta.Ui.GameMenu.VoiceChat.VoiceChatInfo voiceChatInfo_0 = Delta.Core.Utility.SingletonMonoBehaviour<Delta.Ui.GameMenu.VoiceChat.VoiceChatInfoManager>.Instance.GetVoiceChatInfo(from_uuid);
									participationInfos_.Add(new ParticipationInfo(from_uuid, roomUserinfo_0?.name ?? "", voiceChatInfo_0));

									UpdatePrivateVoiceChatUserList();

									((Delta.Ui.Common.PopupCommonOk)Delta.Ui.Common.PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok"))?.Initialize(
									   Delta.Core.Utility.Singleton<Delta.Core.Language.ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
										string.Format(Delta.Core.Utility.Singleton<Delta.Core.Language.ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_privatevoicechatmanager_7_1"), Delta.Core.Utility.SingletonMonoBehaviour<RoomInfoManager>.Instance.GetRoomUserinfo(to_uuid)?.name ?? ""));
								}
							);
						}
					},
					true, "se_common_ok"
				),
				new Delta.Ui.Common.Common2ButtonPopup.Param(
					Delta.Core.Utility.Singleton<Delta.Core.Language.ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"),
					null, true, "se_common_cancel"
				),
				1000
			);
		}

		/// <summary>
		/// プライベート会話申請：受信
		/// </summary>
		/// <remarks>
		/// 申請してきた相手と会話するかどうかの問い合わせ
		/// </remarks>
		public void RecvApply(string from_uuid, int roomId, string roomUUID, string channelId)
		{
			// A player already in a private chat refuses automatically: a notice is shown and
			// every invite view is asked to close the incoming channel id. No reply is sent to the
			// applicant here.
			if (connectionState_ == ConnectionState.Connected)
			{
				// すでにプライベート会話中の場合, 断る

				((Delta.Ui.Common.PopupCommonOk)Delta.Ui.Common.PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok")).Initialize(
				   Delta.Core.Utility.Singleton<Delta.Core.Language.ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
				   Delta.Core.Utility.Singleton<Delta.Core.Language.ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_privatevoicechatmanager_8_1"),
				   null);

				for (int pvci_index = 0; pvci_index < pvciList.Count; pvci_index++)
				{
					pvciList[pvci_index].Close(channelId);
				}
			}
			else if (connectionState_ == ConnectionState.Disconnected)
			{
				// An empty sender id is ignored. The request is stored in the requestRoom fields,
				// overwriting any earlier pending request, and the profile popup then leads to
				// SendAccept or SendReject.
				if (!string.IsNullOrEmpty(from_uuid))
				{
					requestRoomId_ = roomId;
					requestRoomUUID_ = roomUUID;
					requestChannelId_ = channelId;

					// 相手のプロフィールを開き, プライベート会話を始めるかどうか問い合わせる
					((ProfilePopup)Delta.Ui.Common.PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/Profile_user", false)).Initialize(from_uuid, ProfilePopup.Mode.ApplyPrivateVoiceChat);
				}
			}
		}

		/// <summary>
		/// プライベート会話申請：承認
		/// </summary>
		public void SendAccept(string to_uuid)
		{
			// 申請時にプライベート発言のエリア外になっていることも想定
			int roomId = requestRoomId_;
			// These fields hold whatever RecvApply stored last; with no earlier RecvApply they are
			// 0 and empty strings.
			string roomUUID = requestRoomUUID_;
			string channelId = requestChannelId_;

			// If the player has since entered a private speak area, the accept is refused with a
			// notice and every invite view closes the invite for this channel.
			if (Delta.Core.Utility.SingletonMonoBehaviour<Delta.PrivateSpeakArea.PrivateSpeakAreaManager>.Instance.GetNowAreaChat())
			{
				((Delta.Ui.Common.PopupCommonOk)Delta.Ui.Common.PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok")).Initialize(
				Delta.Core.Utility.Singleton<Delta.Core.Language.ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
				   Delta.Core.Utility.Singleton<Delta.Core.Language.ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_privatevoicechatmanager_10_1"), null);

				for (int pvci_index = 0; pvci_index < pvciList.Count; pvci_index++)
				{
					pvciList[pvci_index].Close(channelId);
				}

				return;
			}

			// Check mode is used to join the applicant's existing channel. On success the same
			// field updates as in SendApply follow, then the invites for this channel are closed.
			JoinVoiceChannel(
				Delta.Network.Container.JoinVoiceChannelMode.Check,
				roomId,
				channelId,
				() =>
				{
					this.connectionState_ = ConnectionState.Connected;
					this.roomId_ = roomId;
					this.roomUUID_ = roomUUID;
					this.channelId_ = channelId;
					this.channelName_ = Delta.Core.Utility.SingletonMonoBehaviour<Delta.Core.Utility.MMVVServiceManager>.Instance.MakeChannelName(roomUUID_, channelId_);

					Delta.Core.Utility.SingletonMonoBehaviour<Delta.Core.Utility.MMVVServiceManager>.Instance.Connect(Delta.Core.Utility.MMVVServiceManager.ConnectionType.PrivateWorld, channelName_);
					Delta.Core.Utility.SingletonMonoBehaviour<ImageDistribution.ImageDistributionServiceManager>.Instance.ConnectForChat(Delta.Core.Utility.MMVVServiceManager.ConnectionType.PrivateWorld, channelName_);

					{
						// The local player is added only if missing, so a repeated accept does not
						// duplicate the entry.
						string self_character_uuid = Delta.Core.Utility.SingletonMonoBehaviour<Delta.Avatar.UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
						if (GetParticipationInfo(self_character_uuid) == null)
						{
							Delta.Network.Container.RoomUserinfo roomUserinfo_0 = Delta.Core.Utility.SingletonMonoBehaviour<RoomInfoManager>.Instance.GetRoomUserinfo(self_character_uuid);
							Delta.Ui.GameMenu.VoiceChat.VoiceChatInfo voiceChatInfo_0 = Delta.Core.Utility.SingletonMonoBehaviour<Delta.Ui.GameMenu.VoiceChat.VoiceChatInfoManager>.Instance.GetVoiceChatInfo(self_character_uuid);
							participationInfos_.Add(new ParticipationInfo(self_character_uuid, roomUserinfo_0?.name ?? "", voiceChatInfo_0));
						}
					}

					for (int pvci_index = 0; pvci_index < pvciList.Count; pvci_index++)
					{
						pvciList[pvci_index].Close(channelId);
					}

					UpdatePrivateVoiceChatUserList();
				}
			);
		}

		/// <summary>
		/// プライベート会話申請：拒否
		/// </summary>
		public void SendReject(string to_uuid)
		{
			// Rejecting only closes the invite views for the stored channel; no message is sent to
			// the applicant.
			string channelId = requestChannelId_;

			for (int pvci_index = 0; pvci_index < pvciList.Count; pvci_index++)
			{
				pvciList[pvci_index].Close(channelId);
			}
		}

		/// <summary>
		/// プライベート会話から抜ける：送信
		/// </summary>
		public void SendLeave()
		{
			// The leave confirmation opens only while Connecting or Connected; in any other state
			// nothing happens.
			if (this.connectionState_ == ConnectionState.Connecting || this.connectionState_ == ConnectionState.Connected)
			{
				Delta.Ui.Common.Common2ButtonPopup popup = (Delta.Ui.Common.Common2ButtonPopup)Delta.Ui.Common.PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button");

					popup?.Initialize(
					   Delta.Core.Utility.Singleton<Delta.Core.Language.ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
						Delta.Core.Utility.Singleton<Delta.Core.Language.ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_privatevoicechatmanager_14_1"),
						new Delta.Ui.Common.Common2ButtonPopup.Param(
							Delta.Core.Utility.Singleton<Delta.Core.Language.ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"),
							() =>
							{
								// On OK, a leave request is sent. After it succeeds, ExecLeave
								// runs and sends its own leave request for the same room and
								// channel before the teardown.
								LeaveVoiceChannel(roomId_, channelId_, () =>
								{
									ExecLeave();
								});
							},
							true, "se_common_ok"
						),
						new Delta.Ui.Common.Common2ButtonPopup.Param(
							Delta.Core.Utility.Singleton<Delta.Core.Language.ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"),
							null,
							true, "se_common_cancel"
						),
						1000
					);
			}
		}

		/// <summary>
		/// プライベート会話から抜ける：実行
		/// </summary>
		private void ExecLeave()
		{
			// All teardown happens in the success callback; if the server returns an error, an
			// error popup appears and the manager stays Connected.
			LeaveVoiceChannel(roomId_, channelId_, () =>
			{
				string from_uuid = Delta.Core.Utility.SingletonMonoBehaviour<Delta.Avatar.UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
				// The leave RPC goes out before local state is cleared, while channelId_ still
				// holds the channel being left.
				Delta.Core.Utility.SingletonMonoBehaviour<Delta.Network.RealTime.NetworkPlayerManager>.Instance.SelfAvatar.RpcSend_PrivateVoiceChat_Leave(
					from_uuid,
					channelId_
				);

				// Same test as in OnParticipantAdded: the leave sound plays only if some entry
				// other than the local player exists at this point.
				bool other = true;
				if (from_uuid != null)
				{
					foreach (ParticipationInfo info in participationInfos_)
					{
						if (info.uuid != from_uuid)
						{
							other = false;
						}
					}
				}
				if (!other)
				{
					LeaveVoiceChannelSE();
				}

				// Participants are cleared and the state set to Disconnected first. Then the
				// PrivateWorld voice connection is dropped, the Normal receive buffer is cleared
				// and image chat is disconnected, so the UI refresh that follows sees an empty
				// list.
				participationInfos_.Clear();
				this.connectionState_ = ConnectionState.Disconnected;
				Delta.Core.Utility.SingletonMonoBehaviour<Delta.Core.Utility.MMVVServiceManager>.Instance.Disconnect(Delta.Core.Utility.MMVVServiceManager.ConnectionType.PrivateWorld);
				Delta.Core.Utility.SingletonMonoBehaviour<Delta.Core.Utility.MMVVServiceManager>.Instance.ClearRecvBuffer(Delta.Core.Utility.MMVVServiceManager.ConnectionType.Normal);
				Delta.Core.Utility.SingletonMonoBehaviour<ImageDistribution.ImageDistributionServiceManager>.Instance.DisconnectForChat(Delta.Core.Utility.MMVVServiceManager.ConnectionType.PrivateWorld);

				UpdatePrivateVoiceChatUserList();
				// The local uuid is passed, so the share content and webcam cleanup target the
				// player who left, which on this path is the local player.
				StartCoroutine(Delta.Core.Utility.SingletonMonoBehaviour<Delta.Ui.GameMenu.ShareContent.ShareContentManager>.Instance.OnOthereUserLeave(from_uuid));
				Delta.Core.Utility.SingletonMonoBehaviour<ImageDistribution.ImageDistributionServiceManager>.Instance.RemoveWebCamRelatedForChat(from_uuid, true);
			}
			);
		}

		/// <summary>
		/// プライベート会話から抜ける：受信
		/// </summary>
		public void RecvLeave(string uuid, string channelId)
		{
			if (this.connectionState_ == ConnectionState.Connecting || this.connectionState_ == ConnectionState.Connected)
			{
				if (this.channelId_ == channelId)
				{
				}
			}
		}

		//
		// プライベート招待
		//

		public void RecvPrivateVoiceChatInvite(Delta.Network.Container.RoomUserinfo _roomUserinfo, PrivateVoiceChatLogInfo _privateVoiceChatLogInfo)
		{
			// 招待状態の重複防止
			for (int pvci_index = 0; pvci_index < pvciList.Count; pvci_index++)
			{
				// Every existing view is asked to close any invite for this channel id before the
				// new invite is added.
				pvciList[pvci_index].Close(_privateVoiceChatLogInfo.channelId);
			}

			AddInvite(_roomUserinfo, _privateVoiceChatLogInfo);
		}

		public void AddInvite(Delta.Network.Container.RoomUserinfo _roomUserinfo, PrivateVoiceChatLogInfo _privateVoiceChatLogInfo)
		{
			// 呼び出し先の切り替え
			UnityEngine.Transform _parentTransform = MainMenu.Instance?.getReceiveInviteRequestPos;

			// The parent is the main menu's receive position if there is one, otherwise the
			// template's parent; with neither, no invite is created.
			if (_parentTransform == null)
			{
				_parentTransform = privateVoiceChatInvite?.transform?.parent;
				if (_parentTransform == null)
				{
					return;
				}
			}

			// クローン化を行い、生成順と描画順を統一
			PrivateVoiceChatInvite _privateVoiceChatInvite = UnityEngine.GameObject.Instantiate(privateVoiceChatInvite.gameObject, _parentTransform).GetComponent<PrivateVoiceChatInvite>();

			// Lowering the pivot's y by 1 moves the pivot point one full rect height down; for
			// example (0.5, 0.5) becomes (0.5, -0.5), which shifts the rect by its own height
			// relative to its anchored position.
			if (_privateVoiceChatInvite.baseRectTransform != null)
			{
				// y軸が中央合わせになっているため、ずらす
				_privateVoiceChatInvite.baseRectTransform.pivot -= new UnityEngine.Vector2(0, 1f);
			}

			// The new node starts in State.Wait and carries the sender's room user info and the
			// log info with its channel id.
			NodeData nodeData_ = new NodeData();
			nodeData_.RoomUserInfo = _roomUserinfo;
			nodeData_.PrivateVoiceChatLogInfo = _privateVoiceChatLogInfo;
			nodeData_.NodeState = State.Wait;

			// リスト追加
			if (_privateVoiceChatInvite != null)
			{
				// The clone is added to pvciList before InviteListAdd decides whether to open it,
				// so the clone is kept even when the node list is full.
				pvciList.Add(_privateVoiceChatInvite);
			}

			// pvci　招待
			InviteListAdd(nodeData_, _privateVoiceChatInvite);
		}

		private void InviteListAdd(NodeData _data, PrivateVoiceChatInvite pvci)
		{
			// The check runs before the add, so a node is added while Count is anywhere from 0 to
			// 100; at Count 100 one more is added, giving at most 101 entries. Beyond that the
			// node is dropped and the clone is not opened.
			if (nodeDataList.Count <= InviteListMax)
			{
				nodeDataList.Add(_data);
				// Unity's bool conversion of a component also treats a destroyed view as false.
				if (pvci)
				{
					pvci.Open(_data);
				}
			}
		}

		//
		// 内部
		//

		/// <summary>
		/// 自分のIDか
		/// </summary>
		private bool IsSelfUUID(string character_uuid)
		{
			// An empty string is used when login info is missing, so then only an empty id
			// matches.
			string self_character_uuid = Delta.Core.Utility.SingletonMonoBehaviour<Delta.Avatar.UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
			return character_uuid == self_character_uuid;
		}

		/// <summary>
		/// 自分のIDか
		/// </summary>
		private bool IsSelfUUID(uint appUserIntId)
		{
			// The integer app id is compared with the local uuid's string hash; the method returns
			// true only when the voice service's integer id equals that hash value.
			string self_character_uuid = Delta.Core.Utility.SingletonMonoBehaviour<Delta.Avatar.UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
			return (int)appUserIntId == self_character_uuid.GetHashCode();
		}

		/// <summary>
		/// ユーザー情報取得
		/// </summary>
		public ParticipationInfo GetParticipationInfo(string character_uuid)
		{
			// Linear search that returns the first entry whose uuid matches, or null.
			foreach (ParticipationInfo info in this.participationInfos_)
			{
				if (info.uuid == character_uuid)
				{
					return info;
				}
			}

			return null;
		}

		/// <summary>
		/// ユーザー情報取得
		/// </summary>
		public ParticipationInfo GetParticipationInfo(uint appUserIntId)
		{
			// Same search by integer id, comparing each entry's uuid hash with the id cast to int;
			// an id above int.MaxValue wraps to a negative value, for example 4294967295 becomes
			// -1, and can still match a negative hash.
			foreach (ParticipationInfo info in this.participationInfos_)
			{
				if (info.uuid.GetHashCode() == (int)appUserIntId)
				{
					return info;
				}
			}

			return null;
		}

		/// <summary>
		/// 設定画面上でリスト更新イベントを発行する
		/// </summary>
		private void UpdatePrivateVoiceChatUserList()
		{
			// Looks up the private chat-log panel in the main menu's left pile-up area. If the
			// panel, its tab menu or a PrivateVoiceChatUserList tab is absent, nothing is
			// refreshed; otherwise only the first matching tab is updated.
			UnityEngine.GameObject piled_up_object = MainMenu.Instance.PileUp.GetPileUpLeftUI(PileUpArea.Type.ChatLog, PileUpArea.SubType.Private);
			if (piled_up_object != null)
			{
				PileupTabMenu tab = piled_up_object.GetComponent<PileupTabMenu>();
				if (tab != null)
				{
					foreach (UiPileupTab t in tab.pileupTabs)
					{
						if (t.pileupTabFlag == PileupTabFlag.PrivateVoiceChatUserList)
						{
							t.content.GetComponent<PrivateVoiceChatUserList>().UpdateList();
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// ボイスチャンネルに参加する
		/// </summary>
		private void JoinVoiceChannel(Delta.Network.Container.JoinVoiceChannelMode join_mode, int room_id, string channel_id, System.Action callback)
		{
			// JoinMax (10) is sent with every private join request.
			Delta.Network.Container.BaseRequestData requestData =
				Delta.Network.Container.VoiceChannelJoinContainer.GetRequestData(
					Delta.Network.Container.VoiceChannelType.Private,
					room_id,
					channel_id,
					join_mode,
					JoinMax);
			Delta.Core.Utility.SingletonMonoBehaviour<Delta.Network.WebRequest.WebRequestManager>.Instance.StartRequest(
				"voice/channel/join",
				Delta.Network.WebRequest.WebRequestManager.ReceiveType.Json,
				requestData,
				() =>
				{
					Delta.Network.Container.VoiceChannelJoinResponse response =
						Delta.Network.Container.VoiceChannelJoinContainer.GetResponse(
							Delta.Core.Utility.SingletonMonoBehaviour<Delta.Network.WebRequest.WebRequestManager>.Instance.JsonText);

					// The callback runs only for status 0. Status 1 shows a notice whose close
					// handler closes the invite views for this channel; status 2 shows a notice
					// only; any other status does nothing. A result other than "OK" shows an API
					// error popup instead.
					if (response.__bas.result == "OK")
					{
						if (response.__dat.status == 0)
						{
							// ユーザー数、問題なし
							callback?.Invoke();
						}
						else if (response.__dat.status == 1)
						{
							((Delta.Ui.Common.PopupCommonOk)Delta.Ui.Common.PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok")).Initialize(
											Delta.Core.Utility.Singleton<Delta.Core.Language.ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
												Delta.Core.Utility.Singleton<Delta.Core.Language.ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_privatevoicechatmanager_11_1"),
											() =>
											{
												for (int pvci_index = 0; pvci_index < pvciList.Count; pvci_index++)
												{
													pvciList[pvci_index].Close(channel_id);
												}
											}, null, true);
						}
						else if (response.__dat.status == 2)
						{
							((Delta.Ui.Common.PopupCommonOk)Delta.Ui.Common.PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok")).Initialize(
											Delta.Core.Utility.Singleton<Delta.Core.Language.ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
											 Delta.Core.Utility.Singleton<Delta.Core.Language.ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_privatevoicechatmanager_12_1"),
												null, null, true);
						}
					}
					else
					{
						Delta.Ui.Common.ErrorPopup.CreateTypeAPI(response.__err.errMsg, response.__err.errCode);
					}
				},
				null
			);
		}

		/// <summary>
		/// ボイスチャンネルから退出する
		/// </summary>
		private void LeaveVoiceChannel(int room_id, string channel_id, System.Action callback)
		{
			Delta.Network.Container.BaseRequestData requestData =
				Delta.Network.Container.VoiceChannelLeaveContainer.GetRequestData(
					Delta.Network.Container.VoiceChannelType.Private,
					room_id,
					channel_id);
			Delta.Core.Utility.SingletonMonoBehaviour<Delta.Network.WebRequest.WebRequestManager>.Instance.StartRequest(
				"voice/channel/leave",
				Delta.Network.WebRequest.WebRequestManager.ReceiveType.Json,
				requestData,
				() =>
				{
					Delta.Network.Container.VoiceChannelLeaveResponse response =
						Delta.Network.Container.VoiceChannelLeaveContainer.GetResponse(
							Delta.Core.Utility.SingletonMonoBehaviour<Delta.Network.WebRequest.WebRequestManager>.Instance.JsonText);
					// The callback runs only when the result is "OK"; otherwise an error popup is
					// shown, and callers such as ExecLeave skip their teardown.
					if (response.__bas.result == "OK")
					{
						callback?.Invoke();
					}
					else
					{
						Delta.Ui.Common.ErrorPopup.CreateTypeAPI(response.__err.errMsg, response.__err.errCode);
					}
				},
				null
			);
		}

		/// <summary>
		/// ボイスチャンネル一覧
		/// </summary>
		private void ListVoiceChannel(string channel_id, System.Action callback)
		{
			// Uses the room id currently held by RoomInfoManager rather than roomId_. It only logs
			// each channel's type, id and counts, then invokes the callback; a null list just
			// skips the logging.
			int roomId = (int)Delta.Core.Utility.SingletonMonoBehaviour<RoomInfoManager>.Instance.roomInfo.roomId;
			Delta.Network.Container.BaseRequestData requestData =
				Delta.Network.Container.VoiceChannelListContainer.GetRequestData(
					Delta.Network.Container.VoiceChannelType.Private,
					roomId,
					channel_id);
			Delta.Core.Utility.SingletonMonoBehaviour<Delta.Network.WebRequest.WebRequestManager>.Instance.StartRequest(
				"voice/channel/list",
				Delta.Network.WebRequest.WebRequestManager.ReceiveType.Json,
				requestData,
				() =>
				{
					Delta.Network.Container.VoiceChannelListResponse response =
						Delta.Network.Container.VoiceChannelListContainer.GetResponse(
							Delta.Core.Utility.SingletonMonoBehaviour<Delta.Network.WebRequest.WebRequestManager>.Instance.JsonText);
					if (response.__bas.result == "OK")
					{
						if (response.__dat.list != null)
						{
							foreach (Delta.Network.Container.VoiceChannelInfo info in response.__dat.list)
							{
								UnityEngine.Debug.Log(string.Format("channelType={0}, channelId={1}, joinCount={2}, joinMax={3}", info.channelType, info.channelId, info.joinCount, info.joinMax));
							}
						}

						callback?.Invoke();
					}
					else
					{
						Delta.Ui.Common.ErrorPopup.CreateTypeAPI(response.__err.errMsg, response.__err.errCode);
					}
				},
				null
			);
		}

		private void JoinVoiceChannelSE()
		{
			// isJoinSE blocks a second join sound until IsJoinSeSet clears it from the sound's end
			// callback. While a leave sound is marked as playing, players named
			// se_privatevoicechatout are stopped first, so the two sounds do not overlap.
			if (this.isJoinSE) return;
			this.isJoinSE = true;

			if (isLeaveSE)
			{
				foreach (var iw_audio_player in Delta.Sound.IWAudioManager.Instance.seIWAudioPlayer)
				{
					if (iw_audio_player.gameObject.name != "se_privatevoicechatout") continue;

					iw_audio_player.Stop();
				}
			}
			Delta.Sound.IWAudioManager.Instance.PlaySound("se_privatevoicechatjoin", null, JoinCallback, false);
			return;
		}
		private void LeaveVoiceChannelSE()
		{
			// Mirror of JoinVoiceChannelSE: it is guarded by isLeaveSE, and while a join sound is
			// marked as playing it stops any player named se_privatevoicechatjoin.
			if (this.isLeaveSE) return;
			this.isLeaveSE = true;

			if(isJoinSE)
			{
				foreach (var iw_audio_player in Delta.Sound.IWAudioManager.Instance.seIWAudioPlayer)
				{
					if (iw_audio_player.gameObject.name != "se_privatevoicechatjoin") continue;

					iw_audio_player.Stop();
				}
			}
			Delta.Sound.IWAudioManager.Instance.PlaySound("se_privatevoicechatout", null, LeaveCallback, false);
			return;
		}
		
		/// <summary>
		/// Passed to PlaySound through JoinCallback; the audio source argument is not used.
		/// </summary>
		public void IsJoinSeSet(UnityEngine.AudioSource audioSource)
		{
			this.isJoinSE = false;
		}
		public void IsLeaveSeSet(UnityEngine.AudioSource audioSource)
		{
			this.isLeaveSE = false;
		}

		/// <summary>
		/// Drops the room member reference from each non-local participant's VoiceChatInfo and
		/// leaves the entries in place; entries without an info are skipped.
		/// </summary>
		public void RemoveRoomMember()
		{
			foreach(ParticipationInfo pInfo in this.participationInfos)
			{
				if(pInfo.voiceChatInfo != null && !pInfo.voiceChatInfo.isSelfPlayer)
				{
					pInfo.voiceChatInfo.roomMember = null;
				}
			}
		}

		/// <summary>
		/// One participant of the current private channel. uuid is the key GetParticipationInfo
		/// searches by, and voiceChatInfo may be null when VoiceChatInfoManager had none for that
		/// uuid.
		/// </summary>
		public class ParticipationInfo
		{
			public string uuid = "";
			public string name = "";
			public Delta.Ui.GameMenu.VoiceChat.VoiceChatInfo voiceChatInfo;
			public ParticipationInfo(string uuid, string name, Delta.Ui.GameMenu.VoiceChat.VoiceChatInfo voiceChatInfo)
			{
				this.uuid = uuid;
				this.name = name;
				this.voiceChatInfo = voiceChatInfo;
			}
		}

		/// <summary>
		/// Starts with the views assigned in the inspector. AddInvite appends each clone, and
		/// several methods call Close on every element with a channel id.
		/// </summary>
		[UnityEngine.Header("PrivateVoiceChatInviteのリスト")]
		[UnityEngine.SerializeField]
		private List<PrivateVoiceChatInvite> pvciList = new List<PrivateVoiceChatInvite>();

		/// <summary>
		/// roomUUID_, channelId_ and channelName_ are set together in the join callbacks of
		/// SendApply and SendAccept; channelName_ is the name passed to the voice and image
		/// services and compared against participant events.
		/// </summary>
		private string roomUUID_ = "";
		private string channelId_ = "";
		private string channelName_ = "";

		/// <summary>
		/// Entries are added by OnParticipantAdded, SendApply and SendAccept, removed one at a time
		/// by OnParticipantRemoved, and emptied by Clear and ExecLeave.
		/// </summary>
		private List<PrivateVoiceChatManager.ParticipationInfo> participationInfos_ = new List<ParticipationInfo>();
		public List<PrivateVoiceChatManager.ParticipationInfo> participationInfos
		{
			get { return participationInfos_; }
		}

		/// <summary>
		/// Sent with each join request.
		/// </summary>
		public const int JoinMax = 10;

		/// <summary>
		/// Template invite view, initialized in Start; AddInvite clones it and uses its parent as
		/// the fallback container.
		/// </summary>
		[UnityEngine.SerializeField]
		private PrivateVoiceChatInvite privateVoiceChatInvite;

		private int roomId_ = 0;
		public int roomId
		{
			get { return roomId_; }
		}
		/// <summary>
		/// Chooses the branch SendApply and RecvApply take and gates Update and the participant
		/// events; it is set to Connected in the join callbacks and back to Disconnected in Clear
		/// and ExecLeave.
		/// </summary>
		private ConnectionState connectionState_ = ConnectionState.Disconnected;
		public string roomUUID
		{
			get { return roomUUID_; }
		}
		public string channelId
		{
			get { return channelId_; }
		}
		public string channelName
		{
			get { return channelName_; }
		}
		public ConnectionState connectionState
		{
			get { return connectionState_; }
		}

		private Delta.Core.Utility.TimeMeasurer updateTimeMeasurer_ = new Core.Utility.TimeMeasurer( false );
		/// <summary>
		/// Interval in seconds between the transmission checks in Update.
		/// </summary>
		private const float UpdateTimeSec = 3.0f;

		/// <summary>
		/// Each flag is true while its sound is marked as playing and is cleared by IsJoinSeSet or
		/// IsLeaveSeSet when the sound's callback fires.
		/// </summary>
		private bool isJoinSE = false;
		private bool isLeaveSE = false;
		/// <summary>
		/// Delegates built in Start from IsJoinSeSet and IsLeaveSeSet and passed to PlaySound as
		/// the sound callbacks.
		/// </summary>
		private Delta.Sound.IWAudioPlayer.AudioCallback JoinCallback = null;
		private Delta.Sound.IWAudioPlayer.AudioCallback LeaveCallback = null;

		/// <summary>
		/// 招待最大数
		/// </summary>
		private const int InviteListMax = 100;
		/// <summary>
		/// One NodeData per invite accepted by InviteListAdd; emptied by Clear.
		/// </summary>
		private List<NodeData> nodeDataList = new List<NodeData>();
		/// <summary>
		/// The pending apply stored by RecvApply and read by SendAccept and SendReject.
		/// </summary>
		private int requestRoomId_ = 0;
		private string requestRoomUUID_ = "";
		private string requestChannelId_ = "";
		/// <summary>
		/// Returns the live node list rather than a snapshot.
		/// </summary>
		public List<NodeData> getNodeDataList
		{
			get { return nodeDataList; }
		}
    }
}
