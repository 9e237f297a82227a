/*
 * Fetches the paid-event tickets a character has bought and defines the data used by those and
 * related ticket replies. TicketBoughtListContainer.Request builds the request with product_name
 * taken from AppConfig.ticketBoughtProductName and sends it to ticket/bought_list through
 * WebRequestManager. It then parses the manager's shared JsonText and passes the result to the
 * success action. The reply nests four EventTicketInfo arrays. Each ticket holds EventAreaInfo
 * venues, which in turn hold avatar, parallel-world and near-cast data. EventAreaInfo can also
 * strip a leading folder-style prefix from an area name.
 */
using System;
using Delta.Core.Utility;
using Delta.Network.WebRequest;
using UnityEngine;

namespace Delta.Network.Container
{
    /// <summary>
    /// 有料イベント：購入済みチケット取得
    /// </summary>
    public class TicketBoughtListContainer
    {
        public const string URL = "ticket/bought_list";

        /// <summary>
        /// JsonText の変換
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static TicketBoughtListResponse GetResponse(string json)
        {
            return JsonUtility.FromJson<TicketBoughtListResponse>(json);
        }

        /// <summary>
        /// リクエスト用データの生成
        /// </summary>
        /// <param name="character_uuid"></param>
        /// <param name="device_platform"></param>
        /// <param name="product_name"></param>
        /// <returns></returns>
        public static BaseRequestData GetRequestData(string character_uuid, int device_platform, string product_name)
        {
            BaseRequestData requestData = new BaseRequestData();

            requestData.AddField("character_uuid", character_uuid);
            requestData.AddField("device_platform", device_platform);
            // product_name is added only when it is non-null and non-empty. With an empty value
            // the body carries just the uuid and the platform.
            if (!string.IsNullOrEmpty(product_name))
            {
                requestData.AddField("product_name", product_name);
            }

            return requestData;
        }

        /// <summary>
        /// サーバーにチケットの購入済み一覧をリクエスト
        /// </summary>
        public static void Request(
            string character_uuid,
            int device_platform,
            Action<TicketBoughtListResponse> success,
            Action<int, ErrorContainer> failure)
        {
            // The product name is read from AppConfig each time Request runs, so callers of
            // Request do not choose it. The success lambda parses the shared JsonText when it
            // fires.
            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(URL,
                WebRequestManager.ReceiveType.Json, GetRequestData(character_uuid, device_platform, AppConfig.ticketBoughtProductName),
            () =>
            {
                var response = GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                // A null success action is skipped after parsing.
                success?.Invoke(response);
            }, failure);
        }
    }

    [System.Serializable]
    public class TicketBoughtListResponse : BaseResponse
    {
        public EventTicketInfoData __dat;
    }

    /// <summary>
    /// Also the __dat type of TicketOrganizationListResponse, so the bought list and the
    /// organization list share these four arrays.
    /// </summary>
    [System.Serializable]
    public class EventTicketInfoData
    {
        public EventTicketInfo[] eventTicketOfficialInfos;      // 公式チケット情報
        public EventTicketInfo[] eventTicketOrganizationInfos;  // 団体チケット情報
        public EventTicketInfo[] eventTicketExamInfos;          // 審査チケット情報
        public EventTicketInfo[] eventTicketBoughtInfos;        // 購入済みチケット情報
    }

    [System.Serializable]
    public class EventTicketInfo
    {
        /**
         * @brief   ダウンロード対策アセットバンドル利用可否判定
         */
        public bool isLoadMeasures;                 // ダウンロード対策アセットバンドル利用可否

        /**
        * @brief  団体アカウント情報
        */
        public int organizationId;                   // 団体ID
        public int eventId;                          // 有料枠ID
        public string name;                          // 有料枠名
        /// <summary>
        /// description, the thumbnail code and the two URL fields start as null rather than empty
        /// strings, so code reading them has to allow for null.
        /// </summary>
        public string description = null;            // 有料枠の説明
        public string thumbnailBinaryCode = null;    // 有料枠のサムネイル

