/*
 * Shows details of a room or a world and, for rooms, runs the join flow. InitializeRoom or
 * InitializeWorld must run first to wire the buttons and fill the texts, thumbnail and creator
 * block; the world variant swaps the action buttons for a close button. Joining goes in stages.
 * GoWorld closes the popup, and ConfirmationJoin runs after the close animation. Its confirm
 * button calls CheckRoomPassword, which may ask for a password before OnAdmission joins, leaving
 * any current room first. OnDisable releases the thumbnail references taken for the room and the
 * creator.
 */
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network.Container;
using Delta.Network.Thumbnail;
using Delta.Network.UrlPool;
using Delta.Network.WebRequest;
using Delta.Avatar;
using Delta.Ui.Common;
using Delta.Ui.World;
using Delta.VtClient;
using Delta.SubScene;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu
{
	public class WorldDetail : PopupBase
	{
		/// <summary>
		/// Sets both the go button's label and colour in SetAddmissionButton and what GoWorld does;
		/// the room path styles the button from the current value.
		/// </summary>
		private enum AdmissionType
		{
			Admission,
			Full,
			Close,
			TicketBuy,
			TicketUnSold,
			TicketSoldOut,
			TicketHave,
			LotteryReception,
			LotteryDuring,
			LottryEnd
		}

		[SerializeField]
		private Text title;

		[SerializeField]
		private Text textDetail;

		[SerializeField]
		private Text roomName;

		[SerializeField]
		private Text roomJoinMember;

		[SerializeField]
		private Image thumbnailImage;

		[SerializeField]
		private GameObject[] buttonUI;

		[SerializeField]
		private GameObject closeButton;

		[SerializeField]
		private Text createrName;

		[SerializeField]
		private Text createrUUID;

		[SerializeField]
		private Image createrThumbnailImage;

		[SerializeField]
		private GameObject officialObj;

		[SerializeField]
		private GameObject userMuteObj;

		[SerializeField]
		private GameObject onlineObj;

		[SerializeField]
		private Text lotteryText;

		[SerializeField]
		private Text ticketNum;

		[SerializeField]
		private Text ticketPrice;

		[SerializeField]
		private Button goButton;

		[SerializeField]
		private GameObject passwordIcon;

		[SerializeField]
		private GameObject ticketIcon;

		[SerializeField]
		private UiColliderCallbacker decision;

		[SerializeField]
		private UiColliderCallbacker cancel;

		[SerializeField]
		private UiColliderCallbacker profile;

		private AdmissionType mAdmissionType;

		/// <summary>
		/// Key under which the room or world thumbnail was requested; OnDisable releases the same
		/// key.
		/// </summary>
		private string binaryCode = "";

		private RoomInfo roomInfo;

		private WorldInfo worldInfo;

		public void InitializeRoom(RoomInfo info, Image thumbnail = null)
		{
			// Returns before anything is wired when textDetail is unset.
			if (textDetail == null)
			{
				return;
			}
			if (info == null)
			{
				Debug.LogError("class:WorldDetail Initialize() _info Null");
			}
			decision.Callback = GoWorld;
			cancel.Callback = delegate
			{
				Close();
			};
			profile.Callback = CheckProfile;
			title.text = "ルーム詳細";
			roomInfo = info;
			binaryCode = info.binaryCode;
			// A supplied thumbnail's sprite is reused directly; otherwise the image is downloaded
			// by binaryCode into thumbnailImage.
			if ((bool)thumbnail)
			{
				thumbnailImage.sprite = thumbnail.sprite;
			}
			else
			{
				ThumbnailManager.Instance.StartRequest(ThumbnailManager.DownloadType.World, info.binaryCode, thumbnailImage, "world");
			}
			roomName.text = roomInfo.roomName;
			// Shown as joined/maximum, so 3 joined with a maximum of 10 gives "3/10".
			roomJoinMember.text = roomInfo.roomJoinNum + "/" + roomInfo.roomJoinMaxNum;
			textDetail.text = info.roomProfile;
			if (roomInfo.needPassword)
			{
				passwordIcon.SetActive(true);
			}
			else
			{
				passwordIcon.SetActive(false);
			}
			ticketIcon.SetActive(false);
			SetCreaterInfo(info.character.name, info.character.characterUuid);
			// Styles the go button from the current mAdmissionType; this method does not change
			// it.
			SetAddmissionButton(mAdmissionType);
		}

		public void InitializeWorld(WorldInfo info, Image thumbnail = null)
		{
			if (textDetail == null)
			{
				return;
			}
			if (info == null)
			{
				Debug.LogError("class:WorldDetail Initialize() _info Null");
			}
			decision.Callback = GoWorld;
			cancel.Callback = delegate
			{
				Close();
			};
			title.text = "ワールド詳細";
			passwordIcon.SetActive(false);
			ticketIcon.SetActive(false);
			worldInfo = info;
			binaryCode = info.binaryCode;
			if ((bool)thumbnail)
			{
				thumbnailImage.sprite = thumbnail.sprite;
			}
			else
			{
				ThumbnailManager.Instance.StartRequest(ThumbnailManager.DownloadType.World, info.binaryCode, thumbnailImage, "world");
			}
			roomName.text = worldInfo.binaryName;
			textDetail.text = info.binaryProfile;
			SetCreaterInfo(info.creater.name, info.creater.characterUuid);
			ButtonActive(false);
		}

		public void GoWorld()
		{
			// Nothing happens unless the IW_Bridge singleton exists.
			if ((bool)SingletonMonoBehaviour<IW_Bridge>.Instance)
			{
				// TicketBuy, LotteryReception and LotteryDuring match no case, so the button does
				// nothing for them.
				switch (mAdmissionType)
				{
				case AdmissionType.Admission:
				case AdmissionType.TicketHave:
					// Joining continues only after the close animation, when ConfirmationJoin
					// opens the confirmation popup.
					afterCloseAnimationCallback = ConfirmationJoin;
					Close();
					break;
				case AdmissionType.Full:
				case AdmissionType.Close:
				case AdmissionType.TicketUnSold:
				case AdmissionType.TicketSoldOut:
				case AdmissionType.LottryEnd:
					OnFull();
					break;
				}
			}
		}

		public void CheckProfile()
		{
			// The text of createrUUID also serves as the stored creator id, so it must still hold
			// the value SetCreaterInfo wrote.
			ProfilePopup profilePopup = (ProfilePopup)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/Profile_user", true, false);
			if ((bool)profilePopup)
			{
				profilePopup.Initialize(createrUUID.text, ProfilePopup.Mode.Normal);
			}
		}

		private void LeaveRoom(string leaveRoomName, RoomInfo joinRoomInfo, string roomPassword = null)
		{
			SubSceneManager.Instance.UnloadAll();
			JoinRoom(joinRoomInfo, roomPassword);
		}

		private void JoinRoom(RoomInfo joinRoomInfo, string roomPassword = null)
		{
			RoomManager.Join(joinRoomInfo, null, null, roomPassword);
		}

		private void OnDisable()
		{
			// Releases the thumbnail references under the same keys and images they were requested
			// with; the creator key is read back from the text of createrUUID.
			ThumbnailManager.Instance.RemoveReference(binaryCode, thumbnailImage);
			ThumbnailManager.Instance.RemoveReference(createrUUID.text, createrThumbnailImage);
		}

		public void ButtonActive(bool active)
		{
			GameObject[] array = buttonUI;
			foreach (GameObject gameObject in array)
			{
				// Unity's bool check skips unassigned or destroyed entries.
				if ((bool)gameObject)
				{
					gameObject.SetActive(active);
				}
			}
			if ((bool)closeButton)
			{
				// The close button is always set to the opposite state of the action buttons.
				closeButton.SetActive(!active);
			}
		}

		public void RealTimeRoomJoinNum()
		{
			// The current count comes from the user's joined room and the maximum from this
			// popup's roomInfo, so 4 and 10 give "4/10".
			roomJoinMember.text = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.JoinRoomInfo.roomJoinNum + "/" + roomInfo.roomJoinMaxNum;
		}

		/// <summary>
		/// online, userMute and official default to false, and both Initialize paths use the
		/// defaults, so those markers end up hidden.
		/// </summary>
		private void SetCreaterInfo(string name, string Uuid, bool online = false, bool userMute = false, bool official = false)
		{
			createrName.text = name;
			createrUUID.text = Uuid;
			if ((bool)createrThumbnailImage)
			{
				createrThumbnailImage.sprite = ThumbnailManager.Instance.GetLoadingImage("user");
				// The creator thumbnail request waits until the open animation finishes; until
				// then the loading image is shown.
				afterOpenAnimationCallback = delegate
				{
					ThumbnailManager.Instance.StartRequest(ThumbnailManager.DownloadType.User, Uuid, createrThumbnailImage, "user");
				};
			}
			if ((bool)onlineObj)
			{
				onlineObj.SetActive(online);
			}
			if ((bool)userMuteObj)
			{
				userMuteObj.SetActive(userMute);
			}
			if ((bool)officialObj)
			{
				officialObj.SetActive(official);
			}
		}

		private void CheckRoomPassword()
		{
			if (roomInfo.needPassword)
			{
				// The input accepts integers only, and OK passes the typed text to OnAdmission.
				PopupCommonInput popupPassword = (PopupCommonInput)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/Common_input");
				if ((bool)popupPassword)
				{
					popupPassword.Initialize(ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_worlddetail_1_1"), ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_worlddetail_1_2"), new PopupCommonInput.Param(ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_button_ok"), delegate
					{
						OnAdmission(popupPassword.GetInputString());
					}));
					popupPassword.SetInputContentType(InputField.ContentType.IntegerNumber);
					// When the room belongs to the logged-in character, its password is filled in
					// and the field locked, so the owner only has to confirm.
					if (roomInfo.character.characterId == SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterId)
					{
						popupPassword.SetInputString(roomInfo.roomPassword);
						popupPassword.SetInputInteractable(false);
					}
				}
			}
			else
			{
				OnAdmission();
			}
		}

		private void ConfirmationJoin()
		{
			Common2ButtonPopup common2ButtonPopup = (Common2ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button");
			// TicketHave shows its own confirmation texts; every other type, including Admission,
			// uses the default set. Both confirm into CheckRoomPassword.
			switch (mAdmissionType)
			{
			default:
				common2ButtonPopup.Initialize(ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_worlddetail_3_1"), ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_worlddetail_3_2"), new Common2ButtonPopup.Param(ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_worlddetail_3_3"), CheckRoomPassword, true));
				break;
			case AdmissionType.TicketHave:
				common2ButtonPopup.Initialize(ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_worlddetail_2_1"), ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_worlddetail_2_2"), new Common2ButtonPopup.Param(ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_worlddetail_2_3"), CheckRoomPassword, true));
				break;
			}
		}

		private void SetAddmissionButton(AdmissionType type)
		{
			// The default is the plain enter label on white. Ticket and lottery types change only
			// the label, while full, closed, unsold, sold-out and ended types keep the enter label
			// but grey the button.
			string text = "入る";
			Color color = Color.white;
			switch (type)
			{
			case AdmissionType.TicketBuy:
				text = "チケットを購入する";
				break;
			case AdmissionType.LotteryReception:
				text = "抽選に参加する";
				break;
			case AdmissionType.LotteryDuring:
				text = "抽選中";
				break;
			case AdmissionType.Full:
			case AdmissionType.Close:
			case AdmissionType.TicketUnSold:
			case AdmissionType.TicketSoldOut:
			case AdmissionType.LottryEnd:
				color = Color.gray;
				break;
			}
			// Takes the first Text under the button and the Image on the button itself.
			goButton.GetComponentInChildren<Text>().text = text;
			goButton.GetComponent<Image>().color = color;
		}

		private void OnAdmission(string password = null)
		{
			if ((bool)SingletonMonoBehaviour<IW_Bridge>.Instance)
			{
				// Gravity updates are turned off before the join request is made.
				SingletonMonoBehaviour<MoveManager>.Instance.SetGravityUpdate(false);
				// With no joined room name recorded, the join goes straight through. Otherwise it
				// goes through LeaveRoom, which unloads all sub-scenes first.
				if (SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.JoinRoomInfo.roomName == null)
				{
					JoinRoom(roomInfo, password);
				}
				else
				{
					LeaveRoom(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.JoinRoomInfo.roomName, roomInfo, password);
				}
			}
		}

		private void OnFull()
		{
		}

		private void TicketApiErrorHandring(int error, ErrorContainer container)
		{
			// This one error code clears all pending web requests instead of using the default
			// failure handling.
			if (error == -22105)
			{
				SingletonMonoBehaviour<WebRequestManager>.Instance.ClearRequests();
			}
			else
			{
				WebRequestManager.DefaultFailureHandling(error, container);
			}
		}
	}
}
