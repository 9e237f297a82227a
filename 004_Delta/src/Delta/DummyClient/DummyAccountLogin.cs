/*
 * Logs test accounts in to the game's web API and prepares each one's session data, from a Unity
 * component. Start either runs a quick single-account login in batch mode or calls LoginSetting.
 * LoginSetting sizes the account arrays from DummyJsonData settings and loads or prepares a JSON
 * file of saved credentials. ServerLoginCoroutine then runs its stages in a fixed order: create
 * missing accounts and save the file, log every account in, optionally give each a random avatar
 * after loading master data, read each character's name, and get room join addresses. Each request
 * helper starts a WebRequestManager call and waits until its callback writes the shared webResult
 * field or a flag, so these requests must not overlap.
 */
using Delta;
using Delta.Avatar;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network;
using Delta.Network.Container;
using Delta.Network.Container.Room;
using Delta.Network.Master;
using Delta.Network.Thumbnail;
using Delta.Network.WebRequest;
using IwSdk.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using static Delta.Network.Container.CheckDownloadContainer;

namespace Delta.DummyClient
{
    /// <summary>
    /// Needs DummyTest and DummyGUI on the same GameObject; without them Start stops early, leaving
    /// jsonData unset so LoginSetting cannot run. The public lists are filled in account order, so
    /// index i in infos, loginDatas and userNames matches accountInfos[i].
    /// </summary>
    public class DummyAccountLogin : MonoBehaviour
    {
        /// <summary>
        /// First folder below Application.dataPath; a subfolder named after the current URL type is
        /// added under it, so each server type keeps its own account file.
        /// </summary>
        [SerializeField]
        string saveDirectoryName = "DummyData";
        [SerializeField]
        string dummyAccountFileName = "dummyAccounts.json";

        /// <summary>
        /// Built by LoginSetting; ServerLoginCoroutine writes the account JSON back to this path
        /// after creating accounts.
        /// </summary>
        string dummyAccountFilePath;
        string saveDirectory;
        /// <summary>
        /// Saved credentials; JsonUtility.FromJsonOverwrite fills this existing object in place
        /// rather than creating a new one.
        /// </summary>
        TestDummyAccountData accountData = new TestDummyAccountData();

        /// <summary>
        /// One entry per successful login with token, character identifiers and, after the room
        /// stage, the join host and ports.
        /// </summary>
        public List<LoginInfomation> loginDatas = new List<LoginInfomation>();
        /// <summary>
        /// Holds the default room and original avatar returned by each login, appended in the same
        /// order as loginDatas.
        /// </summary>
        public List<DefaultInfo> infos = new List<DefaultInfo>();
        /// <summary>
        /// Character names from the profile stage, appended in account order.
        /// </summary>
        public List<string> userNames = new List<string>();

        DummyTest dummyTest = default;

        DummyGUI dummyGUI = default;
        DummyJsonData jsonData;
        /// <summary>
        /// Sent as its integer value in the device_platform field of every request form.
        /// </summary>
        public DeviceTypeManager.RequestDeviceType requestDevice = DeviceTypeManager.RequestDeviceType.Win;
        /// <summary>
        /// Set true only when a login run finishes every stage; LoginSetting resets it to false.
        /// </summary>
        public bool loginFlag = false;
        public bool sslEnabled = true;

        /// <summary>
        /// Written only by RoomListRequest; the room stage of ServerLoginCoroutine reads roomList
        /// from it when a room is chosen in the GUI.
        /// </summary>
        public RoomData roomData { get; private set; }

        public RoomInfo SelectRoom { get; private set; }
        /// <summary>
        /// Overwritten by every successful LoginRequest, so after several logins it holds the last
        /// account's avatar.
        /// </summary>
        public AvatarInfo OriginalAvatar { get; set; }

        string[] account_name;
        string[] account_password;
        string[] uuidText;
        public bool useRandomCustomAvatar = true;

        /// <summary>
        /// Account count from settingData.num; every per-account loop runs this many times.
        /// </summary>
        int dummyAccountNum;

        /// <summary>
        /// Shared result of the latest request: null means a response is still pending, and each
        /// helper clears it before sending.
        /// </summary>
        string webResult = null;