        public bool isUseFacePicture = false;        // 指定枠では顔画像を使用するか
        public bool isProfileExchange = false;       // プロフィール交換可否
        public bool isUseCamera = false;             // 指定枠でカメラ画面を利用するか
        public bool isPicInPicSingle = false;        // カメラ画面のPinP（単体）
        public bool isPicInPicList = false;          // カメラ画面のPinP（一覧）

        public int cameraBitrate;                    // カメラビットレート
        public int panelBitrate;                     // カメラPinPビットレート

        public int ticketType;                       // 枠の種類（0:公式、1:団体、2:審査）

        public int accountGrade;                     // 利用可能アカウント区分用リスト(数値指定)
        public int price;                            // 参加費

        public int periodSetting;                    // チケット有効期限設定
        public string startDate;                     // 公開開始時間
        public string endDate;                       // 公開終了時間
        public string kickEnded;                     // キック終了時間
        public int eventStatus;                      // チケットステータス

        public string ticketPreviewURL = null;       // 枠プレビュー用URL
        public string ticketURL = null;              // 枠申込用URL

        public bool enabledDevicePC;                 // 対応デバイス(PC)
        public bool enabledDeviceSmartPhone;         // 対応デバイス(SP)
        public bool enabledDeviceVIVE;               // 対応デバイス(HMD)
        public bool enabledDeviceOculusQuest;        // 対応デバイス(HMD)

        public int joinTotal;                        // 全有料枠の予約済み人数合計

        /**
        * @brief  会場情報
        */
        public EventAreaInfo[] eventAreaInfos = null;     // 会場情報
    }

    [System.Serializable]
    public class EventAreaInfo
    {
        /// <summary>
        /// A ulong like roomId further down; the two arrive as separate fields.
        /// </summary>
        public ulong id;                                // 会場ID（枠ID）
        public string name;                             // 会場名
        public string description;                      // 会場の説明
        public string thumbnailBinaryCode;              // 会場のサムネイル

        public string roomUuid;                         // ROOM_CODE（部屋コード）
        public bool isOfficialWorld = false;            // 公式ワールドの有無
        public bool isParallel = false;                 // パラレルの有無
        public string binaryCode = "";                  // バイナリコード
        public int binaryVersion = -1;                  // バイナリのバージョン
        public int binarySize;                          // バイナリのサイズ
        public SubBinaryInfo[] subBinaryInfo = null;    // 部分ダウンロードバイナリリスト

        public int characterId;                         // 作ったユーザーのID
        public bool needPassword = false;               // パスワード使うか
        public string roomPassword;                     // パスワード

        public int joinNum;                             // 現在参加人数
        public int joinRealNum;                         // 参加人数(リアル)
        public int joinMax;                             // 最大参加人数
        public string startDate;                        // 公開開始日時
        public bool isInvisible;                        // 部屋をみえなくする
        public string endDate;                          // 終了日時
        public ParallelInfo[] parallelInfos = null;     // パラレルワールド情報(出現対象、位置、角度情報、時間)
        public bool isUseDefaultAvatar;
        public bool isARSupportedArea = false;          // ARのサポートの有無

        public EventAvatarInfo[] eventAvatarInfos = null;     // 会場情報
        public NearCastRange[] nearCastRanges = null;         // 指定部屋内の範囲決め（n近傍音声、映像配信範囲）
        public int conversationalDistance = 0;          // 会話可能距離
        public int audibleDistance = 0;                 // 聞取可能距離
        public bool isPutInRoom = false;                  // このルームに入ったか判定する
        public ulong roomId = 0;                        // 会場のID
        public int nearDistance = 0;                    // カメラ設定情報(カメラの範囲設定)
        public int farDistance = 0;                     // カメラ設定情報(カメラの範囲設定)
        public bool isScreenShotCameraEnabled = false;  // スクリーンショットカメラの利用可否


