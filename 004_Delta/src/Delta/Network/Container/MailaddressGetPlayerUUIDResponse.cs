/*
 * Defines the lookup reply, whose payload holds a result string, the server time and the character
 * UUID that was found.
 */
using System;

namespace Delta.Network.Container
{
    /// <summary>
    /// キャラクターUUID取得
    /// </summary>
    [Serializable]
    public class MailaddressGetPlayerUUIDResponse : BaseResponse
    {
        //ポストパラメータのメールアドレスからplayeruuidを取得。

        public MailaddressGetPlayerUUIDData __dat;
    }

    [Serializable]
    public class MailaddressGetPlayerUUIDData
    {
        public string result;
        //サーバ側時間
        public int serverTime;
        public string characterUuid;
    }
}
