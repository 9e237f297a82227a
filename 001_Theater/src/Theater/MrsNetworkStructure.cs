/*
 * Plain data holders for the networking calls: settings for joining a room, room and player
 * parameter snapshots, and helpers that return version numbers as strings.
 */
using System.Collections.Generic;

namespace Theater
{
    /// <summary>
    /// ルーム入室引数
    /// </summary>
    public class JoinPlayerSettings
    {
        /// <summary>
        /// The public field and the playerId property read and write the same value; 0 is the
        /// default.
        /// </summary>
        public uint m_playerId = 0;

        /// <summary>
        /// プレイヤーID
        /// </summary>
        public uint playerId
        {
            get { return m_playerId; }
            set { m_playerId = value; }
        }

        public string m_playerName = "";

        /// <summary>
        /// プレイヤーデフォルト名
        /// </summary>
        public string playerName
        {
            get { return m_playerName; }
            // Null or empty values are ignored, so the name stays at its previous value, which is
            // "" by default.
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    m_playerName = value;
                }
            }
        }

        /// <summary>
        /// プレイヤーパラメータ
        /// </summary>
        public Dictionary<string, object> playerParameter = new Dictionary<string, object>();
    }

    public class RoomParameterData
    {
        /// <summary>
        /// Room ID of the room whose parameters are held; 0 until assigned.
        /// </summary>
        public ulong Room = 0;
        public Dictionary<string, object> Parameter = new Dictionary<string, object>();
    }

    public class PlayerParameterData
    {
        public MrsNetworkPlayer Player = null;
        public Dictionary<string, object> Parameter = new Dictionary<string, object>();
    }

    public class MrsVersion
    {
        // マルチルームサービスのバージョンを取得
        public static string GetMrsVersion()
        {
            // ToString("X") formats the number as uppercase hexadecimal without a prefix, so 255
            // gives "FF".
            return Theater.Networking.Internal.MrsInternalVersion.GetVersion(Theater.Networking.Internal.MrsInternalVersion.MRS_VERSION_KEY).ToString("X");
        }

        // マルチルームサービスの機能差分バージョンを取得
        public static string GetMrsRoomVersion()
        {
            return Theater.Networking.Internal.MrsInternalVersion.GetVersion(Theater.Networking.Internal.MrsInternalVersion.MRS_ROOM_VERSION_KEY).ToString("X");
        }

        // マルチルームサービスクライアントのバージョンを取得
        public static string GetMrsClientVersion()
        {
            return Theater.Networking.Internal.MrsInternalVersion.GetMrsClientVersion();
        }
    }
}
