/*
 * Drives one player's profile popup. Initialize, or ChangeCharacterUUID for a popup already on
 * screen, sets button visibility from the viewing mode and from whether the uuid is the logged-in
 * user. It then asks the profile/detail endpoint for the character and fills name, profile text,
 * comment, room and friend state from the reply, while SetUpAvatarCoroutine separately loads and
 * renders a preview avatar. The characterInfo cached from that reply is shared by the click
 * handlers for friends, favorites, blocking, kicking, casting, staff authority, room invites,
 * private chat requests and profile editing; these mostly open further popups or send web or
 * realtime requests, and update local managers on success. SetGameMenu and
 * SetupRequestPrivateTextChat re-lay the same prefab for embedding, and on PC SetProfile resizes
 * the avatar view whenever the window size changes.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using Delta.Avatar.Default;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network;
using Delta.Network.Container;
using Delta.Network.RealTime;
using Delta.Network.WebRequest;
using Delta.Sound;
using Delta.Ui.Common;
using Delta.VtClient.Gimmick;
using Delta.Avatar;
using Delta.SaveData;
using Delta.Core.Language;
using Delta.Device;

using IwSdk.Common.Constant;
using System.Collections;
using Delta.Core.Utility;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// Derives from PopupBase, whose Close and afterOpenAnimationCallback are used throughout this
    /// class.
    /// </summary>
    public class ProfilePopup : PopupBase
	{
        /// <summary>
        /// Passed to SetCastButton; None is passed when the popup is reset, before the profile
        /// reply decides between the other two.
        /// </summary>
        private enum CastButtonId
        {
            None = -1,

            Appointment,
            Dismissal,
        }

        private enum Circle
        {
            Solicit,
            SolicitCancel,
			SolicitedList,
            MAX
        }
        /// <summary>
        /// Each value indexes the titles array, so the prefab's titles must follow this order.
        /// Normal allows viewing and editing, the request modes show request and cancel,
        /// ApplyPrivateTextChat and ApplyPrivateVoiceChat show reject and accept, and ApplyNameCard
        /// shows close and report.
        /// </summary>
        public enum Mode {

            Normal, //ユーザ情報閲覧/編集/アバターカスタム
            DirectRequestPrivateTextChat,  //申請相手情報
            RequestPrivateTextChat, //戻る、申請（相手に許可を求める）
            RequestPrivateVoiceChat,    //戻る、申請（相手に許可を求める）
            RequestNameCard,    //戻る、申請（相手に許可を求める）
            ApplyPrivateTextChat,    //拒否、承諾（相手の許可を求める）
            ApplyPrivateVoiceChat,    //拒否、承諾（相手の許可を求める）
            ApplyNameCard,    //拒否、承諾（相手の許可を求める）
        }

        public enum OnlineType {
            Online,
            Offline,
        }

        /// <summary>
        /// Indexes into friendButton: Registration 0, Cancel 1, Reject 2, Accept 3. MAX (4) is the
        /// length passed to SetButtonChange, so friendButton needs at least four entries.
        /// </summary>
        public enum ProfileButtonType
        {
            Registration,
            Cancel,
            Reject,
            Accept,
            MAX
        }
        private enum UserObjectButtonId
        { 
            None = -1,
            AvatarChange,
            AvatarCustom,
            Edit,
            EditImage,
			EditRegistration,
        }
        /// <summary>
        /// Set by Initialize from comparing the uuid with the login uuid; Unkown remains until
        /// Initialize runs.
        /// </summary>
        public enum UserType {
            User,
            OtherUser,
            Unkown,
        }


        [SerializeField] public UserBaseInfoDisplayController userBaseInfoDisplayController = null;
        [SerializeField] Text friend = null;
		[SerializeField] Text favorite = null;
		[SerializeField] Text comment = null;
        [SerializeField] GameObject requestMessage = null;
		[SerializeField] Text profileSentence = null;
        [SerializeField] Image thumbnailImage = null;
        [SerializeField] Text circleNameText = null;
        [SerializeField] GameObject[] friendButton = null;
        [SerializeField] GameObject[] favoriteButton = null;
        [SerializeField] GameObject[] circleButtons = null;
        [SerializeField] Text countryName = null;
        [SerializeField] GameObject muteIcon = null;
        [SerializeField] GameObject[] AuthorityIcon = null;
        [SerializeField] GameObject batchFriendAcceptIcon = null;
        [SerializeField] GameObject batchCircleIcon = null;
        [SerializeField] GameObject batchCircleSolicitationIcon = null;
        [SerializeField] Button authorityButton = null;
        [SerializeField] Button dmButton = null;
        [SerializeField] RawImage avatarRenderTexture = null;

        [SerializeField] GameObject avatarShadow = null;
        [SerializeField] Image backGroundImg;
        [SerializeField] Image backGroundBoard;
        [SerializeField] GameObject hostFunctionButton;
        [SerializeField] GameObject closeButton;
        [SerializeField] GameObject cancelButton;
        [SerializeField] GameObject reportButton;
        [SerializeField] GameObject kickButton;
        [SerializeField] GameObject directTextChatButton;
        [SerializeField] GameObject requestButton;
        [SerializeField] GameObject rejectButton;
        [SerializeField] GameObject acceptButton;
        [SerializeField] GameObject userIdCopyButton;
        [SerializeField] GameObject profileTradeButton;
        [SerializeField] Text profileTradeButtonText;
        [SerializeField] GameObject voiceChatApply;

        /// <summary>
        /// Hidden by SetGameMenu and SetupRequestPrivateTextChat when the popup is embedded rather
        /// than shown on its own.
        /// </summary>
        [SerializeField] GameObject[] subMenuNonActive = new GameObject[0];

        /// <summary>
        /// Buttons for the viewer's own profile, addressed by index 0 to 4 in Initialize and
        /// SetUserTypeButton, so the array needs at least five entries.
        /// </summary>
        [SerializeField] GameObject[] userObjects = new GameObject[0];

        /// <summary>
        /// Shown only on another user's profile, by SetUserTypeButton.
        /// </summary>
        [SerializeField] GameObject[] otherUserObjects = new GameObject[0];

        [SerializeField] GameObject[] castButtons = new GameObject[0];

        [SerializeField] Button[] roomInviteButtons = new Button[0];
        [SerializeField] public DefaultPreviewAvatarControl previewAvatarControl;
        [SerializeField] DefaultAvatarCustomizeUICameraControl previewCameraControl = null;
        [SerializeField]
        private LayoutElement avatarDrawLayoutElement = null;
        [SerializeField] private RectTransform avatarDrawRectTransform = null;
        [SerializeField] GameObject avatarNowloading = null;
        [SerializeField] UiColliderCallbacker[] toProfileTextEditButtons = null;
        /// <summary>
        /// One title object per Mode value, in enum order; Initialize leaves only the one for the
        /// current mode active.
        /// </summary>
        [SerializeField, EnumNamedArray(typeof(Mode))] GameObject[] titles = null;

        /// <summary>
        /// True only while ApplyOriginalAvatar applies a ticket-flow avatar whose avatarType is 3;
        /// exposed read-only through isChangingSelfAvatar.
        /// </summary>
        bool isChangingSelfAvatar_ = false;
        string character_uuid_ = string.Empty;

        [SerializeField] private RectTransform avatarAreaRect;
        [SerializeField] private GameObject editAreaObj;
        private CanvasScaler canvasScaler_;
        /// <summary>
        /// Starts at zero, so the first size check in SetProfile always sees a change and sizes the
        /// avatar area once.
        /// </summary>
        private Vector2 windowPrevSize_ = Vector2.zero;

        /// <summary>
        /// Base size of the avatar draw area in canvas units, used as is under ScaleWithScreenSize,
        /// as the offset base in UpdateAvatarSize otherwise, and as the narrowed width in
        /// SetupRequestPrivateTextChat.
        /// </summary>
        const float DefaultAvatarWidth = 500f;
		const float DefaultAvatarHieght = 800f;
		UserType userType = UserType.Unkown;
        public bool isChangingSelfAvatar { get { return isChangingSelfAvatar_; } }

        /// <summary>
        /// Read by SetStuffAuthority to decide whether the host icon is shown.
        /// </summary>
        IW_AuthorityType authorityType = IW_AuthorityType.AUTHORITY_TYPE_GUEST;

        [SerializeField, EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_PROFILEUSER))]
        private Text[] localizeTexts;
        /// <summary>
        /// Null until a profile/detail reply arrives; handlers that dereference it without a check
        /// need that reply first.
        /// </summary>
        CharacterData characterInfo = null;
        RoomInfo roomInfo = null;
        /// <summary>
        /// Read by CreateSetttingStruct and Block to choose between block and unblock.
        /// </summary>
        bool isBlocking = false;
        string inviteUuid = null;
        /// <summary>
        /// Marks a target that is not in RoomInfoManager's join list; StuffInfo's callbacks and
        /// ChangeCharacterUUID also write it.
        /// </summary>
        private bool isAlreadyLeaveRoom = false;
        /// <summary>
        /// Read by OnClickRequest, OnClickReject and OnClickAccept to pick which request to send.
        /// </summary>
        Mode mode_ = Mode.Normal;

        /// <summary>
        /// プロフィールポップアップの初期化をする起点。
        /// </summary>
        /// <param name="character_uuid"></param>
        /// <param name="mode"></param>
        public void Initialize(string character_uuid, Mode mode = Mode.Normal)
        {

            // Fills localizeTexts using the TEXT_UI_PROFILEUSER names as keys, so the array must
            // follow that enum's order, as the EnumNamedArray attribute lays it out.
            Singleton<LocalizeTextManager>.Instance.SetUITexts(transform, localizeTexts, System.Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_PROFILEUSER)));

            if (profileTradeButtonText != null)
            {
                profileTradeButtonText.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_profilepopup_12_3");
            }

            // Only the title whose index equals the mode stays visible; e.g. Mode.ApplyNameCard
            // (7) keeps titles[7] on and hides every other entry.
            for (int i = 0; i < titles.Length; i++)
            {
                titles[i].SetActive(i == (int)mode);
            }

            if (avatarNowloading != null)
            {
                avatarNowloading.SetActive(false);
            }
            // Each mode-dependent button starts hidden, so that re-running Initialize on the same
            // popup, as Block does after unblocking, doesn't keep buttons from an earlier call.
            avatarShadow.SetActive(false);
            hostFunctionButton.SetActive(false);

            reportButton.SetActive(false);
            kickButton.SetActive(false);
            userIdCopyButton.SetActive(false);
            if (profileTradeButton != null)
                profileTradeButton.SetActive(false);
            voiceChatApply.SetActive(false);
            requestButton.SetActive(false);
            rejectButton.SetActive(false);
            acceptButton.SetActive(false);
            cancelButton.SetActive(false);
            
            // Stored for the handlers that act on the uuid and mode rather than on the fetched
            // characterInfo, such as OnClickRequest, Report, Kick and VoiceChatApply.
            character_uuid_ = character_uuid;
            mode_ = mode;

            // Outside Normal mode every sibling in the close button's row is hidden first,
            // closeButton included. The branches below then re-enable just the pair the mode
            // needs, and the wider spacing separates those two.
            if (mode != Mode.Normal)
            {
                for (int i = 0; i < closeButton.transform.parent.childCount; i++)
                {
                    closeButton.transform.parent.GetChild(i).gameObject.SetActive(false);
                }
                HorizontalLayoutGroup horizon = closeButton.transform.parent.GetComponent<HorizontalLayoutGroup>();
                if (horizon != null)
                {
                    horizon.spacing = 100;
                }
            }

            

            // The logged-in uuid decides between another user's profile and the viewer's own.
            // userType is set before SetUserTypeButton is called, because that method reads it.
            if (SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid != character_uuid)
            {
                userType = UserType.OtherUser;
                // DirectRequestPrivateTextChat shares these buttons with the request modes, but it
                // is not among the modes that return early below, so it still loads profile data
                // and the avatar.
                if (mode == Mode.DirectRequestPrivateTextChat || mode == Mode.RequestPrivateTextChat || mode == Mode.RequestPrivateVoiceChat || mode == Mode.RequestNameCard)
                {
                    requestButton.SetActive(true);
                    cancelButton.SetActive(true);
                }
                else if (mode == Mode.ApplyPrivateTextChat || mode == Mode.ApplyPrivateVoiceChat)
                {
                    rejectButton.SetActive(true);
                    acceptButton.SetActive(true);
                }
                else if (mode == Mode.ApplyNameCard)
                {
                    // ApplyNameCard gets close and report instead of accept and reject; in that
                    // mode OnClickAccept and OnClickReject only close popups.
                    closeButton.SetActive(true);
                    reportButton.SetActive(true);
                }
                else
                {
                    SetUserTypeButton(true);
                    closeButton.SetActive(true);
                    // Normal mode for another user. Report visibility depends on both sides' staff
                    // grades: e.g. a target of grade Staff hides report when the viewer has no
                    // StaffInfo in the room, while a target with no StaffInfo, or with any grade
                    // outside the four listed, always shows it.
                    string myUserId = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
                    Delta.Network.Container.StaffInfo mystaffInfo = SingletonMonoBehaviour<RoomInfoManager>.Instance.GetStaffInfo(myUserId);
                    StaffInfo staffInfo = SingletonMonoBehaviour<RoomInfoManager>.Instance.GetStaffInfo(character_uuid);
                    if (staffInfo != null)
                    {
                        switch (staffInfo.gradeId)
                        {
                            case StaffInfo.GradeId.Exhibitor:
                            case StaffInfo.GradeId.Staff:
                            case StaffInfo.GradeId.Owner:
                            case StaffInfo.GradeId.Master:
                                //相手がスタッフ、自分がスタッフではない場合、報告ボタンを非表示に変更
                                if (mystaffInfo == null)
                                {
                                    reportButton.SetActive(false);
                                }
                                else
                                {
                                    reportButton.SetActive(true);
                                }
                                break;
                            default:
                                reportButton.SetActive(true);
                                break;
                        }
                    }
                    else
                    {
                        reportButton.SetActive(true);
                    }

                    //プロフィール交換
                    if (profileTradeButton != null && SingletonMonoBehaviour<UserInfoManager>.Instance?.eventTicketInfo?.isProfileExchange == true)
                    {
                        profileTradeButton.SetActive(true);
                    }

                    // Host functions are offered when the viewer's own grade is Master, Owner,
                    // Staff or Developer; Exhibitor, and viewers without StaffInfo, don't get the
                    // button.
                    StaffInfo myStaffInfo = SingletonMonoBehaviour<RoomInfoManager>.Instance.GetStaffInfo(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid);
                    if(myStaffInfo != null)
                    {
                        if (myStaffInfo.gradeId == StaffInfo.GradeId.Master || myStaffInfo.gradeId == StaffInfo.GradeId.Owner || myStaffInfo.gradeId == StaffInfo.GradeId.Staff || myStaffInfo.gradeId == StaffInfo.GradeId.Developer)
                        {
                            hostFunctionButton.SetActive(true);
                        }
                    }
                    voiceChatApply.SetActive(true);
                    if(directTextChatButton != null)
                    {
                        directTextChatButton.SetActive(true);
                    }
                }
            }
			else
			{
				userType = UserType.User;
                // Own profile. When PopupManager.GetPopup() returns some other popup, the own-user
                // buttons are shown without a close button; when it returns this popup, both
                // button sets are hidden and only close remains.
                if (PopupManager.Instance.GetPopup() != this)
                {
                    SetUserTypeButton(false);
                    closeButton.SetActive(false);
				}
				else
				{
                    foreach(var o in userObjects)
                    {
                        o.SetActive(false);
                    }
                    foreach (var o in otherUserObjects)
                    {
                        o.SetActive(false);
                    }
                    closeButton.SetActive(true);
                }
			}
            // Profile text editing is wired only for the viewer's own profile in Normal mode, and
            // never for guests without full abilities. When inactive, the collider button is
            // disabled and the Callback is left unchanged.
            if (toProfileTextEditButtons != null)
            {
                foreach(var toProfile in toProfileTextEditButtons)
                {
                    if (toProfile != null)
                    {
                        bool isActive = (mode == Mode.Normal && userType == UserType.User);
                        if(AppConfig.IsJoinGuest && !AppConfig.IsUseAllAbility)
                        {
                            isActive = false;
                        }
                        if(toProfile.ColliderButton != null)
                        {
                            toProfile.ColliderButton.enabled = isActive;
                        }
                        if (isActive)
                        {
                            toProfile.Callback = ProfileTextEdit;
                        }
                    }
                }
            }

            //各ボタンの初期化
            foreach (var b in favoriteButton)
            {
                b.SetActive(false);
            }

            // Cast buttons and the user icon are reset before the fetch; the reply handler
            // considers cast buttons again only for a host viewing a non-host.
            SetCastButton(CastButtonId.None);
            userBaseInfoDisplayController.SetIcon(UserBaseInfoDisplayController.IconId.None);

            // Initialize only ever sets this flag to true; clearing it is left to
            // ChangeCharacterUUID and StuffInfo.
            if(SingletonMonoBehaviour<RoomInfoManager>.Instance.joinUserList.Find(s=>s.characterUuid == character_uuid) == null)
            {
                isAlreadyLeaveRoom = true;
            }

            // Displayed fields are blanked so a previous target's data isn't shown while the new
            // request is pending.
            userBaseInfoDisplayController.name = "";
            userBaseInfoDisplayController.uuid = "";
            profileSentence.text = "";
            comment.text = "";
            requestMessage?.SetActive(false);

            // This line reads profileTradeButton without the null check used earlier, so the
            // prefab must assign it. userObjects[4] must contain a Text.
            string btnStr = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_profilepopup_12_3");
            profileTradeButton.GetComponentInChildren<UnityEngine.UI.Text>().text = btnStr;
            btnStr = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_profilepopup_12_1");
            userObjects[4].GetComponentInChildren<UnityEngine.UI.Text>().text = btnStr;

            // RequestPrivateTextChat, RequestPrivateVoiceChat and RequestNameCard stop here, with
            // no profile fetch and no avatar. characterInfo keeps whatever it held before, which
            // is why OnClickRequest works from character_uuid_.
            if (mode == Mode.RequestPrivateTextChat || mode == Mode.RequestPrivateVoiceChat || mode == Mode.RequestNameCard)
            {
                return;
            }

            // Buttons that act on the fetched profile are disabled until the reply arrives. If the
            // reply is not OK, or the popup was deactivated meanwhile, they stay disabled.
            InteractableButton(hostFunctionButton, false);
            InteractableButton(reportButton, false);
            InteractableButton(kickButton, false);
            InteractableButton(directTextChatButton, false);
            InteractableButton(userIdCopyButton, false);
            InteractableButton(profileTradeButton, false);
            InteractableButton(voiceChatApply, false);
            InteractableButton(userObjects[2], false);
            InteractableButton(userObjects[3], false);
            InteractableButton(userObjects[4], false);
            InteractableButton(userObjects[1], false);
            foreach(var castButton in castButtons)
            {
                InteractableButton(castButton, false);
            }
            InteractableButton(cancelButton, false);
            InteractableButton(requestButton, false);
            //表示に時間がかかりそうなものを後からセットする。
            BaseRequestData baseRequestData = ProfileDetailContainer.GetRequestData(character_uuid);
            // The reply handler runs later, after the avatar coroutine at the end of this method
            // has already started, so the two loads proceed independently.
            WebRequestManager.Instance.StartRequest("profile/detail", WebRequestManager.ReceiveType.Json, baseRequestData,
                async () =>
                {
                    ProfileDetailResponse result = ProfileDetailContainer.GetResponse(WebRequestManager.Instance.JsonText);

                    if (result.__bas.result == "OK")
                    {
                        // A popup that was deactivated before the reply arrived ignores the reply.
                        if (!gameObject.activeSelf)
                        {
                            return;
                        }
                        InteractableButton(hostFunctionButton, true);
                        InteractableButton(reportButton, true);
                        InteractableButton(kickButton, true);
                        InteractableButton(directTextChatButton, true);
                        InteractableButton(userIdCopyButton, true);
                        InteractableButton(profileTradeButton, true);
                        InteractableButton(voiceChatApply, true);
                        InteractableButton(userObjects[2], true);
                        InteractableButton(userObjects[3], true);
                        InteractableButton(userObjects[4], true);
                        InteractableButton(userObjects[1], true);
                        foreach (var castButton in castButtons)
                        {
                            InteractableButton(castButton, true);
                        }
                        InteractableButton(cancelButton, true);
                        InteractableButton(requestButton, true);

                        var data = result.__dat.character;
                        characterInfo = data;

                        // そのユーザとブロック取引しているか。
                        if (characterInfo.isBlocked)
                        {
                            // isBlocking is refreshed only when the server reports isBlocked;
                            // otherwise it keeps its previous value.
                            isBlocking = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.CheckBlockList(character_uuid);
                        }

                        // セットする情報
                        userBaseInfoDisplayController.name = data.name;
                        userBaseInfoDisplayController.uuid = data.characterUuid;
                        if (profileSentence != null)
                        {
                            profileSentence.text = data.profile;
                        }
                        // コメント
                        if (comment != null)
                        {
                            comment.text = data.comment;
                        }
                        // お知らせ情報
                        roomInfo = result.__dat.room;
                        
                        // フレンド数
                        SetFriendButtonType(data.friendStatus, data.friendPublicStatus);

                        // DMボタンの表示を変更
                        DMSwitch[] dmso = GetComponentsInChildren<DMSwitch>();
                        if (dmso != null)
                        {
                            foreach (DMSwitch dms in dmso)
                            {
                                // Each DMSwitch child gets the target's name and uuid, whether the
                                // target is another user, and the server's blocked flag.
                                dms.SetUserInfo(data.name, data.characterUuid, userType == UserType.OtherUser , data.isBlocked);
                            }
                        }

                        muteIcon.SetActive(false);

                        gameObject.SetActive(true);
                        if (thumbnailImage)
                        {
                            // LoadThumbnail is handed to PopupBase as the after-open-animation
                            // callback only when a thumbnail image is assigned.
                            afterOpenAnimationCallback = LoadThumbnail;
                        }
                        gameObject.SetActive(true);
                        userBaseInfoDisplayController.Update();

                        // Cast controls are considered only when a room is loaded, the viewer
                        // holds host authority, and the target is another user without host
                        // authority. A target already in the staff infos is given Dismissal; any
                        // other target is given Appointment.
                        if (SingletonMonoBehaviour<RoomInfoManager>.Instance.roomInfo != null &&
                            SingletonMonoBehaviour<UserInfoManager>.getInstance.userRoomAuthority == IW_AuthorityType.AUTHORITY_TYPE_HOST &&
                            userType == UserType.OtherUser &&
                            SingletonMonoBehaviour<RoomInfoManager>.Instance.GetSearchAuthority(data.characterUuid) != IW_AuthorityType.AUTHORITY_TYPE_HOST)
                        {
                            if (SingletonMonoBehaviour<RoomInfoManager>.Instance.IsExistStaffInfos(data.characterUuid))
                            {
                                SetCastButton(CastButtonId.Dismissal);
                            }
                            else
                            {
                                SetCastButton(CastButtonId.Appointment);
                            }
                        }
                    }
                }, null);

            // Cloud gaming hides userObjects[3] after SetUserTypeButton has set it, overriding
            // that choice.
            if (AppConfig.IsCloudGaming) { userObjects[3].SetActive(false); }
			// The preview is initialised and the avatar coroutine is started right away rather
			// than inside the reply handler, so the avatar loads while the profile text is still
			// pending.
			previewAvatarControl.Initialize();
			StartCoroutine(SetUpAvatarCoroutine(character_uuid));
        }

        /// <summary>
        /// Switches a GameObject's Button, skipping objects that are missing or have no Button. For
        /// animation-driven buttons, the disabled trigger is set to "Normal" while the button is
        /// disabled, so a button locked during loading animates as normal instead of grayed;
        /// re-enabling sets it back to "Disabled".
        /// </summary>
        void InteractableButton(GameObject obj, bool interactable)
        {
            if (!obj)
            {
                return;
            }
            Button btn = obj.GetComponent<Button>();
            if (!btn)
            {
                return;
            }
            if (btn.transition == Selectable.Transition.Animation)
            {
                btn.animationTriggers.disabledTrigger = interactable ? "Disabled" : "Normal";
            }
            btn.interactable = interactable;
        }

        /// <summary>
        /// Chooses the preview avatar source, then builds the avatar. For another user it fetches
        /// profile/detail again and takes, in order of preference: avatarDetail as a binary code;
        /// then avatarBinaryCode plus a version looked up through BinaryInfoAvatarContainer; then a
        /// default avatar preset. For the viewer, it reloads save data only when no original avatar
        /// is held yet.
        /// </summary>
        private IEnumerator SetUpAvatarCoroutine(string character_uuid = null)
        {
            DefaultAvatarContainer.Data customAvatarData = null;

            if (string.IsNullOrEmpty(character_uuid) == false &&
                SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid != character_uuid)
            {
                // Resets the original avatar before a source is chosen for this target.
                previewAvatarControl.ResetOriginalAvatar();

                //相手の詳細情報を取る
                ProfileDetailData character = null;
                // The request completes through a callback, so the coroutine polls isCompleted
                // every frame. character stays null when the reply is not OK (after an error
                // popup) or carries no data, and the coroutine then ends before the shadow or
                // render texture is touched.
                bool isCompleted = false;
                BaseRequestData baseRequestData = ProfileDetailContainer.GetRequestData(character_uuid);
                WebRequestManager.Instance.StartRequest("profile/detail", WebRequestManager.ReceiveType.Json, baseRequestData,
                () =>
                {
                    ProfileDetailResponse result = ProfileDetailContainer.GetResponse(WebRequestManager.Instance.JsonText);

                    if (result.__bas.result == "OK")
                    {
                        if (result.__dat != null)
                        {
                            character = result.__dat;
                        }
                    }
                    else
                    {
                        ErrorPopup.CreateTypeAPI(result.__err.errMsg, result.__err.errCode);
                    }
                    isCompleted = true;
                }, null);
                while (!isCompleted) { yield return null; }
                if (character == null) { yield break; }
                if (string.IsNullOrEmpty(character.character.avatarDetail) == false)
                {
                    AvatarInfo info = new AvatarInfo();
                    info.binaryCode = character.character.avatarDetail;
                    previewAvatarControl.SetOriginalAvatar(info);
                }
                else if (character.character.avatarBinaryCode != null && character.character.avatarBinaryCode != "")
                {
                    //バイナリコードからデータを取る
                    BinaryInfoAvatarInfo binaryInfo = null;
                    bool isBinaryCompleted = false;
                    // The binary code alone is not used here: its version comes from this second
                    // request, and both go into the AvatarInfo.
                    BaseRequestData baseBinaryRequestData = BinaryInfoAvatarContainer.GetRequestData(character.character.avatarBinaryCode);
                    WebRequestManager.Instance.StartRequest(BinaryInfoAvatarContainer.URL, WebRequestManager.ReceiveType.Json, baseBinaryRequestData,
                    () =>
                    {
                        BinaryInfoAvatarResponse result = BinaryInfoAvatarContainer.GetResponse(WebRequestManager.Instance.JsonText);

                        if (result.__bas.result == "OK")
                        {
                            if (result.__dat.binaryInfo != null)
                            {
                                binaryInfo = result.__dat.binaryInfo;
                            }
                        }
                        else
                        {
                            ErrorPopup.CreateTypeAPI(result.__err.errMsg, result.__err.errCode);
                        }
                        isBinaryCompleted = true;
                    }, null);
                    while (!isBinaryCompleted) { yield return null; }
                    if (binaryInfo == null) { yield break; }
                    AvatarInfo avatarInfo = new AvatarInfo();
                    avatarInfo.binaryCode = character.character.avatarBinaryCode;
                    avatarInfo.binaryVersion = binaryInfo.binaryVersion;
                    previewAvatarControl.SetOriginalAvatar(avatarInfo);
                }
                else
                {
                    // チケットプリセット登録かアバタープリセットを取得する
                    bool isPresetEnd = false;
                    // Takes the first entry whose characterUuid matches. Only this path sets
                    // customAvatarData, which CreateAvatar receives later; on a failed request or
                    // no match it stays null.
                    DefaultAvatarContainer.Detail.Request(character_uuid, (DefaultAvatarContainer.Detail.DetailData[] responseData) =>
                    {
                        if (responseData != null)
                        {
                            foreach (var data in responseData)
                            {
                                if (data != null && data.characterUuid == character_uuid)
                                {
                                    customAvatarData = data.defaultAvatar;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            Debug.Log("Not Found Default Avatar Save Data.");
                        }

                        isPresetEnd = true;
                    }
                    , (int er, ErrorContainer coutainer) =>
                    {
                        // The error callback only ends the wait, so the coroutine continues
                        // without a preset.
                        isPresetEnd = true;
                    }, false);

                    while (!isPresetEnd)
                    {
                        yield return null;
                    }
                }
            }
            else
            {
                //自分のセーブデータを取る。
                if (previewAvatarControl.OriginalAvatarInfo == null)
                {
                    // Waits for the save data reload to finish, because CreateAvatar follows.
                    yield return previewAvatarControl.RefleshSaveData();
                }
            }
            // Shadow and render texture are hidden while the avatar is built and shown again only
            // once it exists.
            avatarShadow.SetActive(false);

            if(avatarRenderTexture)
            {
                avatarRenderTexture.gameObject.SetActive(false);
            }
            yield return previewAvatarControl.CreateAvatar(() =>
            {
                // The shadow returns only if the render texture is enabled. In the ticket flow,
                // SetUserTypeButton disables the render texture for the viewer's own profile
                // outside a room, so no shadow appears there.
                if(avatarRenderTexture.enabled)
                {
                    avatarShadow.SetActive(true);
                }
            }, customAvatarData);

            // The render texture is shown only once previewAvatarControl.avatar exists, checked
            // once per frame.
            while (previewAvatarControl.avatar == null)
            {
                yield return null;
            }

            if(avatarRenderTexture)
            {
                avatarRenderTexture.gameObject.SetActive(true);
            }
        }

		/// <summary>
		/// Embeds the popup in the game menu: the background, board and subMenuNonActive objects
		/// are hidden and the Animator is disabled. SetProfile then adds PC resizing, and the
		/// user's own status is requested.
		/// </summary>
		public void SetGameMenu() {
            backGroundImg.enabled = false;
            backGroundImg.rectTransform.localPosition = new Vector3(0f, 0f, 0f);
            backGroundBoard.enabled = false;
			foreach (GameObject p in subMenuNonActive)
			{
				p.SetActive(false);
			}
            GetComponent<Animator>().enabled = false;

            SetProfile();
            SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.GetMyStatus();
        }

        /// <summary>
        /// Only on PC: turns off the background image's ContentSizeFitter and then watches, each
        /// frame of this component's Update, the first camera's scaled pixel size.
        /// </summary>
        private void SetProfile()
        {
            if(SingletonMonoBehaviour<DeviceTypeManager>.Instance.device == DeviceTypeManager.Device.Pc)
            {
                backGroundImg.gameObject.GetComponent<ContentSizeFitter>().enabled = false;

                //追従させる親となるCanvasを探す
                SearchCanvasScaler(gameObject);

                //サイズに変更があった際、Poseの左右をはみ出さないように調整する
                this.UpdateAsObservable()
                    .Subscribe(_ =>
                    {
                        // Camera.allCameras[0] needs at least one enabled camera. A resize is
                        // scheduled only when the size differs from the last recorded one.
                        var windowSize = new Vector2(Camera.allCameras[0].scaledPixelWidth, Camera.allCameras[0].scaledPixelHeight);
                        if (windowSize != windowPrevSize_)
                        {
                            windowPrevSize_ = windowSize;
                            // The resize waits one frame and then forces a canvas rebuild, so
                            // avatarAreaRect's size reflects the new window before it is read.
                            Observable.TimerFrame(1).Subscribe(x =>
                            {
                                Canvas.ForceUpdateCanvases();
                                UpdateAvatarSize(windowSize);
                            });
                        }
                    });
            }
        }

        /// <summary>
        /// Walks up from obj, starting with obj itself, to the first object with a CanvasScaler and
        /// stores that scaler. Reaching the root without one logs an error and leaves canvasScaler_
        /// null, which makes UpdateAvatarSize do nothing.
        /// </summary>
        private void SearchCanvasScaler(GameObject obj)
        {
            if (obj.GetComponent<CanvasScaler>() == null)
            {
                if (obj.transform.parent != null)
                {
                    SearchCanvasScaler(obj.transform.parent.gameObject);
                }
                else
                {
                    Debug.LogError("Canvas Scalerがない。");
                }
            }
            else
            {
                canvasScaler_ = obj.GetComponent<CanvasScaler>();
            }
        }

        /// <summary>
        /// Sizes the first child of avatarAreaRect. Nothing happens when the area is inactive or no
        /// CanvasScaler was found.
        /// </summary>
        private void UpdateAvatarSize(Vector2 windowSize)
        {
            if (avatarAreaRect.gameObject.activeSelf && canvasScaler_ != null)
            {
                //avatar上のレンダーカメラの描画領域を変更する(一番大きく表示されたサイズ準拠の可変)
                RectTransform rectTrans = avatarAreaRect.transform.GetChild(0).GetComponent<RectTransform>();
                // FitWidth_HightFixed モード　ウインドウサイズ(Width/Height)に追従しない
                if (canvasScaler_.uiScaleMode == CanvasScaler.ScaleMode.ScaleWithScreenSize)
                {
                    // Under ScaleWithScreenSize the canvas itself scales with the screen, so the
                    // draw area keeps the fixed 500 by 800.
                    rectTrans.sizeDelta = new Vector2(DefaultAvatarWidth, DefaultAvatarHieght);
                }
                else
                {
                    // Otherwise the size follows the window: width grows with window height beyond
                    // 648, height with window width beyond 1150. For 1920 by 1080 that gives 1080
                    // - 648 + 500 = 932 wide and 1920 - 1150 + 800 = 1570 tall. If avatarAreaRect
                    // is taller than 1570, the child gets 932 by 1570; otherwise it copies the
                    // area's size.
                    var avatarWidth = windowSize.y - 648f + DefaultAvatarWidth;
                    var avatarHeight = windowSize.x - 1150f + DefaultAvatarHieght;
                    //Poseをはみ出してたら
                    if (avatarAreaRect.sizeDelta.y > avatarHeight)
                    {
                        //横がはみ出ないように再計算して調整
                        rectTrans.sizeDelta = new Vector2(avatarWidth, avatarHeight);
                    }
                    else
                    {
                        rectTrans.sizeDelta = avatarAreaRect.sizeDelta;
                    }
                }
            }
        }

		/// <summary>
		/// Given to PopupProfileSocialList.Initialize by Friend, FriendList and FavoriteList as a
		/// callback; it only closes this popup.
		/// </summary>
		public void SelectNodeOpenProfile()
		{
			Close();
		}
		public void Cancel()
		{
            Close();
		}
        /// <summary>
        /// In a room with parallel rooms, a target who is parallel staff can't be messaged: a fixed
        /// message popup is shown and nothing is sent. Otherwise the private text chat request goes
        /// out over RPC, the chat box opens on its private tab for this user, and the popup closes.
        /// </summary>
        public void DirectTextChatOpen()
        {
            if (SingletonMonoBehaviour<MoveManager>.Instance.roomAllowData.parallelRoomNum != 0)
            {
                if (SingletonMonoBehaviour<RoomInfoManager>.Instance.IsParallelStaff(characterInfo?.characterUuid) == true)
                {
                    PopupCommonOk popup = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true) as PopupCommonOk;
                    popup.Initialize(
                        Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                        "相手が運営のため送信できません。",
                        null, null, true);
                    return;
                }
            }
            // If the login uuid can't be read, an empty string is sent as the sender.
            SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar.RpcSend_PrivateTextChat_Request(SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "", characterInfo?.characterUuid);
            MainMenu.Instance.PileUp.OnClickChatBoxOpen();
            UiPileupTab pileUpChatTabPrivate = null;
            UiPileupTab pileUpChatTabUserList = null;
            PileupTabMenu pileUpChatLogTabMenu = MainMenu.Instance.PileUp.GetPileUpLeftUI(PileUpArea.Type.ChatLog, PileUpArea.SubType.None).GetComponent<PileupTabMenu>();
            // When several tabs carry the same flag, the last one found is used. The tab switch
            // happens only when both the private tab and the private user list tab exist.
            for (int i = 0; i < pileUpChatLogTabMenu.pileupTabs.Count; i++)
            {
                UiPileupTab pileupTab = pileUpChatLogTabMenu.pileupTabs[i];
                if(pileupTab.pileupTabFlag == PileupTabFlag.Private)
                {
                    pileUpChatTabPrivate = pileupTab;
                }
                else if (pileupTab.pileupTabFlag == PileupTabFlag.PrivateUserList)
                {
                    pileUpChatTabUserList = pileupTab;
                }
            }
            if(pileUpChatTabPrivate != null && pileUpChatTabUserList != null)
            {
                // characterInfo may still be null if the profile reply hasn't arrived; empty uuid
                // and name are passed then.
                SingletonMonoBehaviour<UiRTDirectTextChatLog>.Instance.SetUserUUID(characterInfo?.characterUuid ?? "", characterInfo?.name ?? "");
                pileUpChatLogTabMenu.OnPressTab(pileUpChatTabPrivate, pileUpChatTabUserList);
            }

            Close();
        }
        public void OnClickRequest()
        {
            // Does nothing without a target uuid. After the same parallel staff check as
            // DirectTextChatOpen, the mode picks the request. Text chat modes send the RPC and
            // close. Voice chat sends an apply and leaves the popup open. Name card opens the
            // profile trade screen with true as the last argument.
            if (!string.IsNullOrEmpty(character_uuid_))
            {
                if (SingletonMonoBehaviour<MoveManager>.Instance.roomAllowData.parallelRoomNum != 0 && SingletonMonoBehaviour<RoomInfoManager>.Instance.IsParallelStaff(character_uuid_) == true)
                {
                    PopupCommonOk popup = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true) as PopupCommonOk;
                    popup.Initialize(
                        Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                        "相手が運営のため\n申請できませんでした。",
                        null, null, true);
                    return;
                }

                if (mode_ == Mode.DirectRequestPrivateTextChat || mode_ == Mode.RequestPrivateTextChat)
                {
                    SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar.RpcSend_PrivateTextChat_Request(SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "", character_uuid_);
                    Close();
                }
                else if (mode_ == Mode.RequestPrivateVoiceChat)
                {
                    SingletonMonoBehaviour<PrivateVoiceChatManager>.Instance.SendApply(character_uuid_);
                }
                else if (mode_ == Mode.RequestNameCard)
                {
                    MainMenu.Instance.ProfileTrade(character_uuid_, this?.characterInfo?.name == null ? "" : this.characterInfo?.name, true);
                }
            }
        }

        public void OnClickReject()
        {
            // All popups are closed first, and the reject is sent from CloseAllPopup's callback.
            // ApplyNameCard only closes, and Normal or request modes do nothing.
            if (mode_ == Mode.ApplyPrivateTextChat)
            {
                PopupManager.Instance.CloseAllPopup(() =>
                {
                    SingletonMonoBehaviour<PrivateTextChatManager>.Instance.SendReject(character_uuid_);
                });
            }
            else if (mode_ == Mode.ApplyPrivateVoiceChat)
            {
                PopupManager.Instance.CloseAllPopup(() =>
                {
                    SingletonMonoBehaviour<PrivateVoiceChatManager>.Instance.SendReject(character_uuid_);
                });
            }
            else if (mode_ == Mode.ApplyNameCard)
            {
                PopupManager.Instance.CloseAllPopup(() =>
                {
                    //nop
                });
            }
        }

        public void OnClickAccept()
        {
            // Mirrors OnClickReject with accept calls; for ApplyNameCard, accepting also only
            // closes popups.
            if (mode_ == Mode.ApplyPrivateTextChat)
            {
                PopupManager.Instance.CloseAllPopup(() =>
                {
                    SingletonMonoBehaviour<PrivateTextChatManager>.Instance.SendAccept(character_uuid_);
                });
            }
            else if (mode_ == Mode.ApplyPrivateVoiceChat)
            {
                PopupManager.Instance.CloseAllPopup(() =>
                {
                    SingletonMonoBehaviour<PrivateVoiceChatManager>.Instance.SendAccept(character_uuid_);
                });
            }
            else if (mode_ == Mode.ApplyNameCard)
            {
                PopupManager.Instance.CloseAllPopup(() =>
                {
                    //nop
                });
            }
        }

        public void DestroyPreviewAvatar()
        {
            previewAvatarControl.DestroyPreviewAvatar();
        }

		public void Friend()
		{
            // Acts on whichever friendButton entry is visible, checked in the order Registration,
            // Cancel, Reject, Accept. SetButtonChange leaves exactly one of them active.
            if (friendButton[(int)ProfileButtonType.Registration].activeSelf)
            {
                // フレンド申請
                SocialManager.FriendRequest(userBaseInfoDisplayController.uuid,
                    () =>
                    {
                        // After a request is sent, the Reject entry is shown, the same state
                        // SetFriendButtonType gives friendStatus Request.
                        SetButtonChange(friendButton, (int)ProfileButtonType.Reject, (int)ProfileButtonType.MAX);
                    });

            }
			// フレンド解除
			else if (friendButton[(int)ProfileButtonType.Cancel].activeSelf)
			{
                SocialManager.FriendRemove(characterInfo, "解除", "を解除", ProfileButtonType.Cancel,
                    () => {
                        // Removing a friend lowers the displayed count by one.
                        SetFriendTextNum(-1);
                        SetButtonChange(friendButton, (int)ProfileButtonType.Registration, (int)ProfileButtonType.MAX);
                    });
            }
            // フレンド申請却下
            else if (friendButton[(int)ProfileButtonType.Reject].activeSelf)
            {
                SocialManager.FriendRemove(characterInfo, "申請却下", "申請を却下", ProfileButtonType.Reject,
                    () => {
                        SetButtonChange(friendButton, (int)ProfileButtonType.Registration, (int)ProfileButtonType.MAX);
                    });
            }
            // フレンド申請受ける
            else if (friendButton[(int)ProfileButtonType.Accept].activeSelf)
            {
                // On the viewer's own profile the Accept entry opens the list of received requests
                // instead of accepting; SetFriendButtonType always shows Accept there.
                if (userType == UserType.User)
                {
                    // フレンド申請一覧画面へ遷移
                    PopupProfileSocialList socialProfileList =
                        PopupManager.Instance.OpenPopup("Profile_list") as PopupProfileSocialList;
                    // ここで、必要な情報送る
                    socialProfileList.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_profilepopup_1_1"), userBaseInfoDisplayController.uuid, SocialType.Requested, userType, SelectNodeOpenProfile);
                }
                else
                {
                    // Accepting lowers the pending request count and raises the displayed friend
                    // count by one.
                    SocialManager.FriendAccept(characterInfo,
                    () =>
                    {
                        NonActiveFriendRequestBatch();
                        SetFriendTextNum(1);
                    });
                }
            }
        }
		public void Favorite()
		{
            // お気に入りにする
            if (favoriteButton[0].activeSelf)
			{
                // favoriteButton[0] registers and favoriteButton[1] cancels; both success
                // callbacks are empty, so the buttons are not switched here.
                SocialManager.FavoriteRegistration(characterInfo, () => { });
            }
            // お気に入り解除
            else if (favoriteButton[1].activeSelf)
            {
                SocialManager.FavoriteCancel(characterInfo, () => {  });
            }
        }

        public void CastAppointment()
        {
            // On success, the target is recorded locally as a Cast role with Guest grade, then the
            // cast buttons, the icon and the main scene's display for that uuid are refreshed.
            // CastDismissal reverses these steps after its own request.
            SocialManager.CastAppointment(characterInfo,
                () => {
                    SingletonMonoBehaviour<RoomInfoManager>.Instance.AddStaffInfos(new StaffInfo(StaffInfo.RoleId.Cast, StaffInfo.GradeId.Guest, 
                        characterInfo.characterUuid, characterInfo.name));
                    SetCastButton(CastButtonId.Dismissal);
                    userBaseInfoDisplayController.SetIcon(UserBaseInfoDisplayController.IconId.Cast);
                    SingletonMonoBehaviour<MainScene>.Instance.UpdateUserBaseInfoDisplay(characterInfo.characterUuid);
                });
        }

        public void CastDismissal()
        {
            SocialManager.CastDismissal(characterInfo,
                () => {
                    SingletonMonoBehaviour<RoomInfoManager>.Instance.DeleteStaffInfos(characterInfo.characterUuid);
                    SetCastButton(CastButtonId.Appointment);
                    userBaseInfoDisplayController.SetIcon(UserBaseInfoDisplayController.IconId.None);
                    SingletonMonoBehaviour<MainScene>.Instance.UpdateUserBaseInfoDisplay(characterInfo.characterUuid);
                });
        }

        /// <summary>
        /// Both list openers pass the uuid shown in userBaseInfoDisplayController, which is empty
        /// until the profile reply arrives, along with userType and SelectNodeOpenProfile.
        /// </summary>
        public void FriendList()
        {
            // フレンド一覧画面へ遷移
            PopupProfileSocialList socialProfileList =
            PopupManager.Instance.OpenPopup("Profile_list") as PopupProfileSocialList;
            // ここで、必要な情報送る
            socialProfileList.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_profilepopup_2_1"), userBaseInfoDisplayController.uuid, SocialType.Friend, userType, SelectNodeOpenProfile);
        }

        public void FavoriteList()
        {
            // お気に入り一覧画面へ遷移
            PopupProfileSocialList socialProfileList =
            PopupManager.Instance.OpenPopup("Profile_list") as PopupProfileSocialList;
            // ここで、必要な情報送る
            socialProfileList.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_profilepopup_3_1"), userBaseInfoDisplayController.uuid, SocialType.Favorite, userType, SelectNodeOpenProfile);
        }

        // 歯車ボタンを押した時のモーダル
        public void OpenExpandAction()
        {
            // The action passed in closes the settings popup and runs right after Block or Mute
            // from their entries.
            CommonSetting commonSettingPopup = PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/Common_setting") as CommonSetting;

            commonSettingPopup.Initialize(CreateSetttingStruct( ()=> { commonSettingPopup.Close(); }));
        }

        // 歯車モーダルの中身
        Dictionary<string, Action> CreateSetttingStruct(Action close = null)
        {
            // Keys are the localized labels, so the three labels must differ or Add throws. The
            // block and mute labels change with isBlocking and characterInfo.isMuted, so
            // characterInfo must be loaded.
            Dictionary<string, Action> set = new Dictionary<string, Action>();
            // ブロック＝冒頭で判定
            string str = isBlocking ? Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_profilepopup_4_1") : Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_profilepopup_4_2");
            set.Add(str, () => { Block(); close?.Invoke(); });
            // ミュート＝バックエンドで判断している
            str = characterInfo.isMuted ? Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_profilepopup_4_3") : Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_profilepopup_4_4");
            set.Add(str, () => { Mute(); close?.Invoke(); });
            // Kick's confirmation opens stacked on the settings, so the settings' close that followed closed it (the page on
            // top) at once: it opens once the settings have closed.
            set.Add(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_profilepopup_4_5"), () => { PopupManager.Instance.GetPopup().Close(Kick); });
            return set;
        }
        public void Block()
        {
            // When blocking, a confirmation offers to unblock, and on success isBlocking is
            // cleared and the popup is rebuilt. Otherwise a confirmation offers to block: OK
            // closes this popup before the block request is sent, and the block's success callback
            // does nothing.
            if (isBlocking) {
                Common2ButtonPopup commonPopup = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button") as Common2ButtonPopup;

                commonPopup.Initialize(
                    Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_profilepopup_5_1"),
                    Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_profilepopup_5_2", characterInfo.name),
                    new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"), () =>
                    {
                        SocialManager.BlockCancel(characterInfo, () =>
                        {
                            isBlocking = false;
                            // The rebuild uses Normal mode whatever mode the popup was first
                            // opened with.
                            Initialize(characterInfo.characterUuid);
                        });
                    }, true, ""),
                    null, 1000
                );
            }
            else {
                Common2ButtonPopup commonPopup = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button") as Common2ButtonPopup;
                commonPopup.Initialize(
                    Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_profilepopup_6_1"),
                    Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_profilepopup_6_2"), 
                    new Common2ButtonPopup.Param(
                        Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"), () => 
                        {
                            // ポップアップ閉じる
                            Close();
                            // ブロック登録通信
                            SocialManager.BlockRegistration(characterInfo,
                                () => {});
                        }, true, ""),
                    null, 1000
                    );
            }
        }

        private void Mute()
        {
        }

        /// <summary>
        /// プロフィールポップアップからプロフィール交換画面に遷移
        /// </summary>
        public void ProfileTrade()
        {
            // PopupEditRegistration decides which callback runs. Both open the profile trade
            // screen for this target and differ only in the final flag, true in the first and
            // false in the second; missing characterInfo values become empty strings.
            PopupEditRegistration.ReminderEditRegistration(
                () =>
                {
                    MainMenu.Instance.ProfileTrade(characterInfo?.characterUuid == null ? "" : this.characterInfo?.characterUuid, this?.characterInfo?.name == null ? "" : this.characterInfo?.name, true);
                },
                () =>
                {
                    MainMenu.Instance.ProfileTrade(characterInfo?.characterUuid == null ? "" : this.characterInfo?.characterUuid, this?.characterInfo?.name == null ? "" : this.characterInfo?.name, false);
                });
        }

        public void Report()
        {
            // Reports by character_uuid_, so it works before the profile reply arrives.
            var popup = PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/Report", true) as ReportTextEdit;
            popup.Initialize(ReportTextEdit.ReportType.User,character_uuid_, "", null, "", "");
        }

        public void Kick()
        {
            (PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button", true) as Common2ButtonPopup)?.Initialize(
                    Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                    Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_profilepopup_7_1"),
                    new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"), () =>
                    {
                        // Request fields are read when OK is pressed: the viewer's uuid (empty if
                        // unknown), the device type, the event id (0 without event ticket info),
                        // the current room and the target.
                        string characterUuid = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
                        int platform_type = (int)SingletonMonoBehaviour<DeviceTypeManager>.Instance.RequestDevice;
                        int event_id = 0;
                        var eventTicketInfo = SingletonMonoBehaviour<UserInfoManager>.Instance?.eventTicketInfo ?? null;
                        if (eventTicketInfo != null)
                        {
                            event_id = eventTicketInfo.eventId;
                        }
                        // RoomInfoManager.roomInfo must be set here, unlike the null-checked use
                        // in Initialize.
                        string room_uuid = SingletonMonoBehaviour<RoomInfoManager>.Instance.roomInfo.roomUuid;
                        string character_uuid = character_uuid_;

                        BaseRequestData baseRequestData = KickReportExecContainer.GetRequestData(characterUuid, platform_type, event_id, room_uuid, character_uuid);
                        WebRequestManager.Instance.StartRequest("/kick_report/exec", WebRequestManager.ReceiveType.Json, baseRequestData,
                            () =>
                            {
                                KickReportExecResponse result = KickReportExecContainer.GetResponse(WebRequestManager.Instance.JsonText);
                                // On success the target is added to ReportManager's block list and
                                // muted locally before the confirmation popup; on failure an API
                                // error popup is shown.
                                if (result.__bas.result == "OK")
                                {
                                    //送信したユーザのCIDをローカルリストで保持しておく
                                    SingletonMonoBehaviour<ReportManager>.Instance.AddBlockUser(character_uuid_);

                                    //シャットアウト処理実行
                                    SingletonMonoBehaviour<MMVVServiceManager>.Instance.LocalMute(character_uuid_, true);

                                    (PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok") as PopupCommonOk)?.Initialize(
                                    Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                                    Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_profilepopup_8_1"),
                                    null, null, true);
                                }
                                else
                                {
                                    ErrorPopup.CreateTypeAPI(result.__err.errMsg, result.__err.errCode);
                                }
                            });

                    }, true, "se_common_ok"),
                    new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"), null, true, "se_common_cancel"),
                    1000);
        }

		public void UserIdCopy()
		{
		}
		
		/// <summary>
		/// プロフィールポップアップからボイスチャットの申請
		/// </summary>
		public void VoiceChatApply()
		{
			// Sends the voice chat apply for the stored uuid; an empty uuid does nothing.
			if (!string.IsNullOrEmpty(character_uuid_))
            {
                SingletonMonoBehaviour<PrivateVoiceChatManager>.Instance.SendApply(character_uuid_);
            }
		}
		
		/// <summary>
		/// プロフィールポップアップからプロフィール文章ポップアップに遷移
		/// 自分のプロフィールなら、文章編集可能
		/// </summary>
		public void ProfileTextEdit()
		{
			// Needs characterInfo from the profile reply; ReflectProfileText receives the edited
			// values.
			PopupProfileTextEdit popupProfileTextEdit =
				PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/Profile_edit", true) as PopupProfileTextEdit;

			// 初期化処理(編集前の表記設定)
			popupProfileTextEdit.Initialize(characterInfo.name, characterInfo.profile, characterInfo.comment, ReflectProfileText);
		}

		/// <summary>
		/// プロフィールポップアップからプロフィール画像に変更に遷移
		/// </summary>
		public void ProfileImageEdit()
		{
			ProfileImage profileImage =
				PopupManager.Instance.OpenPopup("Prefab/Menu/Popup/ProfileImagePopup", true) as ProfileImage;
			profileImage.Initialize();
		}

		//プロフィール登録画面に遷移
		public void ProfileRegistrationEdit()
		{
            // Runs only after AccountMailLinkCheck calls back. With auto login, the mail link
            // reminder appears instead of the editor. Otherwise a stored questionnaire answer is
            // cleared when its event id matches the current event, and then the registration
            // editor opens.
            SingletonMonoBehaviour<MainScene>.Instance.AccountMailLinkCheck(() =>
            {
                if (AppConfig.AutoLoginEnabled)
                {
                    PopupEditRegistration.ReminderMailLink();
                }
                else
                {
                    // 回答リセットを情報編集ボタン押下した時にしかしたくない
                    if (SingletonMonoBehaviour<UserInfoManager>.Instance.getQuestionnaireEventID == SingletonMonoBehaviour<UserInfoManager>.Instance?.eventTicketInfo?.eventId)
                    {
                        SingletonMonoBehaviour<UserInfoManager>.Instance.getQuestionnaireEventID = -1;
                        SingletonMonoBehaviour<UserInfoManager>.Instance.userQuestionnaire = "";
                    }

                    (PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/ProfileEditRegistration") as PopupEditRegistration).GetComponent<PopupEditRegistration>().Initialize();
                }
            }, null);
			
		}

		// 編集したテキストを反映する
		public void ReflectProfileText(string name, string profle, string commentText)
		{
			// Applies the edited text to the cached character, the displayed fields and
			// UserInfoManager's profile data. myProfileData gets only the name and comment, not
			// the profile sentence.
			characterInfo.name = name;
			characterInfo.profile = profle;
			characterInfo.comment = commentText;

			userBaseInfoDisplayController.name = name;
			profileSentence.text = profle;
			comment.text = commentText;

			SingletonMonoBehaviour<UserInfoManager>.Instance.myProfileData.accountName = name;
            SingletonMonoBehaviour<UserInfoManager>.Instance.myProfileData.accountComment = commentText;
		}

		public void AvatarCustom()
		{
            // Does nothing when no DefaultAvatarMenu instance exists; otherwise every popup closes
            // and the menu opens afterwards.
            if (MenuSingleton<DefaultAvatarMenu>.Instance)
            {
                PopupManager.Instance.CloseAllPopup(() => { MenuSingleton<DefaultAvatarMenu>.Instance.Open(); });
            }
		}
		//アバター変更のみのポップアップ
		public void AvatarChange()
		{
			// Opens the avatar list and applies the selection. A DefaultAvatarCustom selection
			// first passes through CheckDirectLinkDefaultAvatarCustomRequest; any other non-null
			// selection applies at once; a null selection does nothing.
			PopupAvatarListView popup = PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/AvatarListViewPopup", true) as PopupAvatarListView;
			popup.Initialize((PopupAvatarListView.OnSelectAvatar)((selectData) =>
			{
				// デフォルトアバターカスタム
				if (selectData != null && selectData.avatarType == PopupAvatarListView.AvatarType.DefaultAvatarCustom)
				{
					MainScene.Instance.CheckDirectLinkDefaultAvatarCustomRequest(() =>
					{
						if (AppConfig.flowType == AppConfig.FlowType.Ticket)
						{
                            // In the ticket flow, InvisibleAvatar is set when the chosen binary
                            // code equals this fixed code. With event ticket info, the choice is
                            // saved per user under projectId + URLtype + eventId: the literal
                            // "DefaultAvatarCustom" for that avatar type, otherwise the binary
                            // code.
                            SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.InvisibleAvatar = selectData.avatarInfo.binaryCode == "avt_99999999-9999-9999-9999-999999999999";

                            // ローカルにバナリを保存
                            if (SingletonMonoBehaviour<UserInfoManager>.Instance?.eventTicketInfo != null)
                            {
                                if (selectData.avatarType == PopupAvatarListView.AvatarType.DefaultAvatarCustom)
                                {
                                    SaveDataManager.SetString_UserData(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid, AppConfig.projectId + WebRequestManager.URLtype.ToString() + SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo.eventId, "DefaultAvatarCustom");
                                }
                                else
                                {
                                    SaveDataManager.SetString_UserData(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid, AppConfig.projectId + WebRequestManager.URLtype.ToString() + SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo.eventId, selectData.avatarInfo.binaryCode);
                                }

                                SaveDataManager.Save_UserData();
                            }
                        }
                        // The idle animation and emote reset happen before the list closes and the
                        // avatar is applied.
                        SingletonMonoBehaviour<UserInfoManager>.Instance.PlayIdleAnimation();
                        SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SetEmoteMotion(-1);
                        popup.Close();
                        StartCoroutine(ApplyOriginalAvatar(selectData.avatarInfo));
                    }
                        , false 
                    );
				}
				else
				{
					if (selectData != null)
					{
						// Same save steps as the DefaultAvatarCustom branch, without the request
						// check in front.
						if (AppConfig.flowType == AppConfig.FlowType.Ticket)
						{
                            SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.InvisibleAvatar = selectData.avatarInfo.binaryCode == "avt_99999999-9999-9999-9999-999999999999";

                            // ローカルにバナリを保存
                            if (SingletonMonoBehaviour<UserInfoManager>.Instance?.eventTicketInfo != null)
                            {
                                if (selectData.avatarType == PopupAvatarListView.AvatarType.DefaultAvatarCustom)
                                {
                                    SaveDataManager.SetString_UserData(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid, AppConfig.projectId + WebRequestManager.URLtype.ToString() + SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo.eventId, "DefaultAvatarCustom");
                                }
                                else
                                {
                                    SaveDataManager.SetString_UserData(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid, AppConfig.projectId + WebRequestManager.URLtype.ToString() + SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo.eventId, selectData.avatarInfo.binaryCode);
                                }

                                SaveDataManager.Save_UserData();
                            }
                        }

                        SingletonMonoBehaviour<UserInfoManager>.Instance.PlayIdleAnimation();
                        SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SetEmoteMotion(-1);
						popup.Close();
						StartCoroutine(ApplyOriginalAvatar(selectData.avatarInfo));
					}
				}
			}));
		}

		/// <summary>
		/// Applies the avatar to the preview and operation targets and waits for the completion
		/// callback. In the ticket flow with avatarType 3, a loading indicator replaces the shadow
		/// and render texture during the wait, and isChangingSelfAvatar stays true until
		/// completion; other avatars just wait.
		/// </summary>
		IEnumerator ApplyOriginalAvatar(AvatarInfo avatarInfo)
		{
            bool isCompleted = false;
            if (AppConfig.flowType == AppConfig.FlowType.Ticket && avatarInfo.avatarType == 3)
            {
                isChangingSelfAvatar_ = true;
                if (avatarNowloading != null)
                {
                    avatarNowloading.SetActive(true);
                }
                avatarShadow.SetActive(false);
                if (avatarRenderTexture)
                {
                    avatarRenderTexture.gameObject.SetActive(false);
                }
                previewAvatarControl.ApplyOriginalAvatar(DefaultPreviewAvatarControl.ApplyAvatarTarget.PreviewAndOperation, avatarInfo, () => 
                {
                    isCompleted = true;
                    isChangingSelfAvatar_ = false;
                });
                while (!isCompleted)
                {
                    yield return null;
                }

                if (avatarNowloading != null)
                {
                    avatarNowloading.SetActive(false);
                }
                avatarShadow.SetActive(true);
                if (avatarRenderTexture)
                {
                    avatarRenderTexture.gameObject.SetActive(true);
                }
            }
            else
            {
                previewAvatarControl.ApplyOriginalAvatar(DefaultPreviewAvatarControl.ApplyAvatarTarget.PreviewAndOperation, avatarInfo, () =>
                {
                    isCompleted = true;
                });
                while (!isCompleted)
                {
                    yield return null;
                }
            }
        }

        // avatar詳細
        public void AvatarDetail()
		{
			IWAudioManager.Instance.PlaySound("se_common_ok", null, null);
            // The render texture is disabled before the avatar detail popup opens.
            avatarRenderTexture.enabled = false;
            PopupDetailAvatar avatarDetailPopup = PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/Detail_Avatar") as PopupDetailAvatar;
		}

		// 所属イベントの詳細
		public void RoomConfluence()
		{
			// Stacked (as WorldDetail opens the profile): unstacked, it stayed inactive while another player's profile popup closed, and InitializeRoom threw.
			WorldDetail worldDetail = PopupManager.Instance.OpenPopup("WorldDetail", true) as WorldDetail;

            worldDetail.InitializeRoom(roomInfo);
		}

        public void RoomInvite()
        {
            // Invites the target to the room the viewer has joined; characterInfo must be loaded.
            // On error, the error popup's continue button just closes it.
            BaseRequestData baseRequestData = RoomInviteContainer.Invite.GetRequestData(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.JoinRoomInfo.roomUuid , characterInfo.characterUuid);
            WebRequestManager.Instance.StartRequest("room/invite", WebRequestManager.ReceiveType.Json, baseRequestData,
                () =>
                {
                    BaseResponse result = RoomInviteContainer.Invite.GetResponse(WebRequestManager.Instance.JsonText);
                    if (result.__bas.result == "OK")
                    {
                        (PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false) as PopupCommonOk)
                            .Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_profilepopup_9_1"),
                            Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_profilepopup_9_2", characterInfo.name),
                            null, null, true);
                    }
                    else
                    {
                        var errPopup = ErrorPopup.CreateTypeAPI(result.__err.errMsg, result.__err.errCode);
                        errPopup.ContinueButtonSetting((roomJoin) => {
                            errPopup.Close();
                        });
                    }
                });
        }

        public void RoomInviteRequest()
        {
            // Uses the room from the profile reply together with inviteUuid; the success and error
            // popups follow the same pattern as RoomInvite.
            BaseRequestData baseRequestData = RoomInviteContainer.InviteRequest.GetRequestData(roomInfo.roomUuid, inviteUuid);
            WebRequestManager.Instance.StartRequest("room/_invite", WebRequestManager.ReceiveType.Json, baseRequestData,
                () =>
                {
                    BaseResponse result = RoomInviteContainer.InviteRequest.GetResponse(WebRequestManager.Instance.JsonText);
                    if (result.__bas.result == "OK")
                    {
                        (PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false) as PopupCommonOk)
                            .Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_profilepopup_10_1"),
                            Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_profilepopup_10_2", characterInfo.name),
                            null, null, true);
                    }
                    else
                    {
                        var errPopup = ErrorPopup.CreateTypeAPI(result.__err.errMsg, result.__err.errCode);
                        errPopup.ContinueButtonSetting((roomJoin) => {
                            errPopup.Close();
                        });
                    }
                });
        }

        public void StuffInfo()
        {
            // Toggles the target's entry in the joined room's ownerCharacterIds after a
            // confirmation: a listed target is deleted, any other is added.
            var stuffIds = SingletonMonoBehaviour<UserInfoManager>.getInstance.UserInfo.JoinRoomInfo.ownerCharacterIds;
            bool AlreadyRegistered = false;
            foreach (var id in stuffIds)
            {
                if (characterInfo.characterId == id)
                {
                    AlreadyRegistered = true;
                }
            }

            Action success = () =>
            {
                SingletonMonoBehaviour<UserInfoManager>.getInstance.UserAuthorityUpdate();
                IW_BridgeGimmick.instance.WorldAuthorityAreaCheck();
                isAlreadyLeaveRoom = false;
            };

            // On failure the authority button is grayed out, and the target is treated as having
            // left and is removed from RoomInfoManager's join list.
            Action failed = () =>
            {
                SetButtonGrayOut(authorityButton);

                isAlreadyLeaveRoom = true;
                
                SingletonMonoBehaviour<RoomInfoManager>.Instance.DeleteJoinUser(characterInfo.characterUuid);
            };

            if (AlreadyRegistered)
            {
                PopupAuthority.OpenCommonTwoButton(PopupAuthority.CheckType.DeleteCheck, userBaseInfoDisplayController.name, () => 
                {
                    SocialManager.ChangeAuthorityDelete(userBaseInfoDisplayController.uuid, userBaseInfoDisplayController.name, () =>
                    {
                        // List.Remove drops only the first occurrence; e.g. ids {3, 7, 3} with 3
                        // removed give {7, 3}.
                        var newArray = new List<int>(stuffIds);
                        newArray.Remove(characterInfo.characterId);
                        SingletonMonoBehaviour<UserInfoManager>.getInstance.UserInfo.JoinRoomInfo.ownerCharacterIds = newArray.ToArray();
                        success?.Invoke();
                    },
                    () =>
                    {
                        failed?.Invoke();
                    });
                });
            }
            else
            {
                PopupAuthority.OpenCommonTwoButton(PopupAuthority.CheckType.AddCheck, userBaseInfoDisplayController.name, () => 
                {
                    SocialManager.ChangeAuthorityAdd(userBaseInfoDisplayController.uuid, userBaseInfoDisplayController.name, () =>
                    {
                        var newArray = stuffIds;
                        // Array.Resize allocates a new array, so the stored ids are replaced only
                        // when it is assigned back; e.g. {3, 7} plus id 9 becomes {3, 7, 9}.
                        System.Array.Resize(ref newArray, newArray.Length + 1);
                        newArray[newArray.Length - 1] = characterInfo.characterId;
                        SingletonMonoBehaviour<UserInfoManager>.getInstance.UserInfo.JoinRoomInfo.ownerCharacterIds = newArray;
                        success?.Invoke();
                    },
                    () =>
                    {
                        failed?.Invoke();
                    });
                });
            }
        }

        // 自分の情報か他人の情報でボタンを切り替える
        private void SetUserTypeButton(bool active)
        {
            // active is true for another user's profile. userObjects are first all set to !active
            // and otherUserObjects to active at the end, with flow-specific overrides for
            // userObjects in between.
            foreach (var o in userObjects)
            {
                o.SetActive(!active);
            }

            // In the ticket flow, entries 1, 3 and 4 show only on the viewer's own profile and
            // only where their feature flags allow; since userType is set before this runs,
            // another user's profile keeps them hidden.
            if (AppConfig.flowType == AppConfig.FlowType.Ticket)
            {
                // デフォルトアバタの利用設定がONの場合のみ
                if (AppConfig.DefaultAvatarEnabled)
                {
                    // 自ポップアップであればアバター変更ボタン表示
                    userObjects[1].SetActive(userType == UserType.User);
                }
                else
                {
                    userObjects[1].SetActive(false);
                }

                // 自ポップアップであればユーザID表示
                userObjects[4].gameObject.SetActive(userType == UserType.User);

                // プロフィール画像編集と機能を有効か。
                if (AppConfig.ProfileImage && (AppConfig.projectId == AppConfig.ProjectId.ValmeTia))
                {
                    // 自ポップアップであればプロフィール画像編集表示
                    userObjects[3].SetActive(userType == UserType.User);
                }
                else
                {
                    userObjects[3].SetActive(false);
                }

                // Outside a room, userObjects[0] is hidden. Except for the project id and
                // default-avatar combination checked here, the render texture is also disabled
                // outside a room and enabled inside one.
                if (AppConfig.projectId == AppConfig.ProjectId.ValmeTia && AppConfig.DefaultAvatarEnabled)
                {
                    // ワールドに入ってくれば表示する
                    if (!SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom)
                    {
                        userObjects[0].SetActive(false);
                    }
                }
                else
                {
                    // ワールドに入っていなければアバター編集表示
                    if (!SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom)
                    {
                        userObjects[0].SetActive(false);

                        if (avatarRenderTexture != null)
                        {
                            avatarRenderTexture.enabled = false;
                        }
                    }
                    else
                    {
                        if (avatarRenderTexture != null)
                        {
                            avatarRenderTexture.enabled = true;
                        }
                    }
                }
            }

            // The FullID flow hides entries 1 and 3 whatever the ticket branch chose.
            if (AppConfig.flowType == AppConfig.FlowType.FullID)
            {
                // アバター変更はアバター選択ページがもう一つあるためにはずす
                userObjects[1].SetActive(false);
                // プロフィール画像はなくなったので非表示   
                userObjects[3].SetActive(false);
            }

            foreach (var o in otherUserObjects)
            {
                o.SetActive(active);
            }
        }

        /// <summary>
        /// Shows objs[1] and hides objs[0] when active is true, and the reverse when false; needs
        /// at least two entries.
        /// </summary>
        private void SetButtonTwoType(GameObject[] objs, bool active)
        {
            objs[0].SetActive(!active);
            objs[1].SetActive(active);
        }

        // 二つの設定のものを切り替えるもの
        private void ButtonChangeActive(GameObject[] objs)
        {
            // どちらかしかアクティブになっていない想定
            foreach (var obj in objs)
            {
                if (obj)
                {
                    obj.SetActive(!obj.activeSelf);
                }
            }
        }

        // objs配列の中でtypeのボタンだけを表示する
        private GameObject SetButtonChange(GameObject[] objs, int type, int length)
        {
            // Activates only objs[type] among the first length entries and returns it; e.g. type 2
            // with length 4 leaves objs[2] on and 0, 1 and 3 off. A null or too-short array
            // changes nothing and returns null; a type outside 0 to length-1 hides all and also
            // returns null.
            GameObject active = null;
            if (objs != null && objs.Length >= length)
            {
                for (int i = 0; i < length; i++)
                {
                    if (i == type)
                    {
                        objs[i].SetActive(true);
                        active = objs[i];
                    }
                    else
                    {
                        objs[i].SetActive(false);
                    }
                }
            }

            return active;
        }

        //フレンド状態でボタンを表示を切り替える
        private void SetFriendButtonType(int friendStatus, int friendPublicStatus)
		{
			// Own profile always shows Accept. For others, Request shows Reject, Requested shows
			// Accept, Communication shows Cancel, and MyInfo or any unknown status shows
			// Registration. The shown button is clickable only when friendPublicStatus is 1.
			GameObject active = null;
			if (userType == UserType.User)
			{
				
				active = SetButtonChange(friendButton, (int)ProfileButtonType.Accept, (int)ProfileButtonType.MAX);
			}
			else
			{
				switch (friendStatus)
				{
					case (int)FriendStatusType.Request:
						active = SetButtonChange(friendButton, (int)ProfileButtonType.Reject, (int)ProfileButtonType.MAX);
						break;
					case (int)FriendStatusType.Requested:
						active = SetButtonChange(friendButton, (int)ProfileButtonType.Accept, (int)ProfileButtonType.MAX);
						break;
					case (int)FriendStatusType.Communication:
						active = SetButtonChange(friendButton, (int)ProfileButtonType.Cancel, (int)ProfileButtonType.MAX);
						break;
					default:
					case (int)FriendStatusType.MyInfo:
						active = SetButtonChange(friendButton, (int)ProfileButtonType.Registration, (int)ProfileButtonType.MAX);
						break;
				}
			}
			Button button = active?.GetComponent<Button>();
			if (button != null)
			{
				button.interactable = friendPublicStatus == 1;
			}
		}

        private void CheckInviteButtons(bool isLogin)
        {
        }


		private void SetBlockingButton()
		{
            // Grays out the friend button, the first circle button and the DM button when the
            // target is blocked, and enables them otherwise; characterInfo must be loaded.
            SetButtonGrayOut(friendButton[0].GetComponent<Button>(), !characterInfo.isBlocked);
            SetButtonGrayOut(circleButtons[0].GetComponent<Button>(), !characterInfo.isBlocked);
            SetButtonGrayOut(dmButton, !characterInfo.isBlocked);
        }

        /// <summary>
        /// Called without a second argument, the button is disabled, as StuffInfo's failure path
        /// does.
        /// </summary>
        private void SetButtonGrayOut(Button button, bool active = false)
        {
            if(button)
                button.interactable = active;
        }

        private void SetStuffAuthority()
        {
            // Host authority shows the host icon and stops; otherwise the staff icon shows when
            // the target's characterId is in the room's ownerCharacterIds. No icon is hidden here.
            if (authorityType == IW_AuthorityType.AUTHORITY_TYPE_HOST)
            {
                AuthorityIcon[(int)PopupAuthority.Authority.HOST].SetActive(true);
                return;
            }
            int[] stuffIds = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.JoinRoomInfo.ownerCharacterIds;
            foreach (var id in stuffIds)
            {
                if (characterInfo.characterId == id)
                {
                    AuthorityIcon[(int)PopupAuthority.Authority.STAFF].SetActive(true);
                    return;
                }
            }
        }

		public void LoadThumbnail()
		{
		}

        public void RemoveUserIcon()
        {
        }

        // フレンド数を更新する
        private void SetFriendTextNum(int num)
		{
			// int.Parse throws FormatException if friend.text is empty or not a number; e.g. "12"
			// with num -1 becomes "11".
			int preFriend = int.Parse(friend.text);
			friend.text = (preFriend + num).ToString();
		}
		private void SubMenuSetFriendNumText(string numText)
		{
		}

        private void SetFavoriteNumText(string numText)
        {
        }

        private void NonActiveFriendRequestBatch()
        {
            // Lowers the user's pending friend request count by one after an accept.
            SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.FriendRequestCount += -1;
        }

        private void OnDisable()
		{
			RemoveUserIcon();
		}

        // キャストボタンを非表示にする
        void SetCastButton(CastButtonId castButtonId)
        {
            for (int i = 0; i < castButtons.Length; i++)
            {
                castButtons[i].SetActive(false);
            }
        }

        public void OnClickHostFunction()
        {
            // Opens host functions only once the uuid, characterInfo and display controller all
            // exist, so it does nothing before the profile reply.
            if (!string.IsNullOrEmpty(character_uuid_) &&
                characterInfo != null &&
                userBaseInfoDisplayController != null)
            {
                (PopupManager.Instance.OpenPopup("Prefab/Menu/Popup/HostFunctionPopup", true) as HostFunctionPopup)?.Initialize(character_uuid_, characterInfo, userBaseInfoDisplayController);
            }
        }
        #region リクエストプライベート
        //リクエストプライベート用
        public void SetupRequestPrivateTextChat(GameObject buttonFrame)
        {
            // Re-lays the popup inside buttonFrame for a private chat request: the background and
            // subMenuNonActive objects are hidden, paddings are adjusted, the avatar area is
            // narrowed to 500, the buttons are replaced by cancel, and the Animator is stopped.
            backGroundImg.enabled = false;

            foreach (GameObject p in subMenuNonActive)
            {
                p.SetActive(false);
            }

            // The button row's grandparent moves under buttonFrame and is stretched to fill it:
            // anchors from 0 to 1 with zero offsets, pivot at the top right, and scale set to one
            // after reparenting.
            closeButton.transform.parent.parent.SetParent(buttonFrame.transform);
            closeButton.transform.parent.parent.localScale = Vector3.one;
            var rect = closeButton.transform.parent.parent.GetComponent<RectTransform>();

            rect.pivot = Vector2.one;
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;

            var horizon = closeButton.transform.parent.GetComponent<HorizontalLayoutGroup>();
            if (horizon != null)
            {
                horizon.spacing = 100;
            }

            var parentHorizon = avatarAreaRect.transform.parent.GetComponent<HorizontalLayoutGroup>();
            if (parentHorizon != null)
            {
                parentHorizon.padding.right = 40;
                parentHorizon.padding.left = 40;
            }

            editAreaObj.GetComponent<VerticalLayoutGroup>().padding.right = 0;
            avatarDrawLayoutElement.minWidth = DefaultAvatarWidth;

            var size = avatarDrawRectTransform.sizeDelta;
            avatarDrawRectTransform.sizeDelta = new Vector2(DefaultAvatarWidth, size.y);

            // Every child of the button row is hidden again, including any that Initialize
            // activated, and then only cancelButton is shown, with its own label.
            for (int i = 0; i < closeButton.transform.parent.childCount; i++)
            {
                closeButton.transform.parent.GetChild(i).gameObject.SetActive(false);
            }

            cancelButton.SetActive(true);
            cancelButton.GetComponentInChildren<UnityEngine.UI.Text>().text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_profilepopup_11_2");

            if(userBaseInfoDisplayController.StaffHostIcon != null && userBaseInfoDisplayController.StaffHostIcon.transform.parent != null)
            {
                var pos = userBaseInfoDisplayController.StaffHostIcon.transform.parent.transform.localPosition;
                // The staff/host icon's parent is moved to x = 0, keeping its y and z.
                userBaseInfoDisplayController.StaffHostIcon.transform.parent.transform.localPosition = new Vector3(0, pos.y, pos.z);
            }

            GetComponent<Animator>().enabled = false;

            // requestButton's label is set here, but its visibility is left to Initialize and
            // ChangeCharacterUUID.
            requestButton.GetComponentInChildren<UnityEngine.UI.Text>().text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_profilepopup_11_1");
        }
        #endregion
        
        /// <summary>
        /// 画面上のポップアップを同じままUUIDに合わせて情報を変える
        /// </summary>
        /// <param name="character_uuid"></param>
        public void ChangeCharacterUUID(string character_uuid)
        {
            // Points the open popup at a new uuid without rebuilding its layout or mode. The
            // left-room flag is recomputed both ways, requestButton shows only for other users,
            // the fields are cleared, and the profile and avatar are reloaded.
            character_uuid_ = character_uuid;
            userBaseInfoDisplayController.SetIcon(UserBaseInfoDisplayController.IconId.None);

            if (SingletonMonoBehaviour<RoomInfoManager>.Instance.joinUserList.Find(s => s.characterUuid == character_uuid) == null)
            {
                isAlreadyLeaveRoom = true;
            }
            else
            {
                isAlreadyLeaveRoom = false;
            }

            if(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid == character_uuid)
            {
                requestButton.SetActive(false);
            }
            else
            {
                requestButton.SetActive(true);
            }

            userBaseInfoDisplayController.name = "";
            userBaseInfoDisplayController.uuid = "";
            profileSentence.text = "";
            comment.text = "";

            BaseRequestData baseRequestData = ProfileDetailContainer.GetRequestData(character_uuid);
            WebRequestManager.Instance.StartRequest("profile/detail", WebRequestManager.ReceiveType.Json, baseRequestData,
                async () =>
                {
                    ProfileDetailResponse result = ProfileDetailContainer.GetResponse(WebRequestManager.Instance.JsonText);

                    if (result.__bas.result == "OK")
                    {
                        // Unlike Initialize's handler, this reply handler doesn't touch button
                        // interactivity, friend buttons, DM switches or cast buttons; it refreshes
                        // only characterInfo, the blocking state, the texts and roomInfo.
                        if (!gameObject.activeSelf)
                        {
                            return;
                        }
                        var data = result.__dat.character;

                        characterInfo = data;

                        // そのユーザとブロック取引しているか。
                        if (characterInfo.isBlocked)
                        {
                            isBlocking = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.CheckBlockList(character_uuid);
                        }

                        userBaseInfoDisplayController.name = data.name;
                        userBaseInfoDisplayController.uuid = data.characterUuid;

                        if (profileSentence != null)
                        {
                            profileSentence.text = data.profile;
                        }

                        if (comment != null)
                        {
                            comment.text = data.comment;
                        }

                        roomInfo = result.__dat.room;

                        gameObject.SetActive(true);
                        userBaseInfoDisplayController.Update();
                    }
                });

            // The avatar reload starts at once, as in Initialize, independent of the pending
            // profile reply.
            previewAvatarControl.Initialize();
            StartCoroutine(SetUpAvatarCoroutine(character_uuid));
        }
    }
}
