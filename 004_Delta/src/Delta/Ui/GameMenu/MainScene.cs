using System;
using Cinemachine;
using Delta.Avatar;
using Delta.Avatar.Benchmark;
using Delta.Avatar.Default;
using Delta.Avatar.Emote;
using static Delta.Avatar.UserInfomation;
using Delta.Core.Asset_Bundle;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network.Container;
using Delta.Network.Inventory;
using Delta.Network.Master;
using Delta.Network.WebRequest;
using Delta.SaveData;
using Delta.Ui.Common;
using Delta.Ui.Common.Loading;
using Delta.Ui.Common.NetworkTest;
using Delta.Ui.World;
using Delta.VtClient;
using Delta.SubScene;
using Delta.EditMode;
using Delta.Network.RealTime;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using Delta.Network;
using UnityEngine.Video;
using Twity.Responses;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// ゲーム起動時が全部入りのスクリプト
    /// </summary>
    public class MainScene : SingletonMonoBehaviour<MainScene>
    {
        /// <summary>
        /// チュートリアルルーム
        /// </summary>
        public GameObject TutorialRoom { get; set; }

        // API
        private enum APIs
        {
            Create,       // アカウント作成
            Login,        // ログイン
            Profile,      // プロフィールデータ取得
            Inventory,    // インベントリデータ取得
            MenuOption,   // メニューオプサンデータ取得
            Purchaser,    // 購入履歴データ取得
            DownloadCheck,// インストールチェック
            /// <summary>
            /// Max equals 7, the count of the members above it, and Start passes it to LoadOn as
            /// the number of progress steps for the login phase.
            /// </summary>
            Max           // MAX
        }
        // ダウンロードサイズ
        private enum DOWNLOADs
        {
            AssetBunle,   // アセットバンドル
            MasterData,   // マスターデータ
            Room,         // 自分のルーム
            /// <summary>
            /// Max equals 3; the download branch of Start that runs without asset bundles adds it
            /// to the number of bundles needing update to size the progress bar.
            /// </summary>
            Max           // MAX
        }

        /// <summary>
        /// Set by OnApplicationQuit, which Unity calls before it destroys objects at quit, so
        /// OnDestroy can tell a shutdown from an ordinary scene change and skip its cleanup.
        /// </summary>
        private bool applicationQuitted_;

        /// <summary>デフォルトライト</summary>
        public GameObject defaultLight;

        /// <summary>
        /// Device data read from UserInfoManager once it exists. CreateApiCoroutine and the login
        /// requests read the password, location and newUuid flag from it, so Start must fill it
        /// before either runs.
        /// </summary>
        private DeviceData deviceInfo;

        /// <summary>
        /// Unity runs an IEnumerator Start as a coroutine, so StopAllCoroutines in StopStart ends
        /// it too. Phases are awaited with yield return StartCoroutine, so a phase that calls
        /// StopStart also halts the rest of this sequence at that point.
        /// </summary>
        private IEnumerator Start()
        {
            ActionLogger.Message("MainScene:Start : 1");
            // 選択座標をリセット
            RoomManager.Reset();

            // 解析の初期化
            SingletonMonoBehaviour<ReportManager>.Instance.Initialize();

            // まだ動かないので非表示
            SingletonMonoBehaviour<MoveController>.Instance.SetActiveObject(false);

            // Running total in bytes of everything that must be downloaded. The login and
            // check-download callbacks add to it, and it decides later whether the confirmation
            // popup and the download branch run.
            int downloadSize = 0;
            // Polls once per frame until UserInfoManager has device data. There is no timeout, so
            // startup waits here for as long as the data stays null.
            do
            {
                deviceInfo = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.DeviceInfo;
                yield return null;
            } while (deviceInfo == null);

            ActionLogger.Message("MainScene:Start : 2");
            // Opens the loading display with APIs.Max, that is 7, steps; each ProgressNext below
            // moves it on by one.
            SingletonMonoBehaviour<LoadManager>.Instance.LoadOn((int)APIs.Max);


            // 自動認証でなければアカウント作成しない
            if ((SingletonMonoBehaviour<DeviceTypeManager>.Instance.accountRegistrationMode == DeviceTypeManager.AccountRegistrationMode.Auto) || (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device == DeviceTypeManager.Device.Smartphone))
            {
                // 新規UUIDだったらアカウントを作る
                if (deviceInfo.GetData().newUuid)
                {
                    // Only a fresh UUID in auto-registration mode or on a smartphone gets an
                    // account. CreateApiCoroutine clears newUuid on success, so later launches
                    // skip this call.
                    yield return StartCoroutine(CreateApiCoroutine());
                }
            }
            // Counts the account step whether or not an account was created. Login runs next, and
            // its callback adds the default room's size when the room file is not already stored
            // locally.
            SingletonMonoBehaviour<LoadManager>.Instance.ProgressNext();

            // ログインを行う
            yield return StartCoroutine(LoginApiCoroutine((int dlSize) => { downloadSize += dlSize; }));
            SingletonMonoBehaviour<LoadManager>.Instance.ProgressNext();

            // プロフィールデータを取得する
            yield return StartCoroutine(MyProfileApiCoroutine());
            SingletonMonoBehaviour<LoadManager>.Instance.ProgressNext();

            // インベントリのデータを取得
            InventoryManager.Initialize();
            // Fetched after login, whose CompleteLogin has stored the account token, access key
            // and character data in UserInfoManager.
            yield return StartCoroutine(InventoryManager.Instance.GetInventoryData());
            SingletonMonoBehaviour<LoadManager>.Instance.ProgressNext();

            // メニューオプションを取得する
            yield return StartCoroutine(MenuOptionLoadCoroutine());
            // Runs after MenuOptionLoadCoroutine has restored the environment settings and updated
            // the frame rate.
            SingletonMonoBehaviour<MoveController>.Instance.AppConfigPropertySetting();

            // 購入履歴を開始
            SingletonMonoBehaviour<LoadManager>.Instance.ProgressNext();

            // Initializes AssetBundleManager and loads the avatar shader package. On failure it
            // shows an error popup and calls StopStart, which ends this coroutine here as well.
            yield return StartCoroutine(AssetBundleCoroutine());

            // Receives the raw check_download JSON, kept so it can be saved as the user's Version
            // record once the downloads succeed.
            string versionJson = "";
            yield return StartCoroutine(CheckDownloadCoroutine((string apiresponse) => { versionJson = apiresponse; }, (int dlSize) => { downloadSize += dlSize; }));

            SingletonMonoBehaviour<LoadManager>.Instance.ProgressNext();

            // Ends the login-phase loading state; the download branch below may open a new one
            // with LoadOn.
            SingletonMonoBehaviour<LoadManager>.Instance.SetLoadStateEnd();

            // RestoreEnvSetting also ran in MenuOptionLoadCoroutine; it is repeated here after the
            // version check and followed by Reflect.
            AppConfig.Instance.RestoreEnvSetting();
            AppConfig.Instance.Reflect();

            // The null-conditional chain yields an empty name when UserInfoManager or its profile
            // is missing, for example when the profile reply was not OK.
            string accountName = SingletonMonoBehaviour<UserInfoManager>.Instance?.myProfileData?.accountName ?? "";

            // A saved environment flag forces the name-entry popup even for an account that
            // already has a name.
            if (SaveDataManager.GetBool_Environment("ForceInputAccountName", false))
            {
                accountName = null;
            }

            ActionLogger.Message("MainScene:Start : 3");

            // An empty or null name marks a first start: the flag is saved under the character
            // UUID and the name popup is shown.
            if (string.IsNullOrEmpty(accountName) || accountName == null || accountName == "")
            {
                ActionLogger.Message("MainScene:Start : 3-1");
                SaveDataManager.SetBool_UserData(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid, "IsFirstStart", true);
                bool namechangeiswait = true;
                // Both popup buttons share this action, so either choice ends the wait; the
                // coroutine does not look at which button was pressed.
                Action action = () => { namechangeiswait = false; };

                //名前の設定
                var namesetting = (PopupFirstStartNameSet)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/NameChangePopup");
                namesetting.Initialize(action, action);

                // Polls each frame until a popup button clears the flag.
                do
                {
                    yield return null;
                } while (namechangeiswait);
            }
            else
            {
                ActionLogger.Message("MainScene:Start : 3-2");
                SaveDataManager.SetBool_UserData(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid, "IsFirstStart", false);
            }

            ActionLogger.Message("MainScene:Start : 4");
            // Saves the IsFirstStart flag written by whichever branch ran above.
            SaveDataManager.Save_UserData();

            // With local master data the server version JSON is stored at once and a download
            // check runs against the local version records. downloadSize is then reset to 0, so
            // the download section is skipped and the local master data is loaded in its else
            // branch.
            if (AppConfig.UseLocalMasterData)
            {
                ActionLogger.Message("MainScene:Start : 4-1");
                SaveDataManager.SetString_UserData(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid, "Version", versionJson);
                SaveDataManager.Save_UserData();

                List<MasterVersionRecord> versions = SingletonMonoBehaviour<MasterDataManager>.Instance.GetLocalVersionRecords();
                yield return StartCoroutine(SingletonMonoBehaviour<MasterDataManager>.Instance.DownloadCheck(versions.ToArray()));

                AppConfig.Instance.SetLoadedAssetBundle(true);
                downloadSize = 0;
            }

            ActionLogger.Message("MainScene:Start : 5");
            // Example: a check reporting 3,000,000 bytes of masters and 9,500,000 of bundles gives
            // 12,500,000 here, so this branch runs; a total of 0 goes to the local load instead.
            if (0 < downloadSize)
            {
                ActionLogger.Message("MainScene:Start : 5-1-1");
                // Marks bundles as not loaded until the downloads below finish and set the flag
                // back to true.
                AppConfig.Instance.SetLoadedAssetBundle(false);

                bool loadAssetBundle = true;

                if (AppConfig.Instance.confirmAssetBundle)
                {
                    ActionLogger.Message("MainScene:Start : 5-1-1-1");
                    bool isWait = true;
                    // Bytes to decimal megabytes: 12,500,000 * 1e-6 = 12.5, shown as "12.50 MB" by
                    // the f2 format below.
                    float dlSizeMB = downloadSize * 1e-6f;

                    string title = ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_download_label");
                    string text = "";

                    // NeedAssetBundle picks the message text and also decides what the Cancel
                    // button does.
                    if (AppConfig.NeedAssetBundle)
                    {
                        text = ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_download_text");
                    }
                    else
                    {
                        text = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_mainscene_3_1");
                    }

                    var popup = (Common2ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button");
                    popup.Initialize(
                        title,
                        text + "\n " + dlSizeMB.ToString("f2") + " MB ",
                        new Common2ButtonPopup.Param(ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_button_ok"), () =>
                        {
                            isWait = false;
                        }),
                        new Common2ButtonPopup.Param(ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_button_cancel"), () =>
                        {
                            // When bundles are required, Cancel returns to the start scene and
                            // stops this coroutine, so isWait is never cleared. Otherwise startup
                            // goes on without downloading, and the stored Version is emptied.
                            if (AppConfig.NeedAssetBundle)
                            {
                                SingletonMonoBehaviour<SceneManager>.Instance.ChangeStartScene();
                                StopStart();
                            }
                            else
                            {
                                isWait = false;
                                loadAssetBundle = false;
                                SaveDataManager.SetString_UserData(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid, "Version", "");
                                SaveDataManager.Save_UserData();
                            }
                        })
                    );

                    // Waits for OK or the optional Cancel; the required Cancel ends the coroutine
                    // through StopStart instead.
                    do
                    {
                        yield return null;
                    } while (isWait);

                }
                else
                {
                    // Without the confirmation popup, the download is skipped whenever asset
                    // bundles are disabled.
                    if (!AppConfig.UseAssetBundle)
                    {
                        loadAssetBundle = false;
                    }
                }

                ActionLogger.Message("MainScene:Start : 5-1-2");
                if (loadAssetBundle)
                {
                    ActionLogger.Message("MainScene:Start : 5-1-2-1");
                    // With confirmation off, loadAssetBundle is already false whenever
                    // UseAssetBundle is false, so the else branch below is reached only after the
                    // popup's OK button.
                    if (AppConfig.UseAssetBundle)
                    {
                        ActionLogger.Message("MainScene:Start : 5-1-2-1-1-1");
                        // Bundles download before master data, and the master data is then read
                        // back from local storage.
                        yield return StartCoroutine(AssetBundleDownloadCoroutine());
                        yield return StartCoroutine(MasterDataDownloadCoroutine());
                        // アセットバンドルとマスターデータのダウンロードが終わったらバージョン記録
                        SaveDataManager.SetString_UserData(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid, "Version", versionJson);
                        SaveDataManager.Save_UserData();

                        // Masters are loaded locally only after the Version record is saved; a
                        // load failure calls StopStart.
                        yield return StartCoroutine(MasterDataLoadLocalCoroutine());
                        AppConfig.Instance.SetLoadedAssetBundle(true);
                        ActionLogger.Message("MainScene:Start : 5-1-2-1-1-2");
                    }
                    else
                    {
                        ActionLogger.Message("MainScene:Start : 5-1-2-1-2-1");
                        // Progress steps are DOWNLOADs.Max plus the bundles needing update; with 5
                        // bundles that is 3 + 5 = 8, and the per-bundle callback advances one step
                        // for each finished bundle.
                        SingletonMonoBehaviour<LoadManager>.Instance.LoadOn((int)DOWNLOADs.Max + SingletonMonoBehaviour<AssetBundleManager>.Instance.GetNeedUpdateVersionsCount());
                        yield return StartCoroutine(AssetBundleDownloadCoroutine(() =>
                        {
                            SingletonMonoBehaviour<LoadManager>.Instance.ProgressNext();
                        }));
                        SingletonMonoBehaviour<LoadManager>.Instance.ProgressNext();
                        yield return StartCoroutine(MasterDataDownloadCoroutine());
                        SingletonMonoBehaviour<LoadManager>.Instance.ProgressNext();
                        // アセットバンドルとマスターデータのダウンロードが終わったらバージョン記録
                        SaveDataManager.SetString_UserData(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid, "Version", versionJson);
                        SaveDataManager.Save_UserData();

                        yield return StartCoroutine(MasterDataLoadLocalCoroutine());
                        AppConfig.Instance.SetLoadedAssetBundle(true);
                        ActionLogger.Message("MainScene:Start : 5-1-2-1-2-2");
                    }
                }

            }
            else
            {
                ActionLogger.Message("MainScene:Start : 5-2-1");
                // Nothing to download: the master data already stored locally is loaded.
                yield return StartCoroutine(MasterDataLoadLocalCoroutine());
            }

            // Localized master and UI text come from the master data loaded above, so these calls
            // must follow every load branch.
            ApplicationLanguage.Instance.SetMasterText(Localizer.Type.Master, SingletonMonoBehaviour<MasterDataManager>.Instance.GetMasterData<LocalizeMasterTextMaster>());
            ApplicationLanguage.Instance.SetMasterText(Localizer.Type.UI, SingletonMonoBehaviour<MasterDataManager>.Instance.GetMasterData<LocalizeUITextMaster>());

            SingletonMonoBehaviour<OtherAvatarManager>.Instance.Initialize();

            // 定型文を初期化
            FixedPhraseData.Initialize();


            // 日本語・英語キーボードの読込
            if (((DeviceTypeManager.Device.OculusGo <= SingletonMonoBehaviour<DeviceTypeManager>.Instance.device) && (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device < DeviceTypeManager.Device.Smartphone))
                || (SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D))
            {
                // The keyboard prefab is created inactive for the devices of the 3D menu path; a
                // missing resource is skipped.
                GameObject JapaneseEnglishKeyboradResource = Resources.Load("JapaneseEnglishKeyboard") as GameObject;
                if (JapaneseEnglishKeyboradResource) Instantiate(JapaneseEnglishKeyboradResource).gameObject.SetActive(false);
            }

            // エモートマスターの初期化
            EmoteMasterData.Initialize();
            // インベントリ用マスターの初期化
            Singleton<InventoryMasterManager>.Instance.Initialize();


            SingletonMonoBehaviour<MoveManager>.Instance.GetVoiceData();


            // ゲームメニュー読込
            GameObject GameMenuResource = Resources.Load("Prefab/Menu/CommonMenu") as GameObject;

            // If the CommonMenu prefab is missing, no menu is created and CommonMenu is not
            // initialized here.
            if (GameMenuResource)
            {
                var commonmenu = Instantiate(GameMenuResource);

                // The device test relies on enum order: every value from OculusGo up to but not
                // including Smartphone, or any device with ui3D set, takes the 3D menu path. The
                // same test recurs in the Ticket flow and in BackToTicketMenu.
                if (((DeviceTypeManager.Device.OculusGo <= SingletonMonoBehaviour<DeviceTypeManager>.Instance.device) && (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device < DeviceTypeManager.Device.Smartphone)) || (SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D))
                {
                    //コモンメニューの位置を変更
                    if (SingletonMonoBehaviour<MoveManager>.Instance.HeadObj)
                        commonmenu.transform.position = SingletonMonoBehaviour<MoveManager>.Instance.HeadObj.position + SingletonMonoBehaviour<MoveManager>.Instance.HeadObj.forward * 0.5f;

                    // HeadFrontMove is added only when the prefab lacks one, so the menu never
                    // carries two.
                    if (commonmenu.GetComponent<HeadFrontMove>() == null)
                    {
                        commonmenu.AddComponent<HeadFrontMove>();
                    }
                }

                MenuSingleton<CommonMenu>.Instance.Initialize();
            }
            // The scene's my-info menu (its pages and HUD buttons).
            MenuInstance.Instance?.Initialize();

            MainMenu.Instance.GameMenu.HeaderObj.ViewUpdate();
            // The movement controller hidden at the start of Start is shown again once the menus
            // exist.
            SingletonMonoBehaviour<MoveController>.Instance.SetActiveObject(true);

            // Waits for MainMenu to finish its own initialization before the flow-specific steps
            // use GameMenu and the ticket menu.
            while (!MainMenu.Instance.IsInitialized)
            {
                yield return null;
            }


            ActionLogger.Message("MainScene:Start : 6");

            // Default flow loads the avatar, joins the room, completes the loading bar and runs
            // the first-start avatar check; Ticket flow opens the ticket or profile menu and hands
            // off to DirectLinkAutoTransition.
            if (AppConfig.flowType == AppConfig.FlowType.Default)
            {
                // アーカイブ専用のアバター上書き
                if (AppConfig.AvatarBinaryCode != "")
                {
                    // An archive avatar code replaces the original avatar info before
                    // LoadAvatarCoroutine reads it; only binaryCode is set, so binaryVersion keeps
                    // whatever the AvatarInfo constructor gives it.
                    AvatarInfo archiveAvatar = new AvatarInfo();
                    archiveAvatar.binaryCode = AppConfig.AvatarBinaryCode;
                    SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.DefaultInfo.OriginalAvatarInfo = archiveAvatar;
                }
                // The avatar is loaded before the room join, and each is awaited in turn.
                yield return StartCoroutine(LoadAvatarCoroutine());
                yield return StartCoroutine(JoinRoomCoroutine());

                // The extra progress step is taken only when a download happened.
                if (0 < downloadSize)
                {
                    SingletonMonoBehaviour<LoadManager>.Instance.ProgressNext();
                }
                // 読込の完了を伝える
                SingletonMonoBehaviour<LoadManager>.Instance.SetProgress(1, -1, 0, 1);
                yield return null;

                // CheckFirstStartupOfDefaultAvatar is yielded as a nested IEnumerator; the flag
                // loop after it also covers a callback that runs later than that.
                bool isEndCheckFirstStartupOfDefaultAvatar = false;
                yield return CheckFirstStartupOfDefaultAvatar(() =>
                {
                    SingletonMonoBehaviour<LoadManager>.Instance.SetLoadStateEnd();
                    isEndCheckFirstStartupOfDefaultAvatar = true;
                });
                while (!isEndCheckFirstStartupOfDefaultAvatar)
                    yield return null;
            }
            else if (AppConfig.flowType == AppConfig.FlowType.Ticket)
            {
                ActionLogger.Message("MainScene:Start : 6-1");
                // Being already in a room opens the profile menu instead of the ticket menu.
                if (!SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom)
                {
                    MainMenu.Instance.GameMenu.OpenMenu(UiColliderMenu.MenuObjectType.Ticket, true);
                }
                else
                {
                    MainMenu.Instance.GameMenu.OpenMenu(UiColliderMenu.MenuObjectType.Profile, true);
                }

                /// VR系製品はコンテンツ本編に入ってしまうとポップアップ機能がもろもろ使えなくなるはずなので VRチケットメニューで明示的に操作できないようにしておく

                ActionLogger.Message("MainScene:Start : 6-2");
                // On the 3D menu path, menu and popup toggling is disabled, a TicketMenuVR entry
                // is added to the control stacker, and both menus are brought forward at the
                // camera rig's scale.
                if (((DeviceTypeManager.Device.OculusGo <= SingletonMonoBehaviour<DeviceTypeManager>.Instance.device) && (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device < DeviceTypeManager.Device.Smartphone)) || (SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D))
                {
                    //前面にだす
                    if (MenuSingleton<CommonMenu>.Instance)
                    {
                        MenuSingleton<CommonMenu>.Instance.CanOpenAndCloseMenu = false;
                    }                    
                    if (PopupManager.Instance)
                    {
                        PopupManager.Instance.CanOpenAndCloseMenu = false;
                    }
                    SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Add("TicketMenuVR");
                    if (MenuSingleton<CommonMenu>.Instance)
                    {
                        MenuSingleton<CommonMenu>.Instance.SetCommonMenueFront();
                        MenuSingleton<CommonMenu>.Instance.SetWorldSpaceMenuScale(SingletonMonoBehaviour<MoveController>.Instance.CameraRigScale);
                    }

                    if (PopupManager.Instance)
                    {
                        PopupManager.Instance.SetPopupMenueFront();
                        PopupManager.Instance.SetWorldSpaceMenuScale(SingletonMonoBehaviour<MoveController>.Instance.CameraRigScale);
                    }

                }

                ActionLogger.Message("MainScene:Start : 6-3");
                // 読込の完了を伝える
                SingletonMonoBehaviour<LoadManager>.Instance.SetProgress(1, -1, 0, 1);
                yield return null;

                // The automatic connection test runs at most once per process. It needs a non
                // cloud-gaming MiviVik build on one of the listed server types, started with an
                // event code.
                if (!AppConfig.AutoTestSuccess && AppConfig.AutoConnectTest)
                {
                    ActionLogger.Message("MainScene:Start : 6-3-1");
                    if (!AppConfig.IsCloudGaming)
                    {
                        ActionLogger.Message("MainScene:Start : 6-3-2");
                        if (AppConfig.projectId == AppConfig.ProjectId.MiviVik)
                        {
                            ActionLogger.Message("MainScene:Start : 6-3-3");
                            if (WebRequestManager.URLtype == WebRequestManager.ConnectURLtype.Test01 ||
                                WebRequestManager.URLtype == WebRequestManager.ConnectURLtype.ODev04 ||
                                WebRequestManager.URLtype == WebRequestManager.ConnectURLtype.ODev10 ||
                                WebRequestManager.URLtype == WebRequestManager.ConnectURLtype.Release)
                            {
                                ActionLogger.Message("MainScene:Start : 6-3-4");
                                if (UniversalDeepLinkManager.IsLaunchWithEventCode)
                                {
                                    ActionLogger.Message("MainScene:Start : 6-3-5");
                                    // The test controller is parented to this object, and startup
                                    // waits here with no timeout until it sets testClearFlag.
                                    AutoTestController benchmark = new GameObject("AutoTestController").AddComponent<AutoTestController>();
                                    benchmark.transform.parent = transform;

                                    benchmark.Initialize(null);

                                    AppConfig.FirstActivated = true;
                                    while (!benchmark.testClearFlag)
                                    {
                                        yield return null;
                                    }
                                    AppConfig.AutoTestSuccess = true;

                                }
                            }
                        }
                    }
                }

                ActionLogger.Message("MainScene:Start : 6-4");
                //リンクで入った場合はチケットを求めずに入場させる
                yield return DirectLinkAutoTransition();
                ActionLogger.Message("MainScene:Start : 6-5");
            }

            ActionLogger.Message("MainScene:Start : 7");
            //ReviewRelease
            //レビュー中は実行しない
            if (WebRequestManager.URLtype != WebRequestManager.ConnectURLtype.Review &&
                WebRequestManager.URLtype != WebRequestManager.ConnectURLtype.ReviewTest)
            {
                // The two URL types tested above leave this flag untouched; every other type turns
                // on the world download progress display.
                SingletonMonoBehaviour<IW_Bridge>.Instance.WorldDownloadShowProgress = true;
            }

            ActionLogger.Message("MainScene:Start : 8");
        }

        /// <summary>
        /// Video selection is updated late in the frame only while the player is in a room;
        /// HasInstance is checked first so RoomInfoManager is not touched before one exists.
        /// </summary>
        void LateUpdate()
        {
            if (SingletonMonoBehaviour<RoomInfoManager>.HasInstance && SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom)
            {
                VideoSelector.LateUpdate();
            }
        }

        void OnApplicationQuit()
        {
            applicationQuitted_ = true;
        }
        /// <summary>
        /// Outside of quitting, destroying this scene object hides the movement controller and logs
        /// out of the service.
        /// </summary>
        void OnDestroy()
        {
            if (applicationQuitted_)
            {
                // 終了時に破棄されるケース
                return;
            }

            SingletonMonoBehaviour<MoveController>.Instance.SetActiveObject(false);

            SingletonMonoBehaviour<MMVVServiceManager>.Instance.Logout();
        }

        /// <summary>
        /// PC版のログイン
        /// </summary>
        /// <param name="container"></param>
        private void ErrorLoginPc(int errCode, ErrorContainer container)
        {
            // Two groups of error codes get their own popups here; every other code falls through
            // to ErrorHandling.
            switch (errCode)
            {
                case -32006:
                    {
                        // リンク認証メールを再送・リンク画面へ遷移
                        var popup = (Common2ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button");
                        popup.Initialize(
                             ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_mainscene_4_1"),
                             ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_mainscene_4_2"),
                             new Common2ButtonPopup.Param(ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_button_ok"), () =>
                             {
                                 // OK resends the link mail with the stored link login name and
                                 // password, then shows the validation URL from the reply or a
                                 // failure popup; both paths return to the title.
                                 MiviVikLinkHandler.AccountLinkRetry(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.linkLoginData.accountName,
                                     SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.linkLoginData.accountPassword, false,
                                     () =>
                                     {
                                         //API関連の処理
                                         AccounCreatetLinkRetryContainer.AccounCreatetLinkRetryResponse response =
                                            AccounCreatetLinkRetryContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);

                                         MiviVikLinkHandler.SuccessMailSend(ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_mainscene_5_1"), response.__dat.validateUrl, ReturnTitle);
                                     },
                                         (int errorCode, ErrorContainer errorContainer) =>
                                         {
                                             MiviVikLinkHandler.FaildEntryMailSend(errorCode, errorContainer, ReturnTitle);
                                         });
                             }),
                            new Common2ButtonPopup.Param(ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_button_cancel"), ReturnTitle)
                        );
                        // StopStart and ClearRequests run right after the popup opens, so startup
                        // stops while the popup waits for the user.
                        StopStart();
                        SingletonMonoBehaviour<WebRequestManager>.Instance.ClearRequests();
                    }
                    return;
                case -32003:
                // Both codes share one single-button popup that receives ReturnTitle as its last
                // callback.
                case -30000:
                    {
                        // アクセスキー不一致
                        var popup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok");
                        popup.Initialize(
                             ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_mainscene_8_1"),
                             ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_mainscene_8_2"), null, ReturnTitle
                        );

                        // Marks the failed login on UserInfoManager before startup is stopped.
                        SingletonMonoBehaviour<UserInfoManager>.Instance.isLoginFailed = true;
                        StopStart();
                        SingletonMonoBehaviour<WebRequestManager>.Instance.ClearRequests();

                        return;
                    }
                default:
                    break;
            }

            {
                // システム関連のエラー
                ErrorHandling(errCode, container);
            }
        }

        /// <summary>
        /// ログイン完了
        /// </summary>
        /// <param name="data">レスポンスデータ</param>
        public void CompleteLogin(LoginData data)
        {
            // Applies a login reply from any login path: default room, avatar choice, login info,
            // saved tokens and nearcast distances, then the mail link check.
            SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.SetDefaultRoomInfo(data.defaultRoom);

            // A slot number above 0 means a default-avatar slot is in use, so the original avatar
            // is cleared; 0 or below keeps the server's original avatar and drops the cached
            // default avatar data for this character.
            if (0 < data.defaultAvatarSlotNo)
            {
                // デフォルトアバター使用状態
                SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.SetOriginalAvatarInfo(null);
            }
            else
            {
                SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.SetOriginalAvatarInfo(data.originalAvatar);

                SingletonMonoBehaviour<DefaultAvatarCache>.Instance.RemoveDefaultAvatarDataCache(data.characterUuid);
            }

            // saveDataSlotNum carries the default avatar slot; DirectLinkAutoTransition later
            // writes -1 here when it forces a link avatar.
            SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.SetLoginData(new LoginInfomation
            {
                accountToken = data.accountToken,
                characterUuid = data.characterUuid,
                accessKey = data.accessKey,
                characterId = data.characterId,
                accountMail = data.accountMail,
                isMaintenanceAccount = data.isMaintenanceAccount,
                saveDataSlotNum = data.defaultAvatarSlotNo
            });

            // Token and character UUID go to the environment store; LoginApiCoroutine reads them
            // back on the login_account_token path.
            SaveDataManager.SetString_Environment("AccountToken", data.accountToken);
            SaveDataManager.SetString_Environment("CharacterUuid", data.characterUuid);
            SaveDataManager.Save_Environment();

            // Distances arrive as integers and are divided by 10: a nearDistance of 150 becomes
            // 15.0 and a farDistance of 400 becomes 40.0.
            IWClient.NearDistance = data.nearDistance / 10.0f;
            IWClient.FarDistance = data.farDistance / 10.0f;

            Debug.Log("Nearcast Range near: " + IWClient.NearDistance + " far: " + IWClient.FarDistance);

            // The mail link check may switch off auto-login; no success or failure callback is
            // passed from here.
            AccountMailLinkCheck();
        }

        /// <summary>
        /// デフォルトルーム初期化
        /// </summary>
        public void DefaultInitialize()
        {
            // Joins the default room that CompleteLogin stored through SetDefaultRoomInfo.
            RoomManager.Join(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.DefaultInfo.DefaultRoomInfo);
        }

        /// <summary>
        /// デフォルトアバター変更
        /// </summary>
        private async Task ChangeDefaultAvatarAsync(Action success = null)
        {
            // Without an original avatar, the empty code and version -1 are passed to the bridge
            // as they are.
            string binaryCode = "";
            int binaryVersion = -1;

            if (SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.DefaultInfo.OriginalAvatarInfo != null)
            {
                binaryCode = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.DefaultInfo.OriginalAvatarInfo.binaryCode;
                binaryVersion = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.DefaultInfo.OriginalAvatarInfo.binaryVersion;
            }

            // Awaits the bridge's avatar creation for the local player entity before success runs;
            // an exception here faults the task, which LoadAvatarCoroutine checks.
            await SingletonMonoBehaviour<IW_Bridge>.Instance.CreateMyOriginalAvatar(IWClient.Instance.PlayerEntityID, binaryCode, binaryVersion);

            success?.Invoke();
        }

        /// <summary>
        /// web直リンク初期化
        /// </summary>
        public void WebDirectInitialize()
        {
            // Looks up the room for the world UUID from the login link and joins it when the reply
            // arrives; no failure callback is given.
            BaseRequestData requestData = RoomInfoContainer.GetRequestData(SingletonMonoBehaviour<UserInfoManager>.Instance.LoginWorldUuid);

            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
                "room/info",
                WebRequestManager.ReceiveType.Json,
                requestData,
                () =>
                {
                    RoomManager.Join(RoomInfoContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText).__dat.room);
                }
                , null
                );

            // Cleared at once, before the reply arrives; the callback does not read it again, so
            // the UUID is used only once.
            SingletonMonoBehaviour<UserInfoManager>.Instance.LoginWorldUuid = "";
        }

        /// <summary>
        /// Builds the tutorial room and NPC avatar from Resources, makes that avatar the local
        /// model and ends loading; JoinRoomCoroutine treats this as finished immediately.
        /// </summary>
        private void TutorialInitialize()
        {
            // チュートリアルルームだったら自分の生成
            GameObject tutorialResource = Resources.Load("Prefab/Tutorial/TestRoom") as GameObject;
            TutorialRoom = Instantiate(tutorialResource);

            GameObject avatarResource = Instantiate((Resources.Load("Prefab/Tutorial/NPC_talk") as GameObject));

            if (avatarResource != null)
            {
                avatarResource.GetComponent<IwSdk.Component.Gimmick.Avatar.IW_AvatarParameter>();
            }

            // The instantiated NPC becomes both the local model and the user's avatar, with an
            // empty second argument to SetupAvatar.
            SingletonMonoBehaviour<MoveManager>.Instance.SetLocalModel(avatarResource);
            SingletonMonoBehaviour<UserInfoManager>.Instance.SetupAvatar(avatarResource, "");
            SingletonMonoBehaviour<LoadManager>.Instance.LoadEnd();
        }

        /// <summary>
        /// APIアカウント作成の待機
        /// </summary>
        /// <returns></returns>
        private IEnumerator CreateApiCoroutine()
        {
            // Creates an account from the device type, password and location. On success newUuid
            // is cleared and saved so a later launch does not create another account; errors go to
            // ErrorHandling, which does not clear isWait.
            bool isWait = true;
            BaseRequestData requestData = CreateAccountContainer.GetRequestData((int)SingletonMonoBehaviour<DeviceTypeManager>.Instance.RequestDevice, deviceInfo.GetData().password, deviceInfo.GetData().location);
            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
                "account/create",
                WebRequestManager.ReceiveType.Json,
                requestData,
                () =>
                {
                    // API結果でUUIDを変更する為、新規UUIDフラグを戻す
                    deviceInfo.GetData().newUuid = false;
                    deviceInfo.SavePrefs();

                    isWait = false;
                },
                ErrorHandling
            );

            // Polls until the success callback clears the flag.
            do
            {
                yield return null;
            } while (isWait);
        }

        /// <summary>
        /// APIログインの待機
        /// </summary>
        /// <returns></returns>
        private IEnumerator LoginApiCoroutine(Action<int> downloadSizeCallback)
        {
            // Tries login paths in a fixed order: a web token in the deep link, a stored social
            // account, a saved account token, device login, then PC login. Only the social, device
            // and PC paths set dlCode and dlSize, so only they can report a room download size.
            bool isWait = true;
            // ダウンロードサイズ
            int dlSize = 0;

            //文字列にして送る
            string dlCode = "";
            // ログインAPI
            // 外部ブラウザからのログイン
            if ( UniversalDeepLinkManager.IsExistsKey(  "token" ) )
            {
                // A token parameter in the deep link marks a start from an external browser;
                // DirectLinkAutoTransition removes it at the end of its run.
                string token = UniversalDeepLinkManager.GetParameter("token");

                BaseRequestData requestData = LoginWebTokenContainer.GetRequestData(deviceInfo.GetData().password, deviceInfo.GetData().location, token);
                SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("login_web_token", WebRequestManager.ReceiveType.Json, requestData,
                () =>
                {
                    LoginWebTokenResponse response = LoginWebTokenContainer.GetResponse();
                    LoginData loginData = new LoginData
                    {
                        characterUuid = response.__dat.characterUuid,
                        accountToken = response.__dat.accountToken,
                        characterId = response.__dat.characterId,
                        accessKey = response.__dat.accessKey,
                        accountMail = response.__dat.accountMail,
                        isMaintenanceAccount = response.__dat.isMaintenanceAccount,
                        nearDistance = response.__dat.nearDistance,
                        farDistance = response.__dat.farDistance,
                        originalAvatar = response.__dat.originalAvatar,
                        defaultAvatarSlotNo = response.__dat.defaultAvatarSlotNo,
                        defaultAvatarInfo = response.__dat.defaultAvatarInfo,
                        defaultRoom = response.__dat.defaultRoom
                    };
                    CompleteLogin(loginData);
                    isWait = false;
                }, (int errCode, ErrorContainer container) =>
                {
                    // Error -10000 opens a popup whose back-to-title button also clears pending
                    // requests; any other code goes to ErrorHandling.
                    if (errCode == -10000)
                    {
                        // Webトークン切れ
                        var popup = ErrorPopup.CreateTypeAPI("Webトークンの有効期限が切れました。", errCode);
                        popup.BackToTitleButtonSetting(
                            (UiColliderBase title) =>
                            {
                                SingletonMonoBehaviour<WebRequestManager>.Instance.ClearRequests();
                            }
                        );
                    }
                    else
                    {
                        ErrorHandling(errCode, container);
                    }
                });
            }
            else
            {
                var socialAccount = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.HasSosialAccount();

                if (socialAccount != null && socialAccount.socialId != "" && socialAccount.loginEnable)
                {
                    // loginEnable is cleared before the request, so this social login is tried
                    // only once for this account object.
                    socialAccount.loginEnable = false;
                    MiviVikLinkHandler.LoginSocial(socialAccount.socialType, socialAccount.socialId,
                        () =>
                        {
                            LoginSocialData response = LoginSocialConainer.GetResponse().__dat;
                            // A reply with isLoginPass false stops startup without a message.
                            if(response.isLoginPass)
                            {
                                LoginData loginData = new LoginData
                                {
                                    characterUuid = response.characterUuid,
                                    accountToken = response.accountToken,
                                    characterId = response.characterId,
                                    accessKey = response.accessKey,
                                    accountMail = response.accountMail,
                                    nearDistance = response.nearDistance,
                                    farDistance = response.farDistance,
                                    originalAvatar = response.originalAvatar,
                                    defaultAvatarSlotNo = response.defaultAvatarSlotNo,
                                    defaultAvatarInfo = response.defaultAvatarInfo,
                                    defaultRoom = response.defaultRoom
                                };

                                // Default room size and code are kept so the end of this coroutine
                                // can check whether that room file is stored locally.
                                dlSize = response.defaultRoom.binarySize;
                                dlCode = response.defaultRoom.binaryCode;
                                CompleteLogin(loginData);
                                isWait = false;
                            }
                            else
                            {
                                StopStart();
                                return;
                            }


                        },
                        (int errCode, ErrorContainer container) =>
                        {
                            // Error -32007 empties and saves the social ID, so the next launch
                            // skips social login; -32001 offers a link-mail retry and stops
                            // startup.
                            if(errCode == -32007)
                            {
                                socialAccount.socialId = "";
                                socialAccount.Save();
                                ErrorHandling(errCode, container);
                            }
                            else if(errCode == -32001)
                            {
                                var popup = (Common2ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button");
                                popup.Initialize(
                                     ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_mainscene_9_1"),
                                     ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_mainscene_9_2"),
                                     new Common2ButtonPopup.Param(ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_button_ok"), () =>
                                     {
                                         MiviVikLinkHandler.AccountLinkRetry(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.linkLoginData.accountName,
                                         SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.linkLoginData.accountPassword, false,
                                         () =>
                                         {
                                             //API関連の処理
                                             AccounCreatetLinkRetryContainer.AccounCreatetLinkRetryResponse response =
                                                AccounCreatetLinkRetryContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);

                                             MiviVikLinkHandler.SuccessMailSend(ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_mainscene_10_1"), response.__dat.validateUrl, ReturnTitle);
                                         },
                                             (int errorCode, ErrorContainer errorContainer) =>
                                             {
                                                 MiviVikLinkHandler.FaildEntryMailSend(errorCode, errorContainer, ReturnTitle);
                                             });
                                     }),
                                    new Common2ButtonPopup.Param(ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_button_cancel"), ReturnTitle)
                                );
                                StopStart();
                                SingletonMonoBehaviour<WebRequestManager>.Instance.ClearRequests();

                                return;
                            }
                            else
                            {
                                ErrorHandling(errCode, container);
                            }
                        });
                }
                else if ( AppConfig.AccountTokenCheck )
                {
                    // Token, character UUID and device UUID are read back from the environment
                    // store; the device UUID key includes the account registration mode, so each
                    // mode keeps its own value.
                    string savedAccountToken = SaveDataManager.GetString_Environment("AccountToken", "");
                    string savedCharacterUuid = SaveDataManager.GetString_Environment("CharacterUuid", "");
                    string savedDeviceUuid = SaveDataManager.GetString_Environment(string.Format("Delta_DeviceUUID_{0}", SingletonMonoBehaviour<DeviceTypeManager>.Instance.accountRegistrationMode), "");

                    BaseRequestData requestData =
                        LoginAccountTokenContainer.GetRequestData(Application.version,
                            (int)SingletonMonoBehaviour<DeviceTypeManager>.getInstance.RequestDevice,
                            savedDeviceUuid, savedCharacterUuid,
                            SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.DeviceInfo.GetData().location,
                            savedAccountToken);
                    // This request passes null as its failure callback.
                    SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
                        "login_account_token",
                        WebRequestManager.ReceiveType.Json,
                        requestData,
                        () =>
                        {
                            LoginAccountTokenResponse response = LoginAccountTokenContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);

                            LoginData loginData = new LoginData{
                                characterUuid = response.__dat.characterUuid,
                                accountToken = response.__dat.accountToken,
                                characterId = response.__dat.characterId,
                                accessKey = response.__dat.accessKey,
                                accountMail = response.__dat.accountMail,
                                isMaintenanceAccount = response.__dat.isMaintenanceAccount,
                                nearDistance = response.__dat.nearDistance,
                                farDistance = response.__dat.farDistance,
                                originalAvatar = response.__dat.originalAvatar,
                                defaultAvatarSlotNo = response.__dat.defaultAvatarSlotNo,
                                defaultAvatarInfo = response.__dat.defaultAvatarInfo,
                                defaultRoom = response.__dat.defaultRoom
                            };
                            CompleteLogin(loginData);
                            isWait = false;
                        }
                    , null);
                }
                else
                {
                    // Device login is used in the Default flow with auto registration or a
                    // smartphone, and in any flow for guests or auto-login; all other cases fall
                    // to PC login.
                    if (( AppConfig.flowType == AppConfig.FlowType.Default &&
                            (SingletonMonoBehaviour<DeviceTypeManager>.Instance.accountRegistrationMode == DeviceTypeManager.AccountRegistrationMode.Auto ||
                            SingletonMonoBehaviour<DeviceTypeManager>.Instance.device == DeviceTypeManager.Device.Smartphone) ) ||
                            AppConfig.IsJoinGuest || AppConfig.AutoLoginEnabled ) {
                        BaseRequestData requestData = LoginContainer.GetRequestData(deviceInfo.GetData().password, deviceInfo.GetData().location);
                        {
                            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("login", WebRequestManager.ReceiveType.Json, requestData, () =>
                            {
                                LoginResponse response = LoginContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);

                                // Any result other than OK stops startup; OK applies the login,
                                // saves the device prefs and records the room size.
                                if (response.__bas.result == "OK")
                                {
                                    CompleteLogin(response.__dat);
                                    deviceInfo.SavePrefs();

                                    dlSize = response.__dat.defaultRoom.binarySize;
                                    dlCode = response.__dat.defaultRoom.binaryCode;

                                    isWait = false;
                                }
                                else
                                {
                                    StopStart();
                                }
                            }, ErrorHandling);
                        }
                    }
                    else
                    {
                        // PC版ログインAPI
                        MiviVikLinkHandler.LoginPc(() =>
                        {
                            LoginPcData pcData = LoginPcContainer.GetResponse().__dat;

                            if (pcData.isLoginPass)
                            {
                                LoginData loginData = new LoginData
                                {
                                    characterUuid = pcData.characterUuid,
                                    accountToken = pcData.accountToken,
                                    characterId = pcData.characterId,
                                    accessKey = pcData.accessKey,
                                    accountMail = pcData.accountMail,
                                    isMaintenanceAccount = pcData.isMaintenanceAccount,
                                    nearDistance = pcData.nearDistance,
                                    farDistance = pcData.farDistance,
                                    originalAvatar = pcData.originalAvatar,
                                    defaultAvatarSlotNo = pcData.defaultAvatarSlotNo,
                                    defaultAvatarInfo = pcData.defaultAvatarInfo,
                                    defaultRoom = pcData.defaultRoom
                                };
                                // The room size is recorded only in the Default flow, so the
                                // Ticket flow reports no room download from this path.
                                if (AppConfig.flowType == AppConfig.FlowType.Default)
                                {
                                    dlSize = pcData.defaultRoom.binarySize;
                                    dlCode = pcData.defaultRoom.binaryCode;
                                }

                                CompleteLogin(loginData);
                                isWait = false;
                            }
                            else
                            {
                                // A login that does not pass shows a mail-sent popup with the
                                // validation URL and stops startup.
                                MiviVikLinkHandler.SuccessMailSend(ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_mainscene_11_1"), pcData.validateUrl, ReturnTitle);
                                StopStart();
                            }
                        }, ErrorLoginPc);
                    }
                }
            }

            // Waits for a login success callback; the error paths that stop startup never clear
            // the flag.
            do
            {
                yield return null;
            } while (isWait);
            //eventTicketInfoの格納
            if (UniversalDeepLinkManager.IsLaunchWithEventCode)
            {
                // With an event code, the guest ticket is requested. isWait is set but not polled
                // again, so login goes on and eventTicketInfo is filled whenever the reply
                // arrives; errors are only logged.
                isWait = true;
                var request = TicketGuestContainer.GetRequestData();
                request.AddField("event_code", AppConfig.EventCode);
                SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
                    "/ticket/guest",
                    WebRequestManager.ReceiveType.Json,
                    request,
                    () =>
                    {
                        var response = TicketGuestContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                        SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo = response.__dat.eventTicketInfo;
                        isWait = false;
                    }
                    ,
                    (int i, ErrorContainer e) =>
                    {
                        Debug.LogError(e.errMsg);
                        isWait = false;
                    });
            }
            // The bridge is initialized after login so its loader can look up the default room
            // file below.
            SingletonMonoBehaviour<IW_Bridge>.Instance.Initialize();

            // dlCode stays empty on paths that did not record it, which skips the lookup.
            if ("" != dlCode)
            {
                //fileNameに何も入ってなかったら（つまりローカルに保存したデータがなければダウンロードが必要）
                IwSdk.Common.FileValue fileinfo = SingletonMonoBehaviour<IW_Bridge>.Instance.GetLoader().GetModelIDManager().GetFileName(dlCode);
                // An empty file name means no local copy of the room, so its size goes to the
                // callback; a stored copy adds nothing.
                if ("" == fileinfo.fileName_)
                {
                    downloadSizeCallback?.Invoke(dlSize);
                }
            }
        }

        /// <summary>
        /// マイプロフィールAPIの待機
        /// </summary>
        /// <returns></returns>
        private IEnumerator MyProfileApiCoroutine()
        {
            // Profile data is set only for result OK, but the wait ends either way, so startup
            // continues with whatever profile was there before.
            bool isWait = true;
            BaseRequestData requestData = MyProfileContainer.GetRequestData();
            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
                "my/profile",
                WebRequestManager.ReceiveType.Json,
                requestData,
                () =>
                {
                    MyProfileResponse response = MyProfileContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);

                    if (response.__bas.result == "OK")
                    {
                        // マイプロフィールデータ
                        SingletonMonoBehaviour<UserInfoManager>.Instance.SetMyProfileData(response.__dat);
                    }

                    isWait = false;
                },
                ErrorHandling
            );
            // After the reply, the block user list is requested; this coroutine does not wait for
            // it.
            do
            {
                yield return null;
            } while (isWait);

            // ブロックリストの取得
            SingletonMonoBehaviour<UserInfoManager>.Instance.GetBlockUserListData();
        }

        /// <summary>
        /// カスタムメニューオプションデータの吸上げ
        /// </summary>
        /// <returns></returns>
        private IEnumerator MenuOptionLoadCoroutine()
        {
            // Yields one frame before restoring the environment settings.
            yield return null;

            AppConfig.Instance.RestoreEnvSetting();

            // Automatic frame rate switching is stopped, then the frame rate is set with a flag
            // that is true while not in a room.
            SingletonMonoBehaviour<TargetFrameRateAutoSwitcher>.Instance.Stop();
            AppConfig.Instance.UpdateFrameRate(!SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom);

        }
        /// <summary>
        /// ダウンロードチェックAPIの待機
        /// </summary>
        /// <returns></returns>
        private IEnumerator CheckDownloadCoroutine(Action<string> versionJsonCallback, Action<int> downloadSizeCallback)
        {
            // Locals filled by the request callback; the callbacks to Start run only after both
            // DownloadCheck calls pass.
            string versionJson = "";
            int dlSize = 0;

            bool isWait = true;

            List<CheckDownloadContainer.AssetBundleVersionInfo> assetBundleVersionList = new List<CheckDownloadContainer.AssetBundleVersionInfo>();
            List<MasterVersionRecord> masterVersionList = new List<MasterVersionRecord>();

            // The request carries the current language and the asset bundle version type as a
            // string.
            BaseRequestData requestData = CheckDownloadContainer.GetRequestData(ApplicationLanguage.Instance.Language, SingletonMonoBehaviour<AssetBundleManager>.Instance.VersionType.ToString());
            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
                "check_download",
                WebRequestManager.ReceiveType.Json,
                requestData,
                () =>
                {
                    // The whole JSON text is kept as versionJson before it is parsed.
                    versionJson = SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText;
                    CheckDownloadContainer.AccountLinkResponse response = CheckDownloadContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                    foreach (var item in response.__dat.masterVersionList)
                    {
                        MasterVersionRecord masterVersionInfo = new MasterVersionRecord();
                        masterVersionInfo.name = item.name;
                        masterVersionInfo.size = item.size;
                        // The server's modified field becomes the master record's version.
                        masterVersionInfo.version = item.modified;

                        masterVersionList.Add(masterVersionInfo);
                    }

                    foreach (var item in response.__dat.assetBundleVersionList)
                    {
                        CheckDownloadContainer.AssetBundleVersionInfo versionInfo = new CheckDownloadContainer.AssetBundleVersionInfo();
                        versionInfo.name = item.name;
                        versionInfo.version = item.version;
                        versionInfo.size = item.size;
                        assetBundleVersionList.Add(versionInfo);
                    }

                    isWait = false;
                },
                ErrorHandling
            );

            // Errors go to ErrorHandling and never clear isWait.
            do
            {
                yield return null;
            } while (isWait);

            //マスターデータの必要量を確認
            yield return StartCoroutine(SingletonMonoBehaviour<MasterDataManager>.Instance.DownloadCheck(masterVersionList.ToArray()));

            //アセットバンドルの必要データ量を確認
            if (!SingletonMonoBehaviour<AssetBundleManager>.Instance.DownloadCheck(assetBundleVersionList.ToArray()))
            {
                // A false result from the bundle check stops startup before either callback runs.
                StopStart();
                yield break;
            }

            //**ダウンロード確認**//
            dlSize += SingletonMonoBehaviour<MasterDataManager>.Instance.GetNeedUpdateVersionsSize();
            // The total is masters plus bundles needing update, for example 2,000,000 + 8,000,000
            // = 10,000,000 bytes reported to Start.
            dlSize += SingletonMonoBehaviour<AssetBundleManager>.Instance.GetNeedUpdateVersionsSize();

            versionJsonCallback?.Invoke(versionJson);
            downloadSizeCallback?.Invoke(dlSize);
        }

        /// <summary>
        /// アセットバンドルのイニシャライズ待機
        /// </summary>
        /// <returns></returns>
        private IEnumerator AssetBundleCoroutine(Action success = null)
        {
            bool isWait = true;

            bool assetInitialized = false;

            // Initialize reports its result through the callback; a false or missing report leaves
            // assetInitialized false.
            yield return StartCoroutine(SingletonMonoBehaviour<AssetBundleManager>.Instance.Initialize(succeed =>
            {
                if (succeed)
                    assetInitialized = true;
            }));

            if (!assetInitialized)
            {
                ErrorPopup popup = ErrorPopup.CreateTypeLocaliz("text_system_error_mainscene_1");
                popup.BackToTitleButtonSetting();

                Debug.Log("asset bundle initialize failed");
                StopStart();

                yield break;
            }
            AssetBundleManager abm = SingletonMonoBehaviour<AssetBundleManager>.Instance;
            {
                // loadFromStreamingAssets is forced true only while the shader package loads, and
                // its previous value is restored after the wait.
                bool tmp = abm.loadFromStreamingAssets;
                abm.loadFromStreamingAssets = true;

                // Every Shader in the package is added to ShaderCache and the cache is warmed up
                // before the wait ends; other asset types are ignored.
                abm.StartLoadAssetBundlePackage("avatar_shaders/packages", (Dictionary<string, object> assets) =>
                {
                    foreach (var item in assets)
                    {
                        if (item.Value is Shader shader)
                            ShaderCache.AddShader(shader);
                    }
                    ShaderCache.WarmupShader();
                    isWait = false;
                });
                do
                {
                    yield return null;
                } while (isWait);

                abm.loadFromStreamingAssets = tmp;
            }
            success?.Invoke();

            // The waiting FPS for other avatars is a quarter of the benchmark average, so 60 FPS
            // gives 15.
            SingletonMonoBehaviour<OtherAvatarManager>.Instance.instantiateKeepWaitingFPS = SingletonMonoBehaviour<BenchmarkAvatarLimit>.Instance.averageFPS / 4.0f;

        }
        /// <summary>
        /// アセットバンドルの個別ダウンロード待機
        /// </summary>
        /// <returns></returns>
        private IEnumerator AssetBundleDownloadCoroutine(Action onesSuccess = null)
        {
            bool isWait = true;

            // The first callback clears the wait once all bundles finish; onesSuccess is passed on
            // for each bundle, which the progress branch of Start uses.
            SingletonMonoBehaviour<AssetBundleManager>.Instance.StartLoadAssetBundles(
                () => { isWait = false; }, onesSuccess  // 全部終わったら
            );

            do
            {
                yield return null;
            } while (isWait);
        }

        private IEnumerator MasterDataDownloadCoroutine(Action success = null)
        {
            // Init with the current language runs before the download; IsFailed afterwards stops
            // startup with an error popup, and success is not called.
            SingletonMonoBehaviour<MasterDataManager>.Instance.Init(ApplicationLanguage.Instance.Language);
            yield return StartCoroutine(SingletonMonoBehaviour<MasterDataManager>.Instance.DownloadMasters());

            if (SingletonMonoBehaviour<MasterDataManager>.Instance.IsFailed)
            {
                ErrorPopup.CreateTypeLocaliz("データ読み込みに失敗しました");
                StopStart();
                yield break;
            }

            success?.Invoke();
        }

        private IEnumerator MasterDataLoadLocalCoroutine(Action success = null)
        {
            // Same pattern as the download, but the masters are read from local storage.
            SingletonMonoBehaviour<MasterDataManager>.Instance.Init(ApplicationLanguage.Instance.Language);
            yield return StartCoroutine(SingletonMonoBehaviour<MasterDataManager>.Instance.LoadFromLocal());

            if (SingletonMonoBehaviour<MasterDataManager>.Instance.IsFailed)
            {
                ErrorPopup.CreateTypeLocaliz("データ読み込みに失敗しました");
                StopStart();
                yield break;
            }

            success?.Invoke();
        }

        /// <summary>
        /// ワールド入室フェーズの待機
        /// </summary>
        /// <returns></returns>
        private IEnumerator JoinRoomCoroutine()
        {
            // Three cases: with no login world and the tutorial enabled, the tutorial is built at
            // once; with no login world, the default room is joined; with a login world from a
            // deep link, it is looked up and joined with the link's event ID.
            bool isWait = true;

            if(string.IsNullOrEmpty(SingletonMonoBehaviour<UserInfoManager>.Instance.LoginWorldUuid))
            {

                // チュートリアルルームだったら
                if ( SingletonMonoBehaviour<DeviceTypeManager>.Instance.tutorialWorld )
                {
                    // Tutorial setup is synchronous, so the wait is cleared right away.
                    TutorialInitialize();
                    isWait = false;

                }
                else
                {
                    // The wait ends in the join callback.
                    RoomManager.Join(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.DefaultInfo.DefaultRoomInfo, null, (GameObject[] objects) => { isWait = false; }, null, null, false);
                }

            }else{
                //ログイン画面へ行かず、ディープリンクで直接入室する場合

                BaseRequestData requestData = RoomInfoContainer.GetRequestData(SingletonMonoBehaviour<UserInfoManager>.Instance.LoginWorldUuid);
                SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
                    "room/info",
                    WebRequestManager.ReceiveType.Json,
                    requestData,
                    () =>
                    {
                        // The event ID comes from the deep link's allowed event data and is passed
                        // to the join as a string.
                        var gridData = UniversalDeepLinkManager.Instance.GetDirectLinkAllowEventData;
                        RoomManager.Join(RoomInfoContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText).__dat.room, gridData.eventId.ToString(), (GameObject[] objects) => { isWait = false; }, null, null, false);
                    }
                    , ErrorHandling
                    );
                // Cleared before the reply arrives, so the link's world is joined only once.
                SingletonMonoBehaviour<UserInfoManager>.Instance.LoginWorldUuid = "";
            }


            do
            {
                yield return null;
            } while (isWait);
        }

        /// <summary>
        /// ユーザーアバター読み込みの待機
        /// </summary>
        /// <returns></returns>
        public IEnumerator LoadAvatarCoroutine()
        {
            bool isWaitAvatarUpdate = true;

            // Not awaited; completion is seen through the flag, which the success callback of
            // ChangeDefaultAvatarAsync clears, or through the task ending with a fault.
            Task avatarTask = ChangeDefaultAvatarAsync(() =>
            {
                isWaitAvatarUpdate = false;
            });

            // The loop ends when the success callback runs or the task has completed, a faulted
            // task included.
            do
            {
                yield return null;
            } while (isWaitAvatarUpdate && !avatarTask.IsCompleted);

            // A faulted task is only logged; the coroutine still ends normally.
            if (avatarTask.IsFaulted)
            {
                Debug.LogException(avatarTask.Exception);
            }
        }

        /// <summary>
        /// 外部ブラウザからゲームを起動して入る場合の自動認証・起動後に入り直す場合
        /// </summary>
        /// <returns></returns>
        private IEnumerator DirectLinkAutoTransition()
        {
            // Ticket-flow handoff: with an event code it routes to the linked ticket, area or room
            // and ends loading; without one it runs the first-start avatar check. Both branches
            // then remove the ec and token deep link parameters.
            ActionLogger.Message("DirectLinkAutoTransition() : 1");
            // 外部ブラウザ起動

            if ( Delta.Ui.Common.UniversalDeepLinkManager.IsLaunchWithEventCode )
            {
                ActionLogger.Message("DirectLinkAutoTransition() : 1-1-1");
                var eventData =  SingletonMonoBehaviour<UniversalDeepLinkManager>.Instance.GetDirectLinkAllowEventData;
                var menuTicketInstance = MainMenu.Instance.GameMenu.menuTicketIns;

                /// アバターが追加で指定されていた場合は先に上書きを行う アバターは最後に読み込まれる初期化情報の一種となっている
                if (!string.IsNullOrEmpty(eventData.avatarBinaryCode))
                {
                    AvatarInfo archiveAvatar = new AvatarInfo();
                    archiveAvatar.binaryCode = AppConfig.AvatarBinaryCode;
                    SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.DefaultInfo.OriginalAvatarInfo = archiveAvatar;
                    // Slot -1 marks the user as on an original avatar rather than a default slot,
                    // matching the above-zero test in CompleteLogin.
                    SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.saveDataSlotNum = -1;

                    yield return StartCoroutine(LoadAvatarCoroutine());

                    //このアバター チャレンジモード中でも変更したいので支度中対応除外
                    bool isWaitAvatarUpdate = true;

                    // The code is sent with version -1 and an empty string; failures use the
                    // default handler, which does not clear the wait.
                    DefaultAvatarContainer.LastAvatarUpdate.Request(archiveAvatar.binaryCode, -1, "", () => { isWaitAvatarUpdate = false; }, WebRequestManager.DefaultFailureHandling);

                    while (isWaitAvatarUpdate)
                    {
                        yield return null;
                    }
                }
                ActionLogger.Message("DirectLinkAutoTransition() : 1-1-2");


                // The ticket list must finish initializing before a ticket node can be looked up
                // in it.
                while ( !menuTicketInstance.isEndInitTicketList_ )
                {
                    yield return null;
                }

                // Branch table: both halves of the first test need an empty LoginWorldUuid and
                // together reduce to just that, whatever the avatar code. A world UUID without an
                // avatar code goes through area selection; a world UUID with one joins the room
                // directly.
                ActionLogger.Message("DirectLinkAutoTransition() : 1-1-3");
                /// リンク情報に応じて読み込みを行わせた場所に飛ばす 基本は抽選 アバター変更のみで他が空欄なら その場に飛ばす
                /// ログイン情報が無くて アバターリンクが空 または ログイン情報が空で アバターリンクが入っている 場合はチケット抽選を通過する
                if ( ( string.IsNullOrEmpty( SingletonMonoBehaviour<UserInfoManager>.Instance.LoginWorldUuid ) && string.IsNullOrEmpty( eventData.avatarBinaryCode ) ) ||
                     ( string.IsNullOrEmpty( SingletonMonoBehaviour<UserInfoManager>.Instance.LoginWorldUuid ) && !string.IsNullOrEmpty( eventData.avatarBinaryCode ) ) )
                {
                    ActionLogger.Message("DirectLinkAutoTransition() : 1-1-3-1");
                    // Selects the event's ticket node and leaves the area choice to the ticket
                    // menu.
                    var ticketGridData = menuTicketInstance.ticketContentInfo.gridScroll.GetTargetNodeTicketGridScrollData(eventData.eventId);
                    menuTicketInstance.OnClickNodeTicket((int)ticketGridData.id, ticketGridData);
                }
                else if ( string.IsNullOrEmpty( eventData.avatarBinaryCode ) )
                {
                    ActionLogger.Message("DirectLinkAutoTransition() : 1-1-3-2");
                    var ticketGridData = menuTicketInstance.ticketContentInfo.gridScroll.GetTargetNodeTicketGridScrollData(eventData.eventId);
                    menuTicketInstance.OnClickNodeTicket((int)ticketGridData.id, ticketGridData);
                    // The area list must be ready before the room UUID can be found in it.
                    while ( !menuTicketInstance.isEndInitAreaList_ )
                    {
                        yield return null;
                    }

                    var tagetData = menuTicketInstance.areaContentInfo.gridScroll.GetTargetNodeAreaGridScrollData(eventData.roomUuid);

                    /// 専用のフォルダーがある場合はそちらを開く
                    if (tagetData.folderDatas != null && tagetData.folderDatas.Count != 0)
                    {
                        // An area with folder data is opened through its folder, and the area is
                        // then picked from the folder's entries by room UUID.
                        menuTicketInstance.OnClickNodeFolder((int)tagetData.id, tagetData);

                        NodeAreaGridScrollData folderdata2 = menuTicketInstance.areaContentInfo.gridScroll.GetTargetFolderNodeAreaGridScrollData(eventData.roomUuid);

                        menuTicketInstance.OnClickNodeArea((int)tagetData.id, folderdata2);
                    }
                    else
                    {
                        menuTicketInstance.OnClickNodeArea((int)tagetData.id, tagetData);
                    }

                    if ( tagetData.eventAreaInfo.isParallel)
                    {
                        // 移動するパラレルコードを作成
                        ParallelAreaGridScrollData parallel = new ParallelAreaGridScrollData();
                        parallel.eventAreaInfo = tagetData.eventAreaInfo;
                        // The parallel ID comes from the parallel deep link parameter, or 0 when
                        // it is absent.
                        parallel.id = UniversalDeepLinkManager.IsExistsKey("parallel") ? uint.Parse(UniversalDeepLinkManager.GetParameter("parallel")) : 0;
                        parallel.ticketUrl = ticketGridData.eventTicketInfo.ticketURL;
                        menuTicketInstance.OnClickParallelArea((int)parallel.id, parallel);
                        while (!menuTicketInstance.isEndInitParallelList_)
                        {
                            yield return null;
                        }
                        // The world is entered only after the parallel list has loaded.
                        menuTicketInstance.areaDetailIns.GoWorld();
                    }
                    else
                    {
                        menuTicketInstance.areaDetailIns.GoWorld();
                    }

                }
                else
                {
                    /// チケットを求めずに入場するパターン
                    ActionLogger.Message("DirectLinkAutoTransition() : 1-1-3-3");
                    // The room is looked up directly by the login world UUID, without ticket
                    // selection.
                    bool isWait = true;
                    BaseRequestData requestData = RoomInfoContainer.GetRequestData(SingletonMonoBehaviour<UserInfoManager>.Instance.LoginWorldUuid);

                    SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
                        "room/info",
                        WebRequestManager.ReceiveType.Json,
                        requestData,
                        () =>
                        {
                            RoomInfoResponse roomInfoResponse = RoomInfoContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                            RoomInfo roomInfo = roomInfoResponse.__dat.room;
                            String eventId = roomInfoResponse.__dat.room.eventId.ToString();
                            // The first event area whose room UUID matches becomes the current
                            // area; with no match, _nowEventAreaInfo keeps its earlier value.
                            foreach (var item in SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo.eventAreaInfos)
                            {
                                if (item.roomUuid == roomInfoResponse.__dat.room.roomUuid)
                                {
                                    RoomInfoManager.Instance._nowEventAreaInfo = item;
                                    break;
                                }
                            }

                            // AR mode is chosen without asking, for the current area, before
                            // joining.
                            SelectAreaMode(false, RoomInfoManager.Instance._nowEventAreaInfo, null);

                            if (roomInfo.needPassword)
                            {
                                // For a password room the wait ends at once; the join happens
                                // later from the popup's OK button, and Cancel does nothing
                                // further.
                                isWait = false;

                                var ticketGridData = menuTicketInstance.ticketContentInfo.gridScroll.
                                    GetTargetNodeTicketGridScrollData(eventData.eventId);
                                menuTicketInstance.OnClickNodeTicket((int)ticketGridData.id, ticketGridData);

                                PopupCommonInput popupPassword = (PopupCommonInput)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/Common_input", true);
                                popupPassword.Initialize(
                                    ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_areadetail_1_1"),
                                    ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_areadetail_1_2"),
                                    new PopupCommonInput.Param(
                                        ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_button_ok"),
                                        () =>
                                        {
                                            ParallelAreaCheck();
                                            // ParallelAreaCheck sets the parallel move fields
                                            // before the join with the typed password.
                                            RoomManager.Join(roomInfo, eventId, (GameObject[] obj) => { isWait = false; }, popupPassword.GetInputString());
                                        }
                                    ),
                                    new PopupCommonInput.Param(
                                        ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_button_cancel")
                                    )
                                );

                            }
                            else
                            {
                                ParallelAreaCheck();
                                RoomManager.Join(roomInfo, eventId, (GameObject[] obj) => { isWait = false; }, null, null, false);

                            }


                        }
                          , ErrorHandling
                    );


                    while (isWait)
                    {
                        yield return null;
                    }
                }

                ActionLogger.Message("DirectLinkAutoTransition() : 1-1-4");
                // Loading ends after whichever route ran; for a password room the join may still
                // be pending.
                SingletonMonoBehaviour<LoadManager>.Instance.SetLoadStateEnd();
                SingletonMonoBehaviour<LoadManager>.Instance.LoadEnd();
            }
            else/// チケット経路以外
            { 
                ActionLogger.Message("DirectLinkAutoTransition() : 1-2-1");
                // Without an event code only the first-start avatar check runs, and its callback
                // ends loading.
                bool isEndCheckFirstStartupOfDefaultAvatar = false;
                yield return CheckFirstStartupOfDefaultAvatar(() =>
                {
                    SingletonMonoBehaviour<LoadManager>.Instance.SetLoadStateEnd();
                    SingletonMonoBehaviour<LoadManager>.Instance.LoadEnd();
                    isEndCheckFirstStartupOfDefaultAvatar = true;
                });
                while (!isEndCheckFirstStartupOfDefaultAvatar)
                    yield return null;
            }

            ActionLogger.Message("DirectLinkAutoTransition() : 2");
            // Runs after both branches, once routing or the avatar check has finished.
            UniversalDeepLinkManager.RemoveParameter("ec");
            UniversalDeepLinkManager.RemoveParameter("token");
            ActionLogger.Message("DirectLinkAutoTransition() : 3");
        }
        /// <summary>
        /// 再度ゲームを起動したときに完了アバターのエリアに飛ばす
        /// </summary>
        /// <returns></returns>
        public IEnumerator ReDirectLinkAutoTransition()
        {
            // Re-entry version of the link routing for a running game: it fetches the guest ticket
            // and waits for it, tears the world down with BackToTicketMenu, reloads the avatar,
            // then follows the same three-way branch as DirectLinkAutoTransition while opening the
            // ticket menu itself.
            if ( Delta.Ui.Common.UniversalDeepLinkManager.IsLaunchWithEventCode)
            {
                bool isWaitAddTicket = true;
                var request = TicketGuestContainer.GetRequestData();
                request.AddField("event_code", AppConfig.EventCode);
                SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
                    "/ticket/guest",
                    WebRequestManager.ReceiveType.Json,
                    request,
                    () =>
                    {
                        var response = TicketGuestContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                        SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo = response.__dat.eventTicketInfo;
                        isWaitAddTicket = false;
                    },
                    (int i, ErrorContainer e) =>
                    {
                        Debug.LogError(e.errMsg);
                        isWaitAddTicket = false;
                    });

                // Unlike the login path, this waits for the ticket reply; an error is logged and
                // routing continues with the previous eventTicketInfo.
                while (isWaitAddTicket)
                {
                    yield return null;
                }

                // One frame passes after the teardown before the avatar and menus are used.
                BackToTicketMenu();
                yield return null;

                /// アバターが追加で指定されていた場合は先に上書きを行う アバターは最後に読み込まれる初期化情報の一種となっている
                var eventData = SingletonMonoBehaviour<UniversalDeepLinkManager>.Instance.GetDirectLinkAllowEventData;

                if (!string.IsNullOrEmpty(eventData.avatarBinaryCode))
                {
                    AvatarInfo archiveAvatar = new AvatarInfo();
                    archiveAvatar.binaryCode = AppConfig.AvatarBinaryCode;
                    SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.DefaultInfo.OriginalAvatarInfo = archiveAvatar;
                }

                // The avatar is reloaded whether or not the link named one.
                yield return StartCoroutine(LoadAvatarCoroutine());

                /// リンク情報に応じて読み込みを行わせた場所に飛ばす 基本は抽選 アバター変更のみで他が空欄なら その場に飛ばす
                /// ログイン情報が無くて アバターリンクが空 または ログイン情報が空で アバターリンクが入っている 場合はチケットメニューに到達する
                if ( ( string.IsNullOrEmpty( SingletonMonoBehaviour<UserInfoManager>.Instance.LoginWorldUuid ) && string.IsNullOrEmpty( eventData.avatarBinaryCode ) ) ||
                     ( string.IsNullOrEmpty( SingletonMonoBehaviour<UserInfoManager>.Instance.LoginWorldUuid ) && !string.IsNullOrEmpty( eventData.avatarBinaryCode ) ) )
                {
                    // Reached when LoginWorldUuid is empty: opens the ticket menu, waits for its
                    // list and selects the event's ticket.
                    MainMenu.Instance.GameMenu.OpenMenu( UiColliderMenu.MenuObjectType.Ticket, true );
                    var menuTicketInstance = MainMenu.Instance.GameMenu.menuTicketIns;
                    while ( !menuTicketInstance.isEndInitTicketList_ )
                    {
                        yield return null;
                    }
                    
                    var ticketGridData = menuTicketInstance.ticketContentInfo.gridScroll.GetTargetNodeTicketGridScrollData(eventData.eventId);
                    menuTicketInstance.OnClickNodeTicket((int)ticketGridData.id, ticketGridData);

                }
                else
                {
                    // A world UUID without an avatar code selects ticket, area and parallel area
                    // before entering; with an avatar code the room is joined directly below.
                    if ( string.IsNullOrEmpty( eventData.avatarBinaryCode ) )
                    {
                        MainMenu.Instance.GameMenu.OpenMenu( UiColliderMenu.MenuObjectType.Ticket, true );
                        var menuTicketInstance = MainMenu.Instance.GameMenu.menuTicketIns;

                        while ( !menuTicketInstance.isEndInitTicketList_ )
                        {
                            yield return null;
                        }
                        var ticketGridData = menuTicketInstance.ticketContentInfo.gridScroll.GetTargetNodeTicketGridScrollData(eventData.eventId);
                        menuTicketInstance.OnClickNodeTicket((int)ticketGridData.id, ticketGridData);

                        while ( !menuTicketInstance.isEndInitAreaList_ )
                        {
                            yield return null;
                        }

                        var tagetData = menuTicketInstance.areaContentInfo.gridScroll.GetTargetNodeAreaGridScrollData(eventData.roomUuid);

                        /// 専用のフォルダーがある場合はそちらを開く
                        if (tagetData.folderDatas != null && tagetData.folderDatas.Count != 0)
                        {
                            menuTicketInstance.OnClickNodeFolder((int)tagetData.id, tagetData);
                            NodeAreaGridScrollData folderdata2 = menuTicketInstance.areaContentInfo.gridScroll.GetTargetFolderNodeAreaGridScrollData(eventData.roomUuid);
                            menuTicketInstance.OnClickNodeArea((int)tagetData.id, folderdata2);
                        }
                        else
                        {
                            menuTicketInstance.OnClickNodeArea((int)tagetData.id, tagetData);
                        }

                        if (tagetData.eventAreaInfo.isParallel)
                        {
                            // 移動するパラレルコードを作成
                            ParallelAreaGridScrollData parallel = new ParallelAreaGridScrollData();
                            parallel.eventAreaInfo = tagetData.eventAreaInfo;
                            // The parallel ID is always 0 on this path, unlike
                            // DirectLinkAutoTransition, which reads the parallel parameter.
                            parallel.id = 0;
                            parallel.ticketUrl = ticketGridData.eventTicketInfo.ticketURL;
                            menuTicketInstance.OnClickParallelArea((int)parallel.id, parallel);
                            while (!menuTicketInstance.isEndInitParallelList_)
                            {
                                yield return null;
                            }
                            menuTicketInstance.areaDetailIns.GoWorld();
                        }
                        else
                        {
                            menuTicketInstance.areaDetailIns.GoWorld();
                        }
                    }
                    else
                    {
                        // Opens the ticket menu and waits a frame before reading menuTicketIns.
                        MainMenu.Instance.GameMenu.OpenMenu(UiColliderMenu.MenuObjectType.Ticket, true);
                        yield return null;

                        var menuTicketInstance = MainMenu.Instance.GameMenu.menuTicketIns;
                        bool isWait = true;
                        BaseRequestData requestData = RoomInfoContainer.GetRequestData(SingletonMonoBehaviour<UserInfoManager>.Instance.LoginWorldUuid);

                        SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
                            "room/info",
                            WebRequestManager.ReceiveType.Json,
                            requestData,
                            () =>
                            {
                                RoomInfoResponse roomInfoResponse = RoomInfoContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                                RoomInfo roomInfo = roomInfoResponse.__dat.room;
                                String eventId = roomInfoResponse.__dat.room.eventId.ToString();
                                foreach (var item in SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo.eventAreaInfos)
                                {
                                    if (item.roomUuid == roomInfoResponse.__dat.room.roomUuid)
                                    {
                                        RoomInfoManager.Instance._nowEventAreaInfo = item;
                                        break;
                                    }
                                }

                                // Password rooms end the wait and join from the popup; other rooms
                                // join directly after ParallelAreaCheck.
                                if (roomInfo.needPassword)
                                {
                                    isWait = false;

                                    var ticketGridData = menuTicketInstance.ticketContentInfo.gridScroll.
                                        GetTargetNodeTicketGridScrollData(eventData.eventId);
                                    menuTicketInstance.OnClickNodeTicket((int)ticketGridData.id, ticketGridData);

                                    PopupCommonInput popupPassword = (PopupCommonInput)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/Common_input", true);
                                    popupPassword.Initialize(
                                        ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_areadetail_1_1"),
                                        ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_areadetail_1_2"),
                                        new PopupCommonInput.Param(
                                            ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_button_ok"),
                                            () =>
                                            {
                                                ParallelAreaCheck();
                                                RoomManager.Join(roomInfo, eventId, (GameObject[] obj) => { isWait = false; }, popupPassword.GetInputString());
                                            }
                                        ),
                                        new PopupCommonInput.Param(
                                            ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_button_cancel")
                                        )
                                    );
                                }
                                else
                                {
                                    ParallelAreaCheck();
                                    RoomManager.Join(roomInfo, eventId, (GameObject[] obj) => { isWait = false; });
                                }
                            }
                            , ErrorHandling
                        );

                        while (isWait)
                        {
                            yield return null;
                        }
                    }
                }

                // The parameters are removed only inside the event-code branch.
                UniversalDeepLinkManager.RemoveParameter("ec");
                UniversalDeepLinkManager.RemoveParameter("token");
            }
        }

        /// <summary>
        /// チケットコードからの自動遷移
        /// </summary>
        /// <returns></returns>
        public IEnumerator TicketCodeAutoTransition( LinkTicketCodeContainer.LinkTicketCodeResponse response )
        {
            // Routes from a ticket code reply: the avatar code, room UUID and event info come from
            // the reply instead of the deep link, and the same three-way branch follows.
            LinkTicketCodeContainer.EventTicketInfoData data = response.__dat;

            BackToTicketMenu();
            yield return null;

            /// アバターが追加で指定されていた場合は先に上書きを行う アバターは最後に読み込まれる初期化情報の一種となっている
            if ( !string.IsNullOrEmpty( data.loginAvatarBinaryCode ) )
            {
                AvatarInfo archiveAvatar = new AvatarInfo();
                archiveAvatar.binaryCode = data.loginAvatarBinaryCode;
                SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.DefaultInfo.OriginalAvatarInfo = archiveAvatar;
            }
            // The avatar is reloaded in every case, with the reply's avatar code when one is
            // present.
            yield return StartCoroutine(LoadAvatarCoroutine());

            /// リンク情報に応じて読み込みを行わせた場所に飛ばす 基本は抽選 アバター変更のみで他が空欄なら その場に飛ばす
            /// ログイン情報が無くて アバターリンクが空 または ログイン情報が空で アバターリンクが入っている 場合はチケットメニューに到達する
            if ( ( string.IsNullOrEmpty( data.loginRoomUuid ) && string.IsNullOrEmpty( data.loginAvatarBinaryCode ) ) ||
                 ( string.IsNullOrEmpty( data.loginRoomUuid ) && !string.IsNullOrEmpty( data.loginAvatarBinaryCode ) ) )
            {
                // Reached when the reply has no login room UUID.
                MainMenu.Instance.GameMenu.OpenMenu(UiColliderMenu.MenuObjectType.Ticket, true);
                var menuTicketInstance = MainMenu.Instance.GameMenu.menuTicketIns;

                while(!menuTicketInstance.isEndInitTicketList_ )
                {
                    yield return null;
                }
                var folderdata = menuTicketInstance.ticketContentInfo.gridScroll.GetTargetNodeTicketGridScrollData(data.eventTicketInfo.eventId);
                menuTicketInstance.OnClickNodeTicket((int)folderdata.id, folderdata);
            }
            else
            {
                if ( string.IsNullOrEmpty( data.loginAvatarBinaryCode ) )
                {
                    MainMenu.Instance.GameMenu.OpenMenu(UiColliderMenu.MenuObjectType.Ticket, true);
                    var menuTicketInstance = MainMenu.Instance.GameMenu.menuTicketIns;

                    while(!menuTicketInstance.isEndInitTicketList_ )
                    {
                        yield return null;
                    }

                    var folderTicketdata = menuTicketInstance.ticketContentInfo.gridScroll.GetTargetNodeTicketGridScrollData(data.eventTicketInfo.eventId);
                    menuTicketInstance.OnClickNodeTicket((int)folderTicketdata.id, folderTicketdata);

                    while (!menuTicketInstance.isEndInitAreaList_)
                    {
                        yield return null;
                    }

                    // No folder lookup here; the area is picked directly by room UUID.
                    var tagetData = menuTicketInstance.areaContentInfo.gridScroll.GetTargetNodeAreaGridScrollData(data.loginRoomUuid);

                    /// 完了アバター のメニューなので専用のフォルダーが無い場合の専用フォルダー選択は不要 直接エリアを選択とする
                    menuTicketInstance.OnClickNodeArea((int)tagetData.id, tagetData);

                    if (tagetData.eventAreaInfo.isParallel)
                    {
                        // 移動するパラレルコードを作成
                        ParallelAreaGridScrollData parallel = new ParallelAreaGridScrollData();
                        parallel.eventAreaInfo = tagetData.eventAreaInfo;
                        parallel.id = 0;
                        parallel.ticketUrl = folderTicketdata.eventTicketInfo.ticketURL;
                        menuTicketInstance.OnClickParallelArea((int)parallel.id, parallel);
                        while (!menuTicketInstance.isEndInitParallelList_)
                        {
                            yield return null;
                        }
                        menuTicketInstance.areaDetailIns.GoWorld();
                    }
                    else
                    {
                        menuTicketInstance.areaDetailIns.GoWorld();
                    }

                }
                else
                {
                    MainMenu.Instance.GameMenu.OpenMenu(UiColliderMenu.MenuObjectType.Ticket, true);
                    yield return null;

                    var menuTicketInstance = MainMenu.Instance.GameMenu.menuTicketIns;
                    bool isWait = true;
                    BaseRequestData requestData = RoomInfoContainer.GetRequestData(data.loginRoomUuid);

                    SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
                        "room/info",
                        WebRequestManager.ReceiveType.Json,
                        requestData,
                        () =>
                        {
                            RoomInfoResponse roomInfoResponse = RoomInfoContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                            RoomInfo roomInfo = roomInfoResponse.__dat.room;
                            String eventId = roomInfoResponse.__dat.room.eventId.ToString();
                            // The current area is matched against the reply's event areas rather
                            // than the ticket info in UserInfoManager.
                            foreach (var item in data.eventTicketInfo.eventAreaInfos)
                            {
                                if (item.roomUuid == roomInfoResponse.__dat.room.roomUuid)
                                {
                                    RoomInfoManager.Instance._nowEventAreaInfo = item;
                                    break;
                                }
                            }

                            if (roomInfo.needPassword)
                            {
                                isWait = false;

                                var ticketGridData = menuTicketInstance.ticketContentInfo.gridScroll.
                                    GetTargetNodeTicketGridScrollData(data.eventTicketInfo.eventId);
                                menuTicketInstance.OnClickNodeTicket((int)ticketGridData.id, ticketGridData);

                                PopupCommonInput popupPassword = (PopupCommonInput)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/Common_input", true);
                                popupPassword.Initialize(
                                    ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_areadetail_1_1"),
                                    ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_areadetail_1_2"),
                                    new PopupCommonInput.Param(
                                        ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_button_ok"),
                                        () =>
                                        {
                                            RoomManager.Join(roomInfo, eventId, (GameObject[] obj) => { isWait = false; }, popupPassword.GetInputString());
                                        }
                                    ),
                                    new PopupCommonInput.Param(
                                        ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_button_cancel")
                                    )
                                );
                            }
                            else
                            {
                                RoomManager.Join(roomInfo, eventId, (GameObject[] obj) => { isWait = false; });
                            }
                        }
                        , ErrorHandling
                    );

                    while (isWait)
                    {
                        yield return null;
                    }
                }
            }
   
        }

        /// <summary>
        /// コルーチン停止とゲームスタートの開始
        /// </summary>
        private void StopStart()
        {
            // Stops every coroutine on this component, including Start and any phase it is
            // awaiting, then ends the loading display.
            StopAllCoroutines();
            SingletonMonoBehaviour<LoadManager>.Instance.LoadEnd();
        }

        /// <summary>
        /// タイトルへ戻る
        /// </summary>
        private void ReturnTitle()
        {
            SingletonMonoBehaviour<SceneManager>.Instance.ChangeStartScene();
        }

        /// <summary>
        /// APIエラーが起きた時の処理
        /// </summary>
        private void ErrorHandling(int errCode, ErrorContainer container)
        {
            // Error callbacks never clear the isWait flags, so a phase waiting on one stays
            // paused; the error itself goes to WebRequestManager.DefaultFailureHandling.
            StopCoroutine(Start());
            WebRequestManager.DefaultFailureHandling(errCode, container);
        }

        /// <summary>
        /// ユーザーベース情報の更新（全部適用）
        /// </summary>
        /// <param name="uuid"></param>
        public void UpdateUserBaseInfoDisplay(string uuid = null)
        {
            // Refreshes the user info shown for the given UUID in every place listed below; each
            // UI part is skipped when it is absent.
            SingletonMonoBehaviour<OtherAvatarManager>.Instance.UpdateUserBaseInfoDisplay(uuid);

            if (MainMenu.Instance.SimpleOtherPlayerController != null)
            {
                MainMenu.Instance.SimpleOtherPlayerController.UpdateUserBaseInfoDisplay(uuid);
            }


            ProfilePopup profilePopup = MainMenu.Instance.GameMenu.GetMenuObj(UiColliderMenu.MenuObjectType.Profile) as ProfilePopup;
            if (profilePopup != null)
            {
                profilePopup.userBaseInfoDisplayController.Update();
            }

            // The page key is the prefab file name without folder or extension:
            // "Prefab/Menu/PopUp/Profile_user" gives "Profile_user".
            string textName = System.IO.Path.GetFileNameWithoutExtension("Prefab/Menu/PopUp/Profile_user");
            ProfilePopup popupProfile = PopupManager.Instance.GetPage<ProfilePopup>(textName);
            if (popupProfile != null)
            {
                popupProfile.userBaseInfoDisplayController.Update();
            }

            SingletonMonoBehaviour<UiRTDirectTextChatLog>.Instance.UpdateUserUUID(uuid);

            PopupAreaMember member = PopupManager.Instance.GetPage<PopupAreaMember>("AreaMember");
            if (member != null)
            {
                member.UpdateUserBaseInfoDisplay(uuid);
            }

            SingletonMonoBehaviour<PrivateTextChatManager>.Instance.UpdateUserBaseInfoDisplay(uuid);
        }

        /// <summary>
        /// チャットログから指定メッセージを削除する
        /// </summary>
        /// <param name="msg_uuid"></param>
        public void DeleteLog(string msg_uuid)
        {
            // Removes the message from the first RTLog tab of the area chat log, then reports it
            // in the direct chat log.
            GameObject obj = MainMenu.Instance.PileUp.GetPileUpLeftUI(PileUpArea.Type.ChatLog, PileUpArea.SubType.Area);
            if (obj != null)
            {
                PileupTabMenu tabMenu = obj.GetComponent<PileupTabMenu>();

                if (tabMenu != null)
                {
                    foreach (UiPileupTab tab in tabMenu.pileupTabs)
                    {
                        if (tab.pileupTabFlag == PileupTabFlag.RTLog)
                        {
                            tab.content.GetComponent<UiRTLog>().DeleteSlotNode(msg_uuid);
                            break;
                        }
                    }
                }
            }

            SingletonMonoBehaviour<UiRTDirectTextChatLog>.Instance.ReportSlotNode(msg_uuid);
        }

        /// <summary>
        /// チケットメニューへ戻る
        /// </summary>
        public void BackToTicketMenu()
        {
            // Teardown runs only in the Normerel_Main scene; in any other scene the call does
            // nothing.
            if (SingletonMonoBehaviour<SceneManager>.Instance.CurrentScene == SceneManager.SceneName.Normerel_Main)
            {
                // Order of teardown: pending and cached avatars, parent object, service logout,
                // private voice and text chat, name card trades, network connection, room info,
                // voice objects, avatar info, bridge scene, control stack, then sub scenes.
                SingletonMonoBehaviour<IW_Bridge>.Instance.GetLoader().RemoveAsyncAvatarList();
                SingletonMonoBehaviour<IW_Bridge>.Instance.ClearCachedAvatar("");
                MenuPurchaseHistory.instance?.ClearItems();
                SingletonMonoBehaviour<MoveManager>.Instance.SetParentObject(null, 0);
                SingletonMonoBehaviour<MMVVServiceManager>.Instance.Logout();
                SingletonMonoBehaviour<PrivateVoiceChatManager>.Instance.Clear();
                SingletonMonoBehaviour<PrivateTextChatManager>.Instance.Clear();
                SingletonMonoBehaviour<NameCardTradeManager>.Instance.Clear();
                FrontierNetworkManager.Instance.DisConnection();
                SingletonMonoBehaviour<RoomInfoManager>.Instance.roomInfo = null;
                SingletonMonoBehaviour<NetworkPlayerManager>.Instance.DeleteVcObj();
                SingletonMonoBehaviour<UserInfoManager>.Instance.ResetAvatarInfo();
                SingletonMonoBehaviour<IW_Bridge>.Instance.UnloadScene();
                // The control stack is emptied here; on the 3D path below TicketMenuVR is added
                // back to it.
                SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Clear();

                SubSceneManager.Instance.UnloadAll();

                if (((DeviceTypeManager.Device.OculusGo <= SingletonMonoBehaviour<DeviceTypeManager>.Instance.device) && (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device < DeviceTypeManager.Device.Smartphone)) || (SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D))
                {
                    //MAIN案の段階でブリッジ型のギミック操作ロック機能はいらずもうシナリオで操作ロックできるので ただし他リポの破壊が怖いのでクリア命令は消さない
                    SingletonMonoBehaviour<MoveController>.Instance.EnableBridgeGimmickStacker.Clear();
                }


                // The ticket menu opens before the world field and scene-wide managers are
                // destroyed.
                MainMenu.Instance.GameMenu.OpenMenu(UiColliderMenu.MenuObjectType.Ticket, true);
                MainMenu.Instance.Bottom.DestroyWorldField();

                if (SingletonMonoBehaviour<DistantSymbolManager>.HasInstance)
                {
                    DistantSymbolManager distantSymbolManager = SingletonMonoBehaviour<DistantSymbolManager>.Instance;
                    distantSymbolManager.Destroy();
                    // The manager's own Destroy runs before its GameObject is destroyed.
                    UnityEngine.Object.Destroy(distantSymbolManager.gameObject);
                }

                if (SingletonMonoBehaviour<PrivateSpeakArea.PrivateSpeakAreaManager>.HasInstance)
                {
                    SingletonMonoBehaviour<PrivateSpeakArea.PrivateSpeakAreaManager>.Instance.Destroy();
                }

                if (SingletonMonoBehaviour<ToastMessageManager>.HasInstance)
                {
                    SingletonMonoBehaviour<ToastMessageManager>.Instance.Clear();
                }

                if (SingletonMonoBehaviour<ShareContent.ShareContentManager>.HasInstance)
                {
                    SingletonMonoBehaviour<ShareContent.ShareContentManager>.Instance.Destroy();
                }

                // デバッグ情報表示のゲームオブジェクト破壊
                if (SingletonMonoBehaviour<DebugInformation2>.HasInstance)
                {
                    UnityEngine.Object.Destroy(SingletonMonoBehaviour<DebugInformation2>.Instance.gameObject);
                }

                if (((DeviceTypeManager.Device.OculusGo <= SingletonMonoBehaviour<DeviceTypeManager>.Instance.device) && (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device < DeviceTypeManager.Device.Smartphone)) || (SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D))
                {
                    //戻ったときにコモンメニューは出るはずなので、カメラモードを戻す
                    if (MenuSingleton<CommonMenu>.Instance)
                    {
                        MainMenu.Instance.HUDClose();
                    }
                    SingletonMonoBehaviour<CameraModeManager>.getInstance?.ExitCameraMode();


                    //後面にだす
                    if (MenuSingleton<CommonMenu>.Instance)
                    {
                        MenuSingleton<CommonMenu>.Instance.CanOpenAndCloseMenu = false;
                    }
                    if (PopupManager.Instance)
                    {
                        PopupManager.Instance.CanOpenAndCloseMenu = false;
                    }
                    SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Add("TicketMenuVR");
                    if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_)
                    {
                        // On the 3D path, once the world is gone, the camera clears to a solid
                        // color.
                        SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_.clearFlags = CameraClearFlags.SolidColor;
                    }
                }

                if (MainMenu.Instance.purchaseHistory != null)
                {
                    MainMenu.Instance.purchaseHistory.ClearSelectItem();
                }

                SingletonMonoBehaviour<CameraModeManager>.Instance.ChangeToNormalCameraMode(true);

                SingletonMonoBehaviour<TargetFrameRateAutoSwitcher>.Instance.Stop();
                // The frame rate is updated as for outside a room, the same flag
                // MenuOptionLoadCoroutine passes when not in a room.
                AppConfig.Instance.UpdateFrameRate(true);
                SingletonMonoBehaviour<EditModeManager>.Instance.SetEditMenu(false);
            }
        }

        /// <summary>
        /// タイトルへ戻る
        /// </summary>
        public void BackToTitle()
        {
            // Cleanup is done only in Normerel_Main, but the start scene change at the end happens
            // from any scene.
            if (SingletonMonoBehaviour<SceneManager>.Instance.CurrentScene == SceneManager.SceneName.Normerel_Main)
            {
                Delta.Network.Thumbnail.ThumbnailManager.Instance.ThumbnailManageClean();

                // 入室している場合のみ
                if (SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom)
                {
                    // Full-screen video and bridge view mode are left only while in a room.
                    VideoSelector.ExitFullScreen();

                    if (SingletonMonoBehaviour<IW_Bridge>.HasInstance)
                    {
                        SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.ExitViewMode();
                    }
                }

                if (SingletonMonoBehaviour<CameraModeManager>.HasInstance)
                {
                    SingletonMonoBehaviour<CameraModeManager>.Instance.ExitCameraMode();
                }

                SingletonMonoBehaviour<IW_Bridge>.Instance.ClearCachedAvatar("");
            }

            SingletonMonoBehaviour<SceneManager>.Instance.ChangeStartScene();
        }

        /// <summary>
        /// エリアリストへ戻る
        /// </summary>
        public IEnumerator BackToAreaList()
        {
            // Waits for the ticket list, then reselects the current event's ticket and the current
            // area, taken from UserInfoManager and RoomInfoManager.
            MenuTicket menuTicketInstance = MainMenu.Instance.GameMenu.menuTicketIns;
            while (!menuTicketInstance.isEndInitTicketList_)
            {
                yield return null;
            }
            var roomInfo = RoomInfoManager.Instance._nowEventAreaInfo;
            var eventInfo = SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo;
            var ticketGridData = menuTicketInstance.ticketContentInfo.gridScroll.GetTargetNodeTicketGridScrollData(eventInfo.eventId);
            var tagetData = menuTicketInstance.areaContentInfo.gridScroll.GetTargetNodeAreaGridScrollData(roomInfo.roomUuid);
            menuTicketInstance.OnClickNodeTicket((int)ticketGridData.id, ticketGridData);

            /// パラレルコード選択は自前で行えるがそこまでは行かないはなので ここではやらない
            menuTicketInstance.OnClickNodeArea((int)ticketGridData.id, tagetData);
        }

        /// <summary>
        /// 指定タイプの自動遷移を開始する
        /// </summary>
        /// <param name="type"></param>
        /// <param name="action"></param>
        public void AutoBackToType(AutoTransition.TransitionType type, System.Action action = null)
        {
            // Keeps a single AutoTransition: an existing one is destroyed and a new one added.
            // Destroy is deferred to the end of the frame, so both exist until then.
            var component = gameObject.GetComponent<AutoTransition>();
            if (component == null)
            {
                component = gameObject.AddComponent<AutoTransition>();
            }
            else
            {
                UnityEngine.Object.Destroy(gameObject.GetComponent<AutoTransition>());
                component = gameObject.AddComponent<AutoTransition>();
            }

            component.Setup(type, action);
        }

        #region デフォルトアバター

        /// <summary>
        /// デフォルトアバター初回起動確認（新規のみ）
        /// </summary>
        private IEnumerator CheckFirstStartupOfDefaultAvatar(System.Action success)
        {
            // With default avatars disabled, the check is skipped and success is reported at once.
            if (!AppConfig.DefaultAvatarEnabled)
            {
                success?.Invoke();
                yield break;
            }

            // セーブスロットロード
            yield return DefaultAvatarContainer.Load.RequestEnumerator(loadSlots =>
            {
                // A first slot whose parts are not in DefaultAvatarCache counts as no saved slot,
                // so the first-start menu opens as for a new user; only slot 0 is checked.
                if (loadSlots != null)
                {
                    if (0 < loadSlots.Length)
                    {
                        var slotInfo = loadSlots[0];

                        if (!SingletonMonoBehaviour<DefaultAvatarCache>.Instance.IsExistAvatarParts(slotInfo))
                        {
                            loadSlots = null;
                        }
                    }
                }

                if (loadSlots == null || loadSlots.Length == 0)
                {
                    // デフォルトアバターカスタムメニュー起動
                    if (MenuSingleton<DefaultAvatarMenu>.Instance)
                    {
                        MenuSingleton<DefaultAvatarMenu>.Instance.OpenAtFirstStart();
                    }
                }
                // success runs after the menu decision, whether or not the menu was opened.
                success?.Invoke();
            });
        }

        /// <summary>
        /// Public entry that starts the direct-link avatar check as a coroutine on this component.
        /// </summary>
        public void CheckDirectLinkDefaultAvatarCustomRequest(System.Action success, bool isAutoJoin = false)
        {
            StartCoroutine(CheckDirectLinkDefaultAvatarCustom(success,isAutoJoin));
        }

        /// <summary>
        /// デフォルトアバター初回起動リンク確認（直リンクのみ）
        /// </summary>
        private IEnumerator CheckDirectLinkDefaultAvatarCustom(System.Action success, bool isAutoJoin = false)
        {
            // With no saved slot the first-start menu opens and isSaveData stays false; with slots
            // the menu is marked complete and success runs after the wait.
            bool isSaveData = false;

            // セーブスロットロード
            yield return DefaultAvatarContainer.Load.RequestEnumerator(loadSlots =>
            {
                if (loadSlots == null || loadSlots.Length == 0)
                {
                    // デフォルトアバターカスタムメニュー起動
                    if (MenuSingleton<DefaultAvatarMenu>.Instance)
                    {
                        PopupManager.Instance.CloseAllPopup(null);
                        MenuSingleton<DefaultAvatarMenu>.Instance.OpenAtFirstStart();
                    }

                    isSaveData = false;
                    return;
                }
                else
                {
                    if (MenuSingleton<DefaultAvatarMenu>.Instance)
                    {
                        MenuSingleton<DefaultAvatarMenu>.Instance.IsUpdateCompleteAvatar = true;
                    }

                    isSaveData = true;
                }

            });
            // Waits for DefaultAvatarMenu to report the avatar update complete; that flag is set
            // outside this method.
            while (!MenuSingleton<DefaultAvatarMenu>.Instance.IsUpdateCompleteAvatar)
            {
                yield return null;
            }


            if (isSaveData)
            {
                success?.Invoke();
            }
            else
            {
                MenuTicket menuTicketInstance = MainMenu.Instance.GameMenu.menuTicketIns;

                // Without save data, isAutoJoin enters the world straight from the area detail,
                // and success is not called.
                if (isAutoJoin)
                {
                    menuTicketInstance.areaDetailIns.GoWorld();
                }
            }
        }
        #endregion

        /// <summary>
        /// アカウントメールリンク確認API
        /// </summary>
        public void AccountMailLinkCheck(Action success = null, Action failure = null)
        {
            // The check runs only when easy login and auto-login are both on; otherwise success
            // runs at once.
            if (AppConfig.EasyLoginEnabled && AppConfig.AutoLoginEnabled)
            {
                BaseRequestData requsetData = AccountMailLinkCheckContainer.GetRequestData();
                SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
                    "account/mail_link_check",
                    WebRequestManager.ReceiveType.Json,
                    requsetData,
                    () =>
                    {
                        AccountMailLinkCheckResponse response = AccountMailLinkCheckContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);

                        if (response.__bas.result == "OK")
                        {
                            // mailStatus 2 turns auto-login off and saves that to the environment
                            // store, so later launches also start with it off.
                            if (response.__dat.mailStatus == 2)
                            {
                                AppConfig.AutoLoginEnabled = false;
                                SaveDataManager.SetBool_Environment("AutoLoginEnabled", AppConfig.AutoLoginEnabled);
                                SaveDataManager.Save_Environment();
                            }
                        }

                        success?.Invoke();
                    },
                    (int i, ErrorContainer e) =>
                    {
                        // On error, failure runs after ErrorHandling.
                        ErrorHandling(i, e);
                        failure?.Invoke();
                    }
                );
            }
            else
            {
                success?.Invoke();
            }
        }

        /// <summary>
        /// For a parallel current area, marks a parallel move and takes the target ID from the
        /// parallel deep link parameter when present.
        /// </summary>
        private void ParallelAreaCheck( )
        {
            if ( RoomInfoManager.Instance._nowEventAreaInfo.isParallel )
            {
                RoomInfoManager.Instance.parallelAreaMoveFlag = true;
                if (UniversalDeepLinkManager.IsExistsKey("parallel"))
                {
                    try
                    {
                        RoomInfoManager.Instance.nextParallelID = int.Parse(UniversalDeepLinkManager.GetParameter("parallel"));
                    }
                    catch (FormatException e)
                    {
                        // A non-numeric parameter is logged, and nextParallelID keeps its previous
                        // value.
                        Debug.LogError(e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Resets AR to the virtual camera, then switches to the real camera only for an
        /// AR-supported area on a smartphone launched with an event code; every early exit still
        /// calls the callback.
        /// </summary>
        public void SelectAreaMode(bool manual, EventAreaInfo eventAreaInfo, UnityAction callback = null)
        {
            ARServiceManager.Instance.fromQRCode = false;
            ARServiceManager.Instance.requestCameraMode = ARServiceManager.CameraMode.Virtual;

            if (eventAreaInfo == null)
            {
                callback?.Invoke();
                return;
            }

            if (!eventAreaInfo.isARSupportedArea)
            {
                callback?.Invoke();
                return;
            }

            if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device != DeviceTypeManager.Device.Smartphone)
            {
                callback?.Invoke();
                return;
            }

            /// QR経由で入らない時だけ起動対応
            if ( !UniversalDeepLinkManager.IsLaunchWithEventCode )
            {
                callback?.Invoke();
                return;
            }

            //評価版SP用リリースで共通仕様はARは自動で起動 手動にしたいときは下を消す
            manual = false;

            if (manual)
            {
                string title = "確認";
                string text = "このエリアはAR機能を利用することができます。\nエリア入室後、アプリ画面からARマーカーを\n撮影してください。";
                var popup = (Common3ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_3Button", true);

                popup?.Initialize(title, text,
                    new Common3ButtonPopup.Param("ARを利用せずに参加", () =>
                    {
                        ARServiceManager.Instance.requestCameraMode = ARServiceManager.CameraMode.Virtual;
                        callback?.Invoke();
                    }, _se: "se_common_ok"),
                    new Common3ButtonPopup.Param("キャンセル", () =>
                    {
                    }, _se: "se_common_ok"),
                    new Common3ButtonPopup.Param("ARモードで参加", () =>
                     {
                         ARServiceManager.Instance.fromQRCode = true;
                         ARServiceManager.Instance.requestCameraMode = ARServiceManager.CameraMode.Real;
                         callback?.Invoke();
                     }, _se: "se_common_ok")
                 );
            }
            else
            {
                // Marks the entry as coming from a QR code and requests the real camera before
                // calling back.
                ARServiceManager.Instance.fromQRCode = true;
                ARServiceManager.Instance.requestCameraMode = ARServiceManager.CameraMode.Real;
                callback?.Invoke();
            }
        }
    }
}
