/*
 * Shared base for the voice-chat toggle buttons. It holds a serialized pair of button objects,
 * On2Off shown while on and Off2On shown while off, plus overlay objects that are shown when input
 * is disabled. Subclasses call Initialize and then WorldJoinSetUp, which captures the logged-in
 * character UUID on each join that is not a reconnect. Their Update and OnClickButton overrides
 * then read and flip the pair through the protected helpers. GetMuteFlag combines the
 * micPermission flag set by Initialize with the saved mic setting and the Android record-audio
 * permission.
 */
using Delta.Avatar;
using Delta.Core.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu.VoiceChat
{
    public class VoiceChatSwitcherBase : MonoBehaviour
    {
        #region Field
        [SerializeField] private GameObject buttonOn2Off;
        [SerializeField] private GameObject buttonOn2Off_icon;
        [SerializeField] protected GameObject buttonOn2Off_disable;
        [SerializeField] private GameObject buttonOff2On;
        [SerializeField] private GameObject buttonOff2On_icon;
        [SerializeField] protected GameObject buttonOff2On_disable;

        private string character_uuid_ = "";
        private bool    micPermission_;
        #endregion
        #region Property
        public string character_uuid => character_uuid_;
        public bool micPermission
        {
            get => micPermission_;
            set => micPermission_ = value;
        }
        #endregion

        /// <summary>
        /// Starts from the stored mic setting and forces true when micPermission is off or
        /// RECORD_AUDIO is not granted. For example, a saved false with the permission denied still
        /// returns true.
        /// </summary>
        public bool GetMuteFlag()
        {
            var mute = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoadMicSetting() ;

            if (!micPermission)
                mute = true;

            if (!UnityEngine.Android.Permission.HasUserAuthorizedPermission("android.permission.RECORD_AUDIO"))
                mute = true;

            return mute;
        }

        #region MonoBehaviour function
        public virtual void Initialize()
        {
            micPermission = true;

            // When AppConfig.LinkClicked is set, the On2Off button starts hidden.
            if (AppConfig.LinkClicked)
                buttonOn2Off.SetActive(false);
        }

        public virtual void WorldJoinSetUp(bool reconnect = false)
        {
            // A reconnect keeps the UUID captured on the first join. Otherwise the UUID is
            // re-read, falling back to an empty string if any link of the chain is null.
            if (reconnect) return;

            character_uuid_ = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
        }

        void Awake()
        {
        }

        private void Start ()
        {
            // Both icons are switched on at Start; a null entry is skipped instead of throwing.
            foreach (var d in new GameObject[] { buttonOn2Off_icon, buttonOff2On_icon })
            {
                if (d != null)
                    d.SetActive(true);
            }
        }

        public virtual void Update ()
        {
        }
        #endregion
        #region Click EventHandler
        public virtual void OnClickButton()
        {
        }
        #endregion

        #region common function
        /// <summary>
        /// The Off2On button is the one visible while muted, so its active flag doubles as the mute
        /// state.
        /// </summary>
        protected bool IsButtonMute()
        {
            return buttonOff2On.activeSelf;
        }
        protected bool IsActiveButtonOn2Off()
        {
            return buttonOn2Off.activeSelf;
        }

        /// <summary>
        /// Keeps exactly one of the pair visible: mute true shows Off2On and hides On2Off, and
        /// false does the reverse.
        /// </summary>
        protected void SwitchButtonMute(bool mute)
        {
            buttonOn2Off.SetActive(!mute);
            buttonOff2On.SetActive(mute);
        }

        protected void SetButtonOn2Off(bool active)
        {
            buttonOn2Off.SetActive(active);
        }

        /// <summary>ボタン入力不可</summary>
        public void SetButtonDisable(bool value)
        {
            // A value of true makes both buttons non-interactable and shows both disable overlays;
            // false undoes both. Each object is null-checked, so a missing reference is skipped.
            if (buttonOn2Off != null)
            {
                buttonOn2Off.GetComponent<Button>().interactable = !value;
            }
            if (buttonOff2On != null)
            {
                buttonOff2On.GetComponent<Button>().interactable = !value;
            }

            if (buttonOn2Off_disable != null)
            {
                buttonOn2Off_disable.SetActive(value);
            }
            if (buttonOff2On_disable != null)
            {
                buttonOff2On_disable.SetActive(value);
            }
        }
        #endregion
    }
}
