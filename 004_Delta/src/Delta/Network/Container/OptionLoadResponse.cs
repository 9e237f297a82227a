using System;

namespace Delta.Network.Container
{
    /// <summary>
    /// オプション情報
    /// </summary>
    [Serializable]
    public class OptionLoadDat
    {
        // オプション
        public int onlinePublicStatus = 1; //オンライン公開 0:ソーシャルタイムに表示する 1:ソーシャルタイムに表示しない
        /// <summary>
        /// For every option here, 0 means on and 1 means off; each defaults to 1 when the JSON
        /// leaves it out.
        /// </summary>
        public int friendPublicStatus = 1;  //フレンドのオンライン公開 0:ソーシャルタイムに表示する 1:ソーシャルタイムに表示しない
        public int enableReceiveToAll = 1; // ダイレクトメッセージ運営指数情報 0:受信する 1:受信しない
        public int enableReceiveOpenRoom = 1; // ルーム開催 0:受信する 1:受信しない
        public int enableReceiveOpenTicketRoom = 1; // チケットルーム開催 0:受信する 1:受信しない
        public int enableReceiveDirectMessage = 1; // ダイレクトメッセージ 0:受信する 1:受信しない
        public int enableReceiveFriendRequest = 1; // フレンド申請 0:受信する 1:受信しない
        public int enableReceiveInviteRoom = 1; //ルームへの招待 0:受信する 1:受信しない
        public int enableReceiveTicketLottery = 1; // チケット購入 0:受信する 1:受信しない
        public int enableReceiveInviteCircle = 1; // サークルへの招待 0:受信する 1:受信しない
        public int enableReceiveCircleRequest = 1; // サークル申請 0:受信する 1:受信しない
    }

    [Serializable]
    public class OptionLoadResponse : BaseResponse
    {
        public OptionLoadDat __dat;
    }
}
