/*
 * Runs the title screen: lays out the title UI, then in the Ticket flow checks the server-reported
 * app version and can push the user to update. Start loads the title prefab and, on 3D or VR
 * devices, scales it by the camera rig and keeps it in front of the head; otherwise it only sets
 * the camera clear mode. In the Ticket flow, Start hides the canvas and waits for
 * OSVersionChecker, whose callback starts VersionCheck. The check response sets the asset, webview
 * and resource server URLs, may open maintenance or update popups, and shows the canvas again only
 * on an OK result. UrgeAppUpdate and UpdateWindowsAPP then either open the store link or download
 * an installer, launch it and quit.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using Delta.Ui.Common;
using Delta.Core.Asset_Bundle;
using Delta.Webview;
using Delta.Core.Test;
using Delta.Ui.Common.Loading;
using Debug = UnityEngine.Debug;

namespace Delta.Ui.Title
{
    public class TitleScene : MonoBehaviour
    {
        /// <summary>
        /// Static, so the last server version given to UrgeAppUpdate outlives this instance and
        /// survives calls that pass no version, such as the retry after a failed download.
        /// </summary>
        static string newVersion;

        private void Start()
        {
            // The step numbers follow the branch taken: 2-1-1-x is the 3D layout, 2-1-2-x the flat
            // one, and 4-2-x the Ticket flow.
            ActionLogger.Message("TitleScene:Start : 1");
            // CloseAll runs only when a ClickBlocker already exists.
            if (SingletonMonoBehaviour<ClickBlocker>.HasInstance)
            {
                SingletonMonoBehaviour<ClickBlocker>.Instance.CloseAll();
            }

            ActionLogger.Message("TitleScene:Start : 2");
            // If the prefab is missing, the cast gives null and all layout below is skipped, but
            // the steps from 3 on still run.
            GameObject chk = Resources.Load(UIPath.TitleUiPath) as GameObject;
            if (chk)
            {
                ActionLogger.Message("TitleScene:Start : 2-1");
                GameObject obj = Instantiate(chk);
                // Relies on enum order: every device value below MOVIE, or any device with ui3D
                // set, gets the world-space layout.
                if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device < DeviceTypeManager.Device.MOVIE || SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D)
                {
                    ActionLogger.Message("TitleScene:Start : 2-1-1-1");
                    // A rig scale of 2 makes the title object twice its prefab size, so it keeps
                    // the same apparent size to the scaled camera.
                    obj.transform.localScale = new Vector3(1, 1, 1) * SingletonMonoBehaviour<MoveController>.Instance.CameraRigScale;

                    ActionLogger.Message("TitleScene:Start : 2-1-1-2");
                    // Reuses a HeadFrontMove already on the prefab and adds one only when it is
                    // absent.
                    var headFront = obj.GetComponent<HeadFrontMove>();
                    ActionLogger.Message("TitleScene:Start : 2-1-1-3");
                    if (!headFront)
                    {
                        headFront = obj.AddComponent<HeadFrontMove>();
                    }
                    ActionLogger.Message("TitleScene:Start : 2-1-1-4");
                    // The title follows the head only when MoveManager has a head object;
                    // otherwise the panel keeps its instantiated pose.
                    if (SingletonMonoBehaviour<MoveManager>.Instance.HeadObj)
                    {
                        headFront.SetMoveFront(SingletonMonoBehaviour<MoveManager>.Instance.HeadObj, 1.4f, 1.2f * SingletonMonoBehaviour<MoveController>.Instance.CameraRigScale);
                    }

                    ActionLogger.Message("TitleScene:Start : 2-1-1-5");
                    {
                        // The keyboard is created but left inactive; if the prefab is missing,
                        // this step is skipped.
                        GameObject keyboardPrefab = Resources.Load("JapaneseEnglishKeyboard") as GameObject;
                        if (keyboardPrefab)
                            Instantiate(keyboardPrefab).gameObject.SetActive(false);
                    }

                    ActionLogger.Message("TitleScene:Start : 2-1-1-6");
                    // Popups get the same rig scale, and their HeadFrontMove is given 1.2 instead
                    // of the title's 1.4 as its first distance argument.
                    PopupManager.Instance.SetWorldSpaceMenuScale(SingletonMonoBehaviour<MoveController>.Instance.CameraRigScale);
                    headFront = PopupManager.Instance.GetComponent<HeadFrontMove>();
                    if (headFront)
                    {
                        headFront.SetMoveFront(SingletonMonoBehaviour<MoveManager>.Instance.HeadObj, 1.2f, 1.2f * SingletonMonoBehaviour<MoveController>.Instance.CameraRigScale);
                    }

                    ActionLogger.Message("TitleScene:Start : 2-1-1-7");
                    if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_)
                    {
                        SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_.clearFlags = CameraClearFlags.SolidColor;
                    }

                    ActionLogger.Message("TitleScene:Start : 2-1-1-8");
                    // Both menu systems are locked so that the menus cannot be opened or closed on
                    // the title screen.
                    if (CommonMenu.Instance)
                    {
                        CommonMenu.Instance.CanOpenAndCloseMenu = false;
                    }

                    ActionLogger.Message("TitleScene:Start : 2-1-1-9");
                    if (PopupManager.Instance)
                    {
                        PopupManager.Instance.CanOpenAndCloseMenu = false;
                    }

                    ActionLogger.Message("TitleScene:Start : 2-1-1-10");
                    // Adds the "TitleSceneVR" key to the control stacker. This happens only in the
                    // 3D branch.
                    SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Add("TitleSceneVR");

                    ActionLogger.Message("TitleScene:Start : 2-1-1-11");
                }
                else
                {
                    ActionLogger.Message("TitleScene:Start : 2-1-2-1");
                    if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_)
                    {
                        SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_.clearFlags = CameraClearFlags.SolidColor;
                    }
                    ActionLogger.Message("TitleScene:Start : 2-1-2-2");
                }
                ActionLogger.Message("TitleScene:Start : 2-2");
            }

            ActionLogger.Message("TitleScene:Start : 3");
            // Runs in every branch, so TitleUi.Instance must exist even when the title prefab
            // failed to load.
            TitleUi.Instance.Initialize(this);

            ActionLogger.Message("TitleScene:Start : 4");
            // The API flow does nothing here beyond logging. Only the Ticket flow runs the OS and
            // version checks.
            if (AppConfig.flowType == AppConfig.FlowType.API)
            {
                ActionLogger.Message("TitleScene:Start : 4-1-1");
                ActionLogger.Message("TitleScene:Start : 4-1-2");
            }
            else if (AppConfig.flowType == AppConfig.FlowType.Ticket)
            {
                ActionLogger.Message("TitleScene:Start : 4-2-1");
                // The canvas stays hidden until an OK version response re-enables it at 1-1-6.
                TitleUi.Instance.SetCanvasEnabled(false);
                // The checker object is never stored. VersionCheck starts only when it invokes
                // this callback.
                new OSVersionChecker(() =>
                {
                    ActionLogger.Message("TitleScene:Start : 4-2-1-1");
                    StartCoroutine(VersionCheck());
                    ActionLogger.Message("TitleScene:Start : 4-2-1-2");
                });
                ActionLogger.Message("TitleScene:Start : 4-2-2");
            }
        }

        IEnumerator VersionCheck()
        {
            ActionLogger.Message("TitleScene:VersionCheck() : Start");

            // The request carries the local Application.version, which is compared again with the
            // server value in the response.
            var request = CheckVersionContainer.GetRequestData(Application.version);
            // The callback runs when the response arrives, after this coroutine has moved on. It
            // reads the body from the manager's shared JsonText rather than from a parameter.
            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("check_version", WebRequestManager.ReceiveType.Json, request, () =>
            {
                ActionLogger.Message("TitleScene:VersionCheck() : 1");
                CheckVersionResponse response = CheckVersionContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                // The loading progress advances for both OK and error results.
                SingletonMonoBehaviour<LoadManager>.Instance.ProgressNext();
                if (response.__bas.result == "OK")
                {
                    ActionLogger.Message("TitleScene:VersionCheck() : 1-1-1");
                    SingletonMonoBehaviour<DebugOutText>.Instance.SetText("【AppVersion】\n" + "クライアント:" + Application.version + "___" + "サーバー:" + response.__dat.appVersion, 120);
                    //----------------------------------------------
                    // AssetBundle URL
                    //----------------------------------------------
                    if (!string.IsNullOrEmpty(response.__dat.assetBundleServerUrl))
                    {
                        // Each server URL below replaces the local setting only when the response
                        // value is non-empty, so a blank field keeps the current one.
                        SingletonMonoBehaviour<AssetBundleManager>.Instance.URL = response.__dat.assetBundleServerUrl;
                    }

                    //----------------------------------------------
                    // Webview URL
                    //----------------------------------------------
                    ActionLogger.Message("TitleScene:VersionCheck() : 1-1-2");
                    if (!string.IsNullOrEmpty(response.__dat.webViewServerUrl))
                    {
                        SingletonMonoBehaviour<WebviewControl>.Instance.ServerURL = response.__dat.webViewServerUrl;
                    }

                    //----------------------------------------------
                    // Maintenance
                    //--------------------------------------------
                    ActionLogger.Message("TitleScene:VersionCheck() : 1-1-3");
                    // Only the exact value 1 counts as maintenance. The update check below still
                    // runs, so the maintenance and update popups can both open.
                    if (response.__bas.isMaintenance == 1)
                    {
                        // Each date is cut to its first 16 characters, and a shorter date string
                        // makes Substring throw.
                        TitleUi.Instance.OpenMaintenance(
                            Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_titlescene_2_1"),
                            string.Format(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_titlescene_2_2"),
                            response.__bas.maintenanceStartDate.Substring(0, 16),
                            response.__bas.maintenanceEndDate.Substring(0, 16))
                        );
                    }

                    ActionLogger.Message("TitleScene:VersionCheck() : 1-1-4");
                    // This is a plain string comparison, so any difference counts as a mismatch: a
                    // server "1.2" against a client "1.2.0" asks for an update, just like an older
                    // client does.
                    if (Application.version != response.__dat.appVersion)
                    {
                        Debug.LogWarning(string.Format("appVersion: {0} != {1}", Application.version, response.__dat.appVersion));
                        UrgeAppUpdate(response.__dat.appStoreUrl, response.__dat.appVersion);
                    }

                    ActionLogger.Message("TitleScene:VersionCheck() : 1-1-5");
                    if (!string.IsNullOrEmpty(response.__dat.resWebServerUrl))
                    {
                        WebRequestManager.SetResourceURL(response.__dat.resWebServerUrl);
                    }

                    ActionLogger.Message("TitleScene:VersionCheck() : 1-1-6");
                    // Re-enabled even when a maintenance or update popup was opened just before.
                    TitleUi.Instance.SetCanvasEnabled(true);

                    ActionLogger.Message("TitleScene:VersionCheck() : 1-1-7");

                    ActionLogger.Message("TitleScene:VersionCheck() : 1-1-8");
                }
                else
                {
                    ActionLogger.Message("TitleScene:VersionCheck() : 1-2-1");
                    //-----------------------------
                    // Error
                    //-----------------------------
                    ErrorPopup.CreateTypeAPI(response.__err.errMsg, response.__err.errCode);

                    ActionLogger.Message("TitleScene:VersionCheck() : 1-2-2");
                }
                ActionLogger.Message("TitleScene:VersionCheck() : 2");
            });

            // Linkをアクティブにする
            SingletonMonoBehaviour<UniversalDeepLinkManager>.Instance.SetLinkActivatedEnable(true);

            // The coroutine ends one frame after sending, whether or not the response has arrived.
            // The deep-link enable above also happens before any response.
            yield return null;
            ActionLogger.Message("TitleScene:VersionCheck() : End");
        }

        /// <summary>
        /// Opens a confirm popup whose OK button starts UpdateWindowsAPP with the given URL. A null
        /// version leaves the stored newVersion unchanged.
        /// </summary>
        public void UrgeAppUpdate(string appStoreUrl, string _newVersion = null)
        {
            if (_newVersion != null)
            {
                newVersion = _newVersion;
            }

            string message = "";

            // The download is deferred into this action, so nothing starts until the user presses
            // OK.
            var func = new System.Action(() =>
            {
                StartCoroutine(UpdateWindowsAPP(appStoreUrl));
            });

            message = string.Format(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_titlescene_1_3"));

            var popup = (PopupCommonOk)PopupManager.Instance
                .OpenPopup("Prefab/Menu/_Main/PopupCommon_ok");

            popup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                message, onOk: func);
        }

        IEnumerator UpdateWindowsAPP(string downloadUrl)
        {
            // Takes the last four characters in lower case, so "…/Setup.EXE" gives ".exe". A URL
            // shorter than four characters would make Substring throw.
            string ext = downloadUrl.Substring(downloadUrl.Length - 4).ToLower();

            // Any other ending is treated as a store or web page: the URL is opened and the app
            // quits without downloading.
            if (ext != ".zip" && ext != ".dmg" && ext != ".exe")
            {
                DeltaUtility.OpenUrl(downloadUrl);
                UnityEngine.Application.Quit();
                yield break;
            }
            // Set by the progress popup's afterClose, so closing that popup stops the wait loop
            // below.
            bool cancel = false;
            var bar = (PopupCommonProgress)PopupManager.Instance
                .OpenPopup("Prefab/Menu/_Main/PopupCommon_Progress", false);

            bar.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_titlescene_3_1"), afterClose: () => { cancel = true; });
            UnityWebRequest www = UnityWebRequest.Get(downloadUrl);
            // The request is sent from a separate coroutine while this one polls it each frame.
            StartCoroutine(Download(www));
            // Exits on completion, an HTTP or network error, or cancellation, and copies
            // downloadProgress into the bar each frame.
            while (!(www.isDone || www.isHttpError || www.isNetworkError || cancel))
            {
                yield return null;
                bar.progress = www.downloadProgress;
            }
            StopCoroutine(Download(www));
            // On failure or cancel, an OK popup explains the error, and its button closes the bar
            // and calls UrgeAppUpdate again with the same URL.
            if (www.isHttpError || www.isNetworkError || cancel)
            {
                ((PopupCommonOk)PopupManager.Instance
                    .OpenPopup("Prefab/Menu/_Main/PopupCommon_ok")).Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_error_download_faild"),
                                    Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_error_download_app"),
                                    () => { bar.Close(() => { UrgeAppUpdate(downloadUrl); }); }, null, true);
                yield break;
            }
            bar.Close();
            // With ext ".dmg", the file becomes temporaryCachePath + "/setup.dmg", and each run
            // overwrites the previous download because of FileMode.Create.
            string path = Application.temporaryCachePath + "/setup" + ext;
            BinaryWriter writer = new BinaryWriter(new FileStream(path, FileMode.Create, FileAccess.Write));
            writer.Write(www.downloadHandler.data);
            writer.Flush();
            writer.Close();
            // The saved file is started as a process by its path, and the app quits right away so
            // the installer can run.
            Process process = new Process();
            process.StartInfo.FileName = path;
            process.Start();
            UnityEngine.Application.Quit();
        }

        /// <summary>
        /// Wraps SendWebRequest so that UpdateWindowsAPP can start the send and keep polling the
        /// request itself.
        /// </summary>
        IEnumerator Download(UnityWebRequest www)
        {
            yield return www.SendWebRequest();
        }



        /// <summary>
        /// Empty per-frame hook. All of this class's work happens in Start, the web callback and
        /// the coroutines.
        /// </summary>
        void Update()
        {

        }
    }

}
