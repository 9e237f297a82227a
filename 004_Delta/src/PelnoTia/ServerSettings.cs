using static Mrs;
using System;
using UnityEngine;


namespace PelnoTia
{
    /// <summary>
    /// サーバー設定情報格納クラス
    /// </summary>
    /// <remarks>
    /// PelnoTiaの設定情報を格納するクラスです。
    /// </remarks>
    [System.Serializable]
    public class ServerSettings : ScriptableObject
    {
        /// <summary>
        /// ServerSettingsのアセットファイル名
        /// </summary>
        public const string AssetName = "ServerSettings";

        /// <summary>
        /// PelnoTiaの接続先
        /// </summary>
        public enum HostingOption
        {
            /// <summary>
            /// Host type selected for the connection.
            /// </summary>
            OfficialServer,             // mobit server 
            /// <summary>
            /// Uses SelfServerAddress and SelfServerPort below.
            /// </summary>
            SelfServer,                 // 立てた場所
        }

        /// <summary>
        /// Host Typeの種類
        /// 自ホストか、bit serverかを決めます。
        /// </summary>
        public HostingOption HostType;

        /// <summary>
        /// Tcp or Udp
        /// </summary>
        public MrsConnectionType HostProtocol = MrsConnectionType.MRS_CONNECTION_TYPE_TCP;

        /// <summary>
        /// 自ホスト(テストサーバー)場合のIPアドレス
        /// </summary>
        [SerializeField]
        public string SelfServerAddress = "192.168.33.88";


        /// <summary>
        /// 自ホスト(テストサーバー)の場合のポート
        /// </summary>
        [SerializeField]
        public ushort SelfServerPort = 23333;

        /// <summary>
        /// タイムアウト時間の設定(ms)
        /// </summary>
        public uint TimeOutTime = 20000;

    }
}
