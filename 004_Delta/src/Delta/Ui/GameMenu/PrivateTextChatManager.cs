/*
 * Runs the private text chat handshake between the local avatar and other users in the room.
 * Outgoing requests go through a confirm popup and then an RPC. Incoming requests become invite
 * cards that AddInvite instantiates, registers in ptciList and queues in nodeDataList. When an
 * accept is sent or received, an existing ParticipationInfo is re-enabled, or else CommonAccept
 * logs the partner, adds a per-user badge and appends a new entry. The participation list feeds
 * the private user list in the pile-up UI, and Clear resets state on a fresh world join.
 */
using Delta.Avatar;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Network.RealTime;
using Delta.Ui.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Delta.Ui.GameMenu
{
	/// <summary>
	/// Serializable payload for a private chat request: sender, receiver, text and display name.
	/// The strings default to empty rather than null.
	/// </summary>
	[Serializable]
	public class PrivateTextChatLogInfo
	{
		public PrivateTextChatLogId id;

		public string from_uuid = "";

		public string to_uuid = "";

		public string msg = "";

		public string name = "";
	}

	public class PrivateTextChatManager : SingletonMonoBehaviour<PrivateTextChatManager>
	{
		/// <summary>
		/// One partner of the local user. accepted starts true and RemoveArea clears it, which
		/// keeps the entry so a later accept can restore it instead of adding a second one.
		/// </summary>
		public class ParticipationInfo
		{
			public string uuid = "";

			public string name = "";

			public bool accepted = true;

			public ParticipationInfo(string uuid, string name)
			{
				this.uuid = uuid;
				this.name = name;
			}
		}

		[SerializeField]
		private PrivateTextChatInvite privateTextChatInvite = null;

		[Header("PrivateTextChatInviteのリスト")]
		[SerializeField]
		private List<PrivateTextChatInvite> ptciList = new List<PrivateTextChatInvite>();

		private List<ParticipationInfo> participationInfos_ = new List<ParticipationInfo>();

		private List<NodeData> nodeDataList = new List<NodeData>();

		/// <summary>
		/// InviteListAdd checks this cap with &lt;=, so the queue can hold 101 entries before new
		/// invites stop being queued.
		/// </summary>
		private const int InviteListMax = 100;

		public PrivateTextChatInvite getPrivateTextChatInvite => privateTextChatInvite;

		public List<PrivateTextChatInvite> getPtciList => ptciList;

		public List<ParticipationInfo> participationInfos => participationInfos_;

		public List<NodeData> getNodeDataList => nodeDataList;

		private void Start()
		{
		}

		private void Update()
		{
		}

		private void OnDestroy()
		{
		}

		/// <summary>
		/// Participants are always cleared. Invite cards are closed, each through its
		/// CloseInviteView(5) coroutine, and the queue is emptied only when the queue has a
		/// non-null head.
		/// </summary>
		public void Clear()
		{
			participationInfos_.Clear();
			if (nodeDataList.FirstOrDefault() != null)
			{
				for (int i = 0; i < ptciList.Count; i++)
				{
					StartCoroutine(ptciList[i].CloseInviteView(5));
				}
				nodeDataList.Clear();
			}
		}

		/// <summary>
		/// A reconnect keeps the current partners and invites; only a fresh join resets them.
		/// </summary>
		public void WorldJoinSetUp(bool reconnect = false)
		{
			if (reconnect)
			{
				return;
			}
			Clear();
		}

		/// <summary>
		/// Shows a two-button confirm popup with the given text. OK closes all popups and, in their
		/// close callback, checks again that the target is still in the room before sending the
		/// request RPC. If the user left while the popup was open, a failure notice is shown
		/// instead.
		/// </summary>
		private void SendRequest(string to_uuid, string msg)
		{
			((Common2ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button"))?.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"), msg, new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"), delegate
			{
				PopupManager.Instance.CloseAllPopup(delegate
				{
					RoomUserinfo roomUserinfo2 = SingletonMonoBehaviour<RoomInfoManager>.Instance.GetRoomUserinfo(to_uuid);
					if (roomUserinfo2 == null)
					{
						((PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok")).Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"), "相手がエリア外に移動したため\n申請できませんでした。");
					}
					else
					{
						// If the local uuid cannot be found, the sender id falls back to an empty
						// string.
						string arg2 = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
						SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar.RpcSend_PrivateTextChat_Request(arg2, to_uuid);
						PopupCommonOk popupCommonOk = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok");
						string message = $"{roomUserinfo2.name}に\nプライベートメッセージを申請しました。";
						popupCommonOk?.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"), message);
					}
				});
			}), new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel")), 1000);
		}

		public void SendRequest1(string to_uuid)
		{
			SendRequest(to_uuid, "プライベートメッセージを\n申請しますか？");
		}

		public void SendRequest2(string to_uuid)
		{
			SendRequest(to_uuid, "プライベートメッセージのやり取りを行うには\nメッセージ申請を行い、承認される必要があります。\n申請を行いますか？");
		}

		/// <summary>
		/// Opens the sender's profile in ApplyPrivateTextChat mode. Null or empty uuids are
		/// ignored.
		/// </summary>
		public void RecvRequest(string from_uuid)
		{
			if (!string.IsNullOrEmpty(from_uuid))
			{
				((ProfilePopup)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/Profile_user", false, false)).Initialize(from_uuid, ProfilePopup.Mode.ApplyPrivateTextChat);
			}
		}

		public void SendAccept(string to_uuid)
		{
			// Every card from this sender is closed first, even when the accept then fails because
			// the partner has left.
			foreach (PrivateTextChatInvite ptci in ptciList)
			{
				ptci.Close(to_uuid);
			}
			if (SingletonMonoBehaviour<RoomInfoManager>.Instance.GetRoomUserinfo(to_uuid) == null)
			{
				((PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok")).Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"), "相手がエリア外に移動したため\n許可できませんでした。");
				return;
			}
			string arg = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
			SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar.RpcSend_PrivateTextChat_Accept(arg, to_uuid);
			// A known partner, such as one that RemoveArea marked not accepted, is re-enabled and
			// its log view is updated. An unknown partner is added through CommonAccept.
			ParticipationInfo participationInfo = GetParticipationInfo(to_uuid);
			if (participationInfo == null)
			{
				CommonAccept(to_uuid);
				return;
			}
			participationInfo.accepted = true;
			SingletonMonoBehaviour<UiRTDirectTextChatLog>.Instance.UpdateUserUUID(to_uuid);
		}

		public void RecvAccept(string from_uuid)
		{
			PopupCommonOk popupCommonOk = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok");
			// If the sender is no longer in the room, the lookup yields null and the name part of
			// the message is empty.
			string message = $"{SingletonMonoBehaviour<RoomInfoManager>.Instance.GetRoomUserinfo(from_uuid)?.name}に\nプライベートメッセージの申請が許可されました。";
			popupCommonOk?.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"), message);
			ParticipationInfo participationInfo = GetParticipationInfo(from_uuid);
			if (participationInfo == null)
			{
				CommonAccept(from_uuid);
				return;
			}
			participationInfo.accepted = true;
			SingletonMonoBehaviour<UiRTDirectTextChatLog>.Instance.UpdateUserUUID(from_uuid);
		}

		/// <summary>
		/// When the user is in the room, the room's current name overrides the username argument.
		/// If the logger's save returns false, the method stops there, so no badge or participant
		/// is added.
		/// </summary>
		public void CommonAccept(string uuid, string username = "", bool _loggerflag = true)
		{
			RoomUserinfo roomUserinfo = SingletonMonoBehaviour<RoomInfoManager>.Instance?.GetRoomUserinfo(uuid);
			RoomUserinfo roomUserinfo2 = roomUserinfo;
			if (roomUserinfo2 != null)
			{
				username = roomUserinfo2.name;
			}
			if (!SingletonMonoBehaviour<RTPrivateLogLogger>.Instance.SaveNowEventAreaPrivateUserLog(uuid, username, _loggerflag))
			{
				return;
			}
			// A per-user number badge, keyed by MakeKey(uuid), is created under the Private badge
			// only once, and only when that badge has a child list.
			BadgeController badgeController = MainMenu.Instance.badgeManager.GetBadgeController(MainMenu.BadgeId.Private);
			if (badgeController != null && badgeController.childBadgeControllers != null)
			{
				string text = MainMenu.Instance.badgeManager.MakeKey(uuid);
				BadgeController badgeController2 = MainMenu.Instance.badgeManager.GetBadgeController(text);
				if (badgeController2 == null)
				{
					badgeController2 = new BadgeController(BadgeController.DisplyType.Number, text, null);
					MainMenu.Instance.badgeManager.AddBadgeController(text, badgeController2);
					badgeController.childBadgeControllers.Add(badgeController2);
				}
			}
			// No duplicate check is made here. SendAccept and RecvAccept call this only after
			// GetParticipationInfo has returned null.
			ParticipationInfo participationInfo = new ParticipationInfo(uuid, "");
			if (!string.IsNullOrEmpty(username))
			{
				participationInfo.name = username;
			}
			participationInfos_.Add(participationInfo);
			UpdatePrivateTextChatUserList();
			MainMenu.Instance.PileUp.UpdateCommentMessage();
		}

		public void SendReject(string to_uuid)
		{
			foreach (PrivateTextChatInvite ptci in ptciList)
			{
				ptci.Close(to_uuid);
			}
			string arg = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
			SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar.RpcSend_PrivateTextChat_Reject(arg, to_uuid);
			PopupCommonOk popupCommonOk = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok");
			string message = $"{SingletonMonoBehaviour<RoomInfoManager>.Instance.GetRoomUserinfo(to_uuid)?.name}に\nプライベートメッセージの申請を拒否しました。";
			popupCommonOk?.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"), message);
		}

		public void RecvReject(string from_uuid)
		{
			if (!string.IsNullOrEmpty(from_uuid))
			{
				PopupCommonOk popupCommonOk = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok");
				string message = $"{SingletonMonoBehaviour<RoomInfoManager>.Instance.GetRoomUserinfo(from_uuid)?.name}に\nプライベートメッセージの申請が拒否されました。";
				popupCommonOk?.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"), message);
			}
		}

		public void RecvPrivateTextChatInvite(RoomUserinfo _roomUserinfo, PrivateTextChatLogInfo _privateTextChatLogInfo)
		{
			AddInvite(_roomUserinfo, _privateTextChatLogInfo);
		}

		public void AddInvite(RoomUserinfo _roomUserinfo, PrivateTextChatLogInfo _privateTextChatLogInfo)
		{
			// The card goes under the main menu's invite anchor, or else under the template's own
			// parent. With neither, the invite is dropped without being registered or queued.
			Transform transform = MainMenu.Instance?.getReceiveInviteRequestPos;
			if (transform == null)
			{
				transform = privateTextChatInvite?.transform?.parent;
				if (transform == null)
				{
					return;
				}
			}
			PrivateTextChatInvite component = UnityEngine.Object.Instantiate(privateTextChatInvite.gameObject, transform).GetComponent<PrivateTextChatInvite>();
			if (component.baseRectTransform != null)
			{
				// Moves the pivot down by one unit on y; for example, (0.5, 1) becomes (0.5, 0).
				component.baseRectTransform.pivot -= new Vector2(0f, 1f);
			}
			NodeData nodeData = new NodeData();
			nodeData.RoomUserInfo = _roomUserinfo;
			nodeData.PrivateTextChatLogInfo = _privateTextChatLogInfo;
			nodeData.NodeState = State.Wait;
			// The card is registered even when the queue is full. In that case InviteListAdd
			// neither queues the data nor opens the card.
			if (component != null)
			{
				ptciList.Add(component);
			}
			InviteListAdd(nodeData, component);
		}

		private void InviteListAdd(NodeData _data, PrivateTextChatInvite ptci)
		{
			if (nodeDataList.Count <= InviteListMax)
			{
				nodeDataList.Add(_data);
				if ((bool)ptci)
				{
					ptci.Open(_data);
				}
			}
		}

		private bool IsSelfUUID(string character_uuid)
		{
			return character_uuid == (SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "");
		}

		private bool IsSelfUUID(uint appUserIntId)
		{
			return appUserIntId == (SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "").GetHashCode();
		}

		/// <summary>
		/// Linear search by uuid that returns the first match, or null.
		/// </summary>
		public ParticipationInfo GetParticipationInfo(string character_uuid)
		{
			foreach (ParticipationInfo participationInfo in participationInfos_)
			{
				if (participationInfo.uuid == character_uuid)
				{
					return participationInfo;
				}
			}
			return null;
		}

		/// <summary>
		/// Walks the pile-up UI to the Private user-list area and returns the content of its
		/// PrivateUserList tab. It returns null if any step is missing, so callers skip the refresh
		/// when that UI is not built.
		/// </summary>
		public PrivateTextChatUserList GetPrivateTextChatUserList()
		{
			GameObject pileUpLeftUI = MainMenu.Instance.PileUp.GetPileUpLeftUI(PileUpArea.Type.UserList, PileUpArea.SubType.Private);
			if (pileUpLeftUI != null)
			{
				PileupTabMenu component = pileUpLeftUI.GetComponent<PileupTabMenu>();
				if (component != null)
				{
					foreach (UiPileupTab pileupTab in component.pileupTabs)
					{
						if (pileupTab.pileupTabFlag == PileupTabFlag.PrivateUserList)
						{
							return pileupTab.content.GetComponent<PrivateTextChatUserList>();
						}
					}
				}
			}
			return null;
		}

		public void UpdatePrivateTextChatUserList()
		{
			PrivateTextChatUserList privateTextChatUserList = GetPrivateTextChatUserList();
			if (privateTextChatUserList != null)
			{
				privateTextChatUserList.UpdateList();
			}
		}

		/// <summary>
		/// Renames only the first matching participant, then passes the rename on to the list view
		/// if one exists.
		/// </summary>
		public void UpdateName(string character_uuid, string character_name)
		{
			if (participationInfos != null)
			{
				foreach (ParticipationInfo participationInfo in participationInfos)
				{
					if (participationInfo.uuid == character_uuid)
					{
						participationInfo.name = character_name;
						break;
					}
				}
			}
			PrivateTextChatUserList privateTextChatUserList = GetPrivateTextChatUserList();
			if (privateTextChatUserList != null)
			{
				privateTextChatUserList.UpdateName(character_uuid, character_name);
			}
		}

		public void UpdateUserBaseInfoDisplay(string uuid = null)
		{
			PrivateTextChatUserList privateTextChatUserList = GetPrivateTextChatUserList();
			if (privateTextChatUserList != null)
			{
				privateTextChatUserList.UpdateUserBaseInfoDisplay(uuid);
			}
		}

		/// <summary>
		/// Keeps the entry but marks it not accepted, so a later accept flips it back instead of
		/// calling CommonAccept.
		/// </summary>
		public void RemoveArea(string uuid)
		{
			ParticipationInfo participationInfo = GetParticipationInfo(uuid);
			if (participationInfo != null)
			{
				participationInfo.accepted = false;
			}
		}
	}
}
