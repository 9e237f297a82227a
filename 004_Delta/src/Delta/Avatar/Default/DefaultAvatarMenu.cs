/*
 * Runs the default-avatar editing screen. Initialize wires the preview avatar control, camera
 * control, localized texts and clickable callbacks. Open builds the preview avatar in a coroutine
 * and selects the gender tab. Large tab handlers record the pressed button in
 * prevPressLargeButton, release the generated small menu through uiGenerator, aim the camera at a
 * body region and rebuild item, color or preset lists whose selection callbacks start
 * avatarSetting coroutines that swap parts or colors. Reset, close, save and save-and-apply each
 * pass through a two-button confirmation popup. The tab, gender, reset and middle-menu handlers
 * ignore input until IsCanPress sees an avatar wrapper.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using Delta.Core.Language;
using Delta.Ui.Common;
using Delta.Ui.Common.Loading;
using Delta.Core.Utility;
using Delta.Ui.GameMenu;

namespace Delta.Avatar.Default
{
	/// <summary>
	/// デフォルトアバター編集のメインメニュー
	/// </summary>
	public class DefaultAvatarMenu : MenuSingleton<DefaultAvatarMenu>
	{
		//MenuのLocalizedTextとしてLabel登録するList
		private const string LOCALIZED_OK_LABEL = "text_system_common_button_ok";
		/// <summary>
		/// The OK and cancel keys are resolved with GetSystemText in the popups, while the confirm
		/// titles and prompts below are resolved with GetUIText.
		/// </summary>
		private const string LOCALIZED_CANCEL_LABEL = "text_system_common_button_cancel";
		/// <summary>
		/// Used by Open to raise the error popup when Initialize has flagged a fatal error.
		/// </summary>
		private const string LOCALIZED_MASTERDATA_MISMATCH_LABEL = "text_system_error_avatar_masterdata_mismatch";
		private const string LOCALIZED_COORDINATE_NO_HAVE_LABEL = "text_system_error_avatar_coordinate_no-have";
		private const string LOCALIZED_BODY_LABEL = "text_ui_avatar_name_body";
		private const string LOCALIZED_SKIN_COLOR_LABEL = "text_ui_avatar_name_skin_color";
		private const string LOCALIZED_HEAD_SIZE_LABEL = "text_ui_avatar_name_head_size";
		private const string LOCALIZED_AROUND_CHEST_LABEL = "text_ui_avatar_name_around_chest";
		private const string LOCALIZED_BUST_LABEL = "text_ui_avatar_name_bust";
		private const string LOCALIZED_WAIST_LABEL = "text_ui_avatar_name_waist";
		private const string LOCALIZED_ARM_LENGTH_LABEL = "text_ui_avatar_name_arm_length";
		private const string LOCALIZED_ARM_THICKNESS_LABEL = "text_ui_avatar_name_arm_thickness";
		private const string LOCALIZED_TORSO_LENGTH_LABEL = "text_ui_avatar_name_torso_length";
		private const string LOCALIZED_SHOULDER_WIDTH_LABEL = "text_ui_avatar_name_shoulder_width";
		private const string LOCALIZED_HIP_SIZE_LABEL = "text_ui_avatar_name_hip_size";
		private const string LOCALIZED_PELVIS_WIDTH_LABEL = "text_ui_avatar_name_pelvis_width";
		private const string LOCALIZED_LEG_LENGTH_LABEL = "text_ui_avatar_name_leg_length";
		private const string LOCALIZED_LEG_THICKNESS_LABEL = "text_ui_avatar_name_leg_thickness";
		private const string LOCALIZED_FACE_AND_HAIR_LABEL = "text_ui_avatar_name_face_and_hair";
		private const string LOCALIZED_HAIRSTYLE_LABEL = "text_ui_avatar_name_hairstyle";
		private const string LOCALIZED_HAIR_COLOR_LABEL = "text_ui_avatar_name_hair_color";
		private const string LOCALIZED_LOWER_JAW_BREADTH_LABEL = "text_ui_avatar_name_lower_jaw_breadth";
		private const string LOCALIZED_CHIN_BREADTH_LABEL = "text_ui_avatar_name_chin_breadth";
		private const string LOCALIZED_CHIN_POSITION_LABEL = "text_ui_avatar_name_chin_position";
		private const string LOCALIZED_CHEEK_BULGE_LABEL = "text_ui_avatar_name_cheek_bulge";
		private const string LOCALIZED_LOWER_JAW_PROTRUSION_LABEL = "text_ui_avatar_name_lower_jaw_protrusion";
		private const string LOCALIZED_LOWER_JAW_CRACK_CONDITION_LABEL = "text_ui_avatar_name_lower_jaw_crack_condition";
		private const string LOCALIZED_EYEBROW_HEIGHT_LABEL = "text_ui_avatar_name_eyebrow_height";
		private const string LOCALIZED_EYEBROW_LENGTH_LABEL = "text_ui_avatar_name_eyebrow_length";
		private const string LOCALIZED_EYEBROW_THICKNESS_LABEL = "text_ui_avatar_name_eyebrow_thickness";
		private const string LOCALIZED_EYEBROW_SPACING_LABEL = "text_ui_avatar_name_eyebrow_spacing";
		private const string LOCALIZED_EYEBROW_ANGLE_LABEL = "text_ui_avatar_name_eyebrow_angle";
		private const string LOCALIZED_EYE_POSITION_LABEL = "text_ui_avatar_name_eye_position";
		private const string LOCALIZED_EYE_SIZE_LABEL = "text_ui_avatar_name_eye_size";
		private const string LOCALIZED_EYE_SPACING_LABEL = "text_ui_avatar_name_eye_spacing";
		private const string LOCALIZED_EYE_LENGTH_LABEL = "text_ui_avatar_name_eye_length";
		private const string LOCALIZED_EYE_WIDTH_LABEL = "text_ui_avatar_name_eye_width";
		private const string LOCALIZED_EYE_INNER_CORNER_LABEL = "text_ui_avatar_name_eye_inner_corner";
		private const string LOCALIZED_EYELID_HEIGHT_LABEL = "text_ui_avatar_name_eyelid_height";
		private const string LOCALIZED_EYELASH_THICKNESS_LABEL = "text_ui_avatar_name_eyelash_thickness";
		private const string LOCALIZED_EYE_OUT_CORNER_LABEL = "text_ui_avatar_name_eye_out_corner";
		private const string LOCALIZED_PUPIL_SIZE_LABEL = "text_ui_avatar_name_pupil_size";
		private const string LOCALIZED_NOSE_POSITION_LABEL = "text_ui_avatar_name_nose_position";
		private const string LOCALIZED_NOSE_HEIGHT_LABEL = "text_ui_avatar_name_nose_height";
		private const string LOCALIZED_NOSE_WIDTH_LABEL = "text_ui_avatar_name_nose_width";
		private const string LOCALIZED_NOSE_LENGTH_LABEL = "text_ui_avatar_name_nose_length";
		private const string LOCALIZED_NOSE_ANGLE_LABEL = "text_ui_avatar_name_nose_angle";
		private const string LOCALIZED_NOSE_SIZE_LABEL = "text_ui_avatar_name_nose_size";
		private const string LOCALIZED_MOUTH_POSITION_LABEL = "text_ui_avatar_name_mouth_position";
		private const string LOCALIZED_MOUTH_PROTRUSION_LABEL = "text_ui_avatar_name_mouth_protrusion";
		private const string LOCALIZED_LIP_LENGTH_LABEL = "text_ui_avatar_name_lip_length";
		private const string LOCALIZED_LIP_THICKNESS_LABEL = "text_ui_avatar_name_lip_thickness";
		private const string LOCALIZED_MOUTH_CORNER_LABEL = "text_ui_avatar_name_mouth_corner";
		private const string LOCALIZED_CHEEK_LABEL = "text_ui_avatar_name_cheek";
		private const string LOCALIZED_CHEEK_COLOR_LABEL = "text_ui_avatar_name_cheek_color";
		private const string LOCALIZED_FACE_PAINT_LABEL = "text_ui_avatar_name_face_paint";
		private const string LOCALIZED_EYE_SHADOW_LABEL = "text_ui_avatar_name_eye_shadow";
		private const string LOCALIZED_EYE_SHADOW_COLOR_LABEL = "text_ui_avatar_name_eye_shadow_color";
		private const string LOCALIZED_LIP_LABEL = "text_ui_avatar_name_lip";
		private const string LOCALIZED_LIP_COLOR_LABEL = "text_ui_avatar_name_lip_color";
		private const string LOCALIZED_EYELASH_COLOR_LABEL = "text_ui_avatar_name_eyelash_color";
		private const string LOCALIZED_EYEBROW_COLOR_LABEL = "text_ui_avatar_name_eyebrow_color";
		private const string LOCALIZED_PUPIL_LABEL = "text_ui_avatar_name_pupil";
		private const string LOCALIZED_PUPIL_COLOR_LABEL = "text_ui_avatar_name_pupil_color";
		private const string LOCALIZED_GENDER_CHANGE_LABEL = "text_ui_avatar_name_gender_change";
		private const string LOCALIZED_AVATAR_SAVE_LABEL = "text_ui_avatar_name_avatar_save";
		private const string LOCALIZED_AVATAR_RETURN_LABEL = "text_ui_avatar_name_avatar_return";
		private const string LOCALIZED_AVATAR_RESET_LABEL = "text_ui_avatar_name_avatar_reset";
		private const string LOCALIZED_CONFIRM_LABEL = "text_ui_avatar_name_confirm";


		/// <summary>
		/// Assigned in Initialize only after avatarSetting.Initialize succeeds. Every confirmation
		/// popup handler reads it, so those handlers depend on a successful Initialize.
		/// </summary>
		private Localizer localizer_;
		/// <summary>
		/// Each array slot lines up with a name of the enum, and Initialize passes the enum names
		/// alongside this array to SetUITexts.
		/// </summary>
		[SerializeField, Delta.Core.Utility.EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_DEFAULTAVATARMENUUI))]
		private Text[] localizeTexts;

		/// <summary>動的UI生成管理クラス</summary>
		public DefaultAvatarUiGenerator uiGenerator;

		/// <summary>
		/// アバター自体の設定
		/// </summary>
		public DefaultPreviewAvatarControl avatarSetting;

		/// <summary>
		/// カメラ設定
		/// </summary>
		public DefaultAvatarCustomizeUICameraControl cameraSetting;

		/// <summary>
		/// プリセット設定
		/// </summary>
		[SerializeField] public DefaultAvatarPresetEditor presetMenu;

		/// <summary>
		/// Parent for the item selection lists built by CreateUiSelectItem.
		/// </summary>
		[SerializeField] private Transform smallMenuParent;
		/// <summary>
		/// Parent for the slider and horizontal-select widgets built by CreateUiSlider and
		/// CreateUiHorizontalSelect.
		/// </summary>
		[SerializeField] private Transform smallMenuParentSV;
		/// <summary>
		/// Parent for the color palettes built by CreateUiSelectColor.
		/// </summary>
		[SerializeField] private Transform colorMenuParentSV;
		/// <summary>
		/// ChangeToHighlight puts this sprite on the newly pressed button and normalSprite back on
		/// the previous one.
		/// </summary>
		[SerializeField] private Sprite highlightSprite;
		[SerializeField] private Sprite normalSprite;
		// 以前押された大メニューのボタン
		private GameObject prevPressLargeButton;
		// 以前押された中メニューのボタン
		[SerializeField] private GameObject prevPressMiddleButton;

		/// <summary>
		/// Root of the editor UI. Open shows it and Close hides it, with a null-conditional so a
		/// missing reference is skipped.
		/// </summary>
		[SerializeField] private GameObject menuObjects;
		[SerializeField] private GameObject smallMenuBgImage;
		[SerializeField] private RawImage previewRenderTexture;
		/// <summary>
		/// Registered with LoadManager in SetUpLoadingUi and toggled by SetLoadingState; each use
		/// is skipped when it is null.
		/// </summary>
		[SerializeField] private AvatarNowloading avatarNowloadingUi;
		/// <summary>
		/// HideOtherMiddleMenu shows exactly the one entry passed to it, and AllHideOtherMiddleMenu
		/// hides all of them.
		/// </summary>
		[SerializeField] List<GameObject> middleMenu = new List<GameObject>();
		/// <summary>
		/// Large category buttons in scroll order. The scroll and reset handlers find the current
		/// tab here by looking up prevPressLargeButton, then invoke a neighbour's unityEvent.
		/// </summary>
		[SerializeField] List<GameObject> categoryPressBtnList = new List<GameObject>();
		[SerializeField] public Text presetName;

		/// <summary>
		/// The gender buttons and their paired Highlight/Equip objects are toggled by
		/// ChangeMiddleBtnHighlightGender, which keeps exactly one of each pair active.
		/// </summary>
		[SerializeField] private GameObject genderMale;
		[SerializeField] private GameObject genderFemale;
		[SerializeField] private GameObject genderListFrame;
		/// <summary>
		/// The gender tab button that SetUpAvatarCoroutine presses and force-highlights after the
		/// avatar is created.
		/// </summary>
		[SerializeField] private GameObject gendertabobj;
		[SerializeField] private GameObject HighlightobjMale;
		[SerializeField] private GameObject HighlightobjFemale;
		[SerializeField] private GameObject EquipobjMale;
		[SerializeField] private GameObject EquipobjFemale;

		/// <summary>
		/// Open shows the back button and hides the first-startup message; OpenAtFirstStart then
		/// swaps both.
		/// </summary>
		[SerializeField] private GameObject backButtonObject;
		[SerializeField] private GameObject messageAtFirstStartupObject;

		/// <summary>
		/// Initialize assigns each callbacker's Callback to the matching OnClicked handler below.
		/// </summary>
		[SerializeField] UiColliderCallbacker callBackerCameraReset;
		[SerializeField] UiColliderCallbacker callBackerAvatarRotateRight;
		[SerializeField] UiColliderCallbacker callBackerAvatarRotateLeft;
		[SerializeField] UiColliderCallbacker callBackerScrollRight;
		[SerializeField] UiColliderCallbacker callBackerScrollLeft;
		/// <summary>
		/// The camera reset button shows minusSprite while zoomed to a part and plusSprite after
		/// switching to the whole body.
		/// </summary>
		[SerializeField] Sprite minusSprite;
		[SerializeField] Sprite plusSprite;

		/// <summary>
		/// Scrolled horizontally by OnClickedScrollRight/Left, using the position captured in
		/// Initialize as both the step size and a bound.
		/// </summary>
		[SerializeField] private RectTransform categoryContentRectTransform;

		/// <summary>
		/// The two factors are reciprocals (100 and 0.01), so a value multiplied by one and then by
		/// the other comes back unchanged, for example 0.35 × 100 = 35 and 35 × 0.01 = 0.35.
		/// </summary>
		private const int SAVE_CONVERT_PERCENT = 100;
		public static int saveConvertPercentage
		{
			get { return SAVE_CONVERT_PERCENT; }
		}
		/// <summary>
		/// 1 / 100f forces float division; written as 1 / 100 it would be integer division and give
		/// 0.
		/// </summary>
		private const float LOAD_CONVERT_PERCENT = 1 / 100f;
		public static float loadConvertPercentage
		{
			get { return LOAD_CONVERT_PERCENT; }
		}

		/// <summary>
		/// Set when avatarSetting.Initialize fails. Open checks it before anything else and shows
		/// the master-data mismatch error instead of opening.
		/// </summary>
		private bool isFatalError = false;
		/// <summary>
		/// Cleared when save-and-apply is pressed. It becomes true only after the save callback has
		/// closed the progress popup, just before Close.
		/// </summary>
		public bool IsUpdateCompleteAvatar { get; set; }
		/// <summary>
		/// Pointer position from the previous drag event, so each OnDrag rotates by the movement
		/// since the last event.
		/// </summary>
		private Vector2 mouseLastPos;
		/// <summary>
		/// Set by PartsTab_Press so OnClickedCameraReset can return to the matching close-up
		/// camera.
		/// </summary>
		private DefaultAvatarUiSelectItem.Type curType;
		/// <summary>
		/// False while the camera is on the part close-up, true after the reset button switched it
		/// to the whole body.
		/// </summary>
		private bool isCameraReset;
		/// <summary>
		/// Added to or subtracted from the Y component of the vector passed to Transform.Rotate by
		/// the rotate buttons.
		/// </summary>
		private const int ANGLE_VALUE = 30;
		/// <summary>
		/// Content position captured once in Initialize, before any scrolling.
		/// </summary>
		private Vector3 defaultCategoryContentPos;

		/// <summary>
		/// Must succeed in avatarSetting.Initialize before any other wiring. On failure it returns
		/// early, leaving localizer_ and the callbacks unset, and only the fatal flag records why.
		/// </summary>
		public override void Initialize(string option = null)
		{
			if (!avatarSetting.Initialize()) {
				isFatalError = true;
				return;
			}

			// Cached here so the popup handlers can look up confirmation texts later.
			localizer_ = ApplicationLanguage.Instance.Localiz;
			// Fills localizeTexts by matching each slot to the enum's names under this transform.
			LocalizeTextManager.Instance.SetUITexts(transform, localizeTexts, System.Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_DEFAULTAVATARMENUUI)));

			// Gives the camera control the same preview avatar this menu edits, so camera presets
			// follow that avatar.
			cameraSetting.previewAvatarControl = avatarSetting;

			// Starts with an empty preset name until a preset is chosen.
			Instance.presetName.text = "";

			callBackerCameraReset.Callback = OnClickedCameraReset;
			callBackerAvatarRotateRight.Callback = OnClickedRotateRight;
			callBackerAvatarRotateLeft.Callback = OnClickedRotateLeft;
			callBackerScrollRight.Callback = OnClickedScrollRight;
			callBackerScrollLeft.Callback = OnClickedScrollLeft;

			// Taken before any scroll so the scroll handlers measure from the untouched layout.
			defaultCategoryContentPos = categoryContentRectTransform.position;

			SetUpLoadingUi();
		}

		/// <summary>
		/// ローディングUIのセットアップ
		/// </summary>
		private void SetUpLoadingUi()
		{
			// Only registers a non-null loading UI, so a missing reference leaves LoadManager's
			// current value unchanged.
			if (avatarNowloadingUi != null) LoadManager.AvatarLoading = avatarNowloadingUi;
		}

		/// <summary>
		/// ローディングUIを管理
		/// </summary>
		/// <param name="isStart">ローディング開始フラグ</param>
		public void SetLoadingState(bool isStart)
		{
			// Both branches call SetAvatarLoading, but an inactive object is activated first so
			// the call reaches an active component.
			if (avatarNowloadingUi != null)
			{
				if (avatarNowloadingUi.gameObject.activeSelf)
				{
					avatarNowloadingUi.SetAvatarLoading(isStart);
				}
				else
				{
					avatarNowloadingUi.gameObject.SetActive(true);
					avatarNowloadingUi.SetAvatarLoading(isStart);
				}
				// When loading stops the object ends inactive, whichever branch ran.
				if (!isStart) avatarNowloadingUi.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// アバターをセットアップするコルーチン
		/// </summary>
		private IEnumerator SetUpAvatarCoroutine()
		{
			// Loading UI stays up until the avatar is built and the gender tab is selected.
			SetLoadingState(true);
			// Waits for avatar creation to finish. With avatarSetting null this yields null and
			// continues on the next frame.
			yield return avatarSetting?.CreateAvatar();
			// Goes through IsCanPress and IsPressSameButton. If the gender tab is already the
			// previous large button, it returns early without showing the gender list.
			GenderTab_Press(gendertabobj);

			// Forces the highlighted look on the gender tab directly, so it appears selected even
			// when GenderTab_Press returned early. These steps mirror ChangeToHighlight.
			gendertabobj.GetComponentInChildren<Text>().color = Color.white;
			Button ButtonComponent;
			ButtonComponent = gendertabobj.GetComponent<Button>();
			// An empty normal trigger stops the animator from falling back to Normal, so
			// Highlighted persists.
			ButtonComponent.animationTriggers.normalTrigger = "";
			ButtonComponent.animator.ResetTrigger("Normal");
			ButtonComponent.animator.Play("Highlighted");

			// Syncs the male/female highlight with the gender of the freshly created avatar.
			ChangeMiddleBtnHighlightGender();
			cameraSetting?.SetCamera(DefaultAvatarCustomizeUICameraControl.Type.BODY);
			SetLoadingState(false);
		}

		/// <summary>
		/// メニューを開くとき
		/// </summary>
		public override void Open()
		{
			// A failed Initialize blocks opening entirely; the popup offers only a return to the
			// title, and base.Open is never reached.
			if (isFatalError) {
				ErrorPopup.CreateTypeLocaliz(LOCALIZED_MASTERDATA_MISMATCH_LABEL).BackToTitleButtonSetting();
				return;
			}

			base.Open();

			// Loads the avatar data to edit before the OriginalAvatarInfo check below, which
			// depends on it.
			avatarSetting?.SetEditAvatarInfo();

			// When original avatar info exists, every middle menu starts hidden.
			if (avatarSetting?.OriginalAvatarInfo != null) AllHideOtherMiddleMenu();

			menuObjects?.SetActive(true);
			backButtonObject.SetActive(true);
			messageAtFirstStartupObject.SetActive(false);

			// Clears any generated small menu left from a previous session before the avatar is
			// rebuilt.
			HideSmallMenuContent();
			smallMenuBgImage.SetActive(false);

			// Moves the preview into world space before the camera initializes; Close moves it
			// back to local.
			avatarSetting.SetPreviewTransformToWorld();
			cameraSetting?.Initialize();
			// Avatar creation is asynchronous, so the rest of the setup continues in
			// SetUpAvatarCoroutine.
			StartCoroutine(SetUpAvatarCoroutine());
		}

		public void OpenAtFirstStart()
		{
			// Open sets the back button visible and the first-start message hidden, so the swap
			// below must come after it.
			Open();

			backButtonObject.SetActive(false);
			messageAtFirstStartupObject.SetActive(true);
		}

		/// <summary>
		/// メニューを閉じる
		/// </summary>
		public override void Close()
		{
			// Reverses Open: hides the UI, returns the preview to local space, destroys it, then
			// calls the wrapper's CallUnuseAsset.
			menuObjects?.SetActive(false);
			avatarSetting.SetPreviewTransformToLocal();
			avatarSetting.DestroyPreviewAvatar();
			DefaultAvatarWrapper.CallUnuseAsset();
		}

		/// <summary>
		/// リセットボタン
		/// </summary>
		public void Reset_Press()
		{
			// Ignored until the avatar wrapper exists.
			if (!IsCanPress()) return;
			var popup = PopupManager.Instance.OpenPopup<Common2ButtonPopup>("Prefab/Menu/_Main/PopupCommon_2Button", false, false);
			popup?.Initialize(
				localizer_.GetUIText(LOCALIZED_CONFIRM_LABEL),
				localizer_.GetUIText(LOCALIZED_AVATAR_RESET_LABEL),
				new Common2ButtonPopup.Param(
					localizer_.GetSystemText(LOCALIZED_OK_LABEL),
					() =>
					{
						// Applies the default setting to the avatar; the callback runs once that
						// coroutine has applied it.
						StartCoroutine(avatarSetting.ApplySaveData(() =>
						{
							// Rebuilds the generated widgets so they show the reset values.
							uiGenerator.Redraw();
							// The reset reselects the large tab that was active before, taken
							// before the previous large button is cleared.
							var index = categoryPressBtnList.IndexOf(prevPressLargeButton);
							// With the previous button cleared, IsPressSameButton treats the
							// re-invoked tab as a new press, so the handler does not return early
							// and rebuilds its list.
							prevPressLargeButton = null;
							categoryPressBtnList[index].GetComponent<DefaultAvatarSettingItem>().unityEvent.Invoke();
						}, avatarSetting.defaultSetting.Clone()));
					},
					true,
					"se_common_ok"
				),
				new Common2ButtonPopup.Param(
					localizer_.GetSystemText(LOCALIZED_CANCEL_LABEL),
					null,
					true,
					"se_common_cancel"
				),
				1000
			);
		}

		/// <summary>
		/// 閉じるボタン
		/// </summary>
		public void CloseMenu_Press()
		{
			// Unlike reset, this popup opens without an IsCanPress check.
			var popup = PopupManager.Instance.OpenPopup<Common2ButtonPopup>("Prefab/Menu/_Main/PopupCommon_2Button", false, false);
			popup?.Initialize(
				localizer_.GetUIText(LOCALIZED_CONFIRM_LABEL),
				localizer_.GetUIText(LOCALIZED_AVATAR_RETURN_LABEL),
				new Common2ButtonPopup.Param(
					localizer_.GetSystemText(LOCALIZED_OK_LABEL),
					() =>
					{
						// Copies the kept slots back to the work slots before the preview is
						// destroyed and the menu closes.
						avatarSetting?.CopyAllKeepSlotToWorkSlot();
						avatarSetting?.DestroyPreviewAvatar();

						Close();
					},
					true,
					"se_common_ok"
				),
				new Common2ButtonPopup.Param(
					localizer_.GetSystemText(LOCALIZED_CANCEL_LABEL),
					null,
					true,
					"se_common_cancel"
				),
				1000
			);
		}

		/// <summary>
		/// 保存ボタン
		/// </summary>
		public void Save_Press()
		{
			// Opens the same two-button confirmation as the other actions; saving starts only from
			// its OK callback.
			var popup = PopupManager.Instance.OpenPopup<Common2ButtonPopup>("Prefab/Menu/_Main/PopupCommon_2Button", false, false);
			popup?.Initialize(
				localizer_.GetUIText(LOCALIZED_CONFIRM_LABEL),
				localizer_.GetUIText(LOCALIZED_AVATAR_SAVE_LABEL),
				new Common2ButtonPopup.Param(
					localizer_.GetSystemText(LOCALIZED_OK_LABEL),
					() =>
					{
						// Close runs only from Save's completion callback, so the menu stays open
						// while saving is in progress.
						avatarSetting?.Save(()=>{
							Close();
						});
					},
					true,
					"se_common_ok"
				),
				new Common2ButtonPopup.Param(
					localizer_.GetSystemText(LOCALIZED_CANCEL_LABEL),
					null,
					true,
					"se_common_cancel"
				),
				1000
			);
		}


		/// <summary>
		/// 保存してアバターを変更ボタン
		/// </summary>
		public void SaveAndApply_Press()
		{
			// Cleared at press time, so it stays false if the user cancels.
			IsUpdateCompleteAvatar = false;
			var popup = PopupManager.Instance.OpenPopup<Common2ButtonPopup>("Prefab/Menu/_Main/PopupCommon_2Button", false, false);

			popup?.Initialize(
				localizer_.GetUIText(LOCALIZED_CONFIRM_LABEL),
				localizer_.GetUIText("text_ui_custom_defaultavatarmenu_1"),
				new Common2ButtonPopup.Param(
					localizer_.GetSystemText(LOCALIZED_OK_LABEL),
					() =>
					{
						// A button-less progress popup stays up during the save and is closed from
						// the save callback.
						var popup2 = PopupManager.Instance.OpenPopup<Common0ButtonPopup>("Prefab/Menu/_Main/PopupCommon_0Button", true, false);
						popup2.Initialize(
							localizer_.GetUIText("text_ui_custom_defaultavatarmenuui_1"),
							localizer_.GetUIText("text_ui_custom_defaultavatarmenuui_2"));

						avatarSetting?.SaveAndApply(PopupAvatarListView.AvatarType.DefaultAvatarCustom, null, () =>
						{
							// Only inside a room, the selected avatar type is stored in per-user
							// save data and persisted.
							if (SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom)
							{
								// The key joins the project id, the WebRequestManager URL type and
								// the event id as strings, so each combination keeps its own
								// stored value for the character UUID.
								Delta.SaveData.SaveDataManager.SetString_UserData(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid, AppConfig.projectId.ToString() + Delta.Network.WebRequest.WebRequestManager.URLtype.ToString() + SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo.eventId.ToString(), "DefaultAvatarCustom");
								Delta.SaveData.SaveDataManager.Save_UserData();
							}
							// The flag, Close and the profile refresh all wait until the progress
							// popup has finished closing.
							popup2.Close(() => {
								IsUpdateCompleteAvatar = true;
								Close();
								StartCoroutine(UpdateProfileAvatar());
							});
						});
					},
					true,
					"se_common_ok"
				),
				new Common2ButtonPopup.Param(
					localizer_.GetSystemText(LOCALIZED_CANCEL_LABEL),
					null,
					true,
					"se_common_cancel"
				),
				1000
			);
		}

		/// <summary>
		/// Rebuilds the avatar shown in the profile popup after save-and-apply. It re-enables jump,
		/// move and rotate on the area avatar info when that exists, then reinitializes the
		/// profile's preview control, reloads save data and recreates the avatar.
		/// </summary>
		private IEnumerator UpdateProfileAvatar()
		{
			var profilePopup = MainMenu.Instance.GameMenu.GetMenuObj(UiColliderMenu.MenuObjectType.Profile) as ProfilePopup;
			var previewAvatarControl = profilePopup.GetComponent<DefaultPreviewAvatarControl>();
			if (SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.AreaAvatarInfo != null)
			{
				SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.AreaAvatarInfo.isCanJump = true;
				SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.AreaAvatarInfo.isCanMove = true;
				SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.AreaAvatarInfo.isCanRotate = true;
			}
			previewAvatarControl.Initialize();
			yield return previewAvatarControl.RefleshSaveData();
			yield return previewAvatarControl.CreateAvatar();
			// Polls once per frame until the profile preview's avatar reference is set, so the
			// coroutine ends only once an avatar exists.
			while (previewAvatarControl.avatar == null)
			{
				yield return null;
			}
		}

		#region　大メニュー
		/// <summary>
		/// 性別
		/// </summary>
		public void GenderTab_Press(GameObject btnObj)
		{
			// IsPressSameButton also highlights the new tab and records it, so a repeat press of
			// the current tab does nothing.
			if (!IsCanPress()) return;
			if (IsPressSameButton(btnObj, ref prevPressLargeButton)) return;
			HideSmallMenuContent();
			// The camera reset toggle only applies to part tabs, so it is hidden here and in the
			// preset tab.
			callBackerCameraReset.gameObject.SetActive(false);
			genderListFrame.SetActive(true);
			cameraSetting?.SetCamera(DefaultAvatarCustomizeUICameraControl.Type.BODY);
		}

		/// <summary>
		/// プリセット
		/// </summary>
		public void PresetTab_Press(GameObject btnObj)
		{
			if (!IsCanPress()) return;
			if (IsPressSameButton(btnObj, ref prevPressLargeButton)) return;
			HideSmallMenuContent();
			genderListFrame.SetActive(false);
			callBackerCameraReset.gameObject.SetActive(false);
			// Builds the preset list after the old small menu is released.
			UiCreatePreset();
			cameraSetting?.SetCamera(DefaultAvatarCustomizeUICameraControl.Type.BODY);
		}

		/// <summary>
		/// パーツ・髪型
		/// </summary>
		public void PartsTabHair_Press(GameObject btnObj)
		{
			// The tab wrappers exist so each button can pass its own part type through a
			// one-argument handler.
			PartsTab_Press(btnObj, DefaultAvatarUiSelectItem.Type.Hair);
		}

		/// <summary>
		/// パーツ・顔
		/// </summary>
		public void PartsTabFace_Press(GameObject btnObj)
		{
			PartsTab_Press(btnObj, DefaultAvatarUiSelectItem.Type.Face);
		}

		/// <summary>
		/// パーツ・トップス
		/// </summary>
		public void PartsTabTops_Press(GameObject btnObj)
		{
			PartsTab_Press(btnObj, DefaultAvatarUiSelectItem.Type.Tops);
		}

		/// <summary>
		/// パーツ・ボトムス
		/// </summary>
		public void PartsTabBottoms_Press(GameObject btnObj)
		{
			PartsTab_Press(btnObj, DefaultAvatarUiSelectItem.Type.Bottoms);
		}

		/// <summary>
		/// パーツ・靴
		/// </summary>
		public void PartsTabShoes_Press(GameObject btnObj)
		{
			PartsTab_Press(btnObj, DefaultAvatarUiSelectItem.Type.Shoes);
		}

		/// <summary>
		/// パーツ・瞳
		/// </summary>
		public void PartsTabPupil_Press(GameObject btnObj)
		{
			PartsTab_Press(btnObj, DefaultAvatarUiSelectItem.Type.Pupil);
		}

		/// <summary>
		/// パーツ・眉
		/// </summary>
		public void PartsTabEyebrow_Press(GameObject btnObj)
		{
			PartsTab_Press(btnObj, DefaultAvatarUiSelectItem.Type.Eyebrow);
		}

		/// <summary>
		/// パーツ・顔付属品
		/// </summary>
		public void PartsTabAccessoryFace_Press(GameObject btnObj)
		{
			PartsTab_Press(btnObj, DefaultAvatarUiSelectItem.Type.AccessoryFace);
		}

		/// <summary>
		/// パーツ
		/// </summary>
		public void PartsTab_Press(GameObject btnObj, DefaultAvatarUiSelectItem.Type type)
		{
			// Every part tab follows the same order: gate, record the tab, release the old list,
			// hide the gender list, reset the camera toggle to close-up, then build the new list.
			if (!IsCanPress()) return;
			if (IsPressSameButton(btnObj, ref prevPressLargeButton)) return;
			HideSmallMenuContent();
			genderListFrame.SetActive(false);
			callBackerCameraReset.gameObject.SetActive(true);
			callBackerCameraReset.GetComponent<Image>().sprite = minusSprite;
			// Each new part tab starts in close-up mode, matching the minus sprite set above.
			isCameraReset = false;
			// Remembered so OnClickedCameraReset can return to this tab's close-up.
			curType = type;
			// The type selects the camera region and list. Hair, face, pupil, eyebrow and face
			// accessory aim at the face, tops at the upper body, bottoms at the lower body and
			// shoes at the feet.
			switch (type)
			{
			case DefaultAvatarUiSelectItem.Type.Hair:
				cameraSetting?.SetCamera(DefaultAvatarCustomizeUICameraControl.Type.FACE);
				UiCreateHair();
				break;
			case DefaultAvatarUiSelectItem.Type.Face:
				cameraSetting?.SetCamera(DefaultAvatarCustomizeUICameraControl.Type.FACE);
				UiCreateFace();
				break;
			case DefaultAvatarUiSelectItem.Type.Tops:
				cameraSetting?.SetCamera(DefaultAvatarCustomizeUICameraControl.Type.UPPER_BODY);
				UiCreateTops();
				break;
			case DefaultAvatarUiSelectItem.Type.Bottoms:
				cameraSetting?.SetCamera(DefaultAvatarCustomizeUICameraControl.Type.LOWER_BODY);
				UiCreateBottoms();
				break;
			case DefaultAvatarUiSelectItem.Type.Shoes:
				cameraSetting?.SetCamera(DefaultAvatarCustomizeUICameraControl.Type.FOOT);
				UiCreateShoes();
				break;
			case DefaultAvatarUiSelectItem.Type.Pupil:
				cameraSetting?.SetCamera(DefaultAvatarCustomizeUICameraControl.Type.FACE);
				UiCreatePupil();
				break;
			case DefaultAvatarUiSelectItem.Type.Eyebrow:
				cameraSetting?.SetCamera(DefaultAvatarCustomizeUICameraControl.Type.FACE);
				UiCreateEyebrow();
				break;
			case DefaultAvatarUiSelectItem.Type.AccessoryFace:
				cameraSetting?.SetCamera(DefaultAvatarCustomizeUICameraControl.Type.FACE);
				UiCreateAccessoryFace();
				break;
			// AccessoryHead and unknown types change no camera and build no list, leaving the
			// small menu empty after the release above.
			case DefaultAvatarUiSelectItem.Type.AccessoryHead:
				break;
			default:
				break;
			}
		}
		#endregion

		#region　性別
		/// <summary>
		/// メンズ
		/// </summary>
		public void Sex_Man_Press(GameObject btnObj)
		{
			// Confirmation appears only when the avatar is not already male; pressing the current
			// gender does nothing.
			if (!IsCanPress()) return;
			if (avatarSetting.wrapper.GetGender() != DefaultAvatar.Gender.Male)
			{
				var popup = PopupManager.Instance.OpenPopup<Common2ButtonPopup>("Prefab/Menu/_Main/PopupCommon_2Button", false, false);
				popup?.Initialize(
					localizer_.GetUIText(LOCALIZED_CONFIRM_LABEL),
					localizer_.GetUIText(LOCALIZED_GENDER_CHANGE_LABEL),
					new Common2ButtonPopup.Param(
						localizer_.GetSystemText(LOCALIZED_OK_LABEL),
						() =>
						{
							// The highlight is updated only after the user confirms, so cancelling
							// leaves both the avatar and the buttons unchanged.
							avatarSetting.SetGender(DefaultAvatar.Gender.Male);
							ChangeMiddleBtnHighlightGender(DefaultAvatar.Gender.Male);
						},
						true,
						"se_common_ok"
					),
					new Common2ButtonPopup.Param(
						localizer_.GetSystemText(LOCALIZED_CANCEL_LABEL),
						null,
						true,
						"se_common_cancel"
					),
					1000
				);
			}
		}

		/// <summary>
		/// ウーメン
		/// </summary>
		public void Sex_Woman_Press(GameObject btnObj)
		{
			if (!IsCanPress()) return;
			// Mirror of Sex_Man_Press: opens a confirmation only when the current gender is not
			// female.
			if (avatarSetting.wrapper.GetGender() != DefaultAvatar.Gender.Female)
			{
				var popup = PopupManager.Instance.OpenPopup<Common2ButtonPopup>("Prefab/Menu/_Main/PopupCommon_2Button", false, false);
				popup?.Initialize(
					localizer_.GetUIText(LOCALIZED_CONFIRM_LABEL),
					localizer_.GetUIText(LOCALIZED_GENDER_CHANGE_LABEL),
					new Common2ButtonPopup.Param(
						localizer_.GetSystemText(LOCALIZED_OK_LABEL),
						() =>
						{
							avatarSetting.SetGender(DefaultAvatar.Gender.Female);
							ChangeMiddleBtnHighlightGender(DefaultAvatar.Gender.Female);
						},
						true,
						"se_common_ok"
					),
					new Common2ButtonPopup.Param(
						localizer_.GetSystemText(LOCALIZED_CANCEL_LABEL),
						null,
						true,
						"se_common_cancel"
					),
					1000
				);
			}
		}
		#endregion

		private GameObject curSelectPressBtn;

		/// <summary>
		/// Returns true only when the same non-null button is pressed again. Otherwise it moves the
		/// highlight from the previous button to the new one and returns false. The caller's
		/// variable is updated through the ref in both cases.
		/// </summary>
		public bool IsPressSameButton(GameObject pressBtn, ref GameObject prevPressBtn)
		{
			var isSamePressed = true;
			// A null previous button always counts as a new press, which is how Reset_Press forces
			// a tab to rebuild.
			if (prevPressBtn != pressBtn || prevPressBtn == null)
			{
				ChangeToHighlight(pressBtn, prevPressBtn);
				prevPressBtn = pressBtn;
				isSamePressed = false;
			}

			prevPressBtn = pressBtn;
			return isSamePressed;
		}

		/// <summary>
		/// Releases every widget created through uiGenerator, which includes all the list, color,
		/// slider and horizontal widgets built below.
		/// </summary>
		public void HideSmallMenuContent()
		{
			uiGenerator.Release();
		}

		public void ChangeMiddleBtnHighlightGender()
		{
			// Unity's bool conversion makes this false for a missing or destroyed control, so no
			// gender lookup happens then.
			if (avatarSetting) ChangeMiddleBtnHighlightGender(avatarSetting.wrapper.GetGender());
		}

		public void ChangeMiddleBtnHighlightGender(DefaultAvatar.Gender type)
		{
			// Nothing changes while the gender buttons are not active in the hierarchy.
			if (genderMale.activeInHierarchy)
			{
				if (type == DefaultAvatar.Gender.Male)
				{
					// Forgets the selected gender's button as the previous middle button, so a
					// later ChangeMiddleBtnHighlight won't reset that button to normal.
					if (prevPressMiddleButton == genderMale) prevPressMiddleButton = null;
					HighlightobjMale.SetActive(true);
					HighlightobjFemale.SetActive(false);
					EquipobjMale.SetActive(true);
					EquipobjFemale.SetActive(false);
				}
				else
				{
					if (prevPressMiddleButton == genderFemale) prevPressMiddleButton = null;
					HighlightobjMale.SetActive(false);
					HighlightobjFemale.SetActive(true);
					EquipobjMale.SetActive(false);
					EquipobjFemale.SetActive(true);
				}
			}
		}

		public void HideOtherMiddleMenu(GameObject obj)
		{
			if (!IsCanPress()) return;
			foreach (var middleObj in middleMenu)
			{
				// Only the entry equal to obj stays active; an obj not in the list hides every
				// entry.
				middleObj.SetActive(middleObj == obj);
			}
		}

		public void AllHideOtherMiddleMenu()
		{
			// Has no IsCanPress gate, so Open can call it before the avatar exists.
			foreach (var middleObj in middleMenu)
			{
				middleObj.SetActive(false);
			}
		}

		/// <summary>
		/// 中メニューから押された時の処理
		/// </summary>
		public void ChangeMiddleBtnHighlight(GameObject middleBtn)
		{
			if (!IsCanPress()) return;
			// The previous middle button is restored to normal and the pressed one becomes the new
			// previous.
			ChangeToHighlight(middleBtn, prevPressMiddleButton);
			prevPressMiddleButton = middleBtn;
		}

		public void ChangeToHighlight(GameObject pressBtn, GameObject prevPressBtn)
		{
			// Every highlight, large or middle, updates the current selection; the reset and scroll
			// handlers find their category by the large button instead.
			curSelectPressBtn = pressBtn;
			// Sprite, text color and animator state change together, so the button's look is
			// consistent whether or not its animator runs.
			pressBtn.GetComponent<Image>().sprite = highlightSprite;
			pressBtn.GetComponentInChildren<Text>().color = Color.white;
			Button ButtonComponent;
			ButtonComponent = pressBtn.GetComponent<Button>();
			// An empty normal trigger keeps the animator from switching back to Normal when
			// selection moves away; the previous button gets "Normal" restored below.
			ButtonComponent.animationTriggers.normalTrigger = "";
			ButtonComponent.animator.ResetTrigger("Normal");
			ButtonComponent.animator.Play("Highlighted");
			// The first press has no previous button, so only the new one is styled.
			if (prevPressBtn != null)
			{
				prevPressBtn.GetComponent<Image>().sprite = normalSprite;
				prevPressBtn.GetComponentInChildren<Text>().color = Color.black;
				Button prevButtonComponent;
				prevButtonComponent = prevPressBtn.GetComponent<Button>();
				prevButtonComponent.animationTriggers.normalTrigger = "Normal";
				prevButtonComponent.animator.ResetTrigger("Highlighted");
				prevButtonComponent.animator.Play("Normal");
			}
		}

		public void ChangeToNormalSprite(GameObject btn)
		{
			// Changes only the sprite; text color and animator state are left as they are.
			if (btn) btn.GetComponent<Image>().sprite = normalSprite;
		}

		/// <summary>
		/// IDパーツ生成スライダーを生成する 
		/// </summary>
		public void CreateUiSlider(string label, Func<float> getter, float changeAmount, DefaultAvatarUiSlider.OnValueChanged onValueChanged)
		{
			// Created through uiGenerator, so the next HideSmallMenuContent releases it.
			var comp = uiGenerator.Create<DefaultAvatarUiSlider>("Prefab/Menu/MenuObj/DefaultAvatarUiSlider", smallMenuParentSV);
			// The value-changed handler is attached before Initialize runs. The two trailing
			// arguments passed to Initialize are the constants 0 and 1.
			comp.SetOnValueChangedEvent(onValueChanged);
			comp.Initialize(label, getter, changeAmount, 0, 1);
		}

		/// <summary>
		/// 動的UI生成　色選択メニュー
		/// </summary>
		public void CreateUiSelectColor(string label, DefaultAvatarUiSelectColor.Type type, int saveData_wearId
					, UnityEngine.Events.UnityAction<int> onPressInitButton
					, DefaultAvatarScrollData.OnSelect onSelectFunc)
		{
			// Color palettes go under the color scroll view, separate from the item list.
			var comp = uiGenerator.Create<DefaultAvatarUiSelectColor>("Prefab/Menu/MenuObj/DefaultAvatarUiSelectColor", colorMenuParentSV);
			// Only type, label, current palette id and the select callback reach the widget.
			comp.Initialize(type, label, saveData_wearId, onSelectFunc);
		}

		/// <summary>
		/// 動的UI生成　横スクロールメニュー
		/// </summary>
		public void CreateUiHorizontalSelect(string label, DefaultAvatarUiHorizontalSelect.Type type, int saveData_wearId
					, UnityEngine.Events.UnityAction<int> onPressInitButton
					, DefaultAvatarScrollData.OnSelect onSelectFunc)
		{
			var comp = uiGenerator.Create<DefaultAvatarUiHorizontalSelect>("Prefab/Menu/MenuObj/DefaultAvatarUiHorizontalSelect", smallMenuParentSV);
			// Only type, label, current id and the select callback reach the widget.
			comp.Initialize(type, label, saveData_wearId, onSelectFunc);
		}

		/// <summary>
		/// 動的UI生成　選択メニュー
		/// </summary>
		public void CreateUiSelectItem(DefaultAvatarUiSelectItem.Type type, int saveData_wearId, int serverSaveData_wearId, DefaultAvatarScrollData.OnSelect onSelectFunc)
		{
			// Receives both the edited save id and a server-side id; the callers below pass the
			// same hair, tops and similar id for both, except face.
			var comp = uiGenerator.Create<DefaultAvatarUiSelectItem>("Prefab/Menu/MenuObj/DefaultAvatarUiSelectItem", smallMenuParent);
			comp.Initialize(type, saveData_wearId, serverSaveData_wearId, onSelectFunc);
		}

		#region 大メニューからメニューを作成

		public void UiCreateHair()
		{
			CreateUiSelectItem(
					DefaultAvatarUiSelectItem.Type.Hair, avatarSetting.saveData.mstAvatarPartsHairId, avatarSetting.saveData.mstAvatarPartsHairId
					, (DefaultAvatarScrollData selectedData) =>
					{
						// Reselecting the hair already set skips the reload; only a different id
						// starts the SetHair coroutine.
						if (avatarSetting.saveData.mstAvatarPartsHairId != selectedData.mstDataId)
						{
							StartCoroutine(avatarSetting.SetHair(selectedData.mstDataId));
						}
					});

			// Color selections are applied on every pick without comparing to the current palette.
			CreateUiSelectColor("", DefaultAvatarUiSelectColor.Type.Hair, avatarSetting.saveData.mstAvatarPartsHairColorPaletteId, null
					, (DefaultAvatarScrollData selectedData) =>
					{
						avatarSetting.SetHairColor(selectedData.mstDataId);
					});
		}

		public void UiCreateFace()
		{
			CreateUiSelectItem(
					DefaultAvatarUiSelectItem.Type.Face, avatarSetting.saveData.mstAvatarPresetFaceId, avatarSetting.saveData.mstAvatarPartsFaceId
					, (DefaultAvatarScrollData selectedData) =>
					{
						if (avatarSetting.saveData.mstAvatarPresetFaceId != selectedData.mstDataId)
						{
							StartCoroutine(avatarSetting.SetFace(selectedData.mstDataId));
						}
					});
		}

		public void UiCreateTops()
		{
			CreateUiSelectItem(
					DefaultAvatarUiSelectItem.Type.Tops, avatarSetting.saveData.mstAvatarPartsTopsId, avatarSetting.saveData.mstAvatarPartsTopsId
					, (DefaultAvatarScrollData selectedData) =>
					{
						if (avatarSetting.saveData.mstAvatarPartsTopsId != selectedData.mstDataId)
						{
							StartCoroutine(avatarSetting.SetTops(selectedData.mstDataId));
						}
					});

			CreateUiSelectColor("", DefaultAvatarUiSelectColor.Type.Tops, avatarSetting.saveData.mstAvatarPartsTopsColorPaletteId, null
					, (DefaultAvatarScrollData selectedData) =>
					{
						avatarSetting.SetTopsColor(selectedData.mstDataId);
					});
		}

		public void UiCreateBottoms()
		{
			CreateUiSelectItem(
					DefaultAvatarUiSelectItem.Type.Bottoms, avatarSetting.saveData.mstAvatarPartsBottomsId, avatarSetting.saveData.mstAvatarPartsBottomsId
					, (DefaultAvatarScrollData selectedData) =>
					{
						if (avatarSetting.saveData.mstAvatarPartsBottomsId != selectedData.mstDataId)
						{
							StartCoroutine(avatarSetting.SetBottoms(selectedData.mstDataId));
						}
					});

			CreateUiSelectColor("", DefaultAvatarUiSelectColor.Type.Bottoms, avatarSetting.saveData.mstAvatarPartsBottomsColorPaletteId, null
					, (DefaultAvatarScrollData selectedData) =>
					{
						avatarSetting.SetBottomsColor(selectedData.mstDataId);
					});
		}

		public void UiCreateShoes()
		{
			CreateUiSelectItem(
					DefaultAvatarUiSelectItem.Type.Shoes, avatarSetting.saveData.mstAvatarPartsShoesId, avatarSetting.saveData.mstAvatarPartsShoesId
					, (DefaultAvatarScrollData selectedData) =>
					{
						if (avatarSetting.saveData.mstAvatarPartsShoesId != selectedData.mstDataId)
						{
							StartCoroutine(avatarSetting.SetShoes(selectedData.mstDataId));
						}
					});

			CreateUiSelectColor("", DefaultAvatarUiSelectColor.Type.Shoes, avatarSetting.saveData.mstAvatarPartsShoesColorPaletteId, null
					, (DefaultAvatarScrollData selectedData) =>
					{
						avatarSetting.SetShoesColor(selectedData.mstDataId);
					});
		}

		public void UiCreatePupil()
		{
			CreateUiSelectItem(
					DefaultAvatarUiSelectItem.Type.Pupil, avatarSetting.saveData.mstAvatarPartsPupilId, avatarSetting.saveData.mstAvatarPartsPupilId
					, (DefaultAvatarScrollData selectedData) =>
					{
						if (avatarSetting.saveData.mstAvatarPartsPupilId != selectedData.mstDataId)
						{
							StartCoroutine(avatarSetting.SetPupil(selectedData.mstDataId));
						}
					});

			CreateUiSelectColor("", DefaultAvatarUiSelectColor.Type.Pupil, avatarSetting.saveData.mstAvatarPartsPupilColorPaletteId, null
					, (DefaultAvatarScrollData selectedData) =>
					{
						avatarSetting.SetPupilColor(selectedData.mstDataId);
					});
		}

		public void UiCreateEyebrow()
		{
			CreateUiSelectItem(
					DefaultAvatarUiSelectItem.Type.Eyebrow, avatarSetting.saveData.mstAvatarPartsEyebrowId, avatarSetting.saveData.mstAvatarPartsEyebrowId
					, (DefaultAvatarScrollData selectedData) =>
					{
						if (avatarSetting.saveData.mstAvatarPartsEyebrowId != selectedData.mstDataId)
						{
							StartCoroutine(avatarSetting.SetEyebrow(selectedData.mstDataId));
						}
					});

			CreateUiSelectColor("", DefaultAvatarUiSelectColor.Type.Eyebrow, avatarSetting.saveData.mstAvatarPartsEyebrowColorPaletteId, null
					, (DefaultAvatarScrollData selectedData) =>
					{
						avatarSetting.SetEyebrowColor(selectedData.mstDataId);
					});
		}

		public void UiCreateAccessoryFace()
		{
			CreateUiSelectItem(
					DefaultAvatarUiSelectItem.Type.AccessoryFace, avatarSetting.saveData.mstAvatarPartsAccessoryFaceId, avatarSetting.saveData.mstAvatarPartsAccessoryFaceId
					, (DefaultAvatarScrollData selectedData) =>
					{
						// A different accessory is equipped. Picking the one already worn goes to
						// the else branch, which removes it.
						if (avatarSetting.saveData.mstAvatarPartsAccessoryFaceId != selectedData.mstDataId)
						{
							StartCoroutine(avatarSetting.SetFaceAccessory(selectedData.mstDataId));
						}
						else
						{
							// Passes -1 to unequip the face accessory, and the item's selected
							// style is cleared to match.
							StartCoroutine(avatarSetting.SetFaceAccessory(-1));
							selectedData.removeSelectStyle();
						}
					});

			CreateUiSelectColor("", DefaultAvatarUiSelectColor.Type.AccessoryFace, avatarSetting.saveData.mstAvatarPartsAccessoryFaceColorPaletteId, null
					, (DefaultAvatarScrollData selectedData) =>
					{
						avatarSetting.SetAccessoryFaceColor(selectedData.mstDataId);
					});
		}

		public void UiCreatePreset()
		{
			CreateUiSelectItem(
					DefaultAvatarUiSelectItem.Type.Coordinate, -1, -1
					, (DefaultAvatarScrollData selectedData) =>
					{
						StartCoroutine(avatarSetting.SetCoordinate(selectedData.mstDataId));
					});
		}
		#endregion

		/// <summary>
		/// ボタンが押下できる状態かチェック
		/// </summary>
		/// <returns>true可能、false不可</returns>
		private bool IsCanPress()
		{
			// True only when avatarSetting and its wrapper both exist.
			return avatarSetting?.wrapper != null;
		}

		/// <summary>
		/// UIを画面の前面に表示する
		/// </summary>
		public void SetAsSibling()
		{
			// Moving it last among its siblings makes it draw over the other UI under the same
			// parent.
			GetComponent<RectTransform>().SetAsLastSibling();
		}

		public void OnClickedCameraReset()
		{

			// Toggles the camera. From a close-up it switches to the whole body and shows the plus
			// sprite. From the whole body it returns to curType's close-up, for example Tops goes
			// back to UPPER_BODY, and shows minus again.
			if (!isCameraReset)
			{
				callBackerCameraReset.GetComponent<Image>().sprite = plusSprite;
				cameraSetting?.SetCamera(DefaultAvatarCustomizeUICameraControl.Type.BODY);
				isCameraReset = true;
			}else
			{
				callBackerCameraReset.GetComponent<Image>().sprite = minusSprite;
				// Uses the same type-to-camera mapping as PartsTab_Press, so reset returns to the
				// view the tab opened with.
				switch (curType)
				{
					case DefaultAvatarUiSelectItem.Type.Hair:
						cameraSetting?.SetCamera(DefaultAvatarCustomizeUICameraControl.Type.FACE);
						break;
					case DefaultAvatarUiSelectItem.Type.Face:
						cameraSetting?.SetCamera(DefaultAvatarCustomizeUICameraControl.Type.FACE);
						break;
					case DefaultAvatarUiSelectItem.Type.Tops:
						cameraSetting?.SetCamera(DefaultAvatarCustomizeUICameraControl.Type.UPPER_BODY);
						break;
					case DefaultAvatarUiSelectItem.Type.Bottoms:
						cameraSetting?.SetCamera(DefaultAvatarCustomizeUICameraControl.Type.LOWER_BODY);
						break;
					case DefaultAvatarUiSelectItem.Type.Shoes:
						cameraSetting?.SetCamera(DefaultAvatarCustomizeUICameraControl.Type.FOOT);
						break;
					case DefaultAvatarUiSelectItem.Type.Pupil:
						cameraSetting?.SetCamera(DefaultAvatarCustomizeUICameraControl.Type.FACE);
						break;
					case DefaultAvatarUiSelectItem.Type.Eyebrow:
						cameraSetting?.SetCamera(DefaultAvatarCustomizeUICameraControl.Type.FACE);
						break;
					case DefaultAvatarUiSelectItem.Type.AccessoryFace:
						cameraSetting?.SetCamera(DefaultAvatarCustomizeUICameraControl.Type.FACE);
						break;
					default:
						break;
				}
				isCameraReset = false;
			}
		}

		public void OnClickedRotateRight()
		{
			// Transform.Rotate takes Euler degrees relative to the current orientation. For an
			// unrotated avatar the quaternion's x, y and z are 0, so the vector is (0, 30, 0) and
			// the avatar turns 30 degrees about Y.
			var quat = avatarSetting.avatar.transform.rotation;
			var newQuat = new Vector3(quat.x, quat.y + ANGLE_VALUE, quat.z);
			avatarSetting.avatar.transform.Rotate(newQuat);
		}

		public void OnClickedRotateLeft()
		{
			var quat = avatarSetting.avatar.transform.rotation;
			// Same as rotate right with the sign flipped: an unrotated avatar gets (0, -30, 0), a
			// 30-degree turn the other way.
			var newQuat = new Vector3(quat.x, quat.y - ANGLE_VALUE, quat.z);
			avatarSetting.avatar.transform.Rotate(newQuat);
		}

		public void OnClickedScrollRight()
		{
			var pos = categoryContentRectTransform.position;
			// Shifts the content left by one captured step while the position is above the bound.
			// For example, a captured x of 200 and content width 1000 give a bound of -800, so x
			// moves from 200 to 0.
			if (pos.x >= -(categoryContentRectTransform.sizeDelta.x - defaultCategoryContentPos.x))
			{
				categoryContentRectTransform.position = new Vector3((pos.x - defaultCategoryContentPos.x), pos.y, pos.z);
			}

			// Moves to the next tab, clamped at the last. A previous button not in the list gives
			// -1, which becomes 0, so the first tab is selected.
			var index = categoryPressBtnList.IndexOf(prevPressLargeButton);
			if (index < categoryPressBtnList.Count - 1)
			{
				index += 1;
			}
			// Invoking the button's unityEvent runs that tab's press handler, which updates
			// prevPressLargeButton and the highlight.
			categoryPressBtnList[index].GetComponent<DefaultAvatarSettingItem>().unityEvent.Invoke();
		}

		public void OnClickedScrollLeft()
		{
			var pos = categoryContentRectTransform.position;
			// Shifts right by one captured step only while the position is at or left of the
			// captured start; from 0 with a captured 200 it returns to 200.
			if (pos.x <= defaultCategoryContentPos.x)
			{
				categoryContentRectTransform.position = new Vector3((pos.x + defaultCategoryContentPos.x), pos.y, pos.z);
			}

			var index = categoryPressBtnList.IndexOf(prevPressLargeButton);
			// Steps to the previous tab but stays at index 0 on the first one.
			if (index != 0)
			{
				index -= 1;
			}
			categoryPressBtnList[index].GetComponent<DefaultAvatarSettingItem>().unityEvent.Invoke();
		}

		public void OnBeginDrag()
		{
			// Seeds the last position so the first OnDrag measures from where the drag began
			// instead of from an older position.
			mouseLastPos = Input.mousePosition;
		}

		/// <summary>
		/// Only the Y component is read; it converts horizontal pixels into degrees of Y rotation.
		/// </summary>
		Vector2 rotationSpeed = new Vector2(0f,0.5f);

		public void OnDrag()
		{	
			// Previous x minus current x, so dragging right gives a negative value. For example,
			// 40 pixels right gives -40 × 0.5 = -20 degrees about Y.
			var value = mouseLastPos.x - Input.mousePosition.x;
			var rotation = new Vector3();
			rotation.y = value * rotationSpeed.y;
			avatarSetting.avatar.transform.Rotate(rotation);
			// Updated after each rotation so the next event only applies the new movement.
			mouseLastPos = Input.mousePosition;
		}
	}
}
