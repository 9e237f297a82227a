/*
 * Drives the in-world voice chat panel. It keeps one VoiceChatInfo per character uuid and, each
 * frame, picks which chat panel (open, area or private) to show from the connection the local
 * player is transmitting on. It also keeps speaking levels, mute flags and camera flags in step
 * with the voice engine's room members. Update does its work only while a room is entered, no join
 * is pending and the engine is logged in: it chooses the type through SetType, then
 * UpdateVoiceChatInfo1 refreshes channel membership every few seconds and UpdateVoiceChatInfo2
 * refreshes audio state every frame. WorldJoinSetUp is called on each world join to reset or keep
 * state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Delta.Core.GameTime;
using Delta.Core.Utility;
using Delta.Core.Language;
using Delta.Sound;
using Delta.Ui.Common;
using Delta.Ui.World;
using Delta.Avatar;
using Delta.Network.RealTime;
using cyvevik;
using ImageDistribution;

namespace Delta.Ui.GameMenu.VoiceChat
{
	public class VoiceChatInfoManager : SingletonMonoBehaviour<VoiceChatInfoManager>
	{
		[SerializeField]
		public GameObject parentFrame;

		[SerializeField]
		private VoiceChatUser voiceChatUser;

		[SerializeField]
		public VoiceChatSwitcherMic voiceChatSwitcherMic;

		[SerializeField]
		public VoiceChatSwitcherLoudspeaker voiceChatSwitcherLoudspeaker;

		[SerializeField]
		public VoiceChatSwitcherCam voiceChatSwitcherCam;

		[SerializeField]
		public GameObject webCameraObject;

		/// <summary>
		/// One panel root per VoiceChatType, indexed by the enum's integer value; SetType activates
		/// only the entry whose index equals the current type.
		/// </summary>
		[SerializeField, EnumNamedArray(typeof(VoiceChatType))]
		private GameObject[] frames;

		/// <summary>
		/// One user list per VoiceChatType, indexed by the enum's integer value, so the order in
		/// the inspector must follow the enum.
		/// </summary>
		[SerializeField, EnumNamedArray(typeof(VoiceChatType))]
		private VoiceChatUserListBase[] userLists;

		/// <summary>
		/// Picture-in-picture button roots per VoiceChatType; entries may be null, and each use
		/// checks for that before calling SetActive.
		/// </summary>
		[SerializeField, EnumNamedArray(typeof(VoiceChatType))]
		private GameObject[] buttons;

		/// <summary>
		/// Looked up by the integer value of currentType_, not by its own labelling enum, so the
		/// two orders must agree.
		/// </summary>
		[SerializeField, EnumNamedArray(typeof(UserListButton))]
		private UserListButton[] userListButtons;

		/// <summary>
		/// Also indexed by the integer value of currentType_; each entry holds the minus and plus
		/// buttons that collapse and expand the user list.
		/// </summary>
		[SerializeField, EnumNamedArray(typeof(VisibleButton))]
		private VisibleButton[] visibleButtons;

		[SerializeField]
		private NetworkAntenna networkAntenna;

		public GimmickEditMark gimmickEditMark_
		{
			get
			{
				return gimmickEditMark;
			}
		}

		[SerializeField]
		private GimmickEditMark gimmickEditMark;

		[SerializeField]
		private GameObject privateVoiceChatFooterSpace;

		public VoiceChatType currentType
		{
			get
			{
				return currentType_;
			}
		}

		public bool initialized
		{
			get
			{
				return initialized_;
			}
		}

		public VoiceChatInfo selfPlayerVoiceChatInfo
		{
			get
			{
				return selfPlayerVoiceChatInfo_;
			}
		}

		public bool forceUpdateUserList
		{
			get
			{
				return forceUpdateUserList_;
			}
			set
			{
				forceUpdateUserList_ = value;
			}
		}

		public bool webCameraEnabled
		{
			get
			{
				return webCameraEnabled_;
			}
			set
			{
				webCameraEnabled_ = value;
			}
		}

		public WebCameraSize webCameraSize
		{
			get
			{
				return webCameraSize_;
			}
			// Refreshes only on an actual change. Because the aliases in WebCameraSize equal None,
			// assigning any of them while the size is None does nothing.
			set
			{
				if (webCameraSize_ != value)
				{
					webCameraSize_ = value;
					UpdateUserListButton();
					// Forces a list rebuild so the list shows the layout for the new camera size.
					UpdateUserList(true);
					UpdateVisibleButton();
				}
			}
		}

		private VoiceChatType currentType_ = VoiceChatType.None;

		private bool initialized_;

		private Dictionary<string, VoiceChatInfo> voiceChatInfos_ = new Dictionary<string, VoiceChatInfo>();

		private VoiceChatInfo selfPlayerVoiceChatInfo_;

		/// <summary>
		/// Throttles UpdateVoiceChatInfo1 to one pass per UpdateVoiceChatInfoTimeSec interval; it
		/// is reset each time a pass runs.
		/// </summary>
		private TimeMeasurer updateVoiceChatInfoTimeMeasurer_ = new TimeMeasurer();

		private const float UpdateVoiceChatInfoTimeSec = 3f;

		private bool forceUpdateUserList_;

		private bool areaVoiceChatActive_;

		/// <summary>
		/// Starts at construction time, so no poor-connection toast can appear during the first
		/// intervalTime seconds.
		/// </summary>
		private DateTime lastRunTimeToasting = DateTime.Now;

		/// <summary>
		/// True while a toast coroutine is showing its message; stops Update from starting a second
		/// one.
		/// </summary>
		private bool toasting;

		private const float displayTime = 5f;

		private const double intervalTime = 30.0;

		private bool webCameraEnabled_;

		private WebCameraSize webCameraSize_;

		/// <summary>
		/// Every list is emptied first, even on a move between areas. The rest of the state
		/// survives such a move, and it also survives a reconnect.
		/// </summary>
		public void WorldJoinSetUp(bool reconnect = false)
		{
			foreach (VoiceChatUserListBase list in userLists)
			{
				if (list != null)
				{
					list.ClearVoiceChatInfos();
					list.ClearData();
				}
			}

			// Moving between areas only drops the area flag; the current type, the stored infos
			// and the switcher states are kept.
			if (Delta.Ui.World.RoomManager.isMoveBetweenAreas)
			{
				areaVoiceChatActive_ = false;
				return;
			}

			webCameraObject.SetActive(true);
			voiceChatSwitcherMic.gameObject.SetActive(true);
			voiceChatSwitcherLoudspeaker.gameObject.SetActive(true);
			// The camera switch is shown only when the config enables chat webcams and the event
			// ticket allows the camera. The cloud-gaming check below then hides it again.
			voiceChatSwitcherCam.gameObject.SetActive(AppConfig.WebCameraForChatEnabled && SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo?.isUseCamera == true);
			if (AppConfig.IsCloudGaming)
			{
				voiceChatSwitcherCam.gameObject.SetActive(false);
			}
			foreach (GameObject button in buttons)
			{
				if (button != null)
				{
					button.SetActive(AppConfig.WebCameraForChatEnabled && SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo?.isPicInPicList == true);
				}
			}

			// A reconnect keeps currentType_, the camera size and the stored infos, and only lets
			// each child re-run its own join setup.
			if (reconnect)
			{
				voiceChatUser.WorldJoinSetUp(reconnect);
				voiceChatSwitcherMic.WorldJoinSetUp(reconnect);
				voiceChatSwitcherLoudspeaker.WorldJoinSetUp(reconnect);
				voiceChatSwitcherCam.WorldJoinSetUp(reconnect);
			}
			else
			{
				// The type is cleared before the size is reset, so the refresh calls made by the
				// webCameraSize setter see None and leave the lists alone.
				currentType_ = VoiceChatType.None;
				webCameraSize = WebCameraSize.None;
				areaVoiceChatActive_ = false;
				voiceChatInfos_.Clear();
				selfPlayerVoiceChatInfo_ = null;
				voiceChatUser.WorldJoinSetUp(reconnect);
				voiceChatSwitcherMic.WorldJoinSetUp(reconnect);
				voiceChatSwitcherLoudspeaker.WorldJoinSetUp(reconnect);
				voiceChatSwitcherCam.WorldJoinSetUp(reconnect);
				UpdateVisibleButton();
			}
		}

		/// <summary>
		/// Call this before reading initialized; the flag is set only after every switcher and the
		/// edit mark have been initialized.
		/// </summary>
		public void Initialize()
		{
			voiceChatSwitcherMic.Initialize();
			voiceChatSwitcherLoudspeaker.Initialize();
			voiceChatSwitcherCam.Initialize();
			gimmickEditMark.Initialize();
			initialized_ = true;
		}

		private void Start()
		{
			// When the app was opened through a link, the camera and loudspeaker switches are
			// hidden from the start.
			if (AppConfig.LinkClicked)
			{
				voiceChatSwitcherCam.gameObject.SetActive(false);
				voiceChatSwitcherLoudspeaker.gameObject.SetActive(false);
			}
		}

		private void Update()
		{
			if (RoomManager.NowRequestJoin())
			{
				return;
			}

			if (SingletonMonoBehaviour<RoomInfoManager>.HasInstance && SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom)
			{
				if(networkAntenna != null)
					networkAntenna.Update();

				// Ping is scaled by 1000 before it is compared with the antenna's first wait
				// threshold. Example: a Ping of 0.35 becomes 350.
				double ping = IWClient.Instance.Ping * 1000;
				DateTime current = DateTime.Now;
				if (ping > NetworkAntenna.icon_1_wait && !toasting)
				{
					// Toasts are at least intervalTime apart. A toast at t=0 sets toasting until
					// t=5, yet the next one cannot start before t=30, even if the ping stays high.
					if (current - lastRunTimeToasting >= TimeSpan.FromSeconds(intervalTime))
					{
						StartCoroutine(Toast());
					}
				}

				if (MMVVEngineManager.Instance.loginState == MMVVEngineManager.LoginState.LoggedIn)
				{
					// While a loudspeaker is transmitting, the connection type saved on the
					// engine's transmit stack decides the panel instead.
					MMVVServiceManager.ConnectionType connectionType_ = SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetConnectionTypeOfTransmitting();
					if (connectionType_ == MMVVServiceManager.ConnectionType.LoudspeakerWorld || connectionType_ == MMVVServiceManager.ConnectionType.LoudspeakerArea)
					{
						connectionType_ = SingletonMonoBehaviour<MMVVServiceManager>.Instance.PeekStackTransmittingConnectionType();
					}

					// While a private chat is connected but the player still transmits on Normal,
					// the frame ends here. Type selection and both info refreshes are skipped
					// until that changes.
					if (SingletonMonoBehaviour<PrivateVoiceChatManager>.Instance.connectionState == ConnectionState.Connected && connectionType_ == MMVVServiceManager.ConnectionType.Normal)
					{
						return;
					}

					// Normal maps to the area panel or the open panel depending on
					// SetAreaVoiceChatActive. Types with no mapping leave the current panel as it
					// is.
					if (connectionType_ == MMVVServiceManager.ConnectionType.Normal)
					{
						if (areaVoiceChatActive_)
						{
							SetType(VoiceChatType.AreaVoiceChat);
						}
						else
						{
							SetType(VoiceChatType.OpenVoiceChat);
						}
					}
					else if (connectionType_ == MMVVServiceManager.ConnectionType.PrivateArea)
					{
						SetType(VoiceChatType.AreaVoiceChat);
					}
					else if (connectionType_ == MMVVServiceManager.ConnectionType.PrivateWorld)
					{
						SetType(VoiceChatType.PrivateVoiceChat);
					}
					UpdateVoiceChatInfo1();
					UpdateVoiceChatInfo2();
				}
			}
		}

		/// <summary>
		/// Records the start time before showing, so the 30-second gap is measured from toast
		/// start, not from toast end.
		/// </summary>
		private IEnumerator Toast()
		{
			toasting = true;
			lastRunTimeToasting = DateTime.Now;
			SingletonMonoBehaviour<ToastMessageManager>.Instance.Show(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_error_comm_deteriorating"), displayTime);
			yield return new WaitForSeconds(displayTime);
			toasting = false;
		}

		/// <summary>
		/// Acts only on a change of type. Calling it every frame with the same type leaves the UI
		/// untouched.
		/// </summary>
		private void SetType(VoiceChatType type)
		{
			if (currentType_ != type)
			{
				currentType_ = type;
				for (int i = 0; i < frames.Length; i++)
				{
					frames[i].SetActive(i == (int)currentType_);
				}

				// Only this index is bounds-checked. If VoiceChatType.None falls outside the
				// array, no list is refreshed for it.
				if ((int)currentType_ < userLists.Length)
				{
					userLists[(int)currentType_].UpdateUserList(true, true);
				}

				if (AppConfig.WebCameraForChatEnabled)
				{
					if (SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo?.isPicInPicList == true)
					{
						// The picture-in-picture buttons are enabled only where the location
						// permits chat webcams. Their animator is switched straight to the Normal
						// or Disabled state so the look matches at once.
						bool enableButton = SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance.IsChatWebCamUse(type);
						Button[] buttons = this.buttons[(int)type].GetComponentsInChildren<Button>();
						string trigger = enableButton ? "Normal" : "Disabled";
						foreach (Button button in buttons)
						{
							button.interactable = enableButton;
							button.animationTriggers.normalTrigger = trigger;
							button.animator.Play(trigger);
						}
					}

					if (SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo?.isUseCamera == true)
					{
						string characterUuid = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
						// Camera sharing stays enabled if the player has a mic in the relevant
						// channel, or failing that if the location permits webcams. If neither
						// holds, sharing is switched off.
						bool enableButton = SingletonMonoBehaviour<MMVVServiceManager>.Instance.HasMic(characterUuid, !SingletonMonoBehaviour<LoudSpeakerVoiceChatManager>.Instance.IsEnabledLoudspeakerArea);
						if (!enableButton)
						{
							enableButton = SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance.IsChatWebCamUse(type);
						}
						SetCameraSharingButton(enableButton);
					}
				}

				UpdateUserListButton();
				UpdateVisibleButton();
			}
		}

		/// <summary>
		/// Disabling also resets the camera size to None and, if the camera is not muted, clicks
		/// the camera switch so it ends up muted.
		/// </summary>
		public void SetCameraSharingButton(bool enabled)
		{
			if (enabled)
			{
				voiceChatSwitcherCam.SetButtonDisable(false);
			}
			else
			{
				voiceChatSwitcherCam.SetButtonDisable(true);
				OnClickWebCameraSizeNone();
				if (!voiceChatSwitcherCam.mute)
				{
					voiceChatSwitcherCam.OnClickButton();
				}
			}
		}

		/// <summary>
		/// Acts only where the chat feature and the ticket allow the camera but the current
		/// location does not, so allowed locations keep their button state.
		/// </summary>
		public void SetCameraSharingButtonInLocationWhereCameraSharingIsDisabled(bool enabled)
		{
			if (AppConfig.WebCameraForChatEnabled && SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo.isUseCamera &&
				!SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance.IsChatWebCamUse(currentType))
			{
				SetCameraSharingButton(enabled);
			}
		}

		/// <summary>
		/// Empty uuids are ignored. An existing entry for the same uuid is marked dirty and
		/// replaced, so holders of the old object can notice it is stale.
		/// </summary>
		public void AddVoiceChatInfo(string character_uuid, VoiceChatInfo voiceChatInfo)
		{
			if (!String.IsNullOrEmpty(character_uuid))
			{
				if (voiceChatInfos_.ContainsKey(character_uuid))
				{
					voiceChatInfos_[character_uuid].isDirty = true;
					voiceChatInfos_.Remove(character_uuid);
				}

				// Links the same object into the first matching private chat participant, so both
				// collections share one instance.
				foreach (var p in SingletonMonoBehaviour<PrivateVoiceChatManager>.Instance.participationInfos)
				{
					if (p.uuid == character_uuid)
					{
						p.voiceChatInfo = voiceChatInfo;
						break;
					}
				}

				voiceChatInfos_.Add(character_uuid, voiceChatInfo);
				// The latest self-flagged entry becomes selfPlayerVoiceChatInfo_. Removing it
				// later does not clear that reference.
				if (voiceChatInfo.isSelfPlayer)
				{
					selfPlayerVoiceChatInfo_ = voiceChatInfo;
				}
			}
		}

		/// <summary>
		/// Returns null for an empty or unknown uuid.
		/// </summary>
		public VoiceChatInfo GetVoiceChatInfo(string character_uuid)
		{
			VoiceChatInfo voiceChatInfo = null;
			if (!String.IsNullOrEmpty(character_uuid) && voiceChatInfos_.ContainsKey(character_uuid))
			{
				voiceChatInfo = voiceChatInfos_[character_uuid];
			}

			return voiceChatInfo;
		}

		/// <summary>
		/// Linear scan matching the integer id against each uuid's GetHashCode, the same mapping
		/// SetWebCamImage(string) uses. With a connection type other than None, the entry's primary
		/// type must also match; otherwise the first hash match wins.
		/// </summary>
		public VoiceChatInfo GetVoiceChatInfo(uint senderAppUserIntId, MMVVServiceManager.ConnectionType connectionType = MMVVServiceManager.ConnectionType.None)
		{
			VoiceChatInfo voiceChatInfo = null;
			foreach (var vci in voiceChatInfos_)
			{
				if (vci.Key.GetHashCode() == (int)senderAppUserIntId)
				{
					if (connectionType == MMVVServiceManager.ConnectionType.None || connectionType == vci.Value.primary_connectionType)
					{
						voiceChatInfo = vci.Value;
						break;
					}
				}
			}

			return voiceChatInfo;
		}

		/// <summary>
		/// Renames the header entry only when it shows this uuid, then forces a rebuild of the
		/// current list so the new name appears there too.
		/// </summary>
		public void UpdateName(string character_uuid, string character_name)
		{
			if (voiceChatUser != null && voiceChatUser.userBaseInfoDisplayController.uuid == character_uuid)
			{
				voiceChatUser.userBaseInfoDisplayController.Setup(character_name, character_uuid);
			}

			if (currentType_ != VoiceChatType.None)
			{
				userLists[(int)currentType_].UpdateUserList(true);
			}
		}

		public void UpdateUserList(bool force = false)
		{
			if (currentType_ != VoiceChatType.None)
			{
				userLists[(int)currentType_].UpdateUserList(force);
			}
		}

		/// <summary>
		/// Shows exactly one of the two layout buttons: the normal one while the camera size is
		/// None, the face one otherwise.
		/// </summary>
		private void UpdateUserListButton()
		{
			if (!SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance.IsChatWebCamUse(currentType) || currentType_ == VoiceChatType.None) return;

			var userListButton = userListButtons[(int)currentType_];
			if (webCameraSize_ == WebCameraSize.None)
			{
				userListButton.face.SetButtonEnabled(false);
				userListButton.normal.SetButtonEnabled(true);
			}
			else
			{
				userListButton.normal.SetButtonEnabled(false);
				userListButton.face.SetButtonEnabled(true);
			}
		}

		/// <summary>
		/// The minus button is shown while the list is visible and the plus button while it is
		/// hidden. The list's parent object and the picture-in-picture button follow the same
		/// setting.
		/// </summary>
		private void UpdateVisibleButton()
		{
			if (currentType_ != VoiceChatType.None)
			{
				var visibleButton = visibleButtons[(int)currentType_];
				GameObject button = buttons[(int)currentType_];
				var userList = userLists[(int)currentType_];
				if (AppConfig.Instance.visibleVoiceChatUserList)
				{
					visibleButton.minus.gameObject.SetActive(true);
					visibleButton.plus.gameObject.SetActive(false);
					if (button != null)
					{
						button.SetActive(AppConfig.WebCameraForChatEnabled && SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo?.isPicInPicList == true);
					}
					userList.transform.parent.gameObject.SetActive(true);
				}
				else
				{
					visibleButton.minus.gameObject.SetActive(false);
					visibleButton.plus.gameObject.SetActive(true);
					if (button != null)
					{
						button.SetActive(false);
					}
					userList.transform.parent.gameObject.SetActive(false);
				}

				if (currentType_ == VoiceChatType.PrivateVoiceChat)
				{
					// In the private panel the footer spacer fills the gap only while the list is
					// collapsed.
					privateVoiceChatFooterSpace.SetActive(!AppConfig.Instance.visibleVoiceChatUserList);
				}
			}
		}

		/// <summary>
		/// Returns null while no type is selected, so callers must handle null.
		/// </summary>
		public List<VoiceChatInfo> GetVoiceChatInfos()
		{
			List<VoiceChatInfo> voiceChatInfos = null;
			if (currentType_ != VoiceChatType.None)
			{
				voiceChatInfos = userLists[(int)currentType_].GetVoiceChatInfos();
			}

			return voiceChatInfos;
		}

		/// <summary>
		/// Sets base_connectionType, roomMember and isExistChannelParticipant for every other
		/// player, and adds or removes them from the wipe display. The self entry is skipped.
		/// </summary>
		public void UpdateVoiceChatInfo1()
		{
			if (!updateVoiceChatInfoTimeMeasurer_.HasPassed(UpdateVoiceChatInfoTimeSec))
			{
				return;
			}
			updateVoiceChatInfoTimeMeasurer_.Reset();

			MMVVServiceManager.ConnectionType connectionTypeSTT = SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetConnectionTypeOfTransmitting();
			// The loudspeaker-area engine being present means area loudspeaker audio can be heard
			// even when the player is not transmitting on it.
			MMVVEngine engine = SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetMMVVEngine(MMVVServiceManager.ConnectionType.LoudspeakerArea, null);
			// A missing self avatar counts as parallel world 0, where parallel staff are treated
			// like anyone else.
			int worldNo = SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar?.GetParallelId() ?? 0;

			foreach (var voiceChatInfo in voiceChatInfos_.Values)
			{
				if (voiceChatInfo.isSelfPlayer)
				{
					continue;
				}

				// A loudspeaker primary type falls back to the secondary type, so
				// base_connectionType always names a channel the user belongs to apart from the
				// loudspeaker.
				voiceChatInfo.base_connectionType = voiceChatInfo.primary_connectionType;
				if (voiceChatInfo.base_connectionType == MMVVServiceManager.ConnectionType.LoudspeakerWorld || voiceChatInfo.base_connectionType == MMVVServiceManager.ConnectionType.LoudspeakerArea)
				{
					voiceChatInfo.base_connectionType = voiceChatInfo.secondary_connectionType;
				}
				voiceChatInfo.roomMember = SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetRoomMember(voiceChatInfo.base_connectionType, voiceChatInfo.userBaseInfoDisplayController.uuid);

				MMVVServiceManager.ConnectionType connectionType = MMVVServiceManager.ConnectionType.None;
				switch (voiceChatInfo.primary_connectionType)
				{
					// World loudspeaker speakers are always counted as present, with no room
					// lookup.
					case MMVVServiceManager.ConnectionType.LoudspeakerWorld:
					{
						voiceChatInfo.isExistChannelParticipant = true;
						UpdateWipeVoiceChatUser(voiceChatInfo);
						continue;
					}
					case MMVVServiceManager.ConnectionType.LoudspeakerArea:
					{
						if (connectionTypeSTT == MMVVServiceManager.ConnectionType.LoudspeakerArea)
						{
							connectionType = voiceChatInfo.secondary_connectionType;
						}
						else if (engine != null)
						{
							connectionType = MMVVServiceManager.ConnectionType.LoudspeakerArea;
						}
						else
						{
							connectionType = MMVVServiceManager.ConnectionType.None;
						}
						break;
					}
					default:
					{
						// This reassignment persists for the rest of the loop. Entries handled
						// afterwards in the LoudspeakerArea case therefore compare against the
						// peeked type.
						if (connectionTypeSTT == MMVVServiceManager.ConnectionType.LoudspeakerWorld || connectionTypeSTT == MMVVServiceManager.ConnectionType.LoudspeakerArea)
						{
							connectionTypeSTT = SingletonMonoBehaviour<MMVVServiceManager>.Instance.PeekStackTransmittingConnectionType();
						}

						// Other players count only if their primary channel is the one the local
						// player transmits on. Otherwise connectionType stays None and no room is
						// looked up.
						if (voiceChatInfo.primary_connectionType == connectionTypeSTT)
						{
							connectionType = connectionTypeSTT;
						}
						break;
					}
				}

				RoomMember room = null;
				// Reuses the room member already fetched for the base type and queries again only
				// for a different, non-None type.
				if (connectionType == voiceChatInfo.base_connectionType)
				{
					room = voiceChatInfo.roomMember;
				}
				else if (connectionType != MMVVServiceManager.ConnectionType.None)
				{
					room = SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetRoomMember(connectionType, voiceChatInfo.userBaseInfoDisplayController.uuid);
				}

				if (room != null && voiceChatInfo.primary_connectionType == MMVVServiceManager.ConnectionType.LoudspeakerArea)
				{
					voiceChatInfo.isExistChannelParticipant = true;
					UpdateWipeVoiceChatUser(voiceChatInfo);
				}
				else
				{
					if (room != null)
					{
						// In a parallel world (worldNo not 0), parallel staff are marked absent
						// even when found in the room. Example: staff in world 2 fall through to
						// the removal below.
						if (worldNo == 0 || !voiceChatInfo.isParallelStaff)
						{
							voiceChatInfo.isExistChannelParticipant = true;
							// Present regular members skip the wipe update, so they are never
							// added to it from this path.
							continue;
						}
					}
					voiceChatInfo.isExistChannelParticipant = false;
					UpdateWipeVoiceChatUser(voiceChatInfo);
				}
			}
		}

		/// <summary>
		/// Runs every frame. It copies remote mute and camera flags, then tracks speaking level and
		/// whether buffered audio is playing.
		/// </summary>
		private void UpdateVoiceChatInfo2()
		{
			Action<VoiceChatInfo> updateVoiceChatInfo = new Action<VoiceChatInfo>((voiceChatInfo) =>
			{
				if (voiceChatInfo != null)
				{
					if (!voiceChatInfo.isSelfPlayer && voiceChatInfo.roomMember != null && voiceChatInfo.roomMember.appData != null)
					{
						// A remote mute is applied only once no buffered audio remains, so speech
						// already in flight still shows as unmuted.
						if (voiceChatInfo.roomMember.appData.isMicMuted)
						{
							if (!voiceChatInfo.isExistRecvBuffer)
							{
								voiceChatInfo.isMicMuted = voiceChatInfo.roomMember.appData.isMicMuted;
							}
						}
						else
						{
							voiceChatInfo.isMicMuted = voiceChatInfo.roomMember.appData.isMicMuted;
						}
						voiceChatInfo.isCamMuted = voiceChatInfo.roomMember.appData.isCamMuted;
						voiceChatInfo.isCamFlipH = voiceChatInfo.roomMember.appData.isCamFlipH;
						voiceChatInfo.isCamFlipV = voiceChatInfo.roomMember.appData.isCamFlipV;
					}

					if (voiceChatInfo.isMicMuted)
					{
						voiceChatInfo.audioEnergy = 0;
						voiceChatInfo.isExistRecvBuffer = false;
					}
					else
					{
						float audioEnergy;
						if (voiceChatInfo.isSelfPlayer)
						{
							audioEnergy = SingletonMonoBehaviour<MMVVServiceManager>.Instance.AudioEnergySelf(true, false, true);
							// After the last positive energy, isExistRecvBuffer stays true for one
							// second. Example: speaking stops at t=10, and the flag clears on the
							// first frame at or after t=11.
							if (voiceChatInfo.existRecvBufferCheckTimer > 0)
							{
								voiceChatInfo.existRecvBufferCheckTimer -= Time.deltaTime;
								if (voiceChatInfo.existRecvBufferCheckTimer <= 0)
								{
									voiceChatInfo.isExistRecvBuffer = false;
								}
							}
							if (audioEnergy > 0)
							{
								// recvBufferStartTime is stamped only on the rising edge, so it
								// marks when the current burst began.
								if (!voiceChatInfo.isExistRecvBuffer)
								{
									voiceChatInfo.recvBufferStartTime = SingletonMonoBehaviour<GameTimeManager>.Instance.GetGameUnixTime();
								}
								voiceChatInfo.isExistRecvBuffer = true;
								voiceChatInfo.existRecvBufferCheckTimer = 1;
							}
							voiceChatInfo.audioEnergy = audioEnergy;
						}
						else
						{
							if (voiceChatInfo.isExistChannelParticipant)
							{
								audioEnergy = SingletonMonoBehaviour<MMVVServiceManager>.Instance.AudioEnergy(voiceChatInfo.primary_connectionType, voiceChatInfo.userBaseInfoDisplayController.uuid);
								if (voiceChatInfo.existRecvBufferCheckTimer > 0)
								{
									voiceChatInfo.existRecvBufferCheckTimer -= Time.deltaTime;
									if (voiceChatInfo.existRecvBufferCheckTimer <= 0)
									{
										voiceChatInfo.isExistRecvBuffer = false;
									}
								}
								if (audioEnergy > 0)
								{
									MMVVEngine engine = SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetMMVVEngine(voiceChatInfo.primary_connectionType, null);
									if (engine != null)
									{
										uint appUserIntId = voiceChatInfo.appUserIntId;
										// Finds the engine member with the same integer id and
										// asks the engine itself whether audio is buffered for it.
										foreach (var r in engine.members)
										{
											if (r.appUserIntId == appUserIntId)
											{
												bool isExistRecvBuffer = engine.IsExistRecvBuffer(r.userId);

												if (!voiceChatInfo.isExistRecvBuffer && isExistRecvBuffer)
												{
													voiceChatInfo.recvBufferStartTime = SingletonMonoBehaviour<GameTimeManager>.Instance.GetGameUnixTime();
													if (voiceChatInfo.primary_connectionType == MMVVServiceManager.ConnectionType.Normal || voiceChatInfo.primary_connectionType == MMVVServiceManager.ConnectionType.PrivateArea)
													{
														// When a new speaker starts on an open or area
														// channel, the user list is asked for a forced
														// refresh.
														forceUpdateUserList = true;
													}
												}
												voiceChatInfo.isExistRecvBuffer = isExistRecvBuffer;
												voiceChatInfo.existRecvBufferCheckTimer = 1;

												var type = WorldSoundVolumeAutomaticController.SoundType.NONE;
												switch (voiceChatInfo.primary_connectionType)
												{
													case MMVVServiceManager.ConnectionType.Normal:
														type = WorldSoundVolumeAutomaticController.SoundType.ConnectionType_Normal;
														break;
													case MMVVServiceManager.ConnectionType.PrivateArea:
														type = WorldSoundVolumeAutomaticController.SoundType.ConnectionType_PrivateArea;
														break;
													case MMVVServiceManager.ConnectionType.PrivateWorld:
														type = WorldSoundVolumeAutomaticController.SoundType.ConnectionType_PrivateWorld;
														break;
													case MMVVServiceManager.ConnectionType.LoudspeakerArea:
														type = WorldSoundVolumeAutomaticController.SoundType.ConnectionType_LoudspeakerArea;
														break;
													case MMVVServiceManager.ConnectionType.LoudspeakerWorld:
														type = WorldSoundVolumeAutomaticController.SoundType.ConnectionType_LoudspeakerWorld;
														break;
												}

												// Asks the world sound controller to fade for the
												// channel that is speaking. Unmapped types pass
												// NONE.
												SingletonMonoBehaviour<WorldSoundVolumeAutomaticController>.Instance.StartFade(false, true, true, type);
												break;
											}
										}
									}

									voiceChatInfo.audioEnergyCheckTimer = 0.5f;
									voiceChatInfo.audioEnergy = audioEnergy;
								}
								else
								{
									// With no energy, the level halves every frame and is forced
									// to zero once 0.5 seconds pass without sound. Example: 0.8
									// becomes 0.4, then 0.2, until the timer runs out.
									if (voiceChatInfo.audioEnergyCheckTimer > 0)
									{
										voiceChatInfo.audioEnergyCheckTimer -= Time.deltaTime;
										if (voiceChatInfo.audioEnergyCheckTimer <= 0)
										{
											voiceChatInfo.audioEnergy = 0;
										}
									}
									voiceChatInfo.audioEnergy *= 0.5f;
								}
							}
							else
							{
								// Players outside the channel are shown silent and with no
								// buffered audio.
								voiceChatInfo.isExistRecvBuffer = false;
								voiceChatInfo.audioEnergy = 0;
							}
						}
					}
				}
			});

			List<uint> appUserIntIds = new List<uint>();
			foreach (var vci in voiceChatInfos_.Values)
			{
				updateVoiceChatInfo(vci);
				// Collects the ids of entries already processed with a PrivateWorld base, so the
				// private pass below does not process them again. A second pass would apply
				// Time.deltaTime to their timers twice in one frame.
				if (vci.base_connectionType == MMVVServiceManager.ConnectionType.PrivateWorld)
				{
					appUserIntIds.Add(vci.appUserIntId);
				}
			}
			if (currentType == VoiceChatType.PrivateVoiceChat)
			{
				var tempVoiceChatInfos = SingletonMonoBehaviour<PrivateVoiceChatManager>.Instance.participationInfos;
				foreach (var p in tempVoiceChatInfos)
				{
					if (p.voiceChatInfo != null && !p.voiceChatInfo.isSelfPlayer && !appUserIntIds.Contains(p.voiceChatInfo.appUserIntId))
					{
						if (!p.voiceChatInfo.isSelfPlayer && p.voiceChatInfo.roomMember == null)
						{
							// A missing room member is fetched lazily from the participant's base
							// type before the update.
							p.voiceChatInfo.roomMember = SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetRoomMember(p.voiceChatInfo.base_connectionType, p.uuid);
						}
						updateVoiceChatInfo(p.voiceChatInfo);
					}
				}
			}
		}

		/// <summary>
		/// The isAddedWipeVoiceChatUser flag decides whether an add or a remove is needed, so
		/// repeated calls send each change only once.
		/// </summary>
		private void UpdateWipeVoiceChatUser(VoiceChatInfo voiceChatInfo)
		{
			if (voiceChatInfo.isExistChannelParticipant)
			{
				if (!voiceChatInfo.isAddedWipeVoiceChatUser)
				{
					SingletonMonoBehaviour<WipeVoiceChatUser>.Instance.AddUser(voiceChatInfo.userBaseInfoDisplayController.uuid);
				}
			}
			else
			{
				if (voiceChatInfo.isAddedWipeVoiceChatUser)
				{
					SingletonMonoBehaviour<WipeVoiceChatUser>.Instance.RemoveUser(voiceChatInfo.userBaseInfoDisplayController.uuid);
				}
			}
		}

		/// <summary>
		/// Removes only the dictionary entry. Private chat participants may still hold the same
		/// object.
		/// </summary>
		public void RemoveVoiceChatInfo(string character_uuid)
		{
			if (!String.IsNullOrEmpty(character_uuid) && voiceChatInfos_.ContainsKey(character_uuid))
			{
				voiceChatInfos_.Remove(character_uuid);
			}
		}

		public void SetAreaVoiceChatActive(bool active)
		{
			areaVoiceChatActive_ = active;
		}

		public void OnClickMicMute()
		{
			if (voiceChatSwitcherMic != null)
			{
				voiceChatSwitcherMic.OnClickButton();
			}
		}

		/// <summary>
		/// Does nothing while no type is selected; otherwise the current list decides which user
		/// the image belongs to.
		/// </summary>
		public void SetWebCamImage(uint appUserIntId, WebCamImage webCamImage)
		{
			if (currentType_ != VoiceChatType.None)
			{
				userLists[(int)currentType_].SetWebCamImage(appUserIntId, webCamImage);
			}
		}

		public void SetWebCamImage(string uuid, WebCamImage webCamImage)
		{
			if (!String.IsNullOrEmpty(uuid))
			{
				// Converts the uuid to the integer id via its hash code, matching
				// GetVoiceChatInfo(uint).
				SetWebCamImage((uint)uuid.GetHashCode(), webCamImage);
			}
		}

		/// <summary>
		/// Going through the property triggers the refresh of the list buttons and the list.
		/// </summary>
		public void OnClickWebCameraSizeNone()
		{
			if (webCameraSize != WebCameraSize.None)
			{
				webCameraSize = WebCameraSize.None;
			}
		}

		public void OnClickWebCameraSizeNormal()
		{
			if (webCameraSize != WebCameraSize.Normal)
			{
				webCameraSize = WebCameraSize.Normal;
			}
		}

		/// <summary>
		/// The visibility setting is saved in AppConfig, so it carries over to the next
		/// UpdateVisibleButton call on any type.
		/// </summary>
		public void OnClickVisibleMinus()
		{
			AppConfig.Instance.SetVisibleVoiceChatUserList(false);
			UpdateVisibleButton();
		}

		public void OnClickVisiblePlus()
		{
			AppConfig.Instance.SetVisibleVoiceChatUserList(true);
			UpdateVisibleButton();
		}

		/// <summary>
		/// Only None and Normal are distinct values, so every size change toggles between those
		/// two.
		/// </summary>
		public enum WebCameraSize
		{
			None,
			Normal,
			// The small (no picture) size under the names the lists use.
			Hiding = None, Minimum = None, Small = None, SMALL = None,
		}
	}
}
