/*
 * Runs the application boot as a coroutine. It copies inspector settings into AppConfig and the
 * web, device and asset-bundle managers, creates managers from Resources prefabs, loads master
 * data and localized text, applies deep-link parameters, and then calls VersionCheck. The static
 * initialized_ flag makes any later Start skip all of that and only repeat VersionCheck.
 * VersionCheck asks the server about the client version. It then either applies the returned
 * server URLs and moves to the next scene, or shows an error popup. When the request itself fails,
 * that popup's button quits. DebugInfoLog writes a device and memory snapshot to the action log
 * early in boot.
 */
using System;
using System.Collections;
using Delta.Avatar;
using Delta.Avatar.Default;
using Delta.Core.Asset_Bundle;
using Delta.Core.GameTime;
using Delta.Core.Language;
using Delta.Core.Test;
using Delta.Core.UploadLog;
using Delta.Device;
using Delta.Network.Container;
using Delta.Network.Master;
using Delta.Network.RealTime;
using Delta.Network.Thumbnail;
using Delta.Network.WebRequest;
using Delta.SaveData;
using Delta.Ui.Common;
using Delta.Ui.Common.Loading;
using Delta.Ui.GameMenu;
using Delta.Ui.World;
using Delta.Webview;
using UnityEngine;

namespace Delta.Core.Utility
{
    public class AppStarter : SingletonMonoBehaviour<AppStarter>
    {
        [SerializeField]
        public WebRequestManager.ConnectURLtype ConnectURLtype;

        [SerializeField]
        public DeviceTypeManager.Device createDeviceType = DeviceTypeManager.Device.Pc;

        /// <summary>
        /// Static copy of createDeviceType, assigned in Start so other code can read it without
        /// this instance.
        /// </summary>
        public static DeviceTypeManager.Device device;

        public bool SSLEnabled = true;

        /// <summary>
        /// Static, so it outlives this object: once boot has finished, any AppStarter whose Start
        /// runs again only repeats VersionCheck.
        /// </summary>
        private static bool initialized_;

        [SerializeField]
        public AppConfig.ProjectId projectId;

        [SerializeField]
        public AppConfig.FlowType flowType;

        [SerializeField]
        public bool VoiceChatEnabled;

        [SerializeField]
        public bool DefaultAvatarEnabled;

        [SerializeField]
        public bool LocalizeCheckEnabled;

        public bool isCloudGaming;

        [SerializeField]
        public string companyName = "";

        [SerializeField]
        public string productName = "";

        [SerializeField]
        private bool autoConnectTest;

        /// <summary>
        /// Created only when the URL type is not Release and null otherwise; VersionCheck updates
        /// it when the server switches to the review URL.
        /// </summary>
        private ProjectStatusWindow projectStatusWindow_;

        /// <summary>
        /// Only read here by the startup log line.
        /// </summary>
        public string WorldId { get; set; }

        private void OnApplicationPause(bool pauseStatus)
        {
            // The permission-request flag is cleared only on resume, when pauseStatus is false.
            if (!pauseStatus)
            {
                RuntimePermissionHelper.permissionRequested = false;
            }
        }

