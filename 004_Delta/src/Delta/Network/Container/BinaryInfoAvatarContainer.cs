namespace Delta.Network.Container
{
    using UnityEngine;
    /// <summary>
    /// The class is used only statically, through URL and the two helpers.
    /// </summary>
    public class BinaryInfoAvatarContainer : MonoBehaviour
    {
        /// <summary>
        /// URL
        /// </summary>
        public static string URL = "binary/info/avatar";
        /// <summary>
        /// レスポンスをパース
        /// </summary>
        public static BinaryInfoAvatarResponse GetResponse(string json)
        {
            // The returned object's binaryInfo is a class, so it is null when the reply holds no
            // "binaryInfo" key.
            return JsonUtility.FromJson<BinaryInfoAvatarResponse>(json);
        }
        /// <summary>
        /// リクエストデータ作成
        /// </summary>
        /// <param name="binary_code">バイナリーコード</param>
        public static BaseRequestData GetRequestData(string binary_code)
        {
            BaseRequestData data = new BaseRequestData();
            // The binary code alone identifies the avatar; the user identity comes from the
            // constructor's common fields.
            data.AddField("binary_code", binary_code);
            return data;
        }
    }

    [System.Serializable]
    public class BinaryInfoAvatarResponse : BaseResponse
    {
        /// <summary>
        /// レスポンス情報
        /// </summary>
        public BinaryInfoAvatarData __dat;
    }

    [System.Serializable]
    public class BinaryInfoAvatarData
    {
        /// <summary>
        /// ユーザー情報
        /// </summary>
        public BinaryInfoAvatarInfo binaryInfo;
    }

    /// <summary>
    /// IDs are strings in this type, while BinaryInfoContainer.BinaryInfo declares binaryId and
    /// characterId as int.
    /// </summary>
    [System.Serializable]
    public class BinaryInfoAvatarInfo
    {
        /// <summary>
        /// アバターID
        /// </summary>
        public string binaryId;
        /// <summary>
        /// 所持者ID
        /// </summary>
        public string characterId;
        /// <summary>
        /// アバターコード
        /// </summary>
        public string binaryCode;
        /// <summary>
        /// 利用可能な最小バージョンコード
        /// </summary>
        public string requiredAppVersion;
        /// <summary>
        /// 推奨バージョンコード
        /// </summary>
        public string recommendAppVersion;
        /// <summary>
        /// アバター名
        /// </summary>
        public string binaryName;
        /// <summary>
        /// アバター紹介文
        /// </summary>
        public string binaryProfile;
        /// <summary>
        /// アバターWin用ハッシュ
        /// </summary>
        public string binaryHashWin;
        /// <summary>
        /// アバターMac用ハッシュ
        /// </summary>
        public string binaryHashMac;
        /// <summary>
        /// アバターAndroid用ハッシュ
        /// </summary>
        public string binaryHashAndroid;
        /// <summary>
        /// アバターiOS用ハッシュ
        /// </summary>
        public string binaryHashIos;
        /// <summary>
        /// アバターVRM用ハッシュ
        /// </summary>
        public string binaryHashVrm;
        /// <summary>
        /// アバターパス
        /// </summary>
        public string binaryPath;
        /// <summary>
        /// サムネイルパス
        /// </summary>
        public string thumbnailPath;
        /// <summary>
        /// 公開ステータス
        /// </summary>
        public int publicGrade;
        /// <summary>
        /// 公開開始日
        /// </summary>
        public string publicStarted;
        /// <summary>
        /// 公開終了日
        /// </summary>
        public string publicEnded;
        /// <summary>
        /// アバターバージョン
        /// </summary>
        public int binaryVersion = -1;
        /// <summary>
        /// 作成日時
        /// </summary>
        public string created;
        /// <summary>
        /// 編集日時
        /// </summary>
        public string modified;
    }
}
