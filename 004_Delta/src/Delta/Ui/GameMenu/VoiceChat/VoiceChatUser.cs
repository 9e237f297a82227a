/*
 * Per-user voice-chat badge: it shows one of six mic icons plus a vocalization indicator for the
 * character UUID captured at world join, and fills the name display from the logged-in user's
 * profile. Awake hides everything and shows mic_other as the default. Once the room is entered and
 * the engine is logged in, Update reads that UUID's VoiceChatInfo each frame. It picks the icon
 * from the muted flag and the voice-chat mode, and shows the vocalization indicator while the
 * receive buffer has data.
 */
using Delta.Avatar;
using Delta.Core.Utility;
using Delta.Network.Address.Script;
using cyvevik;
using TMPro;
using Twity.DataModels.Core;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu.VoiceChat
{
    public class VoiceChatUser : MonoBehaviour
    {
        public enum IconId
        {
            mic_same,
            mic_other,
            mic_loudspeaker,
            mic_same_mute,
            mic_other_mute,
            mic_loudspeaker_mute,
        }

        #region Field
        [SerializeField] public UserBaseInfoDisplayController userBaseInfoDisplayController;

        /// <summary>
        /// The array is indexed by the cast IconId value in both Awake and SetIcon, so its order
        /// must match the enum's order.
        /// </summary>
        [SerializeField, EnumNamedArray(typeof(IconId))] private GameObject[] icons;

        [SerializeField] private GameObject vocalization;

        private string character_uuid_ = "";
        #endregion
        #region Property
        #endregion
        #region Function
        public void WorldJoinSetUp(bool reconnect = false)
        {
            // A reconnect keeps the existing UUID and the displayed name.
            if (reconnect) return;

            character_uuid_ = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
            UpdateName();
        }
        #endregion
        #region MonoBehaviour function
        void Awake()
        {
            foreach(var obj in icons)
            {
                obj.SetActive(false);
            }
            vocalization.SetActive(false);
            // mic_other stays shown until Update first picks an icon.
            icons[(int)IconId.mic_other].SetActive(true);
        }

        private void Start()
        {
        }

        private void Update()
        {
            if (SingletonMonoBehaviour<RoomInfoManager>.HasInstance && SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom && MMVVEngineManager.Instance.loginState == MMVVEngineManager.LoginState.LoggedIn)
            {
                IconId icon = IconId.mic_other;

                VoiceChatInfo info = SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.GetVoiceChatInfo(character_uuid_);

                // Loudspeaker mode maps to the loudspeaker icons and any other mode to the same
                // icons. For example, muted in Loudspeaker mode gives mic_loudspeaker_mute. Update
                // never selects mic_other or mic_other_mute.
                if (info.isMicMuted)
                {
                    if (info.voiceChatMode == UserInfoManager.VoiceChatMode.Loudspeaker)
                        icon = IconId.mic_loudspeaker_mute;
                    else
                        icon = IconId.mic_same_mute;
                }
                else
                {
                    if (info.voiceChatMode == UserInfoManager.VoiceChatMode.Loudspeaker)
                        icon = IconId.mic_loudspeaker;
                    else
                        icon = IconId.mic_same;
                }

                SetIcon(icon);
                SetVocalization(info.isExistRecvBuffer);
            }
        }
        #endregion
        #region common function
        #region Info by ServiceManager
        public void UpdateName()
        {
            // The visitor name is the character UUID and the manager ID is always empty; a null
            // anywhere in either chain gives an empty string.
            string visitorName = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
            string accountName = SingletonMonoBehaviour<UserInfoManager>.Instance?.myProfileData?.accountName ?? "";
            string managerId = "";

            userBaseInfoDisplayController.Setup(accountName, visitorName, managerId);
        }
        #endregion
        public void SetIcon(IconId iconId)
        {
            var iconIdx = (int)iconId;
            // Only the matching index ends up active, and the activeSelf checks skip redundant
            // SetActive calls. An id outside the array leaves every icon hidden.
            for (int i = 0; i < icons.Length; i++)
            {
                var iconObj = icons[i];
                if (i == iconIdx)
                {
                    if (!iconObj.activeSelf)
                        iconObj.SetActive(true);
                }
                else
                {
                    if (iconObj.activeSelf)
                        iconObj.SetActive(false);
                }
            }
        }
        public void SetVocalization(bool active)
        {
            // Calls SetActive only on a change, since Update calls this every frame.
            if (vocalization.activeSelf != active)
                vocalization.SetActive(active);
        }
        #endregion
    }
}