        private IEnumerator Start()
        {
            // These resets and the AR world leave run on every Start, including the short path
            // below.
            AppConfig.ResetLinkToEvent();
            ErrorPopup.Clear();
            AppConfig.MaintenanceCheckEnabled = true;
            if (SingletonMonoBehaviour<ARServiceManager>.HasInstance)
            {
                SingletonMonoBehaviour<ARServiceManager>.Instance.WorldLeave();
            }
            // Later runs, for example when this scene loads again, skip all setup and only
            // re-check the version.
            if (initialized_)
            {
                VersionCheck();
                yield break;
            }
            Application.targetFrameRate = 15;
            GameObject gameObject = Resources.Load("Prefab/Device/PlayerDevice") as GameObject;
            // Unity's bool conversion is false for a missing prefab, so each absent prefab here
            // and below is skipped.
            if ((bool)gameObject)
            {
                UnityEngine.Object.Instantiate(gameObject);
            }
            device = createDeviceType;
            SingletonMonoBehaviour<DeviceTypeManager>.Instance.device = device;
            CanvasScaleManager.Setup();
            if (AppConfig.SRDebugEnabled)
            {
                SRDebug.Init();
                SRF.Service.SRServiceManager.GetService<SRDebugger.Services.IDebugTriggerService>().Position = SRDebugger.PinAlignment.TopCenter;
                SRDebug.Instance.IsTriggerEnabled = false;
            }
            Debug.unityLogger.logEnabled = true;
            AppConfig.projectId = projectId;
            // AppBuild forces the xrcloud app id; other projects keep whatever appId already
            // holds.
            if (AppConfig.projectId == AppConfig.ProjectId.AppBuild)
            {
                AppConfig.appId = AppConfig.AppId.xrcloud;
            }
            AppConfig.flowType = flowType;
            AppConfig.VoiceChatEnabled = VoiceChatEnabled;
            AppConfig.DefaultAvatarEnabled = DefaultAvatarEnabled;
            AppConfig.LocalizeCheckEnabled = LocalizeCheckEnabled;
            AppConfig.IsCloudGaming = isCloudGaming;
            AppConfig.AutoConnectTest = true;
            // The action logger is only set up when it is enabled, outside cloud gaming, and with
            // a non-empty productName.
            if (AppConfig.ActionLoggerEnabled && !AppConfig.IsCloudGaming && !string.IsNullOrEmpty(productName))
            {
                ActionLogger.Setup(10);
                SingletonMonoBehaviour<ActionLogger>.Instance.Initialize(productName, ActionLogger.LogFormat.Simple, 10);
            }
            DebugInfoLog();
            ActionLogger.Message("AppStarter:Start : 1");
            WebRequestManager.URLtype = ConnectURLtype;
            WebRequestManager.SSLEnabled = SSLEnabled;
            SingletonMonoBehaviour<AssetBundleManager>.Instance.VersionType = UnityVersionType.Unity2021;
            SaveDataManager.Initialize();
            // Environment values read from save data, which SaveDataManager.Initialize has just
            // prepared, with false and 1 as fallbacks; the int is cast to the registration-mode
            // enum.
            AppConfig.debugModeEnabled = SaveDataManager.GetBool_Environment("DeltaDebugModeEnabled", false);
            SingletonMonoBehaviour<DeviceTypeManager>.Instance.accountRegistrationMode = (DeviceTypeManager.AccountRegistrationMode)SaveDataManager.GetInt_Environment("DeltaAccountRegistrationMode", 1);
            AppConfig.Instance.RestoreEnvSetting();
            AppConfig.Instance.UpdateFrameRate(fix: true);
            Singleton<ProductURL>.Instance.Reset();
            gameObject = Resources.Load("Prefab/Menu/PopUp/PopupManager") as GameObject;
            if ((bool)gameObject)
            {
                // Only PopupManager and MaintenanceCheck are kept across scene loads; the two
                // service managers below are renamed to drop Unity's "(Clone)" suffix.
                UnityEngine.Object.DontDestroyOnLoad(UnityEngine.Object.Instantiate(gameObject).GetComponent<PopupManager>().gameObject);
            }
            ClickBlocker.Setup();
            gameObject = (Resources.Load("Prefab/MMVV/MMVVServiceManager") as GameObject);
            if ((bool)gameObject)
            {
                UnityEngine.Object.Instantiate(gameObject).name = "MMVVServiceManager";
            }
            gameObject = (Resources.Load("Prefab/ImageDistribution/ImageDistributionServiceManager") as GameObject);
            if ((bool)gameObject)
            {
                UnityEngine.Object.Instantiate(gameObject).name = "ImageDistributionServiceManager";
            }
            gameObject = (Resources.Load("Prefab/Menu/_Main/MaintenanceCheck") as GameObject);
            if ((bool)gameObject)
            {
                UnityEngine.Object.DontDestroyOnLoad(UnityEngine.Object.Instantiate(gameObject).gameObject);
            }
            Singleton<ApplicationLanguage>.Instance.LanguageSetup(SystemLanguage.Japanese);
            SingletonMonoBehaviour<MasterDataManager>.Instance.Init(Singleton<ApplicationLanguage>.Instance.Language);
            Singleton<LocalizeTextManager>.Instance.Initialize();
            // Waits for master data from StreamingAssets to finish, because the system text master
            // set on the next line comes from it.
            yield return SingletonMonoBehaviour<MasterDataManager>.Instance.LoadMastersFromStreamingAssets(null);
            Singleton<ApplicationLanguage>.Instance.SetMasterText(Localizer.Type.System, SingletonMonoBehaviour<MasterDataManager>.Instance.GetMasterData<LocalizeSystemTextMaster>());
            yield return new WaitForSeconds(1f);
            if ((bool)SingletonMonoBehaviour<SceneManager>.Instance)
            {
                SingletonMonoBehaviour<SceneManager>.Instance.CurrentSceneInitialize();
            }
            // The cast result is discarded; only the Instance access happens here.
            _ = (bool)SingletonMonoBehaviour<GameTimeManager>.Instance;
            SingletonMonoBehaviour<MoveController>.Instance.AppConfigPropertySetting();
            AppConfig.Instance.Reflect();
            ThumbnailManager.Initialize(100, "Texture/Loading_Thumbnail");
            SingletonMonoBehaviour<WebviewControl>.Instance.Initialized();
            // Relies on the Device enum's order. Any device declared before Oculus, or any device
            // using 3D UI, gets the popup root placed half a unit in front of the head. That root
            // also gets a HeadFrontMove component, added only if none is present.
            if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device < DeviceTypeManager.Device.Oculus || SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D)
            {
                if ((bool)SingletonMonoBehaviour<MoveManager>.Instance.HeadObj)
                {
                    PopupManager.Instance.gameObject.transform.position = SingletonMonoBehaviour<MoveManager>.Instance.HeadObj.position + SingletonMonoBehaviour<MoveManager>.Instance.HeadObj.forward * 0.5f;
                }
                if (!PopupManager.Instance.gameObject.GetComponent<HeadFrontMove>())
                {
                    PopupManager.Instance.gameObject.AddComponent<HeadFrontMove>();
                }
            }
            PopupManager.Instance.Initialize();
            SingletonMonoBehaviour<UniversalDeepLinkManager>.Instance.Initialize();
            if (AppConfig.IsCloudGaming)
            {
                SingletonMonoBehaviour<InputFieldFocusObserve>.Instance.Initialize();
                SingletonMonoBehaviour<Delta.CloudGaming.TencentCloudGamingUDPController>.Instance.Initialize();
                // Cloud gaming forces fullscreen at 1920x1080.
                Screen.fullScreen = true;
                Screen.SetResolution(1920, 1080, fullscreen: true);
            }
            if (UniversalDeepLinkManager.IsExistsKey("mobile"))
            {
                // mobile=1 shows the mouse-move control; any other value of the parameter hides
                // it.
                AppConfig.Instance.SetMouseMoveShowHide((UniversalDeepLinkManager.GetParameter("mobile") == "1") ? AppConfig.MouseMoveShowHide.Show : AppConfig.MouseMoveShowHide.Hide);
            }
            if (UniversalDeepLinkManager.IsExistsKey("rm"))
            {
                // The rm parameter becomes the login world UUID, followed by an extra one-second
                // wait.
                SingletonMonoBehaviour<UserInfoManager>.Instance.LoginWorldUuid = UniversalDeepLinkManager.GetParameter("rm");
                yield return new WaitForSeconds(1f);
            }
            Debug.Log("初期ワールド " + WorldId);
            ToastMessageManager.Setup();
            NormalVoiceChatManager.Setup();
            FacePictureLoader.Setup();
            RTLogLogger.Setup();
            RTPrivateLogLogger.Setup();
            TargetFrameRateAutoSwitcher.Setup();
            VideoManager.Setup();
            ActionLogger.Message("AppStarter:Start : 2");
            ActionLogger.Message("AppStarter:Start : 3");
            ActionLogger.Message("AppStarter:Start : 4");
            if (WebRequestManager.URLtype != WebRequestManager.ConnectURLtype.Release)
            {
                // The status window shows the connection type for every URL type except Release.
                projectStatusWindow_ = ProjectStatusWindow.ViewWindow(WebRequestManager.URLtype);
            }
            ARServiceManager.Setup();
            SingletonMonoBehaviour<ARServiceManager>.Instance.virtualWorldCamera = SingletonMonoBehaviour<DeviceTypeManager>.Instance.TargetCamera;
            SingletonMonoBehaviour<ARServiceManager>.Instance.SetCameraMode(ARServiceManager.CameraMode.Virtual);
            // Marks boot complete just before the first VersionCheck; from here on a new Start
            // takes the short path.
            initialized_ = true;
            ActionLogger.Message("AppStarter:Start : 5");
            VersionCheck();
            ActionLogger.Message("AppStarter:Start : 6");
            if (!AppConfig.IsCloudGaming)
            {
                Singleton<UploadLogManager>.Instance.Upload();
            }
        }

