/*
 * Edits the user's name, profile and comment in one popup and saves them to the server. Initialize
 * fills the three fields, filters typed characters, and attaches listeners that recheck the word
 * filter on every change and toggle the decision button. Decision repeats the blank and word
 * checks and sends profile/edit. On success it hands the new texts to the registered callback and
 * closes; when a local avatar exists, it also pushes the new name and comment to the avatar, the
 * main menu and the room user list. Failures with one specific code get a
 * continue-or-back-to-title popup, and others use the default handling.
 */
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Network.RealTime;
using Delta.Network.WebRequest;
using UnityEngine;
using UnityEngine.UI;
using Delta.Ui.Common;
using Delta.Network.Container;
using Delta.Avatar;

namespace Delta.Ui.GameMenu
{
    public class PopupProfileTextEdit : PopupBase
    {
        [SerializeField] private InputField userName;
        [SerializeField] private InputField userProfileText;
        [SerializeField] private InputField userCommentText;
        [SerializeField] private Button decisionButton;
        [SerializeField] private GameObject requestMessage;
        [SerializeField] private Text countryName;

        [SerializeField, Core.Utility.EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_PROFILE_EDIT))]
        private Text[] localizeTexts;

        /// <summary>
        /// Runs with name, profile and comment after a successful save. Initialize adds to it with
        /// +=, so handlers from earlier calls remain attached.
        /// </summary>
        System.Action<string, string, string> succesAction;
        
        /// <summary>
        /// Word-filter results that gate decisionButton; both must be true for the button to be
        /// enabled.
        /// </summary>
        bool canChangeName;
        bool canChangeProfile;

        /// <summary>
        /// プロフィールを編集
        /// </summary>
        /// <param name="name">ネーム</param>
        /// <param name="profileText">プロフィール</param>
        public void Initialize(string name, string profileText, string commentText, System.Action<string, string, string> action)
        {
            // Fills the localized labels by pairing each Text in localizeTexts with the matching
            // TEXT_UI_PROFILE_EDIT enum name.
            Singleton<LocalizeTextManager>.Instance.SetUITexts(transform, localizeTexts, System.Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_PROFILE_EDIT)));

            userName.text = name;
            userProfileText.text = profileText;
            userCommentText.text = commentText;
            succesAction += action;
            
            //userNameCheck
            canChangeName = WordChecker.Verify(name);
            userName.onValidateInput = ValidateInput;
            // Each Initialize call adds a new listener. The ref passes the field itself, so the
            // lambda updates canChangeName directly.
            userName.onValueChanged.AddListener(
                delegate(string text)
                {
                    ProfileCheckNGWords(text, ref canChangeName);
                }
                );

            //profileTextCheck
            canChangeProfile = WordChecker.Verify(profileText);
            userProfileText.onValidateInput = ValidateInput;
            userProfileText.onValueChanged.AddListener(
                delegate(string text)
                {
                    ProfileCheckNGWords(text, ref canChangeProfile);
                }
                );
            
            //commentTextCheck
            canChangeProfile = WordChecker.Verify(commentText);
            userCommentText.onValidateInput = ValidateInput;
            userCommentText.onValueChanged.AddListener(
                delegate(string text)
                {
                    ProfileCheckNGWords(text, ref canChangeProfile);
                }
                );

            // The starting state uses the flags computed just above; after that, the listeners
            // update it on each change.
            if (canChangeName && canChangeProfile)
            {
                decisionButton.interactable = true;
            }
            else
            {
                decisionButton.interactable = false;
            }

            // requestMessage is hidden each time the popup opens, and the null-conditional lets
            // the popup work when it is unassigned.
            requestMessage?.SetActive(false);
            
            InputFocusController.Initialize(this.gameObject);
        }

        /// <summary>
        /// 決定
        /// </summary>
        public void Decision()
        {
            // Strips ASCII spaces, full-width spaces, tabs and line breaks from a copy of the
            // name. A name made only of whitespace, such as two spaces and a tab, reduces to ""
            // and is treated as blank.
            string s = userName?.text ?? "";
            s = s.Replace(" ", "");
            s = s.Replace("　", "");
            s = s.Replace("\t", "");
            s = s.Replace("\r", "");
            s = s.Replace("\n", "");
            s = s.Replace("\r\n", "");
            // Name and profile must be non-empty. The comment may be empty and only goes through
            // the word filter below.
            if (string.IsNullOrEmpty(userProfileText.text) || string.IsNullOrEmpty(userName.text) || s == "")
            {
                var ok = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false);
                ok.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_popupprofiletextedit_1_1"), Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_popupprofiletextedit_1_2"));
                return;
            }
            else if (!WordChecker.Verify(userName.text)
                     || !WordChecker.Verify(userProfileText.text)
                     || !WordChecker.Verify(userCommentText.text))
            {
                var ok =(PopupCommonOk) PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false);
                ok.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_popupprofiletextedit_2_1"), Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_popupprofiletextedit_2_2"));
                return;
            }
            BaseRequestData baseData = ProfileEditContainer.GetRequestData(userName.text, userProfileText.text, userCommentText.text);
            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("profile/edit",
                WebRequestManager.ReceiveType.Json, baseData,
                delegate
                {
                    BaseResponse response = ProfileEditContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);

                    // A non-OK result closes nothing and calls no handler, so the popup stays
                    // open.
                    if (response.__bas.result == "OK")
                    {
                        // The callback runs before Close, and the avatar updates below read the
                        // field texts after Close.
                        succesAction?.Invoke(userName.text, userProfileText.text, userCommentText.text);
                        Close();

                        if (SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar != null)
                        {
                            // If any link in the chain is null, the uuid falls back to "" and the
                            // id to 0.
                            string uuid = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
                            int characterId = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterId ?? 0;
                            SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar.RpcSend_CharacterInfo(uuid, userName.text, userCommentText.text, characterId);
                            // The name plate takes its name from myProfileData.accountName, while
                            // the RPC and the main menu use the edited text.
                            SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar.SetPlayerName(SingletonMonoBehaviour<UserInfoManager>.Instance.myProfileData.accountName, SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid);
                            SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar.SetPlayerComment(userCommentText.text);
                            SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar.SetNamePlateActive(AppConfig.Instance.showPlayerNamePlate, true);
                            MainMenu.Instance.UpdateName(uuid, userName.text);
                            // Each successful save appends a new element with the edited name and
                            // uuid to stackUserList.
                            StackUserElement element = new StackUserElement();
                            element.username = userName.text;
                            element.useruuid = uuid;
                            SingletonMonoBehaviour<RoomInfoManager>.Instance.stackUserList.Add(element);
                        }
                    }
                },
                delegate (int errCode, ErrorContainer container)
                {
                    // Code -15001 gets its own error popup: continue closes it and calls
                    // FailedNextRequest, and back to title clears the queued requests. Any other
                    // code goes to DefaultFailureHandling.
                    if (errCode == -15001)
                    {
                        var error = (ErrorPopup)PopupManager.Instance.OpenPopup("ErrorPopup");
                        error.ContinueButtonSetting(
                            continueFunc: delegate(UiColliderBase result) {
                                error.Close();
                                SingletonMonoBehaviour<WebRequestManager>.Instance.FailedNextRequest();
                            },
                            backToTitleFunc: delegate(UiColliderBase title) {
                                SingletonMonoBehaviour<WebRequestManager>.Instance.ClearRequests();
                            }
                        );
                    }
                    else
                    {
                        WebRequestManager.DefaultFailureHandling(errCode, container);
                    }
                });
        }
        
        /// <summary>
        /// Same per-character filter as PopupProfileEdit: returning '\0' makes the InputField drop
        /// any character WordChecker.IsDisplayable rejects.
        /// </summary>
        private char ValidateInput(string text, int charIndex, char addedChar)
        {
            if (!WordChecker.IsDisplayable(addedChar))
            {
                return '\0';
            }
            return addedChar;
        }

        /// <summary>
        /// ワードチェック
        /// </summary>
        /// <param name="text"></param>
        /// <param name="flgOne"></param>
        private void ProfileCheckNGWords(string text, ref bool flgOne)
        {
            // A failing text disables the button at once. A passing one enables it only if both
            // flags are true, so fixing one field does not unlock the button while the other still
            // fails.
            if (!WordChecker.Verify(text))
            {
                flgOne = false;
                decisionButton.interactable = false;
            }
            else
            {
                flgOne = true;
                if (canChangeName && canChangeProfile)
                {
                    decisionButton.interactable = true;
                }
            }
        }
        
        /// <summary>
        /// ポップアップの破棄
        /// </summary>
        public void Cancel()
        {
            // Closes without sending anything, and succesAction is not invoked.
            Close();
        }
    }
}
