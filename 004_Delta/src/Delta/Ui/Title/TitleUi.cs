/*
 * Drives the title screen: Initialize sets which buttons and labels show for the current project,
 * device, flow type and server URL, then chains into the terms-of-service check and the automatic
 * server connection test. Control passes from CheckDirectLinkLaunch or InitTeamsOfService into
 * OpenCheckTermsOfService. Its agree path, AgreeToS, uses CheckConnectTest either to start
 * InitializeAutoTest or to reveal the login button, and the test reports back through the static
 * EndAutoTest. Shared state lives mostly in static AppConfig flags such as FirstActivated,
 * AutoTestSuccess, LinkClicked and IsCloudGaming, plus the noAutoTest_ and autoTestCoroutine
 * fields. Other handlers clear caches or device credentials, toggle persisted settings, poll
 * check_version for maintenance and run a manual network test.
 */
using System.Collections;
using System.Collections.Generic;
using Delta.Avatar;
using Delta.Avatar.Default;
using Delta.Avatar.Benchmark;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network.Container;
using Delta.Network.RealTime;
using Delta.Network.WebRequest;
using Delta.SaveData;
using Delta.Ui.Common;
using Delta.Ui.Common.NetworkTest;
using Delta.Ui.GameMenu;
using Delta.Ui.Common.Loading;
using Delta.VtClient.Gimmick;
using Delta.Network.Master;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using System.Diagnostics;
using System;
using Debug = UnityEngine.Debug;
using Delta.Core.Asset_Bundle;


namespace Delta.Ui.Title
{
    /// <summary>
    /// Singleton menu reached through Instance, which the static EndAutoTest relies on; Initialize
    /// must run before the maintenance and terms handlers, because it stores titleScene_ and sets
    /// up the labels they update.
    /// </summary>
    public class TitleUi : MenuSingleton<TitleUi>
    {
        /// <summary>
        /// Seconds that MaintenanceCheck keeps the maintenance refresh button non-interactable
        /// after each check_version request, which limits how often a press can send another
        /// request.
        /// </summary>
        static public readonly float IntervalTimeSec = 30f;
        /// <summary>
        /// Ten switches edited by the Shift+Alt+P overlay in OnGUI, one per toggle there, all
        /// starting true; being static, they keep their values when the title screen is rebuilt.
        /// </summary>
        public static bool[] debugFlag = { true, true, true, true, true, true, true, true, true, true};

        /// <summary>
        /// Tells CheckConnectTest whether it is making the check on entering the title screen
        /// (First) or the check after terms-of-service consent (Dialog).
        /// </summary>
        enum CallTestType
        {
            First = 0,
            Dialog,
        };
        /// <summary>
        /// Shown unconditionally by Initialize, behind the per-project safe area.
        /// </summary>
        [SerializeField] private GameObject projectBackground = null;
        /// <summary>
        /// One safe-area root per AppConfig.ProjectId, indexed by the enum's integer value;
        /// Initialize enables only the current project's entry, so the array must have an element
        /// for every project id.
        /// </summary>
        [SerializeField]
        [EnumNamedArray(typeof(AppConfig.ProjectId))]
        private GameObject[] projectSafeAreas = null;
        /// <summary>
        /// Version labels indexed the same way as projectSafeAreas; Initialize checks the index
        /// against the length before writing.
        /// </summary>
        [SerializeField]
        [EnumNamedArray(typeof(AppConfig.ProjectId))]
        private Text[] projectVersions = null;
        /// <summary>
        /// Public so other code can reach it; CheckConnectTest, AgreeToS, DisagreeToS, EndAutoTest
        /// and MaintenanceCheck all switch it, and MaintenanceCheck calls AutoStart on its
        /// UiColliderTitle.
        /// </summary>
        [SerializeField] public GameObject startLoginButton = null;
        [SerializeField] public GameObject signinButton = null;
        [SerializeField] private GameObject inheritDataButton = null;
        [SerializeField] private GameObject checkTermsOfServiceButton = null;
        [SerializeField] private GameObject cacheClearButton = null;
        [SerializeField] private GameObject deviceInfoClearButton = null;
        [SerializeField] private GameObject logoutVRoidHubButton = null;
        [SerializeField] private GameObject dataDownloadButton = null;
        [SerializeField] private Text dataDownloadText = null;
        [SerializeField] private GameObject loginModeButton = null;
        [SerializeField] private Text loginModeText = null;
        [SerializeField] private GameObject needAssetBundleButton = null;
        [SerializeField] private Text needAssetBundleText = null;
        [SerializeField] private GameObject debugVoiceChatParamButton = null;
        [SerializeField] private GameObject debugModeButton = null;
        [SerializeField] private Text debugModeText = null;
        [SerializeField] private GameObject languageSettingButton = null;
        [SerializeField] private Text languageSettingText = null;
        [SerializeField] private GameObject networktestButton = null;
        [SerializeField] private GameObject readQRCodeButton = null;
        /// <summary>
        /// Optional panel: every maintenance method checks it for null first and does nothing
        /// without it.
        /// </summary>
        [SerializeField] private GameObject maintenanceMain = null;
        [SerializeField] private Text maintenanceTitleText = null;
        [SerializeField] private Text maintenanceBodyText = null;

        /// <summary>
        /// Buttons made non-interactable by InitializeAutoTest while the connection test runs, and
        /// made interactable again by EndAutoTest.
        /// </summary>
        [SerializeField] private List<Button> buttonList = null;
        /// <summary>
        /// Progress display shown for the length of the test and passed to
        /// AutoTestController.Initialize.
        /// </summary>
        [SerializeField] private GameObject serverConnectObj = null;
        /// <summary>
        /// Entry shown in place of startLoginButton when the connection test has failed.
        /// </summary>
        [SerializeField] private GameObject serverTestObj = null;
        /// <summary>
        /// Locked by MaintenanceCheck for IntervalTimeSec after each request.
        /// </summary>
        [SerializeField] private Button maintenanceUpdateButton = null;
        [SerializeField] private ReadQRCode readQRCode = null;
        /// <summary>
        /// Scene owner stored by Initialize; MaintenanceCheck calls UrgeAppUpdate on it, so
        /// Initialize must have run first.
        /// </summary>
        private TitleScene titleScene_ = null;

