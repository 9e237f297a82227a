/*
 * Keeps one selected microphone in step with the devices Unity's Microphone.devices reports,
 * switching away when it disappears and back when it returns. Update calls UpdateMicDevice each
 * frame; that rebuilds the list and passes the old and new lists to ComparisonMicDevice, which
 * picks a target device and starts SetMicDeviceChangeAsync. After about a second, that coroutine
 * calls SetMicDeviceChange, which checks the name against micDevices, records it in
 * nowPlayingMicDevice and forwards it to MMVVServiceManager. While a switch coroutine is pending,
 * polling and comparison are suspended through micDeviceChangeCoroutine_ and michangeng.
 */
using cyvevik;
using System.Collections;
using System.Collections.Generic;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;
using Delta.Avatar;
using UnityEngine;

namespace Delta.Sound

{
    public class SoundDeviceChangeManager : SingletonMonoBehaviour<SoundDeviceChangeManager>
    {
        /// <summary>接続端末一覧</summary>
        [SerializeField]
        [Header("マイクデバイスのリスト")]
        private List<string> micDevices = new List<string>();
        /// <summary>
        /// Returns the live list, which UpdateMicDevice replaces with a new instance on each call,
        /// so a reference held by a caller stops tracking later changes.
        /// </summary>
        public List<string> getMicDevices => micDevices;

        /// <summary>
        /// An empty string means no device has been chosen yet; ComparisonMicDevice treats that as
        /// its own case and then picks the saved or first device.
        /// </summary>
        [SerializeField]
        [Header("現在使用中のマイクデバイス")]
        private string nowPlayingMicDevice = "";
        public string getNowPlayingMicDevice => nowPlayingMicDevice;

        /// <summary>
        /// Holds the device that vanished while in use so it can be switched back to when it
        /// reappears; an empty string means nothing is pending.
        /// </summary>
        [SerializeField]
        [Header("切断前に使用していたマイクデバイス(切断時に検知)")]
        private string cutOutMicDevice = ""; //切断前に使用していたマイクデバイス(切断時に検知)

        private MenuOption menuOptionClass;

        private static readonly string[] MIC_EXCLUSION_DEVICE = {
            "Default System Device",
            "Default Communication Device",
            "No Device"
        };

        /// <summary>
        /// Seconds that MMVVEngine.micRecordingPositionStoppedDurationSec must reach before an
        /// unchanged device count still triggers a re-check in ComparisonMicDevice.
        /// </summary>
        private const float UpdateCheckPermissionTimeSec = 3f;
        private TimeMeasurer updateCheckPermissionTimeMeasurer_ = new TimeMeasurer(true);
        private bool micPermission_;

        /// <summary>
        /// True from the start to the end of SetMicDeviceChangeAsync; ComparisonMicDevice returns
        /// at once while it is set.
        /// </summary>
        private bool michangeng = false;
        Coroutine micDeviceChangeCoroutine_ = null;

        private void Start()
        {
            UpdateMicDevice(); //マイクリスト更新
            if (micDevices != null && micDevices.Count > 0)
            {
                // A stored setting equal to the "Default Communication Device" entry is replaced
                // by the first listed device, and that device is saved.
                if (AppConfig.Instance.soundMicDeviceSetting == "Default Communication Device")
                { 
                    SetMicDeviceChange(micDevices[0]);
                    AppConfig.Instance.SetSoundMicDeviceSetting(micDevices[0]);
                }
            }
            // Keeping the object across scene loads lets device polling continue between worlds.
            DontDestroyOnLoad(this);
        }

        private void Update()
        {
            // Polling pauses while a switch is pending, so micDevices keeps the pre-switch list
            // and the first comparison afterwards still sees any count change that happened
            // meanwhile.
            if (micDeviceChangeCoroutine_ != null)
            {
                return;
            }
            UpdateMicDevice();
        }

