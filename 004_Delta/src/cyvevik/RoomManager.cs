/*
 * Plain data holders for a room session, plus a small random number generator. RoomMember keeps
 * per-user state: level, position, activity time, arrival and deletion flags. MicHolder_ pairs a
 * user id with an app user id. ServerConfig and ServerInfo carry host, port and connection type.
 * Mwc is a 16-bit multiply-with-carry generator. None of these types share state or call one
 * another.
 */
using Delta.Core.Utility;
using UnityEngine;
using static Mrs3;
using static cyvevik.MMVVEngine;

namespace cyvevik
{
    using UserId = System.UInt32;

    /// <summary>
    /// ルーム参加ユーザーに関する情報を格納する
    /// </summary>
    public class RoomMember
    {
        /// <summary>
        /// ユーザーID
        /// </summary>
        public UserId userId;

        /// <summary>
        /// 現在の音量(評価値)
        /// </summary>
        public float currentDecibel;

        /// <summary>
        /// アプリユーザーID(文字列)
        /// </summary>
        public string appUserId;

        /// <summary>
        /// アプリユーザーID(整数)
        /// </summary>
        public uint appUserIntId;

        /// <summary>
        /// ルーム参加ユーザーの現在位置
        /// </summary>
        public Vector3 pos;

        /// <summary>
        /// 最後にアクティブだった時刻
        /// </summary>
        public float lastActiveAt;

        /// <summary>
        /// 有効期限(秒)
        /// </summary>
        public float expireTimeSec;

        /// <summary>
        /// ユーザー情報が到着しているかどうか
        /// </summary>
        public bool hasArrived;

        /// <summary>
        /// ユーザー情報の到着時刻
        /// </summary>
        public long arrivalTime;

        /// <summary>
        /// 削除済みのルーム参加ユーザーかどうか
        /// </summary>
        public bool isDeletedRoomMember;


        /// <summary>
        /// Created per member, so appData is never null after construction.
        /// </summary>
        public AppData appData = new AppData();

        public RoomMember(UserId uid, float dB ,string appuid,uint appintuid)
        {
            userId = uid;
            currentDecibel = dB;
            // A null or empty appuid leaves appUserId null, so the log line below prints it blank.
            if (!string.IsNullOrEmpty(appuid))
            {
                appUserId = appuid;
            }
            appUserIntId = appintuid;
            // Defaults to a three-second expiry; lastActiveAt is not set here and stays 0.
            expireTimeSec = 3f;
            hasArrived = false;
            arrivalTime = 0;

            isDeletedRoomMember = false;
            ActionLogger.DebugLogFormat("RoomMember() appUserId={0} : appUserIntId={1}", appUserId, appUserIntId);
        }
    }

    /// <summary>
    /// 個々人のボタン保持状態を管理するためのクラス
    /// </summary>
    public class MicHolder_ {
        public UserId user_id;
        public string app_user_id;
    }

    /// <summary>
    /// ネットワークマネージャ向けの情報を格納する
    /// </summary>
    public class ServerConfig
    {
        public string serverIp;
        public ushort portNumber;
        public MrsConnectionType connType;
        public bool enabled;

        /// <summary>
        /// サーバ接続設定を生成する
        /// </summary>
        /// <param name="serverIp"></param>
        /// <param name="portNumber"></param>
        /// <param name="connType"></param>
        public ServerConfig(string serverIp, ushort portNumber, MrsConnectionType connType)
        {
            this.serverIp = serverIp;
            this.portNumber = portNumber;
            this.connType = connType;
            // New configurations start enabled; ServerInfo has no such flag.
            this.enabled = true;
        }
    }

    /// <summary>
    /// ネットワークマネージャ向け送信用構造体.
    /// </summary>
    public struct ServerInfo
    {
        public string serverIp;
        public ushort portNumber;
        public MrsConnectionType connType;
        public ServerInfo(string serverIp, ushort portNumber, MrsConnectionType connType)
        {
            this.serverIp = serverIp;
            this.portNumber = portNumber;
            this.connType = connType;
        }
    }

    //(semi) Perfest RnG algorithm
    public class Mwc
    {
        private uint _x = 0;

        public Mwc(int seed)
        {
            // The & binds before the |, so the low 16 bits of seed are kept and the high 16 bits
            // are forced to ones; seed 1 gives 0xFFFF0001.
            this._x = (uint)(-65536 | seed & 65535);
        }

        public int Next()
        {
            // Multiplies the low half by 62904 and adds the high half as carry; from 0xFFFF0001
            // this gives 1*62904+65535 = 128439.
            _x = (_x & 65535) * 62904 + (_x >> 16);
            // Returns only the low 16 bits (0..65535); 128439 yields 62903.
            return (int)_x & 65535;
        }

        public float NextFloat()
        {
            // Dividing by 65535 maps into 0..1 inclusive, since a Next of 65535 gives exactly 1.0.
            return ((float)Next()) / 65535f;
        }
    }
}
