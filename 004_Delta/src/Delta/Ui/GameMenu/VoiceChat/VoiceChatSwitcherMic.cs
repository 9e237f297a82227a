/*
 * Microphone variant: the button pair mirrors MMVVServiceManager's mic mute flag. Each change made
 * through SetMicMute is also saved to the stored setting and shown on the standard and avatar mic
 * icons, and unmuting with no input devices raises a warning. Initialize mutes at start, and
 * WorldJoinSetUp syncs the button and reports the state to the cloud-gaming host. While the room
 * is entered and the engine is logged in, Update re-enables the button for the mic holder. For
 * everyone else, Update forces mute whenever the not-speaker-area info disagrees with the overlay.
 * Clicks go through SetMicMuteToggle, which may log in to the voice service first.
 */
using Delta.Avatar;
using Delta.CloudGaming;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Network.RealTime;
using Delta.Sound;
using Delta.Ui.Common;
using cyvevik;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Delta.Ui.GameMenu.VoiceChat
{
    /// <summary>
    /// マイクの場合はそれぞれのマイクだけ
    /// やることは1つ
    /// ミュートのオンオフ
    /// </summary>
    public class VoiceChatSwitcherMic : VoiceChatSwitcherBase
    {
        #region MonoBehaviour function
        public override void Initialize()
        {
            base.Initialize();

            // Every initialization starts muted, which also writes mute into the stored setting.
            SetMicMute(true);
        }

        public override void WorldJoinSetUp(bool reconnect = false)
        {
            base.WorldJoinSetUp(reconnect);

            if (reconnect) return;

            // The button follows the service's actual mute flag rather than the stored setting.
            SwitchButtonMute(SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetMicIsMute());
            // Input is enabled first. Then the current state is sent to the cloud-gaming host, but
            // only while this object is active, since a coroutine cannot start on an inactive one.
            SetButtonDisable(false);
            //件数が多いと処理の遅延でミュートになったらスピーカーアイコン出ないとラグで反応しないことがある
            if (gameObject.activeSelf)
                StartCoroutine(CheckMicInput());
        }

        void Awake()
        {

        }

        private void Start()
        {
        }

        public override void Update ()
        {
            if(SingletonMonoBehaviour<RoomInfoManager>.HasInstance && SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom && MMVVEngineManager.Instance.loginState == MMVVEngineManager.LoginState.LoggedIn)
            {                
                var isEnabledLoudspeakerArea = SingletonMonoBehaviour<LoudSpeakerVoiceChatManager>.Instance.IsEnabledLoudspeakerArea;
                
                var isCurrentHolder = SingletonMonoBehaviour<MMVVServiceManager>.Instance.HasMic(character_uuid, !isEnabledLoudspeakerArea);
                
                //マイクをとれている
                if (isCurrentHolder)
                {
                    // The holder is re-enabled only while the overlay is showing, so repeated
                    // frames do nothing.
                    if (buttonOn2Off_disable.activeSelf)
                    {
                        SetButtonDisable(false);
                    }
                }
                else
                {
                    // areaLimitDisable is true when private info reports that the user is outside
                    // a speaker area.
                    var areaLimitDisable = SingletonMonoBehaviour<PrivateInfomationManager>.Instance.HasInfo(PrivateInfomationManager.InfoType.InNotSpeakerArea);
                    //マイクを持っていないにもかかわらず標準アイコンが使えない
                    if (buttonOn2Off_disable.activeSelf != areaLimitDisable)
                    {
                        // Runs only when the overlay disagrees with the area limit. Entering a
                        // non-speaker area (true while the overlay is hidden) mutes, resyncs the
                        // button and disables input. Leaving it (false while the overlay is shown)
                        // also mutes but re-enables input.
                        SetMicMute(true);

                        SwitchButtonMute(SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetMicIsMute());

                        SetButtonDisable(areaLimitDisable);
                    }
                }
            }
        }
        #endregion

        #region Click EventHandler
        public override void OnClickButton()
        {
            SetMicMuteToggle();
            // The button is refreshed from the service after the toggle, so it stays correct even
            // when micPermission blocked the change.
            SwitchButtonMute(SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetMicIsMute());
        }
        #endregion

        #region Mic関係
        /// <summary>
        /// ミュートのON-OFFを設定する
        /// </summary>
        /// <param name="flag"></param>
        public void SetMicMute(bool flag)
        {
            // Order of steps: service mute, stored setting, standard icon, then the own avatar's
            // icon. A missing avatar makes that last step a no-op.
            SingletonMonoBehaviour<MMVVServiceManager>.Instance.SetMicIsMute(flag);

            //標準のミュート状態をストレージに保存する
            SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.SaveMicSetting(flag);

            //円のマイクアイコンの表示だけではなくマイク標準アイコンの表示にも対応する(要件）
            SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SetStandardMicIcon(flag);
            SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar?.SetVoiceChatInfoMicMuted(flag, true);

            // Only unmuting checks devices. A count of zero opens a localized OK popup, while a
            // missing manager or device list makes the lifted comparison false, so no popup
            // appears.
            if (!flag)
            {
                //マイクデバイス数が0ならポップアップ
                if (SingletonMonoBehaviour<SoundDeviceChangeManager>.Instance?.getMicDevices?.Count <= 0)
                {
                    var popup = PopupManager.Instance.OpenPopup<PopupCommonOk>("Prefab/Menu/_Main/PopupCommon_ok",false,false);
                    popup.Initialize(
                        Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_micuimanager_4_1"),
                        Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_micuimanager_4_2")
                    );
                }
            }
        }

        /// <summary>
        /// ミュートのトグルを設定する
        /// </summary>
        public void SetMicMuteToggle()
        {
            // A user in the room whose engine is logged out is logged in with the character and
            // room UUIDs before toggling.
            if (SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom && MMVVEngineManager.Instance.loginState == MMVVEngineManager.LoginState.LoggedOut)
            {
                SingletonMonoBehaviour<MMVVServiceManager>.Instance.Login(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid, SingletonMonoBehaviour<RoomInfoManager>.Instance.roomInfo.roomUuid);
            }

            // Without micPermission, the mute state and the cloud report are left unchanged.
            if (micPermission)
            {
                SetMicMute(!SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetMicIsMute());
                StartCoroutine(CheckMicInput());
            }
        }
        #endregion
        #region クラウドゲームからマイクの入力を知る
        /// <summary>
        /// Does nothing outside cloud gaming. Otherwise it sends MicOnOff Off or On over the custom
        /// data channel, and when on it logs the raw self audio energy one second later.
        /// </summary>
        private IEnumerator CheckMicInput()
        {
            if(!AppConfig.IsCloudGaming)
            {
                yield break;
            }
            if (SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetMicIsMute())
            {
                SingletonMonoBehaviour<TencentCloudGamingUDPController>.Instance.CustomDataChanelSendMessage("MicOnOff", "Off");               
            }
            else
            {
                SingletonMonoBehaviour<TencentCloudGamingUDPController>.Instance.CustomDataChanelSendMessage("MicOnOff", "On");
                yield return new WaitForSeconds(1.0f);
                
                Debug.Log($"[VoiceChatMicController.CheckMicInput] energy : {SingletonMonoBehaviour<MMVVServiceManager>.Instance.AudioEnergySelfRaw()}");
            }
        }
        #endregion
    }
}