        public void WorldJoinSetup()
        {
            // Cancelling a pending switch means its device is neither saved nor announced;
            // clearing michangeng lets the refresh below run a comparison.
            if (micDeviceChangeCoroutine_ != null)
            {
                StopCoroutine(micDeviceChangeCoroutine_);
                micDeviceChangeCoroutine_ = null;
                michangeng = false;
            }
            UpdateMicDevice(); //マイクリスト更新
            if (micDevices == null || micDevices.Count <= 0)
            {
                // A missing user leaves the result null, which is not true, so the popup is shown
                // in that case too.
                bool? laod = UserInfoManager.Instance?.UserInfo?.LoadMicSetting();
                if (laod != true)
                {
                    ((PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false, false))
                       .Initialize(
                       ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_sounddevicechangemanager_1_1"),
                       ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_sounddevicechangemanager_1_2"),
                       null,
                       null,
                       true
                       );
                }
            }
        }

        /// <summary>
		/// MenuOption取得
		/// </summary>
		/// <returns></returns>
		private MenuOption GetMenuOption()
        {
            // Only a found object is cached; while none exists, every call repeats the scene
            // search.
            if (menuOptionClass != null)
            {
                return menuOptionClass;
            }

            System.Type type = typeof(MenuOption);
            menuOptionClass = (MenuOption)FindObjectOfType(type);

            return menuOptionClass;
        }

        /// <summary>
        /// 入力デバイスリストの更新
        /// </summary>
        private List<string> SetMicDevices()
        {
            List<string> setmicDevices_ = new List<string>();
            // Copying into a new list leaves the previous instance unchanged for
            // ComparisonMicDevice to compare against.
            foreach (string _dv_list in Microphone.devices)
            {
                setmicDevices_.Add(_dv_list);
            }
            return setmicDevices_;
        }

