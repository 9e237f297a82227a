/*
 * Shows one voice-chat participant: name, a microphone state icon, a speaking indicator and, in
 * the larger layout, that user's webcam image or a camera-off placeholder. Two serialized layouts
 * exist, indexed by InfoId; Initialize, run from Awake or SetInfo, resets both and shows the
 * WithImage layout whenever the manager's camera size isn't Normal. SetInfo stores a ProfileInfo
 * and fills the chosen layout, SetWebCamImage moves a webcam image object under it, and Update
 * rechecks each frame whether that image should be hidden for a muted camera and whether the
 * placeholder should show.
 */
using UnityEngine;
using Delta.Core.Utility;
using ImageDistribution;
using Delta.Avatar;
using Delta.Ui.GameMenu.VoiceChat;
using Delta.Ui.Common;

namespace Delta.Ui.GameMenu
{
    public class NodeVoiceChatUser : NodeBase
    {
        //------------------------------------------------------------
        #region Enum
        public enum InfoId
        {
            Normal,
            WithImage,
        }
        /// <summary>
        /// Values are used as indices into each Info.icons array, so that array must follow this
        /// order.
        /// </summary>
        public enum IconId
        {
            mic_same,
            mic_other,
            mic_loudspeaker,
            mic_same_mute,
            mic_other_mute,
            mic_loudspeaker_mute,
        }
        #endregion //Enum

        //------------------------------------------------------------
        #region Class
        [System.Serializable]
        public class Info
        {
            [SerializeField]
            public GameObject root;
            [SerializeField]
            public UserBaseInfoDisplayController userBaseInfoDisplayController;
            [SerializeField]
            public GameObject userNameFrame;
            [SerializeField]
            public GameObject[] icons;
            /// <summary>
            /// Speaking indicator, switched only by SetVocalization.
            /// </summary>
            [SerializeField]
            public GameObject vocalization;
            /// <summary>
            /// Optional, like cameraInactive: every use checks for null.
            /// </summary>
            [SerializeField]
            public GameObject webCamera;
            /// <summary>
            /// Placeholder shown when there is no live camera picture in this layout.
            /// </summary>
            [SerializeField]
            public GameObject cameraInactive;
        }
        #endregion //Class

        /// <summary>
        /// One entry per InfoId, reached by casting the enum; Initialize resets both, but only the
        /// one in info_ is shown.
        /// </summary>
        [SerializeField, EnumNamedArray(typeof(InfoId))]
        private Info[] infos;
        /// <summary>
        /// Chosen once in Initialize; info_ stays null until then, which the public setters check
        /// before touching anything.
        /// </summary>
        private InfoId infoId_ = InfoId.Normal;
        private Info info_ = null;
        private ProfileInfo profileInfo_ = null;
        /// <summary>
        /// Last image passed to SetWebCamImage; it can be parented elsewhere later (UpdateVisible
        /// tests for the wipe view), so its parent is checked before use.
        /// </summary>
        private WebCamImage webCamImage_ = null;

        /// <summary>
        /// Makes Initialize run once; the public setter can set it back to false so the next
        /// Initialize resets the layouts again.
        /// </summary>
        private bool initialized_ = false;

        //------------------------------------------------------------
        #region Property
        public Info info
        {
            get
            {
                return info_;
            }
        }
        public bool initialized
        {
            get { return initialized_; }
            set{  initialized_ = value; }
        }
        #endregion //Property

