namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// メニューに使用するノードのデータ
    /// </summary>
    public class NodeData
    {
        //ルームユーザ情報
        public Delta.Network.Container.RoomUserinfo RoomUserInfo;

        //個室テキストチャットログ情報
        public PrivateTextChatLogInfo PrivateTextChatLogInfo;

        //個室ボイスチャットログ情報
        public PrivateVoiceChatLogInfo PrivateVoiceChatLogInfo;

        //名刺交換ログ情報
        public NameCardTradeLogInfo NameCardTradeLogInfo;

        /// <summary>
        /// ノードステート
        /// </summary>
        public State NodeState = State.None;
    }
}
