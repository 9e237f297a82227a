/*
 * Defines the avatar-list reply: three AvatarInfo arrays for uploaded, bought and public avatars,
 * and AvatarInfo itself, which the login payloads also use for their originalAvatar field.
 */
using System;

namespace Delta.Network.Container
{
    /// <summary>
    /// アバター情報取得
    /// </summary>
    [Serializable]
    public class AvatarResponse : BaseResponse
    {
        public AvatarData __dat;
    }

    [Serializable]
    public class AvatarData
    {
        public AvatarInfo[] uploadAvatars;
        public AvatarInfo[] boughtAvatars;
        public AvatarInfo[] publicAvatars;
    }

    // レスポンスの中の、ユーザ保有のアバターのリスト
    [Serializable]
    public class AvatarInfo
    {
        public string binaryId = "";
        /// <summary>
        /// characterId is a string here, though the login payloads hold characterId as an int.
        /// </summary>
        public string characterId = "";
        public string binaryCode = "";
        /// <summary>
        /// binaryVersion starts at -1, while the text fields start as "".
        /// </summary>
        public int binaryVersion = -1;
        public string binaryName = "";
        public string binaryProfile = "";
        public string binaryHash = "";
        public string binaryPath = "";
        public bool isOfficialAvatar = false;       // 公式アバターか（管理サーバ登録の MASTER_AVATAR）
        public string publicGrade = "";
        public string publicStarted = "";
        public string publicEnded = "";
        public string tradePrice = "";
        public string tradeStarted = "";
        public string tradeEnded = "";
        public string created = "";
        public string modified = "";
        public int avatarType = 1;           // アバター種別(0:不明 1:人 2:動物 3:アイテム)
        /// <summary>
        /// The three movement flags default to true and guestDisabled defaults to false.
        /// </summary>
        public bool isCanMove = true;        // アバターが移動できるか
        public bool isCanJump = true;        // アバターがジャンプできるか
        public bool isCanRotate = true;      // アバターが回転できるか
        public bool guestDisabled = false;            // ゲストユーザーを使用不可にするか
    }
}