        [SerializeField]
        [EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_TITLE2D))]
        private Text[] localizeTexts2d = null;
        [SerializeField]
        [EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_TITLE3D))]
        private Text[] localizeTexts3d = null;
        /// <summary>
        /// Set when CheckConnectTest finds the automatic test does not apply on entry;
        /// InitTeamsOfService then shows the terms check even though FirstActivated is already
        /// true.
        /// </summary>
        private bool noAutoTest_ = false;
        /// <summary>
        /// Sets up the screen in a fixed order: frame rate, localized labels, button visibility by
        /// device, flow type and URL, captions, then the deep-link or terms flow, the login-failure
        /// popup and finally the first connection check.
        /// </summary>
        public void Initialize(TitleScene titleScene)
        {
            ActionLogger.Message("TitleUi:Initialize() : Start");

            ActionLogger.Message("TitleUi:Initialize() : 1");
            SingletonMonoBehaviour<TargetFrameRateAutoSwitcher>.Instance.Stop();
            AppConfig.Instance.UpdateFrameRate(true);

            // ローカライズ対応したテキストの設定
            if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device >= DeviceTypeManager.Device.WebBrowser && !SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D)
            {
                Singleton<LocalizeTextManager>.Instance.SetUITexts(this.transform, localizeTexts2d, Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_TITLE2D)));
            }
            else
            {
                Singleton<LocalizeTextManager>.Instance.SetUITexts(this.transform.parent, localizeTexts3d, Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_TITLE3D)));
            }

            titleScene_ = titleScene;

            // Closes any open QR reader; the ?. skips the call when the field is unassigned.
            readQRCode?.Close();

            projectBackground.SetActive(true);
            // Every project safe area is hidden first, and only the current project's is then
            // enabled; an id outside the array's range throws IndexOutOfRangeException.
            foreach (var projectSafeArea in projectSafeAreas)
            {
                projectSafeArea.SetActive(false);
            }
            projectSafeAreas[(int)AppConfig.projectId].SetActive(true);

            ActionLogger.Message("TitleUi:Initialize() : 2");
            if (maintenanceMain)
            {
                maintenanceMain.SetActive(false);
            }

            if (cacheClearButton)
            {
                cacheClearButton.SetActive(true);
            }

            if (deviceInfoClearButton)
            {
                deviceInfoClearButton.SetActive(true);
            }

            if (logoutVRoidHubButton)
            {
                logoutVRoidHubButton.SetActive(false);
            }
            // The download toggle starts visible only when asset bundles are neither in use nor
            // required; the flow-type branch below can hide it again, and
            // UpdateNeedAssetBundleText can show it later in the Ticket flow.
            if (dataDownloadButton)
            {
                if (AppConfig.UseAssetBundle)
                {
                    dataDownloadButton.SetActive(false);
                }
                else if (AppConfig.NeedAssetBundle)
                {
                    dataDownloadButton.SetActive(false);
                }
                else
                {
                    dataDownloadButton.SetActive(true);
                }
            }

            ActionLogger.Message("TitleUi:Initialize() : 3");
            // Every device branch hides the inherit-data button; VR headsets leave the login-mode
            // button unchanged and also hide MoveManager's avatar position object when it has one.
            if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device == DeviceTypeManager.Device.Smartphone)
            {
                inheritDataButton.SetActive(false);
                loginModeButton.SetActive(true);
            }
            else if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device == DeviceTypeManager.Device.VRHeadset)
            {
                inheritDataButton.SetActive(false);
                SingletonMonoBehaviour<MoveManager>.Instance.AvatarPosObject?.SetActive(false);
            }
            else
            {
                inheritDataButton.SetActive(false);
                loginModeButton.SetActive(true);
            }

            ActionLogger.Message("TitleUi:Initialize() : 4");

            ActionLogger.Message("TitleUi:Initialize() : 5");
            // Default flow hides the developer toggles and offers the voice-chat and language
            // settings; Ticket flow hides those as well, forces debug mode off, shows the QR
            // reader only on smartphones and hides the login entry points. Any other flow type
            // keeps the device-based visibility set above.
            if (AppConfig.flowType == AppConfig.FlowType.Default)
            {
                if (debugModeButton != null)
                {
                    debugModeButton.SetActive(false);
                }
                if (dataDownloadButton)
                {
                    dataDownloadButton.SetActive(false);
                }
                if (needAssetBundleButton)
                {
                    needAssetBundleButton.SetActive(false);
                }
                if (debugVoiceChatParamButton != null)
                {
                    debugVoiceChatParamButton.SetActive(true);
                }
                if (languageSettingButton != null)
                {
                    languageSettingButton.SetActive(true);
                }
            }
            else if (AppConfig.flowType == AppConfig.FlowType.Ticket)
            {
                if (debugModeButton != null)
                {
                    debugModeButton.SetActive(false);
                }

                if (needAssetBundleButton)
                {
                    needAssetBundleButton.SetActive(false);
                }
                if (debugVoiceChatParamButton != null)
                {
                    debugVoiceChatParamButton.SetActive(false);
                }
                if (languageSettingButton != null)
                {
                    languageSettingButton.SetActive(false);
                }
                AppConfig.debugModeEnabled = false;

                if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device == DeviceTypeManager.Device.Smartphone)
                {
                    if (readQRCodeButton != null)
                    {
                        readQRCodeButton.SetActive(true);
                    }
                }
                else
                {
                    if (readQRCodeButton != null)
                    {
                        readQRCodeButton.SetActive(false);
                    }
                }

                //Ticketは、ログインをチケットからのDeep Linkで実施する為、ログインボタンを非表示に
                inheritDataButton.SetActive(false);
                loginModeButton.SetActive(false);
            }

            ActionLogger.Message("TitleUi:Initialize() : 6");

            // Placed after the flow-type branch so that, in every flow, using asset bundles hides
            // this toggle.
            if (AppConfig.UseAssetBundle && needAssetBundleButton)
            {
                needAssetBundleButton.SetActive(false);
            }

            // Shown only for ProjectId.Delta on the Release, Test01, ODev04 or ODev10 servers, the
            // same four URL types that CheckConnectTest requires for the automatic test.
            if (networktestButton != null)
            {
                if (AppConfig.projectId == AppConfig.ProjectId.Delta)
                {
                    if (WebRequestManager.URLtype == WebRequestManager.ConnectURLtype.Release ||
                        WebRequestManager.URLtype == WebRequestManager.ConnectURLtype.Test01 || 
                        WebRequestManager.URLtype == WebRequestManager.ConnectURLtype.ODev04 ||
                        WebRequestManager.URLtype == WebRequestManager.ConnectURLtype.ODev10)
                    {
                        
                        networktestButton.SetActive(true);
                    }
                    else
                    {
                        networktestButton.SetActive(false);
                    }
                }
                else
                {
                    networktestButton.SetActive(false);
                }
            }

            // The text is "Version " followed by Application.version; the label is hidden during
            // cloud gaming.
            if (projectVersions != null && (int)AppConfig.projectId < projectVersions.Length)
            {
                projectVersions[(int)AppConfig.projectId].text = string.Format("Version {0}", Application.version);
                projectVersions[(int)AppConfig.projectId].gameObject.SetActive(!AppConfig.IsCloudGaming);
            }

            ActionLogger.Message("TitleUi:Initialize() : 7");


            // Taken straight from the current language instead of the localize table, using the
            // same two strings LanguageSelect writes.
            languageSettingText.text = Singleton<ApplicationLanguage>.Instance.CurrentLanguageComparisonWith(SystemLanguage.Japanese) ? "言語設定" : "Language Setting";

            // Refreshes the toggle captions so they match the persisted settings on entry.
            UpdateLoginModeText();
            UpdateDataDownloadText();
            UpdateNeedAssetBundleText();
            UpdateDebugModeText();

            // Runs before CheckConnectTest below; the terms coroutine it may start waits at least
            // one frame, so noAutoTest_ has already been set by the failure callback when that
            // coroutine reads it.
            this.CheckDirectLinkLaunch();
            SingletonMonoBehaviour<BenchmarkAvatar>.Instance.StartBenchmark();


            // Drops every fade-in completion listener, so handlers registered before the title
            // screen do not run when its fade-in ends.
            SingletonMonoBehaviour<LoadManager>.Instance.fadeinFinishedEvent.RemoveAllListeners();


            ActionLogger.Message("TitleUi:Initialize() : 8");
            // タイトル画面自体がログインに失敗していたら、
            // 即時ログインポップアップを表示して、戻っりを抑制する
            if (SingletonMonoBehaviour<UserInfoManager>.Instance.isLoginFailed)
            {
                // Cleared before the popup opens, so each failed login produces the prompt only
                // once.
                SingletonMonoBehaviour<UserInfoManager>.Instance.isLoginFailed = false;

                var popup = PopupManager.Instance.OpenPopup<PopupLoginAccount>("Prefab/Menu/PopUp/AccountLoginPopup");
            }

            // Success starts the AutoTest coroutine and keeps its handle so DisagreeToS can stop
            // it; failure, meaning the test does not apply here, marks first activation as done
            // and records noAutoTest_.
            this.CheckConnectTest(CallTestType.First, () =>
            {

                autoTestCoroutine = StartCoroutine(AutoTest());
            }, () =>
            {
                AppConfig.FirstActivated = true;
                noAutoTest_ = true;
            });

            ActionLogger.Message("TitleUi:Initialize() : End");

        }

        /// <summary>
        /// The test applies only outside cloud gaming, for ProjectId.Delta, on one of four URL
        /// types, with AutoConnectTest on. First then calls callbackSuccess unless an earlier test
        /// failed after first activation, which shows the failed layout; Dialog does the same, but
        /// only for an unsuccessful test. Every other case ends in callbackFailed. Example:
        /// Release, AutoConnectTest on, AutoTestSuccess false, FirstActivated false, type First
        /// gives callbackSuccess.
        /// </summary>
        void CheckConnectTest(CallTestType type, Action callbackSuccess = null,Action callbackFailed = null)
        {
            if (!AppConfig.IsCloudGaming && AppConfig.projectId == AppConfig.ProjectId.Delta)
            {
                if (WebRequestManager.URLtype == WebRequestManager.ConnectURLtype.Release ||
                    WebRequestManager.URLtype == WebRequestManager.ConnectURLtype.Test01 ||
                    WebRequestManager.URLtype == WebRequestManager.ConnectURLtype.ODev04||
                    WebRequestManager.URLtype == WebRequestManager.ConnectURLtype.ODev10)
            {
                    if (AppConfig.AutoConnectTest)
                    {
                        if (type == CallTestType.First)
                        {
                            if (!AppConfig.AutoTestSuccess && AppConfig.FirstActivated)
                            {
                                ConnectFailedTitleUi();
                            }
                            else
                            {
                                if (callbackSuccess != null)
                                {
                                    callbackSuccess();
                                }
                            }
                            // Returning here keeps the First case from ever reaching
                            // callbackFailed.
                            return;
                        }
                        else if (type == CallTestType.Dialog)
                        {
                            if (!AppConfig.AutoTestSuccess)
                            {
                                if (AppConfig.FirstActivated)
                                {
                                    ConnectFailedTitleUi();
                                }
                                else
                                {
                                    if (callbackSuccess != null)
                                    {
                                        callbackSuccess();
                                    }
                                }
                                // Only an unsuccessful Dialog check returns here; a successful one
                                // falls through to callbackFailed, which in AgreeToS shows the
                                // login button.
                                return;
                            }
                        }
                    }
                }
            }

            if(callbackFailed != null)
            {
                callbackFailed();
            }
        }

        /// <summary>
        /// Failed-test layout: the login button is replaced by the server-test entry.
        /// </summary>
        void ConnectFailedTitleUi()
        {
            if (startLoginButton.activeSelf)
            {
                startLoginButton.SetActive(false);
            }

            if (!serverTestObj.activeSelf)
            {
                serverTestObj.SetActive(true);
            }
        }
        

        //サーバー接続テスト
        private IEnumerator AutoTest()
        {
            // Waits one frame so popups opened during Initialize exist before they are counted.
            yield return null;

            // The test runs only when the first child under the PopupManager has exactly one
            // child; any other count ends the coroutine with no test. GetChild(0) requires that
            // first child to exist.
            if(PopupManager.Instance.transform.GetChild(0).childCount != 1)
            {
                yield break;
            }

            //サーバー接続テスト
            if (!AppConfig.FirstActivated && !UniversalDeepLinkManager.IsLaunchWithEventCode)
            {
                InitializeAutoTest();
                AppConfig.FirstActivated = true;
            }
        }

        /// <summary>
        /// Waits one frame and while another popup is up (the ticket flow's OS warning goes on only
        /// from its own OK), then asks for terms-of-service consent unless an event-code launch
        /// handles it; after first activation it asks again only when the connection test was
        /// skipped.
        /// </summary>
        private IEnumerator InitTeamsOfService()
        {
            yield return null;
            yield return new WaitWhile(() => PopupManager.Instance.GetPopup());

            if (!UniversalDeepLinkManager.IsLaunchWithEventCode)
            {
                if (!AppConfig.FirstActivated)
                {
                    OpenCheckTermsOfService();
                }
                else if (noAutoTest_)
                {
                    OpenCheckTermsOfService();
                }
            }
        }

        /// <summary>
        /// Handle to the AutoTest coroutine started by Initialize; DisagreeToS stops it, and
        /// AgreeToS drops it before running the test directly.
        /// </summary>
        private Coroutine autoTestCoroutine = null;

        /// <summary>
        /// Picks the terms path from the launch context: cloud gaming opens the terms check at
        /// once, and a launch without deep-link event data defers to InitTeamsOfService. An
        /// event-code launch reaches AgreeToS, either directly or after 0.3 seconds, unless it is a
        /// non-guest using a guest link, which gets a guest-disabled popup. Event data without an
        /// event code opens the terms check.
        /// </summary>
        public void CheckDirectLinkLaunch()
        {
            if (SingletonMonoBehaviour<UniversalDeepLinkManager>.Instance.isReDirectLinkAllow)
            {
                SingletonMonoBehaviour<UniversalDeepLinkManager>.Instance.isReDirectLinkAllow = false;
            }

            if (AppConfig.IsCloudGaming)
            {
                OpenCheckTermsOfService();
                return;
            }

            DirectLinkAllowResourceData data = SingletonMonoBehaviour<UniversalDeepLinkManager>.Instance.GetDirectLinkAllowEventData;
            if (data == null)
            {
                StartCoroutine(InitTeamsOfService());
                return;
            }

            if (UniversalDeepLinkManager.IsLaunchWithEventCode)
            {
                // A clicked link blocks clicks on the back layer, with zero fade time, while the
                // launch goes on.
                if (AppConfig.LinkClicked)
                {
                    SingletonMonoBehaviour<ClickBlocker>.Instance.Open(ClickBlocker.LayerId.Back, 0f);
                }

                // For guest joins, a non-guest link or a guest link with a saved AccountToken
                // agrees after a 0.3 second Invoke, and a guest link with no token agrees at once.
                // Invoke looks the method up by name, so nameof keeps the call valid if AgreeToS
                // is renamed.
                if (AppConfig.IsJoinGuest)
                {
                    if (!UniversalDeepLinkManager.IsGuestDirectLink)
                    {
                        base.Invoke(nameof(AgreeToS), 0.3f);
                    }
                    else if (UniversalDeepLinkManager.IsGuestDirectLink && !string.IsNullOrEmpty(SaveDataManager.GetString_Environment("AccountToken", "")))
                    {
                        base.Invoke(nameof(AgreeToS), 0.3f);
                    }
                    else
                    {
                        AgreeToS();
                    }
                    return;
                }
                else
                {
                    if (!UniversalDeepLinkManager.IsGuestDirectLink)
                    {
                        base.Invoke(nameof(AgreeToS), 0.3f);
                    }
                    else
                    {
                        // The click blocker is closed first so the popup's buttons can be pressed.
                        SingletonMonoBehaviour<ClickBlocker>.Instance.Close(ClickBlocker.LayerId.Back);
                        var popup = PopupManager.Instance.OpenPopup<Common2ButtonPopup>("Prefab/Menu/_Main/PopupCommon_2Button", false, false);
                        popup.Initialize(
                            Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_guestlogin_caution_title"),
                            Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_guestlogin_disabled"),
                            new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_guestlogin_select1"), () =>
                            {
                                DeltaUtility.OpenUrl(AppConfig.TicketURL);
                            }),
                            new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_guestlogin_select2"), () =>
                            {
                            }),
                            1000
                        );
                        // Clearing these flags means later checks treat the session as a normal
                        // launch rather than a link or cloud one.
                        AppConfig.LinkClicked = false;
                        AppConfig.IsCloudGaming = false;
                    }
                }
            }
            else
            {
                OpenCheckTermsOfService();
            }
        }

        /// <summary>
        /// Expects a Canvas component on this object.
        /// </summary>
        public void SetCanvasEnabled(bool enabled)
        {
            this.GetComponent<Canvas>().enabled = enabled;
        }

        public void OnClickSignin()
        {
            // Ticket flow opens the new-account popup and returns before the default account entry
            // popup.
            if (AppConfig.flowType == AppConfig.FlowType.Ticket)
            {
                PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/NewAccountEntryPopup", true);
                return;
            }
            // このpopupを残しておきながらタイトル画面を終了すると、
            // このpopupが2Dなので、タイトル画面終了後のloginボタンが押せなくなる
            PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/AccountEntryPopup", false);
        }

        /// <summary>
        /// Offers English or Japanese; each choice sets the application language, rewrites the
        /// setting caption and reapplies the 2D title labels, so the change shows at once.
        /// </summary>
        private void LanguageSelect()
        {
            var popup = PopupManager.Instance.OpenPopup<Common2ButtonPopup>("Prefab/Menu/_Main/PopupCommon_2Button", true);
            popup.Initialize(
                "Confirmation",
                "Please select your language.\n(You can change the language you use at any timefrom the title screen.)\n" +
                "使用する言語を選択してください\n" +
                "(使用する言語はタイトル画面からいつでも変更できます。）",
                new Common2ButtonPopup.Param("English", () =>
                {
                    Singleton<ApplicationLanguage>.Instance.LanguageSetup(SystemLanguage.English);
                    languageSettingText.text = "Language Setting";
                    Singleton<LocalizeTextManager>.Instance.SetUITexts(this.transform, localizeTexts2d, Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_TITLE2D)));
                }),
                new Common2ButtonPopup.Param("日本語", () =>
                {
                    Singleton<ApplicationLanguage>.Instance.LanguageSetup(SystemLanguage.Japanese);
                    languageSettingText.text = "言語設定";
                    Singleton<LocalizeTextManager>.Instance.SetUITexts(this.transform, localizeTexts2d, Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_TITLE2D)));
                }),
                1000
            );
        }

        /// <summary>
        /// Terms consent is required only for a new device UUID, read from DeviceInfo.GetData. In
        /// that case the terms button is shown and login and the server-test entry are hidden. Link
        /// and cloud launches then agree immediately; otherwise the policy popup opens with
        /// AgreeToS and DisagreeToS as its handlers. Devices whose UUID is not new agree at once.
        /// </summary>
        private void OpenCheckTermsOfService()
        {
            UserInfomation.DeviceData DIFC = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.DeviceInfo.GetData();
            if (DIFC.newUuid)
            {
                checkTermsOfServiceButton.SetActive(true);
                if (serverTestObj.activeInHierarchy)
                {
                    serverTestObj.SetActive(false);
                }

                startLoginButton.SetActive(false);
                if (AppConfig.LinkClicked)
                {
                    //利用規約の確認表示済み
                    AgreeToS();
                    return;
                }
                if (AppConfig.IsCloudGaming)
                {
                    //利用規約の確認表示済み
                    AgreeToS();
                    return;
                }

                // The project id passed here is always ProjectId.Delta, whatever the current
                // project; OpenCheckNotice takes the id as a parameter instead.
                var popup = PopupManager.Instance.OpenPopup<PopupCheckTermsOfService>("Prefab/Menu/PopUp/UserPolicyPopup");
                popup.Initialize(AppConfig.ProjectId.Delta, AgreeToS, DisagreeToS);
            }
            else
            {
                //利用規約の確認表示済み
                AgreeToS();
            }
        }

        private void OpenCheckNotice(AppConfig.ProjectId projectId)
        {
            var popup = PopupManager.Instance.OpenPopup<PopupCheckTermsOfService>("Prefab/Menu/PopUp/UserPolicyPopup");
            popup.Initialize(projectId, AgreeToS, DisagreeToS);
        }

        /// <summary>
        /// Consent handler: hides the terms button, then asks CheckConnectTest with Dialog. The
        /// success path runs the connection test at once and the failure path shows the login
        /// button; both mark first activation. Event-code launches also start the maintenance
        /// check, whose result can start login automatically.
        /// </summary>
        public void AgreeToS()
        {
            checkTermsOfServiceButton.SetActive(false);

            CheckConnectTest(CallTestType.Dialog, () =>
            {
                // Drops the handle from Initialize; the test now runs directly instead of through
                // AutoTest.
                if (autoTestCoroutine != null)
                {
                    autoTestCoroutine = null;
                }

                InitializeAutoTest();
                AppConfig.FirstActivated = true;
            },()=> 
            {
                startLoginButton.SetActive(true);
                AppConfig.FirstActivated = true;
            });

            if (UniversalDeepLinkManager.IsLaunchWithEventCode)
            {
                this.UpdateMaintenance();
            }
        }

        /// <summary>
        /// Refusal keeps the terms button available for another attempt, hides login and the
        /// server-test entry, and stops any pending AutoTest so that no test starts without
        /// consent.
        /// </summary>
        void DisagreeToS()
        {
            checkTermsOfServiceButton.SetActive(true);

            if (serverTestObj.activeInHierarchy)
            {
                serverTestObj.SetActive(false);
            }

            startLoginButton.SetActive(false);

            if (autoTestCoroutine != null)
            {
                StopCoroutine(autoTestCoroutine);
                autoTestCoroutine = null;
            }
        }

        public void OpenInherit()
        {
            var popup = PopupManager.Instance.OpenPopup<PopupLoginAccount>("Prefab/Menu/PopUp/AccountLoginPopup");
        }

        public void Active()
        {
            this.gameObject.SetActive(true);
        }

        public void Inactive()
        {
            this.gameObject.SetActive(false);
        }

        /// <summary>
        /// On OK, clears each local cache listed, resets the asset-bundle loaded flag and the
        /// masters for the current language, deletes the UseEmailKey setting and reloads masters
        /// from streaming assets; cancel only closes the popup.
        /// </summary>
        public void ClearCache()
        {
            PopupManager.Instance.OpenPopup<Common2ButtonPopup>("Prefab/Menu/_Main/PopupCommon_2Button", false)?.Initialize(
                    Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                    Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_titleui_1_1"),
                    new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"), () =>
                    {
                        // The default-avatar cache is cleaned only when that feature is enabled.
                        if(AppConfig.DefaultAvatarEnabled)
                        {
                            SingletonMonoBehaviour<DefaultAvatarCache>.Instance.CleanCache();
                        }
                        IwSdk.Common.ThreadFileLoaderManager.DeleteCacheFolder();
                        IW_BridgeGimmick.DeletePDFCacheFolder();
                        IW_BridgeGimmick.DeleteThumbnailCacheFolder();
                        SingletonMonoBehaviour<AssetBundleManager>.Instance.ClearAllAssetBundleCaches();
                        SingletonMonoBehaviour<MasterDataManager>.Instance.DeleteAllCache();
                        SingletonMonoBehaviour<FacePictureLoader>.Instance.CleanCache();
                        // Logs are cleaned only when an ActionLogger instance already exists.
                        if (SingletonMonoBehaviour<ActionLogger>.HasInstance)
                        {
                            SingletonMonoBehaviour<ActionLogger>.Instance.CleanLog();
                        }
                        AppConfig.Instance.SetLoadedAssetBundle(false);
                        SingletonMonoBehaviour<MasterDataManager>.Instance.ResetMasters(Singleton<ApplicationLanguage>.Instance.Language);
                        // The raycaster is disabled so the title's buttons ignore input until the
                        // streaming-assets load callback enables it again; the completion popup
                        // opens right away, before that load finishes.
                        var gaphicRaycaster = this.GetComponent<GraphicRaycaster>();
                        gaphicRaycaster.enabled = false;
                        // Saved at once so the deleted key stays gone if the app stops before
                        // another save.
                        SaveDataManager.DeleteKey_Environment("UseEmailKey");
                        SaveDataManager.Save_Environment();
                        StartCoroutine(SingletonMonoBehaviour<MasterDataManager>.Instance.LoadMastersFromStreamingAssets(
                            () =>
                            {
                                gaphicRaycaster.enabled = true;
                            }));

                        this.ClearCacheEnd();
                    }, true, "se_common_ok"),
                    new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"), null, true, "se_common_cancel"),
               1000);
        }

        public void ClearCacheEnd()
        {
            PopupManager.Instance.OpenPopup<PopupCommonOk>("Prefab/Menu/_Main/PopupCommon_ok").Initialize(
                    Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                    Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_titleui_1_2")
                );
        }

        /// <summary>
        /// The reset is built as a closure: clear stored credentials and settings, refresh two
        /// toggle captions, then show completion. With easy login and auto login both on, the
        /// message gains a red warning that the account becomes unusable, and OK goes through
        /// ClearDevice2 for a second confirmation.
        /// </summary>
        public void ClearDevice()
        {
            UnityAction UA1 = () =>
            {
                ClearDeviceQuick();
                UpdateDataDownloadText();
                UpdateNeedAssetBundleText();
                ClearDeviceEnd();   //完了の表示
            };

            string mess = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_titleui_2_1");
            if (AppConfig.EasyLoginEnabled && AppConfig.AutoLoginEnabled)
            {
                mess += "\n\n";
                mess += string.Format("<color=red>{0}</color>",
                    "メールアドレス連携をしていないため、デバイス情報を\nクリアすると現在のアカウントは使用できなくなります。");
            }

            PopupManager.Instance.OpenPopup<Common2ButtonPopup>("Prefab/Menu/_Main/PopupCommon_2Button", false)?.Initialize(
                Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                mess,
                new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"), () =>
                {
                    // Uses the same condition as the warning above, so only the users shown the
                    // warning face the second confirmation.
                    if(AppConfig.EasyLoginEnabled && AppConfig.AutoLoginEnabled)
                    {
                        ClearDevice2(UA1);
                    }
                    else
                    {
                        UA1?.Invoke();
                    }
                }, true, "se_common_ok"),
                new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"), null, true, "se_common_cancel"),
                1000
            );
        }

        //2のポップアップ
        public void ClearDevice2(UnityAction action)
        {
            // Second confirmation; the passed action runs only on OK, and cancel does nothing.
            string mess = "本当にデバイス情報をクリアしますか？";

            PopupManager.Instance.OpenPopup<Common2ButtonPopup>("Prefab/Menu/_Main/PopupCommon_2Button", false)?.Initialize(
                Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                mess,
                new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"), () =>
                {
                    action?.Invoke();
                }, true, "se_common_ok"),
                new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"), null, true, "se_common_cancel"),
                1000
            );

        }

        /// <summary>
        /// Completion popup; its close callback runs the terms check again against the freshly
        /// initialized device data.
        /// </summary>
        public void ClearDeviceEnd()
        {
            PopupManager.Instance.OpenPopup<PopupCommonOk>("Prefab/Menu/_Main/PopupCommon_ok").Initialize(
                Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_titleui_2_2"),
                null,
                () =>
                {
                    //ポップアップ無効ボタンタップでログイン開始処理
                    OpenCheckTermsOfService();
                });
        }

        /// <summary>
        /// Static, so it can run without a TitleUi. The credential keys end with the current
        /// registration mode name, so only that mode's UUID and password are blanked; for mode Auto
        /// the key is Delta_DeviceUUID_Auto. All user data is then deleted, AppConfig is cleared,
        /// environment settings are restored and applied, device info is reinitialized, business
        /// data is dropped and both real-time logs are cleared.
        /// </summary>
        public static void ClearDeviceQuick()
        {
            SaveDataManager.SetString_Environment("Delta_DeviceUUID_" + SingletonMonoBehaviour<DeviceTypeManager>.Instance.accountRegistrationMode, string.Empty);
            SaveDataManager.SetString_Environment("Delta_DevicePassword_" + SingletonMonoBehaviour<DeviceTypeManager>.Instance.accountRegistrationMode, string.Empty);
            SaveDataManager.Save_Environment();
            SaveDataManager.DeleteAll_UserData();
            AppConfig.Instance.Clear();
            AppConfig.Instance.RestoreEnvSetting();
            AppConfig.Instance.UpdateFrameRate(true);
            AppConfig.Instance.Reflect();
            SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.DeviceInfo.Initialize();
            SingletonMonoBehaviour<UserInfoManager>.Instance.bussinessData = null;
            SingletonMonoBehaviour<RTLogLogger>.Instance.RTLogLoggerClear();
            SingletonMonoBehaviour<RTPrivateLogLogger>.Instance.RTPrivateLogLoggerClear();
        }

        /// <summary>
        /// Flips the confirm-asset-bundle setting through AppConfig, then refreshes its caption.
        /// </summary>
        public void ChangeDataDownload()
        {
            AppConfig.Instance.SetConfirmAssetBundle(!AppConfig.Instance.confirmAssetBundle);
            UpdateDataDownloadText();
        }

        private void UpdateDataDownloadText()
        {
            if (dataDownloadText)
            {
                // The localized format string gets ON or OFF as its first argument.
                dataDownloadText.text = string.Format(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_titleui_4_1"), AppConfig.Instance.confirmAssetBundle ? "ON" : "OFF");
            }
        }

        /// <summary>
        /// Toggles between Auto and Manual; any other mode is left unchanged but is still saved.
        /// The mode is stored as an int under DeltaAccountRegistrationMode, device info is
        /// reinitialized and the terms check runs again.
        /// </summary>
        public void ChangeLoginMode()
        {
            if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.accountRegistrationMode == DeviceTypeManager.AccountRegistrationMode.Auto)
            {
                SingletonMonoBehaviour<DeviceTypeManager>.Instance.accountRegistrationMode = DeviceTypeManager.AccountRegistrationMode.Manual;
            }
            else if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.accountRegistrationMode == DeviceTypeManager.AccountRegistrationMode.Manual)
            {
                SingletonMonoBehaviour<DeviceTypeManager>.Instance.accountRegistrationMode = DeviceTypeManager.AccountRegistrationMode.Auto;
            }
            SaveDataManager.SetInt_Environment("DeltaAccountRegistrationMode", (int)SingletonMonoBehaviour<DeviceTypeManager>.Instance.accountRegistrationMode);
            SaveDataManager.Save_Environment();
            UpdateLoginModeText();
            SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.DeviceInfo.Initialize();
            OpenCheckTermsOfService();
        }

        private void UpdateLoginModeText()
        {
            if (loginModeText)
            {
                loginModeText.text = string.Format("LoginMode : {0}", SingletonMonoBehaviour<DeviceTypeManager>.Instance.accountRegistrationMode.ToString());
            }
        }

        /// <summary>
        /// Only the Ticket flow can flip NeedAssetBundle; in any other flow the call does nothing.
        /// </summary>
        public void ChangeNeedAssetBundle()
        {
            if (AppConfig.flowType == AppConfig.FlowType.Ticket)
            {
                AppConfig.NeedAssetBundle = !AppConfig.NeedAssetBundle;
                UpdateNeedAssetBundleText();
            }
        }

        /// <summary>
        /// In the Ticket flow the caption is refreshed and the download toggle is shown only when
        /// bundles are not required, the same rule Initialize applies.
        /// </summary>
        private void UpdateNeedAssetBundleText()
        {
            if (AppConfig.flowType == AppConfig.FlowType.Ticket && needAssetBundleText)
            {
                needAssetBundleText.text = string.Format("NeedAssetBundle : {0}", AppConfig.NeedAssetBundle ? "ON" : "OFF");
                if (dataDownloadButton)
                {
                    if(AppConfig.NeedAssetBundle)
                    {
                        dataDownloadButton.SetActive(false);
                    }
                    else
                    {
                        dataDownloadButton.SetActive(true);
                    }
                }
            }
        }

        /// <summary>
        /// Stores the flag under DeltaDebugModeEnabled and saves at once, so it survives a restart.
        /// </summary>
        public void ChangeDebugMode()
        {
            AppConfig.debugModeEnabled = !AppConfig.debugModeEnabled;
            SaveDataManager.SetBool_Environment("DeltaDebugModeEnabled", AppConfig.debugModeEnabled);
            SaveDataManager.Save_Environment();
            UpdateDebugModeText();
        }

        private void UpdateDebugModeText()
        {
            if (debugModeText)
            {
                debugModeText.text = string.Format("DebugMode : {0}", AppConfig.debugModeEnabled ? "ON" : "OFF");
            }
        }

        public void ChangeLanguageSetting()
        {
            LanguageSelect();
        }

        private void UpdateLanguageSettingText()
        {
            if (languageSettingText)
            {
                languageSettingText.text = string.Format("Language : {0}", Singleton<ApplicationLanguage>.Instance.Language);
            }
        }

        //音声チャット設定の提供
        public void OpenDebugVoiceChatParam()
        {
            // Opens the debug voice-chat parameter popup, passing null for both Initialize
            // arguments.
            PopupManager.Instance.OpenPopup<DebugVoiceChatParam>("DebugObject/DebugVoiceChatParam").Initialize(null, null);
        }

        public void OpenMaintenance(string title, string body)
        {
            if (maintenanceMain)
            {
                maintenanceMain.SetActive(true);
                maintenanceTitleText.text = title;
                maintenanceBodyText.text = body;
            }
        }

        public void CloseMaintenance()
        {
            if (maintenanceMain)
            {
                maintenanceMain.SetActive(false);
            }
        }

        /// <summary>
        /// Each call starts a new MaintenanceCheck, which keeps the refresh button locked for
        /// IntervalTimeSec.
        /// </summary>
        public void UpdateMaintenance()
        {
            if (maintenanceMain)
            {
                StartCoroutine(MaintenanceCheck(IntervalTimeSec));
            }
        }

        /// <summary>
        /// Sends check_version, then waits waitTime before making the refresh button interactable
        /// again, whether or not a reply has arrived. Example: waitTime 30 at 60 frames per second
        /// gives a deltaTime of about 0.0167, so roughly 1800 frames pass before the button works
        /// again.
        /// </summary>
        private IEnumerator MaintenanceCheck(float waitTime)
        {
            maintenanceUpdateButton.interactable = false;
            var requestData = CheckVersionContainer.GetRequestData(Application.version);
            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
                "check_version",
                WebRequestManager.ReceiveType.Json,
                requestData,
                () =>
                {
                    var response = CheckVersionContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                    // An OK result during maintenance shows the panel with the start and end
                    // times, and a different app version then asks for an update and returns.
                    // Outside maintenance the panel closes; event-code launches start login
                    // automatically, and other non-cloud launches get a notice whose close also
                    // checks the version.
                    if (response.__bas.result == "OK")
                    {
                        if (response.__bas.isMaintenance == (int)CheckVersionContainer.Maintenance.NowMaintenance)
                        {
                            //メンテ中
                            OpenMaintenance(
                                Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_titleui_5_1"),
                                string.Format(
                                    Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_titleui_5_2"),
                                    response.__bas.maintenanceStartDate.Substring(0, 16),
                                    response.__bas.maintenanceEndDate.Substring(0, 16)
                                ));

                            //アプリのバージョンが違う場合は、メンテナンスのポップアップから
                            //アプリの申請ポップアップを出現させる
                            if (Application.version != response.__dat.appVersion)
                            {
                                titleScene_.UrgeAppUpdate(response.__dat.appStoreUrl, response.__dat.appVersion);
                                return;
                            }
                        }
                        else
                        {
                            //メンテナンスじゃない
                            CloseMaintenance();
                            if (UniversalDeepLinkManager.IsLaunchWithEventCode)
                            {
                                // First activation is marked before login starts through the login
                                // button's UiColliderTitle.
                                AppConfig.FirstActivated = true;
                                startLoginButton.GetComponent<UiColliderTitle>().AutoStart();
                            }
                            else
                            {
                                if (!AppConfig.IsCloudGaming)
                                {
                                    PopupManager.Instance.OpenPopup<PopupCommonOk>("Prefab/Menu/_Main/PopupCommon_ok").Initialize(
                                            Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                                            Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_titleui_6_1"),
                                            null,
                                            () =>
                                            {
                                                //アプリのバージョンが違う場合は、アプリを最新バージョンにアップデートしてください表示
                                                if (Application.version != response.__dat.appVersion)
                                                {
                                                    titleScene_.UrgeAppUpdate(response.__dat.appStoreUrl, response.__dat.appVersion);
                                                }
                                            });
                                }
                            }
                        }

                    }
                    else
                    {
                        // A non-OK result shows the API error message and code.
                        ErrorPopup.CreateTypeAPI(response.__err.errMsg, response.__err.errCode);
                    }
                });
            float currentTime = 0;
            while (currentTime < waitTime)
            {
                currentTime += Time.deltaTime;
                yield return null;
            }
            maintenanceUpdateButton.interactable = true;

            yield return null;
        }



        #region ゲストパスポート機能未対応ポップアップ
        /// <summary>
        /// Cloud gaming shows Disabled instead; otherwise the popup offers the ticket URL or
        /// cancel, and cancel runs the optional callback.
        /// </summary>
        public static void NeedTicket(System.Action cancelcallback = null)
        {
            if (AppConfig.IsCloudGaming)
            {
                Disabled();
                return;
            }
            var popup = PopupManager.Instance.OpenPopup<Common2ButtonPopup>("Prefab/Menu/_Main/PopupCommon_2Button", true);
            popup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_guestlogin_caution_title"), Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_guestlogin_function"),
                new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_guestlogin_select1"), () =>
                {
                    DeltaUtility.OpenUrl(AppConfig.TicketURL);
                }),
                new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_guestlogin_cancel"), () =>
                {
                    cancelcallback?.Invoke();
                }), 1000);
        }
        /// <summary>
        /// One-button notice that the feature is unavailable during cloud gaming; its button only
        /// closes the popup.
        /// </summary>
        public static void Disabled()
        {
            var popup = PopupManager.Instance.OpenPopup<Common2ButtonPopup>("Prefab/Menu/_Main/PopupCommon_2Button", true);
            popup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_guestlogin_caution_title"), Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_cloud_function"),
                new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_guestlogin_cancel"), () =>
                {
                }), null, 1000);
        }
        #endregion

        /// <summary>
        /// Shows a start dialog with the data size and duration from
        /// BenchmarkBase.StartDialogValue. On OK it sends a check_version request and, without
        /// waiting for the reply, opens the network test popup running the SIMPLE test.
        /// </summary>
        public void NetworkTest()
        {
            // GetComponentInChildren also finds the component on a child of the popup root; the ?.
            // on Initialize below skips the call when none is found.
            TestStartPopup popup = PopupManager.Instance.OpenPopup<TestStartPopup>("Prefab/Menu/PopUp/TestStartPopup").GetComponentInChildren<TestStartPopup>();

            TestStartPopup.Param param = new TestStartPopup.Param("OK",
                () =>
                {
                    var requestData = CheckVersionContainer.GetRequestData(Application.version);
                    SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("check_version", WebRequestManager.ReceiveType.Json, requestData,
                        () =>
                        {
                            var response = CheckVersionContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                            // Advances the load progress as soon as a reply arrives, before its
                            // result is checked.
                            SingletonMonoBehaviour<LoadManager>.Instance.ProgressNext();

                            if (response.__bas.result != "OK")
                            {
                                ErrorPopup.CreateTypeAPI(response.__err.errMsg, response.__err.errCode);
                                return;

                            }
                        },
                        (i, e) =>
                        {
                            // Any request failure shows a fixed support message with error code
                            // 100 and a network-settings button; its end-app button clears pending
                            // requests, then quits.
                            int errCode = 100;
                            string mess = "";
                            string detail = "";

                            string Supportmess = "";
                            Supportmess +=
                            "社内ネットワークを利用している場合は\n" +
                            "このアプリが対応していない可能性があるため\n" +
                            "直接インターネットに接続するPC（自宅PCなど）や\n" +
                            "スマートフォンでアクセスしてください。\n" +
                            "\n" +
                            "社内ネットワークの設定変更ができる場合は\n" +
                            "下記のボタンをクリックして設定内容をご確認ください。";
                            detail +=
                            "もしくは、WiFiやテザリング、家庭用ルータなど、\n" +
                            "接続制限なくインターネットに繋がる回線でお試し下さい。";

                            ErrorPopup.CreateTypeAPI(Supportmess, detail, "ネットワーク設定", "https://support.example/network/network.pdf", errCode)?.
                            EndAppButtonSetting((endApp) =>
                            {
                                SingletonMonoBehaviour<WebRequestManager>.Instance.ClearRequests();
                                Application.Quit();
                            });
                        });

                    // Opens the test popup at once, so the benchmark runs alongside the
                    // check_version request.
                    PopupManager.Instance.OpenPopup<NetworkTestPopup>("Prefab/Menu/PopUp/NetworkTestPopup").Initialize(
                        "接続テスト",
                        new NetworkTestPopup.Param("閉じる", NetworkTestPopup.CloseTest, false, ""),
                        BenchmarkBase.TestType.SIMPLE
                    );
                }
            );

            popup?.Initialize(
                "接続テスト",
                "サーバー接続の簡易的なテストを行い、\nプレイに問題がないか結果を表示します。",
                string.Format(
                "テスト結果は個人情報を含まない形で品質向上のため利用させていただきます。\n(通信量：約{0}MB、所要時間：約{1}秒)",
                BenchmarkBase.StartDialogValue[0],
                BenchmarkBase.StartDialogValue[1]),
            param);
        }

        /// <summary>
        /// While debugTestFlag is on, draws the ten debugFlag toggles in a 200 by 300 area starting
        /// 100 pixels from the top.
        /// </summary>
        private void OnGUI()
        {
            if (debugTestFlag)
            {
                GUI.color = Color.blue;
                GUILayout.BeginArea(new Rect(0f, 100f, 200f, 300f));
                GUILayout.BeginVertical();
                GUILayout.Label("Shift+Altを押しながらPで表示切替");
                debugFlag[0] = GUILayout.Toggle(debugFlag[0], "サーバー一覧取得成功");
                debugFlag[1] = GUILayout.Toggle(debugFlag[1], "通信速度成功");
                debugFlag[2] = GUILayout.Toggle(debugFlag[2], "Webサーバー接続テスト成功");
                debugFlag[3] = GUILayout.Toggle(debugFlag[3], "APIサーバー接続テスト成功");
                debugFlag[4] = GUILayout.Toggle(debugFlag[4], "アプリRTProxy接続テスト成功");
                debugFlag[5] = GUILayout.Toggle(debugFlag[5], "VCRTProxy接続テスト成功");
                debugFlag[6] = GUILayout.Toggle(debugFlag[6], "アプリRT接続テスト成功");
                debugFlag[7] = GUILayout.Toggle(debugFlag[7], "VCRT接続テスト成功");
                debugFlag[8] = GUILayout.Toggle(debugFlag[8], "動画サーバー接続テスト成功");
                debugFlag[9] = GUILayout.Toggle(debugFlag[9], "お問い合わせ接続成功");
                GUILayout.EndVertical();
                GUILayout.EndArea();
            }
        }

        /// <summary>
        /// Locks the listed buttons, hides login and the server-test entry, shows the progress
        /// display and passes it to an AutoTestController child, reusing the child named
        /// AutoTestController or creating one.
        /// </summary>
        public void InitializeAutoTest()
        {
            for (int i = 0; i < buttonList.Count; i++)
            {
                buttonList[i].interactable = false;
            }

            if (startLoginButton.activeSelf)
            {
                startLoginButton.SetActive(false);
            }
            if (serverTestObj.activeSelf)
            {
                serverTestObj.SetActive(false);
            }

            serverConnectObj.SetActive(true);
            AutoTestController controller = this.transform?.Find("AutoTestController")?.GetComponent<AutoTestController>() ?? null;
            if (controller == null)
            {
                // The new controller is parented under this object, so the next call finds it by
                // name instead of creating another.
                controller = new GameObject("AutoTestController").AddComponent<AutoTestController>();
                controller.transform.parent = transform;
            }

            controller.Initialize(serverConnectObj);
        }

        /// <summary>
        /// Static, so callers without a TitleUi reference can report; it reaches the fields through
        /// Instance. It unlocks the buttons and hides progress, then shows login on success or the
        /// server-test entry on failure. It also records AutoTestSuccess, which later
        /// CheckConnectTest calls read.
        /// </summary>
        public static void EndAutoTest(bool result)
        {
            for (int i = 0; i < Instance.buttonList.Count; i++)
            {
                Instance.buttonList[i].interactable = true;
            }
            Instance.serverConnectObj.SetActive(false);
            if (result)
            {
                Instance.startLoginButton.SetActive(true);
                Instance.serverTestObj.SetActive(false);
                AppConfig.AutoTestSuccess = true;
            }
            else
            {
                Instance.startLoginButton.SetActive(false);
                Instance.serverTestObj.SetActive(true);
                AppConfig.AutoTestSuccess = false;
            }
        }

        /// <summary>
        /// Shows the OnGUI overlay; only Update changes it.
        /// </summary>
        private bool debugTestFlag = false;
        /// <summary>
        /// Developer shortcuts while Shift and Alt are held: P toggles the debugFlag overlay and L
        /// runs the connection test again. They work only for ProjectId.Delta on Test01, ODev04 or
        /// ODev10, so Release is excluded, unlike for the network test button.
        /// </summary>
        private void Update()
        {
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
            {
                if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
                {
                    if (AppConfig.projectId == AppConfig.ProjectId.Delta)
                    {
                        if (WebRequestManager.URLtype == WebRequestManager.ConnectURLtype.Test01 ||
                            WebRequestManager.URLtype == WebRequestManager.ConnectURLtype.ODev04 ||
                            WebRequestManager.URLtype == WebRequestManager.ConnectURLtype.ODev10)
                        {
                            if (Input.GetKeyDown(KeyCode.P))
                            {
                                debugTestFlag = !debugTestFlag;
                            }

                            if (Input.GetKeyDown(KeyCode.L))
                            {
                                InitializeAutoTest();
                            }
                        }
                    }
                }
            }
        }
    }
}
