/*
 * Fills a small profile node for one user, choosing between two display controllers and two
 * buttons: index 0 when the user is the logged-in character, index 1 otherwise. SetInfo refreshes
 * the localized labels and records whether the user is in the room. It tints the chosen button
 * white or gray to match, sets the private chat object inactive and activates only the chosen
 * button.
 */
using UnityEngine;
using Delta.Ui.Common;
using Delta.Core.Language;
using UnityEngine.UI;
using Delta.Core.Utility;
using Delta.Avatar;

namespace Delta.Ui.GameMenu
{
	public class NodeProfileSmall : NodeBase
	{
		public class ProfileInfo
		{
			public string name = "";
			public string uuId = "";
			public RoomInfoManager.AuthorityType authority = RoomInfoManager.AuthorityType.None;
			public bool isOfficial = false;
			public bool isOnline = false;
			public bool isVisibleVoiceChatMode = false;
		}

		[SerializeField]
		public UserBaseInfoDisplayController[] userBaseInfoDisplayControllers;

		private UserBaseInfoDisplayController currentUserBaseInfoDisplayController_;

		/// <summary>
		/// Returns the controller chosen by the last SetInfo call; it is null before the first
		/// call.
		/// </summary>
		public UserBaseInfoDisplayController userBaseInfoDisplayController
		{
			get { return currentUserBaseInfoDisplayController_; }
		}

		[SerializeField]
		public GameObject privateChat;

		[SerializeField]
		public GameObject[] buttons;

		private GameObject currentButton_;

		[SerializeField, EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_NODEPROFILESMALL))]
		private Text[] localizeTexts = null;

		public void SetInfo(ProfileInfo info)
		{
			Delta.Core.Utility.Singleton<Delta.Core.Language.LocalizeTextManager>.Instance.SetUITexts(transform, localizeTexts, System.Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_NODEPROFILESMALL)));

			// A null anywhere along the login chain gives an empty string instead of throwing.
			string charaUuid = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
			if (info.uuId == charaUuid)
			{
				// Both arrays need at least two entries, and the same index selects the matching
				// controller and button.
				currentUserBaseInfoDisplayController_ = userBaseInfoDisplayControllers[0];
				currentButton_ = buttons[0];
			}
			else
			{
				currentUserBaseInfoDisplayController_ = userBaseInfoDisplayControllers[1];
				currentButton_ = buttons[1];
			}

			// ユーザがルーム内に存在しているかを判定
			info.isOnline = SingletonMonoBehaviour<RoomInfoManager>.Instance.IsExistJoinUser(info.uuId);

			userBaseInfoDisplayController.Setup(info.name, info.uuId);
			// UserIdListInfo を受け取るまで false でいい
			userBaseInfoDisplayController.isOnline = info.isOnline;

			if (info.isOnline)
			{
				currentButton_.GetComponent<Image>().color = Color.white;
			}
			else
			{
				currentButton_.GetComponent<Image>().color = Color.gray;
			}

			if (privateChat != null)
			{
				// いない場合は出さない
				bool visibleChat = false;
				privateChat.SetActive(visibleChat);
			}

			// Hides every button except the chosen one, including any past the first two.
			foreach (var item in buttons)
			{
				item.SetActive(item == currentButton_);
			}
		}
	}
}
