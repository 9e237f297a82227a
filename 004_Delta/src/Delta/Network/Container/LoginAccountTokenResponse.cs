using System;

namespace Delta.Network.Container
{
    /// <summary>
    /// ログインAPIのレスポンス
    /// </summary>
    [Serializable]
    public class LoginAccountTokenResponse : BaseResponse
    {
        // レスポンスデータ
        public LoginData __dat;
    }
}
