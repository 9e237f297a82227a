/*
 * Camera variant of the switcher: mute_ records whether the chat web camera is off, and the button
 * pair mirrors it. On a fresh join, WorldJoinSetUp seeds mute_ from
 * ImageDistributionServiceManager's chat-camera state and pushes it to MMVVServiceManager; moves
 * between areas skip it. OnClickButton turns the camera on through a camera-selection popup whose
 * OK callback flips mute_, updates the button, flip setting and avatar icon RPC, and then starts
 * the chat sender. Turning the camera off runs the reverse sequence at once. SetCamMute is the
 * single writer of mute_ and forwards each value to MMVVServiceManager.
 */
using Delta.Core.Utility;
using Delta.Network.RealTime;
using ImageDistribution;
using static ImageDistribution.WebCameraController;
using System;
using UnityEngine;
using Delta.Ui.Common;
using Delta.Ui.World;

namespace Delta.Ui.GameMenu.VoiceChat
{
    /// <summary>
    /// カメラの場合はカメラの 起動 - 切断のとき
    /// やることは2種類
    /// 1. 引数に指定されたカメラを起動させて指定されたオブジェクトにカメラ映像を映す
    /// 2. 指定されたカメラを切断する
    /// </summary>
    public class VoiceChatSwitcherCam : VoiceChatSwitcherBase
    {
        /// <summary>カメラのOn-Off状態</summary>
        bool mute_;

        /// <summary>カメラのOn-Off状態 各オブジェクトはボタンのOn-Offを見て動く</summary>
        public bool mute => mute_;

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void WorldJoinSetUp(bool reconnect = false)
        {
            // Moving between areas leaves the captured UUID, mute_ and the buttons as they are,
            // and the base setup is not run either.
            if (RoomManager.isMoveBetweenAreas) return;

            base.WorldJoinSetUp(reconnect);

            if (reconnect) return;

            // The camera counts as muted when the chat web camera is not enabled. For example, a
            // disabled camera gives mute_ true and shows the Off2On button with input enabled.
            mute_ = !SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance.IsChatWebCamEnabled();

            SwitchButtonMute(mute_);

            SetButtonDisable(false);

            SingletonMonoBehaviour<MMVVServiceManager>.Instance.SetCamIsMute(mute_);
        }

        void Awake()
        {
            
        }

        private void Start()
        {
        }

        public override void Update()
        {
            
        }

        #region Click EventHandler
        /// <summary>
        /// 押したときの挙動、ボタン操作時の処理
        /// </summary>
        public override void OnClickButton()
        {
            if (mute_)
            {
                // A web camera already used by the share sender blocks turning the chat camera on.
                // Only an OK popup is shown, and mute_ stays true.
                if (SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance.IsShareWebCamSenderEnabled())
                {
                    var popup = PopupManager.Instance.OpenPopup<PopupCommonOk>(
                        "Prefab/Menu/_Main/PopupCommon_ok", false, false);
                    popup.Initialize(
                        Singleton<Core.Language.ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                        "他でカメラが使用されているので起動できません。"
                    );
                }
                else
                {
                    var setupShareCameraPopup = PopupManager.Instance.OpenPopup<SetupShareCameraPopup>("Prefab/Menu/Popup/SetupShareCameraPopup", false, false);

                    // The popup opens in Chat mode on the shared webCameraObject; nothing changes
                    // until its OK callback fires.
                    setupShareCameraPopup.Initialize(SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.webCameraObject, SetupShareCameraPopup.Mode.Chat, 0);

                    setupShareCameraPopup.okCallback = (selectedWebCameraInfo) =>
                    {
                        // A null selection leaves mute_, the button and the sender untouched.
                        if (selectedWebCameraInfo != null)
                        {
                            // Toggling from true gives mute_ false. The icon RPC is sent with
                            // false here, and with true on the turn-off path.
                            SetCamMuteToggle(selectedWebCameraInfo);

                            SwitchButtonMute(mute_);

                            SingletonMonoBehaviour<MMVVServiceManager>.Instance.SetCamIsFlip(false, selectedWebCameraInfo.flip);

                            SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar.RpcSend_CamIcon(false);

                            // The chat sender is attached to webCameraObject's transform last,
                            // after state, button and flip are updated.
                            SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance.SetupWebCameraForChatSender(SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.webCameraObject.transform, selectedWebCameraInfo);
                        }
                    };
                }
            }
            else
            {
                // Turning off sends the icon RPC with true, flips mute_ back to true, updates the
                // button and then stops the chat sender.
                SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar.RpcSend_CamIcon(true);
                SetCamMuteToggle(null);

                SwitchButtonMute(mute_);

                SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance.FinishWebCameraForChatSender();
            }
        }
        #endregion

        /// <summary>
        /// カメラのON-OFFを設定する
        /// </summary>
        /// <param name="flag"></param>
        public void SetCamMute(bool flag)
        {
            mute_ = flag;

            SingletonMonoBehaviour<MMVVServiceManager>.Instance.SetCamIsMute(mute_);
        }
        /// <summary>
        /// カメラのON- OFFを切り替える
        /// </summary>
        public void SetCamMuteToggle(SelectedWebCameraInfo selectedWebCameraInfo)
        {
            // Inverts the current mute_ through SetCamMute, so MMVVServiceManager receives the new
            // value as well.
            SetCamMute(!mute_);
        }
    }
}