        /// <summary>
        /// Matches, from the start, an optional slash, then the shortest run of characters up to
        /// the next slash, with that slash included. For "/abc/stage", group 0 is "/abc/" and group
        /// 1 is "abc". "stage" has no slash and does not match.
        /// </summary>
        public const string FOLDER_NAME_REGEX = @"^\/?(.*?)\/";
        /// <summary>
        /// The values are regex group numbers. TAG is group 0, the whole match with its slashes,
        /// and FOLDER_NAME is group 1, the text between them.
        /// </summary>
        public enum FolderNameRegexParam
        {
            TAG = 0,
            FOLDER_NAME = 1
        }
        /// <summary>
        /// Returns whether areaName matches. tag and folderName are overwritten only on a match;
        /// otherwise they keep the caller's values. A null areaName makes Regex.IsMatch throw
        /// ArgumentNullException.
        /// </summary>
        public static bool GetFolderNameRegexParam(string areaName, ref string tag, ref string folderName)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(FOLDER_NAME_REGEX);
            var match = regex.IsMatch(areaName);

            if(match)
            {
                // The input is matched a second time to read the groups. Both calls see the same
                // string, so the result agrees with IsMatch.
                System.Text.RegularExpressions.Match result1 = regex.Match(areaName);
                tag = result1.Groups[(int)FolderNameRegexParam.TAG].Value;
                folderName = result1.Groups[(int)FolderNameRegexParam.FOLDER_NAME].Value;
            }

            return match;
        }
        /// <summary>
        /// Removes the matched prefix: "/abc/stage" gives the tag "/abc/" and returns "stage". A
        /// name with no slash is returned unchanged. Replace removes every occurrence of the tag,
        /// so "a/b/a/" gives the tag "a/" and returns "b/".
        /// </summary>
        public static string GetAreaName(string areaName)
        {
            string tag = string.Empty;
            string folderName = string.Empty;

            if(!GetFolderNameRegexParam(areaName, ref tag, ref folderName))
                return areaName;

            return areaName.Replace(tag, "");
        }
    }

    /// <summary>
    /// An avatar entry held in an EventAreaInfo's eventAvatarInfos array.
    /// </summary>
    [System.Serializable]
    public class EventAvatarInfo
    {
        public string id;                           // 会場ID（枠ID）
        public string name;                         // 会場名
        public string description;                  // 会場の説明
        public string thumbnailBinaryCode;          // 会場のサムネイル
        public int characterId;                     // 作ったという人のID
        public bool isOfficialAvatar;               // 公式アバター
        public bool guestDisabled;                  // ゲスト制限

        public string binaryCode;                   // ミニワールドのコード
        public int binaryVersion;                   // ミニワールドのバージョン
        public string binaryPath;                   // ビルトインアセットバンドル格納場所
        public string publicGrade;                  // 公開
        public string publicStarted;                // 開始
        public string publicEnded;                  // エンド
        public string created;                      // 公開開始日時
        public string modified;                     // 公開終了日時

        /// <summary>
        /// The three movement permissions start as true, so a new entry allows moving, jumping and
        /// rotating until they are set false.
        /// </summary>
        public bool isCanMove = true;               // アバターで移動が出来るか
        public bool isCanJump = true;               // アバターでジャンプが出来るか
        public bool isCanRotate = true;             // アバターで回転が出来るか
    }

    /// <summary>
    /// 音声チャットサーバー接続情報
    /// </summary>
    [System.Serializable]
    public class VoiceChatServerInfo
    {
        public string host;     // IPアドレスまたはFQDN
        /// <summary>
        /// The port is a string rather than an int.
        /// </summary>
        public string port;     // ポート番号
        public string wsHost;   // WebSocketサーバーのアドレス
    }

    /// <summary>
    /// カメラ共有サーバー接続情報
    /// </summary>
    [System.Serializable]
    public class ShareCameraServerInfo
    {
        /// <summary>
        /// Has the same three string fields as VoiceChatServerInfo but is kept as a separate type.
        /// </summary>
        public string host;     // IPアドレスまたはFQDN
        public string port;     // ポート番号
        public string wsHost;   // WebSocketサーバーのアドレス
    }
}