        /// <summary>
        /// 選択デバイスの存在確認と取り消しマイクの復帰
        /// </summary>
        private void ComparisonMicDevice(List<string> comparisondevices, List<string> aftermicdevices)
        {
            if (michangeng)
            {
                return;
            }
            // A change in device count goes straight to the checks below. With an equal count, the
            // method continues only after recording has been stalled for 3 seconds, and it resets
            // that counter so the next re-check waits another 3 seconds.
            if (comparisondevices == null || aftermicdevices == null || comparisondevices.Count == aftermicdevices.Count)
            {
                if (MMVVEngine.micRecordingPositionStoppedDurationSec < UpdateCheckPermissionTimeSec)
                {
                    return;
                }
                MMVVEngine.micRecordingPositionStoppedDurationSec = 0f;
            }
            
            bool mic = false;

            // With no devices left, the current device is remembered as cut out and nothing is
            // started; the reconnect branch below will pick it up later.
            if (aftermicdevices.Count <= 0)
            {
                cutOutMicDevice = nowPlayingMicDevice;

                if (GetMenuOption() != null)
                {
                    GetMenuOption().UpdateMicDevicePullDown(); //設定メニューのMicプルダウンも更新する
                }
                bool? laod = UserInfoManager.Instance?.UserInfo?.LoadMicSetting();
                if (laod != true)
                {
                    ((PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false, false))
                       .Initialize(
                       ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_sounddevicechangemanager_1_1"),
                       ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_sounddevicechangemanager_1_2"),
                       null,
                       null,
                       true
                       );
                }
                return;
            }
            else
            {
                mic = false;
                // mic becomes true only when the current device is still among the new devices.
                for (int j = 0; j < aftermicdevices.Count; j++)
                {
                    if (aftermicdevices[j] == nowPlayingMicDevice) //使用中のマイクがリストに存在するか確認
                    {
                        mic = true;
                        break;
                    }
                }
            }
            // Example: the list was ["A","B"] with "A" in use, and "A" is unplugged. The new list
            // ["B"] differs in count and mic is false, so "A" is stored as cut out and "B" is
            // switched to with a change popup.
            if (!mic && nowPlayingMicDevice != "")
            {
                //使用中マイクがなくなったとき
                cutOutMicDevice = nowPlayingMicDevice;

                if (micDeviceChangeCoroutine_ != null)
                {
                    StopCoroutine(micDeviceChangeCoroutine_);
                    micDeviceChangeCoroutine_ = null;
                }
                micDeviceChangeCoroutine_ = StartCoroutine(SetMicDeviceChangeAsync(aftermicdevices[0]));
            }
            else if (mic && nowPlayingMicDevice != "" && cutOutMicDevice != "")
            {
                //使用中マイクがあって以前に切断されたマイクがあるとき

                if (micDeviceChangeCoroutine_ != null)
                {
                    StopCoroutine(micDeviceChangeCoroutine_);
                    micDeviceChangeCoroutine_ = null;
                }
                // Continuing the example: plugging "A" back gives ["B","A"]. "B" is present and
                // "A" is found here, so the cut-out entry is cleared and "A" is switched back to.
                for (int j = 0; j < aftermicdevices.Count; j++)          //切断前のマイクがリストに存在するか確認
                {
                    if (aftermicdevices[j] == cutOutMicDevice)
                    {
                        cutOutMicDevice = "";
                        micDeviceChangeCoroutine_ = StartCoroutine(SetMicDeviceChangeAsync(aftermicdevices[j]));
                        break;
                    }
                }
                // If the cut-out device has not returned, it is dropped and the current device is
                // re-applied as a reconnect, which shows a toast.
                if (micDeviceChangeCoroutine_ == null)
                {
                    //存在しなければ
                    cutOutMicDevice = "";
                    micDeviceChangeCoroutine_ = StartCoroutine(SetMicDeviceChangeAsync(nowPlayingMicDevice, true));
                }

            }
            else if (mic && nowPlayingMicDevice != "" && cutOutMicDevice == "")
            {
                //使用中のマイクがちゃんとある時

                if (micDeviceChangeCoroutine_ != null)
                {
                    StopCoroutine(micDeviceChangeCoroutine_);
                    micDeviceChangeCoroutine_ = null;
                }
                // This runs after a count change that kept the current device, or after a
                // recording stall, and re-applies the same device.
                micDeviceChangeCoroutine_ = StartCoroutine(SetMicDeviceChangeAsync(nowPlayingMicDevice, true));
            }
            else if (!mic && nowPlayingMicDevice == "" && cutOutMicDevice == "")
            {
                //マイク未選択：あるマイクの履歴と同じモノにする
                bool select = false;
                // The device saved in AppConfig is preferred and switched to without a message.
                for (int i = 0; i < aftermicdevices.Count; i++)
                {
                    if (aftermicdevices[i] == AppConfig.Instance.soundMicDeviceSetting)
                    {
                        nowPlayingMicDevice = aftermicdevices[i];
                        micDeviceChangeCoroutine_ = StartCoroutine(SetMicDeviceChangeAsync(aftermicdevices[i], false, true));
                        select = true;
                        break;
                    }
                }
                if (!select)
                {
                    //履歴がなければ最初のリスト
                    bool messageoff = string.IsNullOrEmpty(AppConfig.Instance.soundMicDeviceSetting);
                    nowPlayingMicDevice = aftermicdevices[0];
                    // The message is suppressed only when no device was ever saved. A saved device
                    // that is now absent leads to a visible change notice for the first device.
                    micDeviceChangeCoroutine_ = StartCoroutine(SetMicDeviceChangeAsync(aftermicdevices[0], false, messageoff));
                }
            }
            //メニューのデバイスプルダウンを最新に更新
            if (GetMenuOption() != null)
            {
                GetMenuOption().UpdateMicDevicePullDown(); //設定メニューのMicプルダウンも更新する
            }
        }

