/*
 * Shows the room's member list as a popup, either as a plain list or, in the three request modes,
 * with a profile panel and a button frame added. Initialize must run first. It gives RoomUserList
 * the mode and a back-reference to this popup. In request modes it also builds a ProfilePopup,
 * whose character id ChangeCharacterUUID later swaps. Start arms a one-time flag so the first
 * Update tells the list the popup is open. Close tells the list the popup is closing before the
 * shared PopupBase close runs.
 */
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Ui.GameMenu;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.Common
{
    public class PopupAreaMember : PopupBase
    {
        [SerializeField] private UiColliderCallbacker callbacker;
        [SerializeField] private RoomUserList roomUserList;
        [SerializeField] private GameObject fullTitleFrame;
        [SerializeField] private Text fullTitleText;
        [SerializeField] private GameObject profileFrame;
        [SerializeField] private GameObject buttonFrame;     
        [SerializeField] private Text title;
        [SerializeField] private LayoutElement numberParticipantsParentFrame;      
        [SerializeField] private LayoutElement roomUserListParentFrame;
        private ProfilePopup profilePopup_;
 
        [SerializeField, EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_AREAMEMBER))] private Text[] localizeTexts;

        // 画面表示時のみ更新処理を動かす。
        private bool isOpen = false;
        private void Start()
        {
            isOpen = true;
            Singleton<LocalizeTextManager>.Instance.SetUITexts(this.transform, this.localizeTexts, Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_AREAMEMBER)));
        }

        public void Initialize(ProfilePopup.Mode mode = ProfilePopup.Mode.Normal)
        {
            this.roomUserList.profilePopupMode = mode;
            this.roomUserList.popupAreaMember = this;

            // Normal mode only sets the small title, and every other mode listed here switches the
            // layout through SetupRequestPrivateTextChat. A mode not listed changes nothing beyond
            // the two assignments above.
            if (mode == ProfilePopup.Mode.Normal)
            {
                title.text = "エリアメンバーリスト";
            }
            else if (mode == ProfilePopup.Mode.RequestPrivateTextChat)
            {
                fullTitleText.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_popupareamember_1_1");
                SetupRequestPrivateTextChat(mode);
            }
            else if (mode == ProfilePopup.Mode.RequestPrivateVoiceChat)
            {
                fullTitleText.text = "プライベートボイスチャット申請";
                SetupRequestPrivateTextChat(mode);
            }
            // 名刺交換機能
            else if (mode == ProfilePopup.Mode.RequestNameCard)
            {
                fullTitleText.text = "連絡先交換";
                SetupRequestPrivateTextChat(mode);
            }
        }

        private void SetupRequestPrivateTextChat(ProfilePopup.Mode mode)
        {
            // 人数表示を非表示にする。
            roomUserListParentFrame.minHeight += numberParticipantsParentFrame.minHeight;
            // The line above hands the hidden count row's minimum height to the list frame, so the
            // list fills the freed space. For example, 40 added to 300 gives 340. Each call adds
            // the height again.
            numberParticipantsParentFrame.gameObject.SetActive(false);
            fullTitleFrame.SetActive(true);
            profileFrame.SetActive(true);
            buttonFrame.SetActive(true);
            // Hiding the collider object removes the tap-to-close that EnterAction binds to it.
            callbacker.gameObject.SetActive(false);
            title.gameObject.SetActive(false);
            // The profile prefab is built under profileFrame, started with an empty character id
            // in the current mode, and then given buttonFrame.
            GameObject profile = Instantiate(Resources.Load("Prefab/Menu/PopUp/Profile_user") as GameObject, profileFrame.transform);
            if (profile != null)
            {
                this.profilePopup_ = (profile.GetComponent<ProfilePopup>());
                this.profilePopup_.Initialize("", mode);
                this.profilePopup_.SetupRequestPrivateTextChat(this.buttonFrame);
            }
        }

        public void ChangeCharacterUUID(string character_uuid)
        {
            // profilePopup_ is only set by a request-mode Initialize, so in Normal mode this call
            // does nothing.
            if (this.profilePopup_ != null)
            {
                this.profilePopup_.ChangeCharacterUUID(character_uuid);
            }
        }

        private void Update()
        {
            // 画面表示時に一回だけ
            if (this.isOpen)
            {
                // Clearing the flag before calling PopupOpen keeps later frames from opening the
                // list again.
                this.isOpen = false;
                this.roomUserList.PopupOpen();
            }
        }

        public void Close()
        {
            // The list is told first; then the base Close starts the PopupManager close with no
            // extra callback.
            this.roomUserList.PopupClose();
            Close(null);
        }

        protected override IEnumerator EnterAction()
        {
            // The callback gets the parameterless Close, because the base overload takes an
            // argument. A tap on the collider therefore also runs PopupClose on the list.
            this.callbacker.Callback = this.Close;

            yield return base.EnterAction();
            yield break;
        }

        protected override IEnumerator LeaveAction()
        {
            yield return base.LeaveAction();
            yield break;
        }

        public void UpdateUserBaseInfoDisplay(string uuid = null)
        {
            // A null uuid is passed on unchanged to the list.
            if (this.roomUserList != null)
            {
                this.roomUserList.UpdateUserBaseInfoDisplay(uuid);
            }
        }
    }
}
