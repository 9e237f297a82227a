/*
 * Holds the PC login reply: LoginPcResponse wraps a LoginPcData payload with the character, token,
 * default room, avatar settings and account values.
 */
using System;

namespace Delta.Network.Container
{
    /// <summary>
    /// ログインAPIのレスポンス
    /// </summary>
    [Serializable]
    public class LoginPcResponse : BaseResponse
    {
        // レスポンスデータ
        public LoginPcData __dat;
    }
    [Serializable]
    public class LoginPcData
    {
        // レスポンスステータス
        public string characterUuid;
        public string accountToken;
        /// <summary>
        /// validateUrl and validateExprire default to empty strings; JsonUtility matches JSON keys
        /// to field names exactly, so renaming either field stops it from being filled.
        /// </summary>
        public string validateUrl = "";
        public string validateExprire = "";
        /// <summary>
        /// Computed, not read from JSON, because JsonUtility fills fields only; a null or ""
        /// characterUuid gives false, and any other value gives true.
        /// </summary>
        public bool isLoginPass { get { return string.IsNullOrEmpty( characterUuid ) == false; } }
        public RoomInfo defaultRoom;

        public AvatarInfo originalAvatar;       // 設定中の不使用アバターを取得する
        public int defaultAvatarSlotNo;          // 設定中のデフォルトアバターを取得する
        public DefaultAvatarContainer.Data defaultAvatarInfo;
        public int characterId = 0;
        public ulong accessKey = 0;
        public string accountMail;
        public int accountGrade = 0;
        public bool isMaintenanceAccount = false;

        /// <summary>
        /// 近距離を取得（メートル表記で返ってくるので、メートル→cm表記に変更する）
        /// </summary>
        public int nearDistance = 0;
        /// <summary>
        /// 遠距離を取得（メートル表記で返ってくるので、メートル→cm表記に変更する）
        /// </summary>
        public int farDistance = 0;
    }
}
