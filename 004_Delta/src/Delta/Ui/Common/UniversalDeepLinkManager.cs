/*
 * Takes deep links from the UniversalDeepLinking plugin, queues them, and, once enabled, handles
 * one per frame. A link whose text begins with the app's scheme has its query decoded into a
 * static parameter table, which other code reads through GetParameter and IsExistsKey. When the
 * event-code key is present and the app is not running under cloud gaming, DirectLinkExec asks the
 * server's /direct_link/allow endpoint for that event's settings and copies the response into
 * AppConfig and UserInfoManager. It then chooses between the title-screen check, an automatic room
 * transition and a return to title, based on the saved character uuid, the link's user id and the
 * current room. Initialize must run before links are received.
 */
using Delta.Avatar;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using Delta.Platforms;
using Delta.SaveData;
using Delta.Ui.GameMenu;
using Delta.Ui.Title;
using ImaginationOverflow.UniversalDeepLinking;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace Delta.Ui.Common
{
    //-------------------------------------------------------
    // ユニバーサルリンク管理クラス
    //-------------------------------------------------------
    public class UniversalDeepLinkManager : SingletonMonoBehaviour<UniversalDeepLinkManager>
    {
        //====================================================
        // 定数
        //====================================================
        public const string URLSchemeNameDelta = "xrcloud";
        /// <summary>
        /// Accepted links must carry this host; DecodeQueryParameters compares it with Uri.Host.
        /// </summary>
        public const string URLSchemeHost = "launch";

        // クエリパラメータキー一覧
        public const string SelectWorldStartKey = "rm";
        public const string CreateWorldCheckKey = "ch";
        public const string WorldNearCastKey = "nc";
        public const string EventCodeKey = "ec";
        public const string ClientLaunchModeKey = "m";
        public const string DeviceTypeKey = "mobile";

        public const string TcgUserIdKey = "tcg_user_id";
        public const string TokenKey = "token";
        public const string UserIdKey = "user_id";

        //並列人口を決めるIdを付与するキー名
        public const string Parallelkey = "parallel";

        /// <summary>
        /// Cleared when each allow request starts and set only after its success callback has run,
        /// so other code can poll it to learn that the request finished.
        /// </summary>
        [HideInInspector]
        public bool isEndDirectLinkAllow = false;

        /// <summary>
        /// Set inside the allow callback on the path for players who already have a saved
        /// character.
        /// </summary>
        [HideInInspector]
        public bool isReDirectLinkAllow = false;

        [SerializeField, Header("入力フォーマット [ xrcloud://launch?ec=event_????&m=cg ]")]
        private string debugUri = null;

        static string urlSchemeName = null;

        /// <summary>
        /// Built once and cached in the static field, so later changes to WebRequestManager.URLtype
        /// have no effect. For a non-Release connection type the result is "xrcloud-" followed by
        /// the type name, with the whole string lowercased.
        /// </summary>
        static string URLSchemeName
        {
            get
            {
                if (!string.IsNullOrEmpty(urlSchemeName))
                {
                    return urlSchemeName;
                }

                if (AppConfig.projectId == ProjectType.XRClound)
                {
                    urlSchemeName = URLSchemeNameDelta;
                }
                else
                {
                    urlSchemeName = URLSchemeNameDelta;
                }

                if (WebRequestManager.URLtype != WebRequestManager.ConnectURLtype.Release)
                {
                    urlSchemeName += "-" + WebRequestManager.URLtype;
                    urlSchemeName = urlSchemeName.ToLower();
                }

                return urlSchemeName;
            }
        }

        /// <summary>
        /// LinkActivated compares this prefix with the raw link case-insensitively.
        /// </summary>
        public static string URLScheme { get { return URLSchemeName + "://launch"; } }

        /// <summary>
        /// While false, Update leaves queued links untouched; they keep accumulating until
        /// SetLinkActivatedEnable(true) is called.
        /// </summary>
        private bool linkActivatedEnable = false;

        /// <summary>
        /// Holds the data block of the most recent successful allow response.
        /// </summary>
        public DirectLinkAllowResourceData GetDirectLinkAllowEventData { get; private set; }

        /// <summary>
        /// デバイスの状態
        /// </summary>
        public enum DeviceType
        {
            /// <summary>
            /// 無止状態
            /// </summary>
            None = 0,

            /// <summary>
            /// PCの状態
            /// </summary>
            Pc,

            /// <summary>
            /// スマートフォンの状態
            /// </summary>
            Smartphone,
        }

        /// <summary>
        /// Set by DirectLinkAllow from the "mobile" parameter as a number: "1" gives Pc, "2" gives
        /// Smartphone, and a missing or unparsable value leaves None.
        /// </summary>
        public DeviceType deviceType = DeviceType.None;


        //====================================================
        // User Properties
        //====================================================
        public static bool IsLaunchWithEventCode { get { return UniversalDeepLinkManager.IsExistsKey(EventCodeKey); } }
        /// <summary>
        /// Also true before any link has arrived, because the table is empty then.
        /// </summary>
        public static bool IsGuestDirectLink { get { return !IsExistsKey(TokenKey); } }
        //====================================================
        // Private Parameters
        //====================================================
        private List<LinkActivation> linkActivatedRequests = new List<LinkActivation>();
        /// <summary>
        /// Static and replaced as a whole by each accepted link, so keys from an earlier link do
        /// not survive a later one.
        /// </summary>
        private static Dictionary<string, string> parameters = new Dictionary<string, string>();

        //====================================================
        // Public Methods
        //====================================================
        public static Dictionary<string, string> DecodeQueryParameters(Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException("uri");
            }

            // A different scheme or host, or an empty query, yields an empty table rather than an
            // error; LinkActivated stores even that empty table, clearing earlier parameters.
            if (uri.Scheme != URLSchemeName || uri.Host != URLSchemeHost || uri.Query.Length == 0)
            {
                return new Dictionary<string, string>();
            }

            // Splits on '&' or ';' and each pair on '='. For "a=b=c" the value is rejoined as
            // "b=c"; a bare key maps to "". Repeated keys are joined with commas, so "rm=1&rm=2"
            // gives rm "1,2". An empty key segment such as "=x" yields the key "" with the
            // value "x". Keys and values are unescaped after splitting.
            return uri.Query.TrimStart('?')
                .Split(new[] { '&', ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(parameter => parameter.Split(new[] { '=' }, StringSplitOptions.None).Select(part => UnityWebRequest.UnEscapeURL(part)).ToArray())
                .GroupBy(
                    parts => parts[0],
                    parts => parts.Length > 2 ? string.Join("=", parts, 1, parts.Length - 1) : parts.Length > 1 ? parts[1] : ""
                ).ToDictionary(
                    grouping => grouping.Key,
                    grouping => string.Join(",", grouping)
                );
        }

        public static bool IsExistsKey(string key)
        {
            // The lookup uses the dictionary's default comparer, so keys match case-sensitively.
            return parameters.Count != 0 && parameters.ContainsKey(key);
        }

        /// <summary>
        /// パラメータを取得する。
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GetParameter(string key)
        {
            if (!IsExistsKey(key))
            {
                return "";
            }

            // Example: a token arriving as "abc//" is returned as "abc"; the stored value is left
            // unchanged.
            if (key == TokenKey)
            {
                // トークン文字列で末尾に/が入っているのが、接続部分の文字列処理的によくないので、末尾の/を削除
                return parameters[key].TrimEnd('/');
            }
            else
            {
                return parameters[key];
            }
        }

        public static void SetParameter(string key, string value)
        {
            // Adds the key or overwrites it, so parameters can be injected without any link having
            // arrived.
            if (parameters.ContainsKey(key))
            {
                parameters[key] = value;
            }
            else
            {
                parameters.Add(key, value);
            }
        }

        public static void RemoveParameter(string key)
        {
            // Removing a key that is not present does nothing.
            if (parameters.ContainsKey(key))
            {
                parameters.Remove(key);
            }
        }

        public static void RemoveAllParameter()
        {
            parameters.Clear();
        }
        //====================================================
        // ライフサイクル
        //====================================================
        public void Initialize()
        {
            Debug.Log($"[UniversalDeepLinkingManager.Initialize] Initialize");
            // Keeps this manager, and with it the plugin subscription made next, alive across
            // scene loads.
            DontDestroyOnLoad(this);

            // ユニバーサルリンク登録
            DeepLinkManager.Instance.LinkActivated += LinkActivatedRequest;

            // 直接起動か判定フラグ
            isEndDirectLinkAllow = false;
            isReDirectLinkAllow = false;
        }

        public void Update()
        {
            if (!linkActivatedEnable)
            {
                return;
            }
            // Only the oldest request is handled each frame; it is removed after handling.
            if (linkActivatedRequests.Count > 0)
            {
                Debug.LogError($"現状は同時に複数URLスキームが呼ばれることはないが\n同時に複数のURLスキームが飛んでくる場合は、1リクエスト終了後に実行する制御が必要かも…");
                LinkActivated(linkActivatedRequests[0]);
                linkActivatedRequests.RemoveAt(0);
            }
        }

        private void OnDestroy()
        {
            // Detaches from the plugin so a destroyed manager no longer receives links.
            DeepLinkManager.Instance.LinkActivated -= LinkActivatedRequest;
        }

        // ユニバーサルリンクが起動要求
        public void LinkActivatedRequest(LinkActivation s)
        {
            // Handling is deferred to Update so that it only happens once links are enabled.
            linkActivatedRequests.Add(s);
        }

        public void LinkActivated(LinkActivation s)
        {
            // StripQuery keeps the query string, which may hold the token, out of the log.
            Debug.Log($"[UniversalDeepLinkingManager.LinkActivated] Uri : {StripQuery(s.Uri)}");
            // Blank links are dropped before parsing because Uri construction would have nothing
            // to parse.
            if (string.IsNullOrWhiteSpace(s.Uri))
            {
                return;
            }

            // 改行と末尾の/を除去する
            string uri = s.Uri.TrimEnd('/').Replace("\n", "").Replace("\r", "");

            // Logs the cleaned link with its trailing slashes and line breaks removed.
            Debug.Log($"[UniversalDeepLinkingManager.LinkActivated] Uri : {StripQuery(uri)}");

            // Uriが URLScheme から始まらない場合、無視
            if (!uri.StartsWith(URLScheme, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            // The Uri built here is what DecodeQueryParameters checks against the scheme and host.
            parameters = DecodeQueryParameters(new Uri(uri));

            foreach (var param in parameters)
            {
                // The token's value is masked as "***" in the log.
                string value = param.Key == TokenKey ? "***" : param.Value;
                Debug.Log($"[UniversalDeepLinkingManager.LinkActivated] Parameters - Key : {param.Key}, Value : {value}");
            }

            // Under cloud gaming the parameters are still stored, but no allow request is sent.
            if (!AppConfig.IsCloudGaming)
            {
                if (IsExistsKey(EventCodeKey))
                {
                    DirectLinkExec();
                }
            }
        }

        private static string StripQuery(string uri)
        {
            if (string.IsNullOrEmpty(uri))
            {
                return uri;
            }
            int index = uri.IndexOf('?');
            return index < 0 ? uri : uri.Substring(0, index);
        }

        /// <summary>
        /// リンクの状態のパラメーターを取得する処理
        /// </summary>
        public void DirectLinkExec()
        {
            // These values are read before the request is sent; roomUuid is the room joined at
            // this moment, and it is empty when UserInfoManager is absent.
            string characterUuid = SaveDataManager.GetString_Environment("CharacterUuid", "");
            LoginInfomation loginInfomation = SingletonMonoBehaviour<UserInfoManager>.HasInstance ? SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo : null;
            string accountMailAddress = loginInfomation?.accountMail ?? "";
            RoomInfo joinRoomInfo = SingletonMonoBehaviour<UserInfoManager>.HasInstance ? SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.JoinRoomInfo : null;
            string roomUuid = joinRoomInfo?.roomUuid ?? "";
            if (string.IsNullOrEmpty(characterUuid))
            {
                // 初回ステージ
                DirectLinkAllow(() =>
                {
                    // A link without a token turns auto-login on; the setting is saved before the
                    // title screen rechecks the launch.
                    AppConfig.AutoLoginEnabled = IsGuestDirectLink;
                    SaveDataManager.SetBool_Environment("AutoLoginEnabled", AppConfig.AutoLoginEnabled);
                    SaveDataManager.Save_Environment();

                    if (SceneManager.Instance.CurrentScene == SceneManager.SceneName.Normerel_Title &&
                       MenuSingleton<TitleUi>.HasInstance)
                    {
                        MenuSingleton<TitleUi>.Instance.CheckDirectLinkLaunch();
                    }
                });
            }
            else if (!string.IsNullOrEmpty(characterUuid) || !string.IsNullOrEmpty(roomUuid))
            {
                // Reached whenever a character uuid is saved.
                DirectLinkAllow(() =>
                {
                    isReDirectLinkAllow = true;
                    // Read inside the callback, after DirectLinkAllow has stored the response's
                    // room, so this is the link's target room, compared below with the room
                    // captured before the request.
                    string loginWorldUuid = SingletonMonoBehaviour<UserInfoManager>.Instance?.LoginWorldUuid ?? "";
                    string userId = GetParameter(UserIdKey);
                    if (!string.IsNullOrEmpty(userId))
                    {
                        AppConfig.AutoLoginEnabled = IsGuestDirectLink;
                        SaveDataManager.SetBool_Environment("AutoLoginEnabled", AppConfig.AutoLoginEnabled);
                        SaveDataManager.Save_Environment();
                        // Same user: on the title screen the launch is rechecked; elsewhere a
                        // transition starts only if no room is joined or the target differs. For
                        // example, joined "A" with target "B" moves to the new room, while "A" and
                        // "A" stays put.
                        if (characterUuid == userId)
                        {
                            if (SceneManager.Instance.CurrentScene == SceneManager.SceneName.Normerel_Title)
                            {
                                if (MenuSingleton<TitleUi>.HasInstance)
                                {
                                    MenuSingleton<TitleUi>.Instance.CheckDirectLinkLaunch();
                                }
                            }
                            else if (string.IsNullOrWhiteSpace(roomUuid) || roomUuid != loginWorldUuid)
                            {
                                if (SingletonMonoBehaviour<MainScene>.HasInstance)
                                {
                                    StartCoroutine(SingletonMonoBehaviour<MainScene>.Instance.ReDirectLinkAutoTransition());
                                }
                            }
                        }
                        else
                        {
                            // ゲストアバター変更(キャラクター切り替え)
                            SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.DeviceInfo.SetUuid();
                            // A different user id gets a new device uuid, which is saved before
                            // the title screen takes over.
                            SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.DeviceInfo.SavePrefs();
                            if (SceneManager.Instance.CurrentScene == SceneManager.SceneName.Normerel_Title)
                            {
                                if (MenuSingleton<TitleUi>.HasInstance)
                                {
                                    MenuSingleton<TitleUi>.Instance.CheckDirectLinkLaunch();
                                }
                            }
                            else if (SingletonMonoBehaviour<MainScene>.HasInstance)
                            {
                                SingletonMonoBehaviour<MainScene>.Instance.BackToTitle();
                            }
                        }
                    }
                    else
                    {
                        // Without a user id, the current auto-login setting is persisted
                        // unchanged.
                        SaveDataManager.SetBool_Environment("AutoLoginEnabled", AppConfig.AutoLoginEnabled);
                        SaveDataManager.Save_Environment();
                        if (SceneManager.Instance.CurrentScene == SceneManager.SceneName.Normerel_Title)
                        {
                            if (MenuSingleton<TitleUi>.HasInstance)
                            {
                                MenuSingleton<TitleUi>.Instance.CheckDirectLinkLaunch();
                            }
                        }
                        else
                        {
                            if (!string.IsNullOrWhiteSpace(accountMailAddress))
                            { //userIdが代入されていない時アカウント情報があるかどうか
                                if (SingletonMonoBehaviour<MainScene>.HasInstance)
                                {
                                    SingletonMonoBehaviour<MainScene>.Instance.BackToTitle();
                                }
                                // With account mail present, the player is sent back to title and
                                // the quick-device data is cleared.
                                TitleUi.ClearDeviceQuick();
                            }
                            else if (roomUuid != loginWorldUuid)
                            {
                                // Without account mail, a transition runs only when the joined
                                // room differs from the target.
                                if (SingletonMonoBehaviour<MainScene>.HasInstance)
                                {
                                    StartCoroutine(SingletonMonoBehaviour<MainScene>.Instance.ReDirectLinkAutoTransition());
                                }
                            }
                        }
                    }
                });
            }
        }

        /// <summary>
        /// URLスキームからパラメーターを取得し、直接起動の許可をサーバーへ問い合わせる
        /// </summary>
        private void DirectLinkAllow(Action apiCompleteCallback = null)
        {
            // Reset before sending, so the flag stays false if the request fails.
            isEndDirectLinkAllow = false;

            string eventCode = GetParameter(EventCodeKey);
            // The token passes through GetParameter, so trailing slashes are already trimmed; a
            // missing event code or token is sent as "".
            string deviceToken = GetParameter(TokenKey);

            try
            {
                deviceType = DeviceType.None;
                string dt = GetParameter(DeviceTypeKey);

                if (!string.IsNullOrEmpty(dt))
                {
                    // int.Parse throws on non-numeric text, and the catch below leaves None in
                    // place; a number outside the enum is cast without an error.
                    deviceType = (DeviceType)int.Parse(dt);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            Debug.Log($"初期イベント {eventCode}");

            BaseRequestData req = DirectLinkAllowContainer.GetRequestData(eventCode, deviceToken);

            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("/direct_link/allow", WebRequestManager.ReceiveType.Json, req,
                () =>
                {
                    // The success callback parses the JSON text the manager has just received.
                    DirectLinkAllowResponse res = DirectLinkAllowContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);

                    string roomUuid = res.__dat.roomUuid;

                    // 起動とリンクのモード、簡易ログインの有無
                    AppConfig.LinkClicked = true;

                    // 最初に確定しているゲスト接続情報を更新する
                    AppConfig.IsJoinGuest = res.__dat.isJoinGuest;
                    AppConfig.IsProfileExchange = res.__dat.isProfileExchange;
                    AppConfig.IsUseAllAbility = res.__dat.isUseAllAbility;
                    AppConfig.TicketURL = res.__dat.ticketURL;
                    AppConfig.AvatarBinaryCode = res.__dat.avatarBinaryCode;

                    // イベントコードを格納
                    AppConfig.EventCode = eventCode;
                    GetDirectLinkAllowEventData = res.__dat;

                    //LoginWorldUuid にroomUuidを格納
                    SingletonMonoBehaviour<UserInfoManager>.Instance.LoginWorldUuid = roomUuid;
                    Debug.Log($"初期ワールド {roomUuid}");

                    // UIごとの処理分岐が発生するため、Callbackで処理を呼ぶ
                    if (apiCompleteCallback != null)
                    {
                        // Runs after AppConfig and LoginWorldUuid have been updated, which
                        // DirectLinkExec's branches rely on.
                        apiCompleteCallback();
                    }

                    // Set only on success; DirectLinkAllowContainer.ErrorHandling takes the
                    // failure path and leaves it false.
                    isEndDirectLinkAllow = true;
                },
                DirectLinkAllowContainer.ErrorHandling);
        }

        /// <summary>
        /// Opens or closes the gate that Update checks before handling queued links.
        /// </summary>
        public void SetLinkActivatedEnable(bool enable)
        {
            this.linkActivatedEnable = enable;
        }
    }

}