        // WorldCreate→WorldJoinの更新の場合
        //　ワールド切り替わり瞬間にメニューが他のシーンを見参照しnullになると大量に通知が来るので切り替わり時間待機
        private IEnumerator SetMicDeviceChangeAsync(string devicename, bool reconnect = false,  bool messageoff = false)
        {
            michangeng = true;
            // This waits roughly one second of frame time. Zeroing the stall counter every frame
            // keeps the 3-second gate in ComparisonMicDevice from firing again because of this
            // switch.
            for (float timer = 1f; timer > 0f; timer -= Time.deltaTime)
            {
                yield return null;
                MMVVEngine.micRecordingPositionStoppedDurationSec = 0;//一応マイク座標止まる判定更新
            }
            // messageoff suppresses both messages. Otherwise reconnect shows a 10-second toast,
            // and a real change opens a popup with the device name. This callback is forwarded
            // only when SetMicDeviceChange accepts the name.
            SetMicDeviceChange(devicename, () =>
            {
                if (messageoff) return;
                if (reconnect)
                {
                    ToastMessageManager.Instance.Show(ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_sounddevicechangemanager_3_1"), 10f); //再接続
                }
                else
                {
                    ((PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true, false))
                        .Initialize(
                        ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                        string.Format(ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_sounddevicechangemanager_2_1"), devicename),  //使用マイク変更
                        null,
                        null,
                        true
                        );
                }
            });
            // The name is saved after SetMicDeviceChange returns, whether or not that call
            // accepted it.
            AppConfig.Instance.SetSoundMicDeviceSetting(devicename); //ローカル保存
            micDeviceChangeCoroutine_ = null;
            michangeng = false;
        }

        /// <summary>
        /// マイク一覧の更新
        /// </summary>
        public void UpdateMicDevice()
        {
            // The previous list is captured before replacement so the comparison can detect added
            // or removed devices.
            List<string> comparisonMicDevices_ = micDevices;
            List<string> setMicDevices_ = SetMicDevices();
            micDevices = setMicDevices_;
            ComparisonMicDevice(comparisonMicDevices_, setMicDevices_); //比較

            // After login, if MMVVEngineManager still has no selected device, the first listed
            // device is applied.
            if (MMVVEngineManager.Instance.loginState == MMVVEngineManager.LoginState.LoggedIn 
                && MMVVEngineManager.selectMicDeviceName == null
                && micDevices != null && micDevices.Count > 0)
            {
                SetMicDeviceChange(micDevices[0]);
            }
        }

        /// <summary>
        /// 使用マイク切り替え
        /// </summary>
        /// <param name="devicename"></param>
        public void SetMicDeviceChange(string devicename,UnityEngine.Events.UnityAction callback = null)
        {
            Debug.LogFormat("{0}", string.Join(",", Microphone.devices));
            if (string.IsNullOrEmpty(devicename))
            {
                return;
            }
            // Only names present in the latest micDevices are accepted; anything else stops here.
            bool mic_ok = false;
            for (int j = 0; j < micDevices.Count; j++)
            {
                if (devicename == micDevices[j]) //入ってきたマイク名がリストに存在するか確認
                {
                    mic_ok = true;
                    break;
                }
            }
            if (!mic_ok)
            {
                // A saved device that is no longer present is replaced by the first listed one.
                // The recursive call cannot repeat, because micDevices[0] always passes the
                // membership check.
                if (micDevices.Count > 0 && devicename == AppConfig.Instance.soundMicDeviceSetting)
                {
                    SetMicDeviceChange(micDevices[0]);
                    AppConfig.Instance.SetSoundMicDeviceSetting(micDevices[0]);
                }

                return; //リストにないマイクが入ってきたらここで止める
            }

            // nowPlayingMicDevice changes only here and in the no-selection branch of
            // ComparisonMicDevice, so it always names a device that was listed at that time.
            nowPlayingMicDevice = devicename;
            SingletonMonoBehaviour<MMVVServiceManager>.Instance.SetMicDeviceChange(devicename, true, callback);
        }

    }
}