        //============================================================
        // UnityMessage
        //============================================================
        #region UnityMessage
        private void Initialize()
        {
            // Every layout gets all icons off but mic_other, name frame on, speaking indicator
            // off, webcam slot on if present and its root hidden; then only the chosen layout's
            // root is shown.
            if (initialized)
            {
                return;
            }
            foreach (Info info in infos)
            {
                foreach (GameObject icon in info.icons)
                {
                    icon.SetActive(false);
                }
                info.userNameFrame.SetActive(true);
                if (info.webCamera != null)
                {
                    info.webCamera.SetActive(true);
                }
                info.vocalization.SetActive(false);
                info.icons[(int)IconId.mic_other].SetActive(true);
                info.root.SetActive(false);
            }
            if (SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.webCameraSize != VoiceChatInfoManager.WebCameraSize.Normal)
            {
                infoId_ = InfoId.WithImage;
                info_ = infos[(int)InfoId.WithImage];
            }
            else
            {
                infoId_ = InfoId.Normal;
                info_ = infos[(int)InfoId.Normal];
            }

            if (info_.webCamera != null)
            {
                // Moved to the first sibling so it draws behind the layout's other children;
                // SetWebCamImage puts the image at index 1, right after it.
                info_.webCamera.transform.SetAsFirstSibling();
                info_.webCamera.SetActive(true);
            }

            if (info_.cameraInactive != null)
            {
                info_.cameraInactive.SetActive(false);
            }
            info_.root.SetActive(true);
            initialized_ = true;
        }
        /// <summary>
        /// SetInfo also calls Initialize, so whichever runs first does the setup.
        /// </summary>
        private void Awake()
        {
            Initialize();
        }
        private void Start()
        {

        }
        /// <summary>
        /// Does nothing until SetInfo has stored a profile with voice chat info.
        /// </summary>
        private void Update()
        {
            UpdateVisible();
        }
        #endregion //UnityMessage

        //============================================================
        // Method
        //============================================================
        #region Method
        private void UpdateVisible()
        {
            if (profileInfo_ != null && profileInfo_.voiceChatInfo != null)
            {
                // A dirty info is replaced by the manager's current entry for the same uuid before
                // its flags are read.
                if (profileInfo_.voiceChatInfo.isDirty)
                {
                    profileInfo_.voiceChatInfo = SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.GetVoiceChatInfo(profileInfo_.voiceChatInfo.userBaseInfoDisplayController.uuid);
                }

                // カメラ解除削除
                if (webCamImage_ != null && webCamImage_.transform.parent == info_.root.transform)
                {
                    if (profileInfo_.voiceChatInfo.isCamMuted)
                    {
                        if (webCamImage_.gameObject.activeSelf)
                        {
                            // For a muted camera the viewing controller's images are cleared under
                            // the shared ImageDistributionManager.locker, then the image is hidden
                            // and its texture filled black so the last frame doesn't reappear when
                            // the camera is unmuted.
                            ImageDistribution.ViewingController viewingController = SingletonMonoBehaviour<ImageDistributionManager>.Instance.GetForChatViewingController(profileInfo_.voiceChatInfo.appUserIntId);
                            if (viewingController != null)
                            {
                                lock (ImageDistributionManager.locker)
                                {
                                    viewingController.ClearImageInfos();
                                }
                            }

                            webCamImage_.gameObject.SetActive(false);
                            TextureUtils.SetPixelFull(webCamImage_.image.sprite.texture, Color.black);
                        }
                    }
                    else
                    {
                        if (!webCamImage_.gameObject.activeSelf)
                        {
                            webCamImage_.gameObject.SetActive(true);
                        }
                    }
                }

                // カメラ非表示画像
                bool active = false;
                // Placeholder shows for a muted camera, or when the image is missing or parented
                // under neither the wipe view nor this layout; in Loudspeaker mode an unmuted
                // user's placeholder is hidden regardless.
                if (profileInfo_.voiceChatInfo == null || profileInfo_.voiceChatInfo.isCamMuted)
                {
                    active = true;
                }
                else
                {
                    if (webCamImage_ != null)
                    {
                        if (webCamImage_.transform.parent != SingletonMonoBehaviour<WipeVoiceChatUser>.Instance.info.root.transform &&
                            webCamImage_.transform.parent != info_.root.transform)
                        {
                            active = true;
                        }
                    }
                    else
                    {
                        active = true;
                    }
                    if (profileInfo_ != null && profileInfo_.voiceChatInfo != null)
                    {
                        if (profileInfo_.voiceChatInfo.voiceChatMode == UserInfoManager.VoiceChatMode.Loudspeaker)
                        {
                            active = false;
                        }
                    }
                }
                // SetActive is called only on a change, as in SetIcon and SetVocalization, so the
                // per-frame check doesn't reactivate objects every frame.
                if (info != null && info.cameraInactive != null && info.cameraInactive.activeSelf != active)
                {
                    info.cameraInactive.SetActive(active);
                }
            }
        }