        /// <summary>
        /// Sends the client version to check_version and expects JSON. The success callback reads
        /// the body from WebRequestManager.JsonText rather than from a parameter, so it depends on
        /// that shared field holding this response.
        /// </summary>
        public void VersionCheck()
        {
            ActionLogger.Message("AppStarter:VersionCheck() : Start");
            BaseRequestData requestData = CheckVersionContainer.GetRequestData(Application.version);
            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("check_version", WebRequestManager.ReceiveType.Json, requestData, delegate
            {
                ActionLogger.Message("AppStarter:VersionCheck() : 1");
                CheckVersionResponse response = CheckVersionContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                // Loading progress advances whether or not the result is OK.
                SingletonMonoBehaviour<LoadManager>.Instance.ProgressNext();
                if (response.__bas.result == "OK")
                {
                    ActionLogger.Message("AppStarter:VersionCheck() : 1-1-1");
                    SingletonMonoBehaviour<DebugOutText>.Instance.SetText("【AppVersion】\nクライアント:" + Application.version + "___サーバー:" + response.__dat.appVersion, 120);
                    // Each server URL replaces the current one only when it is non-empty.
                    if (!string.IsNullOrEmpty(response.__dat.assetBundleServerUrl))
                    {
                        SingletonMonoBehaviour<AssetBundleManager>.Instance.URL = response.__dat.assetBundleServerUrl;
                    }
                    if (!string.IsNullOrEmpty(response.__dat.webViewServerUrl))
                    {
                        SingletonMonoBehaviour<WebviewControl>.Instance.ServerURL = response.__dat.webViewServerUrl;
                    }
                    ActionLogger.Message("AppStarter:VersionCheck() : 1-1-2");
                    // Any nonzero isReviewVersion switches to the review URL. The ProductURL reset
                    // and the AppConfig restore, frame-rate and reflect steps from Start are then
                    // repeated after the URL type has changed.
                    if (response.__dat.isReviewVersion != 0)
                    {
                        ActionLogger.Message("AppStarter:VersionCheck() : 1-1-2-1");
                        WebRequestManager.SetReviewUrl(response.__dat.reviewServerUrl);
                        if (projectStatusWindow_ != null)
                        {
                            projectStatusWindow_.SetConnectType(WebRequestManager.URLtype);
                        }
                        Singleton<ProductURL>.Instance.Reset();
                        if (SingletonMonoBehaviour<MMVVServiceManager>.HasInstance)
                        {
                            SingletonMonoBehaviour<MMVVServiceManager>.Instance.UpdateServerIp();
                        }
                        AppConfig.Instance.RestoreEnvSetting();
                        AppConfig.Instance.UpdateFrameRate(fix: true);
                        AppConfig.Instance.Reflect();
                        ActionLogger.Message("AppStarter:VersionCheck() : 1-1-2-2");
                    }
                    ActionLogger.Message("AppStarter:VersionCheck() : 1-1-3");
                    if (!string.IsNullOrEmpty(response.__dat.resWebServerUrl))
                    {
                        ActionLogger.Message("AppStarter:VersionCheck() : 1-1-3-1");
                        WebRequestManager.SetResourceURL(response.__dat.resWebServerUrl);
                    }
                    ActionLogger.Message("AppStarter:VersionCheck() : 1-1-4");
                    ThumbnailManager.Instance.AddLoadingImage("world", "Texture/Loading_Thumbnail_world");
                    ThumbnailManager.Instance.AddLoadingImage("user", "Texture/Loading_Thumbnail_user");
                    ThumbnailManager.Instance.AddLoadingImage("plain", "Texture/Loading_Thumbnail_Plain");
                    ActionLogger.Message("AppStarter:VersionCheck() : 1-1-5");
                    _ = (bool)WordChecker.Instance;
                    ActionLogger.Message("AppStarter:VersionCheck() : 1-1-6");
                    // With a ch deep-link key the scene is changed to the world-check scene;
                    // NextScene is still called afterwards in either case.
                    if (UniversalDeepLinkManager.IsExistsKey("ch"))
                    {
                        ActionLogger.Message("AppStarter:VersionCheck() : 1-1-6-1");
                        SingletonMonoBehaviour<SceneManager>.Instance.ChangeScene(SceneManager.SceneName.Normerel_WorldCheck);
                    }
                    ActionLogger.Message("AppStarter:VersionCheck() : 1-1-7");
                    SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.DeviceInfo.Initialize();
                    SingletonMonoBehaviour<SceneManager>.Instance.NextScene();
                    ActionLogger.Message("AppStarter:VersionCheck() : 1-1-8");
                }
                else
                {
                    ActionLogger.Message("AppStarter:VersionCheck() : 1-2-1");
                    // A non-OK result shows the server's message and code, and no scene change
                    // follows.
                    ErrorPopup.CreateTypeAPI(response.__err.errMsg, response.__err.errCode, Array.Empty<object>());
                    ActionLogger.Message("AppStarter:VersionCheck() : 1-2-2");
                }
                ActionLogger.Message("AppStarter:VersionCheck() : 2");
            }, delegate(int i, ErrorContainer e)
            {
                ActionLogger.Message("AppStarter:VersionCheck() : 3-1");
                // Request failure shows a localized error with code 100; only when the popup is
                // created does it get the button that clears pending requests and quits.
                ErrorPopup errorPopup = ErrorPopup.CreateTypeAPI(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_error_webrequestmanager_1_1"), 100, Array.Empty<object>());
                ActionLogger.Message("AppStarter:VersionCheck() : 3-2");
                if (errorPopup != null)
                {
                    errorPopup.EndAppButtonSetting(delegate
                    {
                        SingletonMonoBehaviour<WebRequestManager>.Instance.ClearRequests();
                        Application.Quit();
                    });
                }
                ActionLogger.Message("AppStarter:VersionCheck() : 3-3");
            });
            ActionLogger.Message("AppStarter:VersionCheck() : End");
        }

        /// <summary>
        /// Builds one text block framed by dashed lines with the time, app version, OS, CPU, memory
        /// size, device model, name and type, and four managed and engine memory figures.
        /// </summary>
        private void DebugInfoLog()
        {
            string text = "";
            text += "\n-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=\n";
            text += $"{ActionLogger.GetNow()}\n";
            text += $"Application Version = {Application.version}\n";
            text += string.Format("\n");
            text += $"OS情報 = {SystemInfo.operatingSystem}\n";
            text += $"CPU情報 = {SystemInfo.processorType}\n";
            text += $"メモリ情報 = {SystemInfo.systemMemorySize}\n";
            text += $"モデル名 = {SystemInfo.deviceModel}\n";
            text += $"端末名 = {SystemInfo.deviceName}\n";
            text += $"端末タイプ = {SystemInfo.deviceType}\n";
            text += string.Format("\n");
            // Profiler sizes are in bytes and divided by 1024 twice, so 52428800 bytes gives 50
            // MB.
            float num = (float)UnityEngine.Profiling.Profiler.GetMonoUsedSizeLong() / 1024f / 1024f;
            float num2 = (float)UnityEngine.Profiling.Profiler.GetMonoHeapSizeLong() / 1024f / 1024f;
            float num3 = (float)UnityEngine.Profiling.Profiler.GetTotalAllocatedMemoryLong() / 1024f / 1024f;
            float num4 = (float)UnityEngine.Profiling.Profiler.GetTotalReservedMemoryLong() / 1024f / 1024f;
            text += $"monoUsedSize = {num} MB\n";
            text += $"monoReservedSize = {num2} MB\n";
            text += $"unityUsedSize = {num3} MB\n";
            text += $"unityReservedSize = {num4} MB\n";
            text += "-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=\n";
            ActionLogger.DebugLog(text);
        }
    }
}