        void Start()
        {
            dummyTest = GetComponent<DummyTest>();

            dummyGUI = GetComponent<DummyGUI>();
            if (dummyTest == null || dummyGUI == null)
            {
                Debug.Log("ダミクラ確認できず…");
                return;
            }
            // Only logs an error; the flag is not changed, so ServerLoginCoroutine still runs its
            // avatar stage while the flag is true.
            if (useRandomCustomAvatar)
            {
                Debug.LogError("Deltaでは useRandomCustomAvatar が使用できません");
            }

            // Created here so LoginSetting can assign accountInfos even when no saved file exists.
            accountData.dummyAccounts = new DummyAccounts();

            jsonData = GetComponent<DummyJsonData>();
            // Batch mode skips LoginSetting, so account arrays and the saved file are not prepared
            // on that path.
            if (Application.isBatchMode)
            {
                QuickLogin(); // クイックログインしでダミクラ起動
            }
            else
            {
                LoginSetting();
            }
        }
        /// <summary>
        /// Must run before ServerLoginCoroutine, which indexes accountInfos up to dummyAccountNum
        /// and writes to dummyAccountFilePath.
        /// </summary>
        public void LoginSetting()
        {
            loginFlag = false;
            dummyAccountNum = jsonData.settingData.num;
            // These are static settings, so they apply to every later request from any caller.
            WebRequestManager.URLtype = jsonData.settingData.webType;
            WebRequestManager.SSLEnabled = sslEnabled;

            // With the default names the path becomes dataPath + "/DummyData/" + URL type name +
            // "/dummyAccounts.json".
            saveDirectory = Application.dataPath + "/" + saveDirectoryName;
            saveDirectory += "/" + Enum.GetName(typeof(WebRequestManager.ConnectURLtype), WebRequestManager.URLtype);
            dummyAccountFilePath = saveDirectory + "/" + dummyAccountFileName;

            account_name = new string[dummyAccountNum];
            account_password = new string[dummyAccountNum];
            uuidText = new string[dummyAccountNum];

            // Cleared so a repeated setup does not keep entries from an earlier run, which would
            // break the index match with accountInfos.
            infos.Clear();
            loginDatas.Clear();
            userNames.Clear();

            for (int i = 0; i < dummyAccountNum; i++)
            {
                uuidText[i] = SystemInfo.deviceUniqueIdentifier;
            }

            bool bDirExist = Directory.Exists(saveDirectory);
            bool bFileExist = File.Exists(dummyAccountFilePath);
            // With no folder or file, blank entries are made and nothing is written yet;
            // ServerLoginCoroutine creates accounts for entries whose accountName is an empty
            // string, then saves the file.
            if (!bDirExist || !bFileExist)
            {
                if (!bDirExist)
                {
                    Directory.CreateDirectory(saveDirectory);
                }

                accountData.dummyAccounts.accountInfos = new AccountInfo[dummyAccountNum];

                for (int i = 0; i < dummyAccountNum; i++)
                {
                    accountData.dummyAccounts.accountInfos[i] = new AccountInfo();
                }

                Debug.Log("フォルダない");
                return;
            }
            else
            {
                string jsonString = File.ReadAllText(dummyAccountFilePath);
                JsonUtility.FromJsonOverwrite(jsonString, accountData);

                // Grows a short saved list: with 3 saved accounts and num 5, the 3 are copied and
                // indices 3 and 4 get new entries. A longer list is kept whole; the loops only use
                // its first dummyAccountNum entries.
                if (accountData.dummyAccounts.accountInfos.Length < dummyAccountNum)
                {
                    AccountInfo[] tmp = new AccountInfo[dummyAccountNum];

                    Array.Copy(accountData.dummyAccounts.accountInfos, tmp, Math.Min(accountData.dummyAccounts.accountInfos.Length, tmp.Length));

                    accountData.dummyAccounts.accountInfos = tmp;

                    for (int i = 0; i < dummyAccountNum; i++)
                    {
                        if (accountData.dummyAccounts.accountInfos[i] == null)
                        {
                            accountData.dummyAccounts.accountInfos[i] = new AccountInfo();
                        }
                    }
                }
                Debug.Log(dummyAccountFilePath + "を読み込み");

            }

        }

        /// <summary>
        /// Creates one new account, logs it in and fetches the room list; only roomData and
        /// OriginalAvatar keep the results, the public lists are untouched.
        /// </summary>
        public void WebLogin()
        {
            StartCoroutine(WebLoginCoroutine());
        }

        public void ServerLogin()
        {
            StartCoroutine(ServerLoginCoroutine());
        }

        public void QuickLogin()
        {
            StartCoroutine(QuickLoginCoroutine());
        }

        /// <summary>
        /// Makes new credentials, stores them in info before sending, and registers them through
        /// account/create. It waits until the callback sets webResult, which the caller checks.
        /// </summary>
        IEnumerator AccountCreateRequest(AccountInfo info)
        {
            webResult = null;
            // The "N" format gives 32 hex digits with no hyphens, used for both name and password.
            info.accountName = Guid.NewGuid().ToString("N");
            info.password = Guid.NewGuid().ToString("N");
            WWWForm createForm = new WWWForm();
            createForm.AddField("app_version", Application.version);
            createForm.AddField("device_platform", (int)requestDevice);
            // The account name doubles as device_uuid here and in every later request for this
            // account.
            createForm.AddField("device_uuid", info.accountName);
            createForm.AddField("device_password", info.password);
            createForm.AddField("device_location", "JP");

            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("account/create", WebRequestManager.ReceiveType.Json, createForm,
                () =>
                {

                    var response = CreateAccountContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);

                    webResult = response.__bas.result;
                }, null);
            yield return new WaitUntil(() => webResult != null);
        }

