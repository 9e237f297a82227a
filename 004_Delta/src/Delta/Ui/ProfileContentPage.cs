/*
 * Shows one profile, either the signed-in user's or another user's, and switches its controls
 * between those two modes. Init wires the buttons to popups and the community view, subscribes
 * UpdateUI to the data manager's profile-update event and caches the comment area's bottom offset;
 * OnDestroy removes that subscription. On each entry UpdateDisplay lays out the controls for the
 * current mode and UpdateUI fills the texts from MyData or OtherData, chosen by the menu's current
 * display type. BackFunction records which user is requested and sets that mode before the page is
 * shown again.
 */
namespace Delta.Ui
{
	using System.Collections;

	using UnityEngine;
	using UnityEngine.UI;

	using Delta.Ui.Common;
	using Delta.Ui.GameMenu;

	using Delta.Server.jp.co.brilafen.brilafen_api.model.response;

	using Delta.Core.Language;
	using Delta.Core.Utility;
	using Delta.Avatar;

	public class ProfileContentPage : PageBase
	{
		[SerializeField] private UiColliderCallbacker nameChangeBtn;
		[SerializeField] private UiColliderCallbacker profileOptionBtn;
		[SerializeField] private UiColliderCallbacker friendPageBtn;
		[SerializeField] private UiColliderCallbacker circlePageBtn;
		[SerializeField] private UiColliderCallbacker profileChangeBtn;
		[SerializeField] private UiColliderCallbacker funcBtn;
		[SerializeField] private Text UserNameText;
		[SerializeField] private Text UserIDText;
		[SerializeField] private GameObject PostBadge;
		[SerializeField] private Text FriendCountText;
		[SerializeField] private Text CircleNameText;
		[SerializeField] private Text CircleTitleText;
		[SerializeField] private Text NoCircleText;
		[SerializeField] private Text ProfileText;
		[SerializeField] private RectTransform commentRect;
		[SerializeField] private GameObject funcGroup;

		private float defaultRectBottom;

		protected override IEnumerator Init()
		{
			profileOptionBtn.Callback = () => {
				var ok = (Delta.Ui.Common.PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok");
				ok.Initialize(ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_profilecontentpage_1_1"),
					ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_profilecontentpage_1_2"), null, null, true);
			};
			friendPageBtn.SetText = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_profile_button_friend_number");
			// The friend and circle buttons open the same Community view, each passing a log entry
			// made of this page's key and group.
			friendPageBtn.Callback = () => {
				MenuInstance.Instance.OpenMyInfo(MyInfoGroup.MyInfoType.Community, new PageGroup.Log(keyName, BelongGroup));
			};
			circlePageBtn.Callback = () => {
				MenuInstance.Instance.OpenMyInfo(MyInfoGroup.MyInfoType.Community, new PageGroup.Log(keyName, BelongGroup));
			};
			nameChangeBtn.Callback = () => {
				var pop = (PopupProfileNameEdit)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/ProfileNameEditPopup");
				pop.Initialize(ProfilePageDataManager.Instance.MyData.Character.name);
			};
			profileChangeBtn.Callback = () => {
				var pop = (PopupProfileCommentEdit)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/ProfileCommentEditPopup");
				// The editor receives the name, the comment text as currently shown (which is the
				// localized default when the profile is empty) and the stored comment field.
				pop.Initialize(ProfilePageDataManager.Instance.MyData.Character.name, ProfileText.text, ProfilePageDataManager.Instance.MyData.Character.comment);
			};
			funcBtn.Callback = () => {
				var pop = (PopupOtherProfileFunc)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/OtherProfileFuncPopup");
				// Uses OtherData's character, the user being viewed rather than the signed-in one.
				pop.Initialize(ProfilePageDataManager.Instance.OtherData.Character);
			};

			ProfilePageDataManager.Instance.OnProfileUpdate += UpdateUI;

			CircleTitleText.text = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_profile_button_circle_name");
			NoCircleText.text = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_profile_button_no_circle");

			// Captured here, before UpdateDisplay ever runs, because Self mode overwrites the
			// bottom offset with 0 and Other mode needs this original value back.
			defaultRectBottom = commentRect.offsetMin.y;

			yield return null;
		}

		public void UpdateUI()
		{
			// Self reads MyData and any other display type reads OtherData. With a null Character
			// nothing is changed, so the texts keep the values from the last call that had data.
			var data = MenuInstance.Instance.MyInfo.Display == MenuMyInfomationPage.DisplayType.Self ? ProfilePageDataManager.Instance.MyData : ProfilePageDataManager.Instance.OtherData;
			if (data.Character == null) { return; }
			UserNameText.text = data.Character.name;
			UserIDText.text = data.Character.characterUuid;
			PostBadge.SetActive(data.PostExist);

			FriendCountText.text = data.FriendCount.ToString();
			// An empty profile string shows the localized default comment instead of a blank area.
			ProfileText.text = data.Character.profile.Length == 0 ? ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_profile_text_default_comment") : data.Character.profile;
		}

		protected override IEnumerator EnterAction()
		{
			UpdateDisplay();
			UpdateUI();
			yield return null;
		}

		protected override void BackFunction(params object[] param)
		{
			// param[0] must be a character UUID string. Comparing it with the login character's
			// UUID decides Self versus Other, so reaching one's own profile this way still shows
			// the editing controls.
			string uuid = (string)param[0];
			ProfilePageDataManager.Instance.RequestUUID = uuid;
			MenuInstance.Instance.MyInfo.SetDisplayType(uuid == UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid ? MenuMyInfomationPage.DisplayType.Self : MenuMyInfomationPage.DisplayType.Other);
		}

		void OnDestroy()
		{
			ProfilePageDataManager.Instance.OnProfileUpdate -= UpdateUI;
		}

		private void UpdateDisplay()
		{
			var display = MenuInstance.Instance.MyInfo.Display;
			// Self pulls the comment area's bottom edge to offset 0, while Other restores the
			// offset captured in Init. The x offset is kept unchanged.
			var offset = new Vector2(commentRect.offsetMin.x, display == MenuMyInfomationPage.DisplayType.Self ? 0 : defaultRectBottom);
			commentRect.offsetMin = offset;
			// funcGroup appears only for other users, and the name and comment edit buttons appear
			// only for oneself.
			funcGroup.SetActive(display == MenuMyInfomationPage.DisplayType.Other);
			nameChangeBtn.gameObject.SetActive(display == MenuMyInfomationPage.DisplayType.Self);
			profileChangeBtn.gameObject.SetActive(display == MenuMyInfomationPage.DisplayType.Self);
		}
	}
}
