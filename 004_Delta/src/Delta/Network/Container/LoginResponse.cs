/*
 * Defines the device-login reply, LoginResponse, and its LoginData payload, which
 * LoginAccountTokenResponse also uses.
 */
using System;
using Delta.Network;

namespace Delta.Network.Container
{
    /// <summary>
    /// ログインAPIのレスポンス
    /// </summary>
    [Serializable]
    public class LoginResponse : BaseResponse
    {
        // レスポンスデータ
        public LoginData __dat;
    }
    [Serializable]
    public class LoginData
    {
        // ログイン直後は設定不可能
        public int characterId = 0;
        /// <summary>
        /// Unlike the PC and social payloads, characterUuid and accountToken start as empty strings
        /// here, and LoginData has no isLoginPass property, so callers test characterUuid
        /// themselves.
        /// </summary>
        public string characterUuid = "";
        public ulong accessKey = 0;
        public string accountToken = "";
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

        // 設定中の不使用アバターを取得する
        public AvatarInfo originalAvatar = null;
        // 設定中のデフォルトアバターを取得する
        public int defaultAvatarSlotNo = 0;
        /// <summary>
        /// Typed by the nested Data class of DefaultAvatarContainer, the same type the other login
        /// payloads use.
        /// </summary>
        public DefaultAvatarContainer.Data defaultAvatarInfo = null;
        public RoomInfo defaultRoom = null;
    }
}
