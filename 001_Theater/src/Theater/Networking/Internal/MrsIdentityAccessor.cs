/*
 * Keeps one static registry of MrsIdentity instances and passes network events on to them.
 * Instances join through Add, which rejects duplicates, and leave through Remove. GetIdentity
 * finds an instance by its owner and ID pair. GenerateID picks the smallest ID from 1 upward that
 * the owner's registered instances do not already use. Each On... notifier copies the registry
 * into a reusable static list before calling handlers, so handlers may add or remove identities;
 * OnInRoom and OnInRoomFail share one such list, while Accept iterates the live list directly.
 */
using System.Collections.Generic;
using System;

using UnityEngine;

namespace Theater.Networking.Internal
{
    /// <summary>
    /// インポート機能対象.
    /// ネットワーク操作対象のインスタンスの管理担当.<br />
    /// ネットワーク操作成功時の通知を受けて、<br />
    /// 保持しているリストに保存されたインスタンスに通知を実施します.<br />
    /// </summary>
    public class MrsIdentityAccessor
    {
        private enum IDENTITY_BUFF
        {
            MAIN,
            TEMP,
            _MAX
        }

        /// <summary>
        /// Exclusive upper bound of the search in GenerateID; the loop stops before reaching it, so
        /// uint.MaxValue itself is never handed out.
        /// </summary>
        private const uint USABLE_MRSIDENTITY_ID_MAX = uint.MaxValue;

        private static List<MrsIdentity> m_identityList = new List<MrsIdentity>();
        /// <summary>
        /// Returns the live list itself, so callers that change it change the registry shared by
        /// every method here.
        /// </summary>
        public static List<MrsIdentity> IdentityList
        {
            get { return m_identityList; }
        }

        public static int IdentityListCount
        {
            get { return m_identityList.Count; }
        }

        /// <summary>
        /// 新ID生成処理.<br />
        /// </summary>
        /// <param name="ownerID">オーナーID</param>
        /// <returns>新しいユニークID</returns>
        public static uint GenerateID(uint ownerID)
        {
            // Stays 0 and is returned only when every ID from 1 to uint.MaxValue - 1 is taken by
            // this owner, so 0 doubles as "no ID available".
            uint newIdentityID = 0;
            List<uint> Ids = new List<uint>();
            GetIdentityIDs(ref Ids, ownerID);

            // The scan stops at the first gap. For example, if the owner holds IDs {1, 2, 4}, then
            // 1 and 2 are found, 3 is missing, and 3 is returned. Because each step is a
            // List.Contains, the cost grows with the square of the owner's identity count.
            for (uint id = 1; id < USABLE_MRSIDENTITY_ID_MAX; id++)
            {
                if (!Ids.Contains(id))
                {
                    return id;
                }
            }
            return newIdentityID;
        }

        /// <summary>
        /// インスタンスリストへ追加を行います.<br />
        /// 登録済みのインスタンスではないことを確認して追加を行います.<br />
        /// </summary>
        /// <param name="identity">インスタンス</param>
        /// <returns>リストへの登録が成功すれば、trueを返却します</returns>
        public static bool Add(MrsIdentity identity)
        {
            // The duplicate test goes through List.Contains, that is, the element type's Equals.
            // The same test is used in Remove and IsExist.
            if (m_identityList.Contains(identity))
            {
                // Fetches the entry that matched, only so its details can be logged.
                MrsIdentity register = m_identityList.Find(i => i == identity);
                Logger.MRSEXT_LOG_ERR("MrsIdentityAccessor Add error: already exist. gameObject={0}, playerId={1}, ID={2}", register.gameObject, register.OwnerID, register.ID);
                return false;
            }

            m_identityList.Add(identity);
            Logger.MRSEXT_LOG_DEBUG("MrsIdentityAccessor Add. gameObject={0}, playerId={1}, ID={2}, count={3}", identity.gameObject, identity.OwnerID, identity.ID, m_identityList.Count);

            return true;
        }

