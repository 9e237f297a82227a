/*
 * Hosts the profile screen's tab buttons and a bottom group of sub-pages, and shows request-count
 * badges for the signed-in user. Init binds each button to open a sub-page by its PageType name
 * and subscribes to the profile-update and display-change events, which OnDestroy removes. On
 * entry the page asks the data manager for data, always for the signed-in user but for another
 * user only when the cached profile is missing or belongs to someone else. It then opens the
 * sub-page held in Current. BackFunction records the requested UUID and the Self or Other mode
 * before re-entry.
 */
namespace Delta.Ui
{
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.UI;

	using Delta.Core.Language;

	using Delta.Ui.GameMenu;
	using Delta.Ui.Common;
	using Delta.Avatar;

	using Delta.Server.jp.co.brilafen.brilafen_api.model.response;

	public class ProfilePage : PageBase
	{
		public enum MyInfoType
		{
			Profile,
			Community,
			MyItem,
			Gacha,
			Shop
		}

		[SerializeField] private UiColliderCallbacker profileBtn;
		[SerializeField] private UiColliderCallbacker friendRequestBtn;
		[SerializeField] private UiColliderCallbacker circleRequestBtn;
		[SerializeField] private UiColliderCallbacker partyLogBtn;
		[SerializeField] private GameObject friendRequestBadge;
		[SerializeField] private Text friendRequestText;
		[SerializeField] private GameObject circleRequestBadge;
		[SerializeField] private Text circleRequestText;

		[SerializeField] private ProfileBottomGroup bottom;

		public ProfileBottomGroup.PageType Current { get; set; }

		protected override IEnumerator Init()
		{
			profileBtn.SetText = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_profile_title_profile");
			// Sub-pages are opened by the enum name as a string, e.g. PageType.Friend becomes
			// "Friend".
			profileBtn.Callback = () => { bottom.Open(ProfileBottomGroup.PageType.Profile.ToString()); };
			friendRequestBtn.SetText = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_profile_title_friend_request");
			friendRequestBtn.Callback = () => { bottom.Open(ProfileBottomGroup.PageType.Friend.ToString()); };
			circleRequestBtn.SetText = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_profile_title_circle_request");
			circleRequestBtn.Callback = () => { bottom.Open(ProfileBottomGroup.PageType.Circle.ToString()); };
			partyLogBtn.SetText = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_profile_title_party_log");
			partyLogBtn.Callback = () => { bottom.Open(ProfileBottomGroup.PageType.PartyLog.ToString()); };

			bottom.Initialize();

			ProfilePageDataManager.Instance.OnProfileUpdate += UpdateUI;
			// UpdateDisplay runs only when the display type changes, not on entry.
			MenuInstance.Instance.MyInfo.OnDisplayChanged += UpdateDisplay;
			yield return null;
		}

		private void UpdateUI()
		{
			friendRequestBadge.SetActive(ProfilePageDataManager.Instance.MyData.FriendRequestCount != 0);
			// A count of 0 hides the badge. Counts above 99 are capped in the text: 150 shows
			// "99+", while 99 shows "99".
			friendRequestText.text = ProfilePageDataManager.Instance.MyData.FriendRequestCount > 99 ? "99+" : ProfilePageDataManager.Instance.MyData.FriendRequestCount.ToString();
			circleRequestBadge.SetActive(ProfilePageDataManager.Instance.MyData.CircleRequestCount != 0);
			circleRequestText.text = ProfilePageDataManager.Instance.MyData.CircleRequestCount > 99 ? "99+" : ProfilePageDataManager.Instance.MyData.CircleRequestCount.ToString();
		}
		private void UpdateDisplay(MenuMyInfomationPage.DisplayType display)
		{
			// Friend requests, circle requests and the party log are shown only on one's own
			// profile.
			var flg = display == MenuMyInfomationPage.DisplayType.Self;
			friendRequestBtn.gameObject.SetActive(flg);
			circleRequestBtn.gameObject.SetActive(flg);
			partyLogBtn.gameObject.SetActive(flg);
		}

		protected override IEnumerator EnterAction()
		{
			if (MenuInstance.Instance.MyInfo.Display == MenuMyInfomationPage.DisplayType.Self)
			{
				// In Self mode the detail is requested on every entry, with no cache check.
				ProfilePageDataManager.Instance.UpdateProfileDetail();
			}
			else if(ProfilePageDataManager.Instance.OtherData.Character == null ||
				ProfilePageDataManager.Instance.OtherData.Character.characterUuid != ProfilePageDataManager.Instance.RequestUUID)
			{
				// キャッシュを使用しない場合
				ProfilePageDataManager.Instance.RequestProfile(ProfilePageDataManager.Instance.RequestUUID);
			}

			// Current is public and not set in this class, so whichever PageType was last stored
			// in it is opened on every entry.
			bottom.Open(Current.ToString());
			yield return null;
		}

		protected override void BackFunction(params object[] param)
		{
			// param[0] is the UUID; a match with the login character's UUID selects Self, and any
			// other value selects Other.
			string uuid = (string)param[0];
			ProfilePageDataManager.Instance.RequestUUID = uuid;
			MenuInstance.Instance.MyInfo.SetDisplayType(uuid == UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid ? MenuMyInfomationPage.DisplayType.Self : MenuMyInfomationPage.DisplayType.Other);
		}

		void OnDestroy()
		{
			// Removing both handlers stops the managers from calling into this page after it is
			// destroyed.
			ProfilePageDataManager.Instance.OnProfileUpdate -= UpdateUI;
			MenuInstance.Instance.MyInfo.OnDisplayChanged -= UpdateDisplay;
		}
	}
}