        /// <summary>
        /// Without voice chat info, name and uuid stay empty and the icon keeps its state.
        /// WithImage layouts look up the user's webcam image by appUserIntId; the placeholder is
        /// set afterwards from the camera-muted flag, so a muted camera shows it even when an image
        /// was attached.
        /// </summary>
        public void SetInfo(ProfileInfo profileInfo)
        {
            Initialize();
            profileInfo_ = profileInfo;

            string userName = "";
            string uuid = "";
            if (profileInfo.voiceChatInfo != null)
            {
                userName = profileInfo.voiceChatInfo.userBaseInfoDisplayController.name;
                uuid = profileInfo.voiceChatInfo.userBaseInfoDisplayController.uuid;

                if (profileInfo.voiceChatInfo.isMicMuted)
                {
                    SetIcon(IconId.mic_same_mute);
                }
                else
                {
                    SetIcon(IconId.mic_same);
                }
            }


            if (info_ != null)
            {
                info_.userBaseInfoDisplayController.Setup(userName, uuid);
                if (infoId_ == InfoId.WithImage && profileInfo.voiceChatInfo != null)
                {
                    WebCamImage webCamImage = SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance.GetWebCamImage(profileInfo.voiceChatInfo.appUserIntId);
                    if (webCamImage != null)
                    {
                        SetWebCamImage(webCamImage);
                    }
                }

                if (info_.cameraInactive != null)
                {
                    info_.cameraInactive.SetActive(profileInfo.voiceChatInfo == null || profileInfo.voiceChatInfo.isCamMuted);
                }
            }
        }

        /// <summary>
        /// Shows only the icon at the enum's index and hides the rest; an index past the array's
        /// length leaves every icon hidden.
        /// </summary>
        public void SetIcon(IconId iconId)
        {
            if (info_ != null)
            {
                for (int i = 0; i < info_.icons.Length; i++)
                {
                    GameObject icon = info_.icons[i];
                    if (i == (int)iconId)
                    {
                        if (!icon.activeSelf)
                        {
                            icon.SetActive(true);
                        }
                    }
                    else
                    {
                        if (icon.activeSelf)
                        {
                            icon.SetActive(false);
                        }
                    }
                }
            }
        }

        public void SetVocalization(bool active)
        {
            if (info_ != null)
            {
                if (info_.vocalization.activeSelf != active)
                {
                    info_.vocalization.SetActive(active);
                }
            }
        }

        /// <summary>
        /// Applies only in the WithImage layout with a usable image: the object is reparented under
        /// this root keeping its local transform, placed at sibling index 1 after the webcam slot,
        /// shown, and kept for UpdateVisible. Having one parent, it leaves wherever it was shown
        /// before.
        /// </summary>
        public void SetWebCamImage(WebCamImage webCamImage)
        {
            if (infoId_ == InfoId.WithImage && info_ != null && info_.root != null &&
                webCamImage != null && webCamImage.image != null)
            {
                if (info_.cameraInactive != null)
                {
                    info_.cameraInactive.SetActive(false);
                }
                webCamImage.transform.SetParent(info_.root.transform, false);
                webCamImage.transform.SetSiblingIndex(1);
                webCamImage.gameObject.SetActive(true);
                webCamImage_ = webCamImage;
            }
        }
        #endregion //Method

        //------------------------------------------------------------
        #region Class
        public class ProfileInfo
        {
            /// <summary>
            /// May be null; SetInfo then leaves name and uuid empty and shows the placeholder, and
            /// UpdateVisible skips its work.
            /// </summary>
            public VoiceChatInfo voiceChatInfo = null;
            public VoiceChatType voiceChatType = VoiceChatType.None;
        }
        #endregion //Class
    }
}
