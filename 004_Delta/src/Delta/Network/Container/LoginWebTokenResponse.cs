/*
 * Defines the web-token login reply; LoginWebTokenData carries the same fields as the PC and
 * social payloads, in a different order.
 */
using System;

namespace Delta.Network.Container
{
    /// <summary>
    /// ログインAPIのレスポンス
    /// </summary>
    [Serializable]
    public class LoginWebTokenResponse : BaseResponse
    {
        // レスポンスデータ
        public LoginWebTokenData __dat;
    }
    [Serializable]
    public class LoginWebTokenData
    {
        // レスポンスステータス
        public string characterUuid;
        public string accountToken;

        public RoomInfo defaultRoom;
        public AvatarInfo originalAvatar;       // 設定中の不使用アバターを取得する
        public int defaultAvatarSlotNo;          // 設定中のデフォルトアバターを取得する
        public DefaultAvatarContainer.Data defaultAvatarInfo;

        /// <summary>
        /// Both validation strings default to "" instead of null.
        /// </summary>
        public string validateUrl = "";
        public string validateExprire = "";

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