        /// <summary>
        /// 指定したインスタンスがリストから削除するために、<br />
        /// 存在確認処理を行います.<br />
        /// </summary>
        /// <param name="identity">インスタンス</param>
        public static void Remove(MrsIdentity identity)
        {
            // Removing an instance that is not registered does nothing and logs nothing.
            if (m_identityList.Contains(identity))
            {
                if (m_identityList.Remove(identity))
                {
                    Logger.MRSEXT_LOG_DEBUG("MrsIdentityAccessor Remove. gameObject={0}, playerId={1}, ID={2}, count={3}", identity.gameObject, identity.OwnerID, identity.ID, m_identityList.Count);
                }
                else
                {
                    Logger.MRSEXT_LOG_ERR("MrsIdentityAccessor Remove error: already exist. gameObject={0}, playerId={1}, ID={2}", identity.gameObject, identity.OwnerID, identity.ID);
                }
            }
        }

        /// <summary>
        /// 指定したインスタンスがリストに存在するかどうかの確認を行います.<br />
        /// </summary>
        /// <param name="identity">インスタンス</param>
        /// <returns>指定したインスタンスがリストに存在すればtrue</returns>
        public static bool IsExist(MrsIdentity identity)
        {
            return m_identityList.Contains(identity);
        }

        /// <summary>
        /// 指定したオーナーIDとネットワーク操作対象のIDで存在確認を行います.<br />
        /// </summary>
        /// <param name="owner">オーナーID</param>
        /// <param name="id">ネットワーク操作対象のID</param>
        /// <returns>指定したネットワーク操作対象のインスタンス</returns>
        public static MrsIdentity GetIdentity(uint owner, uint id)
        {
            MrsIdentity ret = null;
            // Linear search that returns the first entry matching both owner and ID, or null when
            // none matches.
            for (int icnt = m_identityList.Count, i = 0; i < icnt; i++)
            {
                if (m_identityList[i].OwnerID == owner && m_identityList[i].ID == id)
                {
                    ret = m_identityList[i];
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// 指定した処理を保持しているネットワーク操作対象<br />
        /// インスタンスで実行を行います.<br />
        /// </summary>
        /// <param name="func">指定した処理方法</param>
        public static void Accept(Action<MrsIdentity> func)
        {
            // Walks the live list with no snapshot, so func must not add to or remove from the
            // registry; List<T> enumeration throws InvalidOperationException if it is modified.
            foreach (MrsIdentity identity in m_identityList)
            {
                func(identity);
            }
        }

        /// <summary>
        /// 指定したオーナーのIDリスト取得処理.<br />
        /// </summary>
        /// <param name="outList">ネットワーク操作対象IDリスト</param>
        /// <param name="ownerID">指定したオーナーのID</param>
        /// <returns>常にtrue</returns>
        private static List<MrsIdentity> GetIdentityIDsTmpList = new List<MrsIdentity>();
        /// <summary>
        /// Appends to outList without clearing it first. It always returns true, and GenerateID
        /// ignores that result.
        /// </summary>
        private static bool GetIdentityIDs(ref List<uint> outList, uint ownerID)
        {
            // Static scratch list reused on every call to avoid allocation. As with the notifiers
            // below, a nested call that reuses the same list would clear it during the outer
            // enumeration.
            GetIdentityIDsTmpList.Clear();
            GetIdentityIDsTmpList.AddRange(m_identityList);
            foreach (MrsIdentity key in GetIdentityIDsTmpList)
            {
                if (key.OwnerID == ownerID)
                {
                    outList.Add(key.ID);
                }
            }
            return true;
        }

        /// <summary>
        /// サーバーと接続処理.<br />
        /// </summary>
        private static List<MrsIdentity> OnConnectServerTmpList = new List<MrsIdentity>();
        public static void OnConnectServer()
        {
            // Snapshot first so a handler may register or unregister identities; the handler must
            // not trigger OnConnectServer again, because that would clear this list while it is
            // being enumerated.
            OnConnectServerTmpList.Clear();
            OnConnectServerTmpList.AddRange(m_identityList);
            foreach (var i in OnConnectServerTmpList)
            {
                i.OnConnectServer();
            }
        }

        /// <summary>
        /// サーバーとの切断処理.<br />
        /// </summary>
        private static List<MrsIdentity> OnDisconnectedFromServerTmpList = new List<MrsIdentity>();
        public static void OnDisconnectedFromServer()
        {
            OnDisconnectedFromServerTmpList.Clear();
            OnDisconnectedFromServerTmpList.AddRange(m_identityList);
            foreach (var i in OnDisconnectedFromServerTmpList)
            {
                i.OnDisconnectedFromServer();
            }
        }

        /// <summary>
        /// サーバー接続エラー処理.<br />
        /// </summary>
        /// <param name="code">切断理由</param>
        private static List<MrsIdentity> OnConnectErrorTmpList = new List<MrsIdentity>();
        public static void OnConnectError(ConnectErrorCode code)
        {
            OnConnectErrorTmpList.Clear();
            OnConnectErrorTmpList.AddRange(m_identityList);
            foreach (var i in OnConnectErrorTmpList)
            {
                i.OnConnectError(code);
            }
        }

        /// <summary>
        /// ルーム入室処理通知処理.<br />
        /// </summary>
        /// <param name="player">ルーム入室したプレイヤー</param>
        private static List<MrsIdentity> OnInRoomTmpList = new List<MrsIdentity>();
        public static void OnInRoom(MrsNetworkPlayer player)
        {
            OnInRoomTmpList.Clear();
            OnInRoomTmpList.AddRange(m_identityList);
            foreach (var i in OnInRoomTmpList)
            {
                i.OnInRoom(player);
            }
        }

        /// <summary>
        /// ルーム入室失敗エラー処理通知処理.<br />
        /// </summary>
        /// <param name="code">エラーコード</param>
        public static void OnInRoomFail(RoomErrorCode code)
        {
            // Reuses OnInRoomTmpList, so a handler of OnInRoom must not raise OnInRoomFail, and a
            // handler of OnInRoomFail must not raise OnInRoom.
            OnInRoomTmpList.Clear();
            OnInRoomTmpList.AddRange(m_identityList);
            foreach (var i in OnInRoomTmpList)
            {
                i.OnInRoomFail(code);
            }
        }

        /// <summary>
        /// ルーム退出処理通知処理.<br />
        /// </summary>
        /// <param name="player">ルーム退したプレイヤー</param>
        private static List<MrsIdentity> OnLeaveRoomTmpList = new List<MrsIdentity>();
        public static void OnLeaveRoom(MrsNetworkPlayer player)
        {
            OnLeaveRoomTmpList.Clear();
            OnLeaveRoomTmpList.AddRange(m_identityList);
            foreach (var i in OnLeaveRoomTmpList)
            {
                i.OnLeaveRoom(player);
            }
        }

        /// <summary>
        /// ルームパラメーター更新データ受信処理通知処理.<br />
        /// </summary>
        /// <param name="data">ルームパラメーター更新データ</param>
        private static List<MrsIdentity> OnUpdateRoomParameterTmpList = new List<MrsIdentity>();
        public static void OnUpdateRoomParameter(RoomParameterData data)
        {
            OnUpdateRoomParameterTmpList.Clear();
            OnUpdateRoomParameterTmpList.AddRange(m_identityList);
            // Like the other notifiers, this walks the snapshot it just filled, so a handler may
            // change the registry here without breaking enumeration.
            foreach (var i in OnUpdateRoomParameterTmpList)
            {
                i.OnUpdateRoomParameter(data);
            }
        }

        /// <summary>
        /// プレイヤーパラメーター更新データ受信処理通知処理.<br />
        /// </summary>
        /// <param name="data">プレイヤーパラメーター更新データ</param>
        private static List<MrsIdentity> OnUpdatePlayerParameterTmpList = new List<MrsIdentity>();
        public static void OnUpdatePlayerParameter(PlayerParameterData data)
        {
            OnUpdatePlayerParameterTmpList.Clear();
            OnUpdatePlayerParameterTmpList.AddRange(m_identityList);
            foreach (var i in OnUpdatePlayerParameterTmpList)
            {
                i.OnUpdatePlayerParameter(data);
            }
        }

        /// <summary>
        /// ルーム一覧更新時のICallbackRoomListの実行処理通知処理.<br />
        /// </summary>
        private static List<MrsIdentity> OnUpdateRoomListTmpList = new List<MrsIdentity>();
        public static void OnUpdateRoomList()
        {
            OnUpdateRoomListTmpList.Clear();
            OnUpdateRoomListTmpList.AddRange(m_identityList);
            foreach (var i in OnUpdateRoomListTmpList)
            {
                i.OnUpdateRoomList();
            }
        }
    }
}