        /// <summary>
        /// On an "OK" result, fills info and lData from the response. On any other result both stay
        /// as passed in, and callers stop on webResult.
        /// </summary>
        IEnumerator LoginRequest(string device_uuid, string device_password, DefaultInfo info, LoginInfomation lData)
        {
            webResult = null;
            WWWForm loginForm = new WWWForm();
            loginForm.AddField("app_version", Application.version);
            loginForm.AddField("device_platform", (int)requestDevice);
            loginForm.AddField("device_uuid", device_uuid);
            loginForm.AddField("device_password", device_password);
            loginForm.AddField("device_location", "JP");

            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("login", WebRequestManager.ReceiveType.Json, loginForm,
                () =>
                {

                    var response = LoginContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);

                    webResult = response.__bas.result;
                    if (response.__bas.result == "OK")
                    {
                        info.DefaultRoomInfo = response.__dat.defaultRoom;
                        info.OriginalAvatarInfo = response.__dat.originalAvatar;
                        OriginalAvatar = response.__dat.originalAvatar;
                        lData.accountToken = response.__dat.accountToken;
                        lData.characterUuid = response.__dat.characterUuid;
                        lData.accessKey = response.__dat.accessKey;
                        lData.characterId = response.__dat.characterId;
                    }

                }, null);
            yield return new WaitUntil(() => webResult != null);
        }

        /// <summary>
        /// Loads master data for the avatar stage using the first account's login. It runs the
        /// version check, downloads only when something needs updating, then loads from local
        /// storage. Unity logging is turned off for the whole run and turned back on at the end.
        /// </summary>
        IEnumerator MasterDataRequest(string device_uuid, LoginInfomation info)
        {
            Debug.unityLogger.logEnabled = false;

            ThumbnailManager.Initialize(100, "Texture/Loading_Thumbnail");

            DeviceTypeManager deviceManager = SingletonMonoBehaviour<DeviceTypeManager>.Instance;

            // Adds the loader only when missing, so repeated runs do not stack duplicate
            // components.
            if (GetComponent<ThreadFileLoaderManager>() is null)
            {
                gameObject.AddComponent<ThreadFileLoaderManager>();
            }

            UserInfoManager uim = SingletonMonoBehaviour<UserInfoManager>.Instance;
            MasterDataManager masterManager = SingletonMonoBehaviour<MasterDataManager>.Instance;

            yield return null;

            // Seeds the user info manager with this account's login data and uuid before the
            // master data requests are made.
            uim.UserInfo.SetLoginData(info);
            uim.UserInfo.DeviceInfo.SetUuidByValue(device_uuid);

            // Fixes the language to Japanese; the resulting language string selects which master
            // data is checked and loaded.
            Singleton<ApplicationLanguage>.Instance.LanguageSetup(SystemLanguage.Japanese);
            string lang = Singleton<ApplicationLanguage>.Instance.Language;

            SingletonMonoBehaviour<MasterDataManager>.Instance.Init(lang);

            // Filled through the callback by DownloadCheck; zero means local master data is
            // already current, so the download is skipped.
            int mastartDlSize = 0;
            yield return StartCoroutine(DownloadCheck(lang, (int mastarDLSize) =>
            {
                mastartDlSize = mastarDLSize;
            }));

            if (mastartDlSize > 0)
            {
                yield return StartCoroutine(MasterDataDownload(lang));
            }

            yield return masterManager.LoadFromLocal();

            Debug.unityLogger.logEnabled = true;
        }
        /// <summary>
        /// Gets the server's master version list from check_download. Each entry becomes a
        /// MasterVersionRecord, with the modified value stored as version. MasterDataManager
        /// compares the list with local data, and the callback gets the total size still to update.
        /// </summary>
        IEnumerator DownloadCheck(string language, Action<int> masterDownloadSize)
        {
            bool isWait = true;
            List<MasterVersionRecord> masterVersionList = new List<MasterVersionRecord>();
            BaseRequestData requestData = CheckDownloadContainer.GetRequestData(language, string.Empty);

            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("check_download", WebRequestManager.ReceiveType.Json,
                (WWWForm)requestData, () =>
                {
                    var response = CheckDownloadContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);

                    foreach (MasterVersionListInfo masterVersion in response.__dat.masterVersionList)
                    {
                        masterVersionList.Add(new MasterVersionRecord
                        {
                            name = masterVersion.name,
                            size = masterVersion.size,
                            version = masterVersion.modified
                        });
                    }
                    isWait = false;

                }, null);
            // Polls once per frame until the callback clears isWait; the do-while always yields at
            // least one frame.
            do
            {
                yield return null;
            } while (isWait);
            yield return StartCoroutine(SingletonMonoBehaviour<MasterDataManager>.Instance.DownloadCheck(masterVersionList.ToArray()));
            // The null-conditional call skips reporting when no callback is given.
            masterDownloadSize?.Invoke(SingletonMonoBehaviour<MasterDataManager>.Instance.GetNeedUpdateVersionsSize());
        }

        /// <summary>
        /// Waits for MasterDataManager to download every master marked for update. On failure it
        /// logs and returns early, and control goes back to the caller.
        /// </summary>
        IEnumerator MasterDataDownload(string language)
        {
            // マスターデータのダウンロード処理を開始
            yield return StartCoroutine(SingletonMonoBehaviour<MasterDataManager>.Instance.DownloadMasters());

            // マスターのダウンロードに失敗した場合は、エラーにて進行不可能。
            if (SingletonMonoBehaviour<MasterDataManager>.Instance.IsFailed)
            {
                Debug.LogError("読込失敗");
                yield break;
            }
        }

        /// <summary>
        /// Sends three requests in sequence for one account: list the default avatar parts, save
        /// three random slots, then set slot 1 as the last-used avatar. Each step waits on the
        /// local isResponse flag, which is reset after each wait so the next wait blocks again.
        /// </summary>
        IEnumerator CustomAvatarRequest(string device_uuid, LoginInfomation lData)
        {
            bool isResponse = false;

            var curParam = GetDefaultRequestParameter((int)requestDevice, device_uuid, lData);
            DefaultAvatarContainer.List.PartsList logPartsList = null;
            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("default_avatar/list", WebRequestManager.ReceiveType.Json, curParam, () =>
            {
                var response = DefaultAvatarContainer.List.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                webResult = response.__bas.result;
                // The parts list from this response is needed later to serialize the slot data for
                // the save request.
                logPartsList = response.__dat;
                isResponse = true;

            }, null);
            yield return new WaitUntil(() => isResponse == true);
            isResponse = false;

            // Matches the slotNo of the first generated slot (i + 1 with i = 0).
            int slotIndex = 1;

            // Three slots numbered 1, 2 and 3, each with its own random avatar built with
            // usePreset false, so clothing is chosen part by part.
            DefaultAvatarContainer.SlotInfo[] slotInfos = new DefaultAvatarContainer.SlotInfo[3];

            for (int i = 0; i < slotInfos.Length; i++)
            {

                slotInfos[i] = new DefaultAvatarContainer.SlotInfo
                {
                    slotNo = i + 1,
                    defaultAvatar = RandomAvatarCreate(SingletonMonoBehaviour<MasterDataManager>.Instance, false)
                };
            }

            // Each request gets a new form with the same identity fields, plus its own extra
            // fields.
            curParam = GetDefaultRequestParameter((int)requestDevice, device_uuid, lData);
            curParam.AddField("slot_info", DefaultAvatarContainer.Save.Converter.ToJson(slotInfos, logPartsList));

            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("default_avatar/save", WebRequestManager.ReceiveType.Json, curParam, () =>
            {
                var response = DefaultAvatarContainer.Save.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                webResult = response.__bas.result;
                isResponse = true;
            }, null);

            yield return new WaitUntil(() => isResponse == true);
            isResponse = false;

            curParam = GetDefaultRequestParameter((int)requestDevice, device_uuid, lData);
            curParam.AddField("binary_avatar_code", string.Empty);
            curParam.AddField("slot_no", slotIndex);

            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("my/last_avatar/update", WebRequestManager.ReceiveType.Json, curParam, () =>
            {
                var response = DefaultAvatarContainer.LastAvatarUpdate.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                webResult = response.__bas.result;
                isResponse = true;
            }, null);

            yield return new WaitUntil(() => isResponse == true);
        }

        /// <summary>
        /// Fetches the room list with the account's token. On "OK" it stores it in roomData, which
        /// the room stage needs when the GUI selects a room by number.
        /// </summary>
        IEnumerator RoomListRequest(AccountInfo account, LoginInfomation login)
        {
            webResult = null;
            WWWForm form = new WWWForm();

            form.AddField("account_token", login.accountToken);
            form.AddField("device_uuid", account.accountName);
            form.AddField("character_uuid", login.characterUuid);
            form.AddField("device_platform", (int)requestDevice);

            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("room/list", WebRequestManager.ReceiveType.Json, form,
                async () =>
                {
                    List<NodeRoomGridScrollData> worldRoomDatas = new List<NodeRoomGridScrollData>();

                    var response = RoomListContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);

                    webResult = response.__bas.result;
                    if (response.__bas.result == "OK")
                    {
                        roomData = response.__dat;

                        Debug.Log("RoomList: " + roomData.roomList.Length);
                        Debug.Log("WorldList: " + roomData.worldRoomList.Length);
                    }
                    else
                    {
                        Debug.Log("WorldLiset Response Err");
                    }

                }, null);
            yield return new WaitUntil(() => webResult != null);
        }

        /// <summary>
        /// The steps depend on order: login uses the name and password made by creation, and the
        /// room list uses the token from login.
        /// </summary>
        IEnumerator WebLoginCoroutine()
        {
            AccountInfo account = new AccountInfo();

            yield return StartCoroutine(AccountCreateRequest(account));

            DefaultInfo info = new DefaultInfo();
            LoginInfomation lData = new LoginInfomation();

            yield return StartCoroutine(LoginRequest(account.accountName, account.password, info, lData));

            yield return StartCoroutine(RoomListRequest(account, lData));
        }

        /// <summary>
        /// Runs every stage for all accounts and stops at the first failure. loginFlag then stays
        /// false, and the lists keep only the entries added so far.
        /// </summary>
        IEnumerator ServerLoginCoroutine()
        {
            // Shared by the profile and room stages; apiCheck is reset after each wait. errorFlag
            // makes the coroutine stop as soon as it is set.
            bool apiCheck = false;
            bool errorFlag = false;

            bool accountWriteFlag = false;

            for (int i = 0; i < dummyAccountNum; i++)
            {// アカウント作成
                // Only entries with an empty account name are created, so accounts loaded from the
                // file are reused as they are.
                if (accountData.dummyAccounts.accountInfos[i] != null && accountData.dummyAccounts.accountInfos[i].accountName == "")
                {
                    accountWriteFlag = true;

                    Debug.Log("AccountCreate: " + i);
                    yield return StartCoroutine(AccountCreateRequest(accountData.dummyAccounts.accountInfos[i]));

                    // A failed creation stops here, before the file is written, so accounts
                    // created earlier in this loop are not saved.
                    if (webResult != "OK")
                    {
                        Debug.Log("-+-+-+-+-+-+-+ ゲスト生成失敗 -+-+-+-+-+-+-+");
                        yield break;
                    }
                }
            }

            if (accountWriteFlag)
            {
                // Writes the whole account set, replacing the file, and only when at least one
                // account was created.
                string jsonString = JsonUtility.ToJson(accountData);
                File.WriteAllText(dummyAccountFilePath, jsonString);

                Debug.Log("-+-+-+-+-+-+-+ アカウント保存 -+-+-+-+-+-+-+");
            }

            Debug.Log("ログイン開始 : " + WebRequestManager.URLtype);
            for (int i = 0; i < dummyAccountNum; i++)
            {// ログイン
                Debug.Log($"ログイン: {i + 1} / {dummyAccountNum}");

                DefaultInfo info = new DefaultInfo();
                LoginInfomation lData = new LoginInfomation();

                yield return StartCoroutine(LoginRequest(accountData.dummyAccounts.accountInfos[i].accountName,
                                                         accountData.dummyAccounts.accountInfos[i].password,
                                                         info,
                                                         lData));

                if (webResult != "OK")
                {
                    Debug.Log("-+-+-+-+-+-+-+ ゲスト生成失敗 -+-+-+-+-+-+-+");
                    yield break;
                }
                // Appended only after an "OK" login, which keeps index i matched with
                // accountInfos[i] for the later stages.
                infos.Add(info);
                loginDatas.Add(lData);
            }
            Debug.Log("ログイン終了");

            if (useRandomCustomAvatar)
            {
                Debug.Log("アバターを着せ替え開始");

                // Master data is loaded once, with the first account's identity, so this stage
                // needs at least one logged-in account. Yielding the enumerator directly runs it
                // inside this coroutine.
                yield return MasterDataRequest(accountData.dummyAccounts.accountInfos[0].accountName, loginDatas[0]);

                for (int i = 0; i < dummyAccountNum; i++)
                {
                    Debug.Log($"アバターを着せ替え: {i + 1} / {dummyAccountNum}");
                    var accountInfo = accountData.dummyAccounts.accountInfos[i];
                    var defInfo = infos[i];
                    var loginInfo = loginDatas[i];
                    yield return CustomAvatarRequest(accountInfo.accountName, loginInfo);
                }

                Debug.Log("アバターを着せ替え終了");
            }

            Debug.Log("ユーザー名取得開始");
            for (int i = 0; i < dummyAccountNum; i++)
            {// ユーザー名決定

                Debug.Log($"ユーザー名取得: {i + 1} / {dummyAccountNum}");

                WWWForm profileForm = new WWWForm();
                profileForm.AddField("character_uuid", loginDatas[i].characterUuid);
                profileForm.AddField("account_token", loginDatas[i].accountToken);
                profileForm.AddField("device_uuid", accountData.dummyAccounts.accountInfos[i].accountName);
                profileForm.AddField("device_platform", (int)requestDevice);
                profileForm.AddField("app_version", Application.version);
                // The target is the account's own character, so the response gives that account's
                // own name.
                profileForm.AddField("target_character_uuid", loginDatas[i].characterUuid);

                SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("profile/detail", WebRequestManager.ReceiveType.Json, profileForm,
                    async () =>
                    {

                        var response = ProfileDetailContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);

                        if (response.__bas.result == "OK")
                        {
                            CharacterData cData = response.__dat.character;
                            userNames.Add(cData.name);

                            apiCheck = true;
                        }
                        else
                        {
                            errorFlag = true;
                        }

                    }, null);
                // Wakes when either flag is set; the non-short-circuit | gives the same result as
                // || here.
                yield return new WaitUntil(() => apiCheck | errorFlag);
                apiCheck = false;

                if (errorFlag)
                {
                    Debug.Log("-+-+-+-+-+-+-+ ProfileDetail API失敗 -+-+-+-+-+-+-+");
                    yield break;
                }
            }
            Debug.Log("ユーザー名取得終了");



            Debug.Log("ルーム入室情報取得開始");
            for (int i = 0; i < dummyAccountNum; i++)
            {// 入室情報取得
                Debug.Log($"ルーム入室情報取得: {i + 1} / {dummyAccountNum}");
                WWWForm form = new WWWForm();

                form.AddField("account_token", loginDatas[i].accountToken);
                form.AddField("device_uuid", accountData.dummyAccounts.accountInfos[i].accountName);
                form.AddField("character_uuid", loginDatas[i].characterUuid);
                // Defaults to the account's login room. A GUI value above zero picks roomList by
                // 1-based number, so selectRoom 2 gives roomList[1]; that needs roomData from an
                // earlier room list request.
                SelectRoom = infos[i].DefaultRoomInfo;
                if (dummyGUI.selectRoom > 0)
                {
                    SelectRoom = roomData.roomList[dummyGUI.selectRoom - 1];
                }
                form.AddField("room_uuid", SelectRoom.roomUuid);

                SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("room/allow", WebRequestManager.ReceiveType.Json, form,
                    () =>
                    {

                        var response = RoomAllowContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);

                        // allowJoin is compared as the text "true". The callback uses the loop
                        // variable i, which is still correct because the loop waits for this
                        // response before i changes.
                        if (response.__dat.allowJoin == "true")
                        {
                            loginDatas[i].accessHost = response.__dat.host;
                            loginDatas[i].accessPort = response.__dat.port;
                            loginDatas[i].accessWsHost = response.__dat.wsHost;
                            apiCheck = true;
                        }
                        else
                        {
                            errorFlag = true;
                        }

                    }, null);
                yield return new WaitUntil(() => apiCheck | errorFlag);
                apiCheck = false;

                if (errorFlag)
                {
                    Debug.Log("-+-+-+-+-+-+-+ ルームAPI失敗 -+-+-+-+-+-+-+");
                    yield break;
                }
            }
            Debug.Log("ルーム入室情報取得終了");
            // Reached only after all stages finish for every account.
            loginFlag = true;
        }

        /// <summary>
        /// Creates and logs in one new account unless DummyTest.SkipWeb is set. Either way it marks
        /// login done and tells DummyGUI to start. The account is not saved and not added to the
        /// public lists.
        /// </summary>
        IEnumerator QuickLoginCoroutine()
        {
            // Web ログイン
            if (!dummyTest.SkipWeb)
            {
                AccountInfo account = new AccountInfo();

                yield return StartCoroutine(AccountCreateRequest(account));

                Debug.Log("Account: " + account.accountName);

                DefaultInfo info = new DefaultInfo();
                LoginInfomation lData = new LoginInfomation();

                yield return StartCoroutine(LoginRequest(account.accountName, account.password, info, lData));

                Debug.Log("Avatar: " + info.OriginalAvatarInfo.binaryCode + " v: " + info.OriginalAvatarInfo.binaryVersion);

                OriginalAvatar = info.OriginalAvatarInfo;
            }

            loginFlag = true;
            dummyGUI.startLogin = true;
        }

        /// <summary>
        /// Builds the identity fields that the avatar requests share. The requestDevice parameter
        /// hides the field of the same name, so callers pass the integer value.
        /// </summary>
        WWWForm GetDefaultRequestParameter(int requestDevice, string device_uuid, LoginInfomation login)
        {
            var form = new WWWForm();
            form.AddField("character_uuid", login.characterUuid);
            form.AddField("device_uuid", device_uuid);
            form.AddField("account_token", login.accountToken);
            form.AddField("device_platform", requestDevice);
            form.AddField("app_version", UnityEngine.Application.version);

            return form;
        }


        /// <summary>
        /// Returns null for an empty sequence. Otherwise Random.Range with an int maximum excludes
        /// that maximum, so 4 items give an index from 0 to 3. The sequence is enumerated up to
        /// three times, so deferred Where queries are run again on each call.
        /// </summary>
        public T RandomAt<T>(IEnumerable<T> ie) where T : class
        {
            if (!ie.Any()) return null;
            return ie.ElementAt(UnityEngine.Random.Range(0, ie.Count()));
        }

        /// <summary>
        /// Builds a random avatar from master data. It picks a gender, then takes presets, parts
        /// and colors from records of that gender or gender 0. Clothing comes from a preset
        /// coordinate when usePreset is true, or from random parts per category otherwise. Optional
        /// parts and colors that have no record become -1.
        /// </summary>
        public DefaultAvatarContainer.Data RandomAvatarCreate(MasterDataManager masterData, bool usePreset = true)
        {
            var d = new DefaultAvatarContainer.Data();
            // Range(0, 10000) excludes 10000. An odd roll such as 4537 gives gender 1 and an even
            // one such as 4538 gives gender 2, so each is about equally likely.
            var gender = UnityEngine.Random.Range(0, 10000) % 2 == 1 ? 1 : 2;

            // Records with gender 0 fit both genders; color palettes below are not filtered by
            // gender.
            var avatarPartsList = masterData.GetMasterData<AvatarPartsMaster>().GetRecordValues<AvatarPartsRecord>().Where(r => r.gender == gender || r.gender == 0);
            var avatarPresetBodyList = masterData.GetMasterData<AvatarPresetBodyMaster>().GetRecordValues<AvatarPresetBodyRecord>().Where(r => r.gender == gender || r.gender == 0);
            var avatarPresetFaceList = masterData.GetMasterData<AvatarPresetFaceMaster>().GetRecordValues<AvatarPresetFaceRecord>().Where(r => r.gender == gender || r.gender == 0);
            var avatarSkinList = masterData.GetMasterData<AvatarSkinPartsMaster>().GetRecordValues<AvatarSkinPartsRecord>().Where(r => r.gender == gender || r.gender == 0);
            var avatarCoordinateList = masterData.GetMasterData<AvatarCoordinateMaster>().GetRecordValues<AvatarCoordinateRecord>().Where(r => r.gender == gender || r.gender == 0);
            var colorPaletteList = masterData.GetMasterData<ColorPaletteMaster>().GetRecordValues<ColorPaletteRecord>();

            // These four picks are read below without null checks, so the filtered master lists
            // must not be empty for the chosen gender.
            var avatarPresetFace = RandomAt(avatarPresetFaceList);
            var avatarPresetBody = RandomAt(avatarPresetBodyList);
            var avatarCoordinate = RandomAt(avatarCoordinateList);
            var avatarSkin = RandomAt(avatarSkinList);

            // Takes the first Body record rather than a random one; First throws if no record of
            // that category exists.
            var avatarBody = avatarPartsList.First(value => value.mst_category_id == (int)AvatarPartsRecord.Category.Body);

            d.mstAvatarPartsBodyId = avatarBody.id;
            d.mstAvatarPartsSkinId = avatarSkin.id;

            d.gender = gender;
            d.headSize = avatarPresetBody.head_size;
            d.aroundTheChest = avatarPresetBody.around_the_chest;
            d.bust = avatarPresetBody.bust;
            d.waist = avatarPresetBody.waist;
            d.armLength = avatarPresetBody.arm_length;
            d.armThickness = avatarPresetBody.arm_thickness;
            d.torsoLength = avatarPresetBody.torso_length;
            d.shoulderWidth = avatarPresetBody.sholder_width;
            d.hipSize = avatarPresetBody.hip_size;
            d.pelvicWidth = avatarPresetBody.pelvic_width;
            d.footLength = avatarPresetBody.foot_length;
            d.footThickness = avatarPresetBody.foot_thickness;
            d.lowerChinSize = avatarPresetFace.lower_chin_size;
            d.chinSize = avatarPresetFace.chin_size;
            d.chinPosition = avatarPresetFace.chin_position;
            d.cheekBulge = avatarPresetFace.cheek_bulge;
            d.lowerChinProtrusion = avatarPresetFace.lower_chin_protrusion;
            d.lowerChinCracking = avatarPresetFace.lower_chin_cracking;
            d.eyebrowHeight = avatarPresetFace.eyebrow_height;
            d.eyebrowLength = avatarPresetFace.eyebrow_length;
            d.eyebrowThickness = avatarPresetFace.eyebrow_thickness;
            d.betweenTheEyebrows = avatarPresetFace.between_the_eyebrows;
            d.eyebrowAngle = avatarPresetFace.eyebrow_angle;
            d.eyePosition = avatarPresetFace.eye_position;
            d.eyeSize = avatarPresetFace.eye_size;
            d.betweenEyes = avatarPresetFace.between_eyes;
            d.eyeVerticalLength = avatarPresetFace.eye_vertical_length;
            d.eyeHorizontalLength = avatarPresetFace.eye_horizontal_length;
            d.innerCornersOfEyes = avatarPresetFace.inner_corners_of_eyes;
            d.eyelidsHeight = avatarPresetFace.eyelids_height;
            d.eyelashThickness = avatarPresetFace.eyelash_thickness;
            d.eyeCorner = avatarPresetFace.eye_corner;
            d.pupilSize = avatarPresetFace.pupil_size;
            d.nosePosition = avatarPresetFace.nose_position;
            d.noseHeight = avatarPresetFace.nose_height;
            d.widthOfNose = avatarPresetFace.width_of_nose;
            d.noseLength = avatarPresetFace.nose_length;
            d.noseTipAngle = avatarPresetFace.nose_tip_angle;
            d.noseTipSize = avatarPresetFace.nose_tip_size;
            d.mouthPosition = avatarPresetFace.mouth_position;
            d.mouthProtrusion = avatarPresetFace.mouth_protrusion;
            d.lipLength = avatarPresetFace.lip_length;
            d.lipThickness = avatarPresetFace.lip_thickness;
            d.mouthCorner = avatarPresetFace.mouth_corner;
            d.mstAvatarPresetBodyId = avatarPresetBody.id;
            d.mstAvatarPresetFaceId = avatarPresetFace.id;

            if (usePreset)
            {
                d.mstAvatarPartsTopsId = avatarCoordinate.mst_avatar_parts_tops_id;
                d.mstAvatarPartsBottomsId = avatarCoordinate.mst_avatar_parts_bottoms_id;
                d.mstAvatarPartsSocksId = avatarCoordinate.mst_avatar_parts_socks_id;
                d.mstAvatarPartsShoesId = avatarCoordinate.mst_avatar_parts_shoes_id;
                d.mstAvatarPartsAccessoryHeadId = avatarCoordinate.mst_avatar_parts_accessory_head_id;
                d.mstAvatarPartsAccessoryFaceId = avatarCoordinate.mst_avatar_parts_accessory_face_id;
                d.mstAvatarPartsAccessoryChestId = avatarCoordinate.mst_avatar_parts_accessory_chest_id;
                d.mstAvatarPartsAccessoryBackId = avatarCoordinate.mst_avatar_parts_accessory_back_id;
                d.mstAvatarPartsAccessoryRightArmId = avatarCoordinate.mst_avatar_parts_accessory_right_arm_id;
                d.mstAvatarPartsAccessoryLeftArmId = avatarCoordinate.mst_avatar_parts_accessory_left_arm_id;
                d.mstAvatarPartsAccessoryRightEarId = avatarCoordinate.mst_avatar_parts_accessory_right_ear_id;
                d.mstAvatarPartsAccessoryLeftEarId = avatarCoordinate.mst_avatar_parts_accessory_left_ear_id;
                d.mstAvatarCoordinateId = avatarCoordinate.id;
            }
            else
            {
                // Each clothing category is drawn separately, and an empty category gives -1. The
                // left arm, left ear and coordinate ids are always -1 on this path.
                d.mstAvatarPartsTopsId = RandomAt(avatarPartsList.Where(r => r.mst_category_id == (int)AvatarPartsRecord.Category.Tops))?.id ?? -1;
                d.mstAvatarPartsBottomsId = RandomAt(avatarPartsList.Where(r => r.mst_category_id == (int)AvatarPartsRecord.Category.Bottoms))?.id ?? -1;
                d.mstAvatarPartsSocksId = RandomAt(avatarPartsList.Where(r => r.mst_category_id == (int)AvatarPartsRecord.Category.Socks))?.id ?? -1;
                d.mstAvatarPartsShoesId = RandomAt(avatarPartsList.Where(r => r.mst_category_id == (int)AvatarPartsRecord.Category.Shoe))?.id ?? -1;
                d.mstAvatarPartsAccessoryHeadId = RandomAt(avatarPartsList.Where(r => r.mst_category_id == (int)AvatarPartsRecord.Category.AccessoryHead))?.id ?? -1;
                d.mstAvatarPartsAccessoryFaceId = RandomAt(avatarPartsList.Where(r => r.mst_category_id == (int)AvatarPartsRecord.Category.AccessoryFace))?.id ?? -1;
                d.mstAvatarPartsAccessoryChestId = RandomAt(avatarPartsList.Where(r => r.mst_category_id == (int)AvatarPartsRecord.Category.AccessoryChest))?.id ?? -1;
                d.mstAvatarPartsAccessoryBackId = RandomAt(avatarPartsList.Where(r => r.mst_category_id == (int)AvatarPartsRecord.Category.AccessoryBack))?.id ?? -1;
                d.mstAvatarPartsAccessoryRightArmId = RandomAt(avatarPartsList.Where(r => r.mst_category_id == (int)AvatarPartsRecord.Category.AccessoryRightArm))?.id ?? -1;
                d.mstAvatarPartsAccessoryLeftArmId = -1;
                d.mstAvatarPartsAccessoryRightEarId = RandomAt(avatarPartsList.Where(r => r.mst_category_id == (int)AvatarPartsRecord.Category.AccessoryEar))?.id ?? -1;
                d.mstAvatarPartsAccessoryLeftEarId = -1;
                d.mstAvatarCoordinateId = -1;
            }

            // The face part is always the first Face record; only face shape values vary, through
            // the face preset.
            d.mstAvatarPartsFaceId = avatarPartsList.First(value => value.mst_category_id == (int)AvatarPartsRecord.Category.Face).id;

            var hair = RandomAt(avatarPartsList.Where(value => value.mst_category_id == (int)AvatarPartsRecord.Category.Hair));
            // Colors for the hair, eyelash, eyebrow and pupil use the first palette record whose
            // category id equals the parts category. First throws if no such palette record
            // exists.
            var hairColor = colorPaletteList.First(value => value.mst_category_id == (int)AvatarPartsRecord.Category.Hair);
            d.mstAvatarPartsHairId = hair.id;
            d.mstAvatarPartsHairColorPaletteId = hairColor.id;

            var eyelash = RandomAt(avatarPartsList.Where(value => value.mst_category_id == (int)AvatarPartsRecord.Category.Eyelash));
            var eyelashColor = colorPaletteList.First(value => value.mst_category_id == (int)AvatarPartsRecord.Category.Eyelash);

            d.mstAvatarPartsEyelashId = eyelash.id;
            d.mstAvatarPartsEyelashColorPaletteId = eyelashColor.id;

            var eyebrow = RandomAt(avatarPartsList.Where(value => value.mst_category_id == (int)AvatarPartsRecord.Category.Eyebrow));
            var eyebrowColor = colorPaletteList.First(value => value.mst_category_id == (int)AvatarPartsRecord.Category.Eyebrow);

            d.mstAvatarPartsEyebrowId = eyebrow.id;
            d.mstAvatarPartsEyebrowColorPaletteId = eyebrowColor.id;

            var pupil = RandomAt(avatarPartsList.Where(value => value.mst_category_id == (int)AvatarPartsRecord.Category.Pupil));
            var pupilColor = colorPaletteList.First(value => value.mst_category_id == (int)AvatarPartsRecord.Category.Pupil);

            d.mstAvatarPartsPupilId = pupil.id;
            d.mstAvatarPartsPupilColorPaletteId = pupilColor.id;

            var eyeShadow = RandomAt(avatarPartsList.Where(value => value.mst_category_id == (int)AvatarPartsRecord.Category.EyeShadow));
            var eyeShadowColor = RandomAt(colorPaletteList.Where(value => value.mst_category_id == (int)AvatarPartsRecord.Category.EyeShadow));

            // Optional makeup parts and their colors are each drawn separately; a missing part or
            // color gives -1 rather than an error.
            d.mstAvatarPartsCheekId = eyeShadow != null ? eyeShadow.id : -1;
            d.mstAvatarPartsCheekColorPaletteId = eyeShadowColor != null ? eyeShadowColor.id : -1;

            var eyeLip = RandomAt(avatarPartsList.Where(value => value.mst_category_id == (int)AvatarPartsRecord.Category.Lip));
            var eyeLipColor = RandomAt(colorPaletteList.Where(value => value.mst_category_id == (int)AvatarPartsRecord.Category.Lip));

            d.mstAvatarPartsLipId = eyeLip != null ? eyeLip.id : -1;
            d.mstAvatarPartsLipColorPaletteId = eyeLipColor != null ? eyeLipColor.id : -1;

            var cheek = RandomAt(avatarPartsList.Where(value => value.mst_category_id == (int)AvatarPartsRecord.Category.Cheek));
            var cheekColor = RandomAt(colorPaletteList.Where(value => value.mst_category_id == (int)AvatarPartsRecord.Category.Cheek));

            d.mstAvatarPartsEyeShadowId = cheek != null ? cheek.id : -1;
            d.mstAvatarPartsEyeShadowColorPaletteId = cheekColor != null ? cheekColor.id : -1;

            var facePaint = RandomAt(avatarPartsList.Where(value => value.mst_category_id == (int)AvatarPartsRecord.Category.FacePaint));

            d.mstAvatarPartsFacePaintId = -1;

            return d;
        }
    }
}
