/*
 * Keeps the remote players known to the client in a dictionary keyed by UUID, and finds them by
 * string user ID, by numeric user ID or by entity ID. Each lookup walks every entry in turn, skips
 * null players and players without a MunObjSync, and returns the first match or null.
 */
using System.Collections.Generic;
using UnityEngine;
using Delta.Core.Utility;
using Delta.Device.Weapon;
using Delta.Device.Pointer;
using Delta.Access;
using Delta.Avatar.Expression;
using Delta.Avatar.Animation;
using Delta.Avatar.Chat;
using Delta.OtherThan;
using Delta.Network.RealTime;
using Delta.Network.Container;
using IwSdk.Common.Constant;

namespace Delta.Avatar
{
    public class OtherPlayerList : MonoBehaviour
    {
        /// <summary>
        /// プレイヤーリスト 文字列はUUID
        /// </summary>
        public Dictionary<string, OtherPlayer> UserDic = new Dictionary<string, OtherPlayer>();

        /// <summary>
        /// ユーザーの削除
        /// </summary>
        public void RemoveUser(string uuid)
        {
            // Removal goes through NetworkPlayerManager by entity ID. An unknown UUID is ignored,
            // and the dictionary entry is not removed by this method.
            if ( UserDic.ContainsKey(uuid) )
            {
                NetworkPlayerManager.Instance.EntityRemove(UserDic[uuid].SyncObj.EntityID);
            }
        }

        //ユーザーID検索
        public OtherPlayer GetOtherPlayerToUserId(uint appUserIntId)
        {
            foreach (var item in UserDic)
            {
                var user = item.Value;
                if (user == null) continue;

                // Falls back to GetComponent when SyncObj has not been set yet, for example before
                // that player's Awake has run.
                var sync = user.SyncObj == null ? user.GetComponent<MunObjSync>() : user.SyncObj;
                if (sync == null) continue;

                // Entries with an empty CharacterID are skipped before hashing. The unsigned ID is
                // cast to int unchecked, so 4294967295 is compared as -1 against the hash.
                if (string.IsNullOrEmpty(sync.CharacterID)) continue;

                // MEMO:キャラクターIDはUUID（文字列）だがGetHashCode()の結果は4バイトの数値と同じになるのでそれで比較する（Core処理）
                if (sync.CharacterID.GetHashCode() == (int)appUserIntId)
                {
                    return user;
                }
            }

            return null;
        }

        public OtherPlayer GetOtherPlayerToUserId(string userId)
        {
            foreach (var item in UserDic)
            {
                var user = item.Value;
                if (user == null) continue;

                var sync = user.SyncObj == null ? user.GetComponent<MunObjSync>() : user.SyncObj;
                if (sync == null) continue;

                // Exact, case-sensitive string comparison; a null userId matches a player whose
                // CharacterID is also null.
                if (sync.CharacterID == userId)
                {
                    return user;
                }
            }

            return null;
        }

        public OtherPlayer GetOtherPlayerByEntidyId(ulong entieyId)
        {
            foreach (var item in UserDic)
            {
                var user = item.Value;
                if (user == null) continue;

                var sync = user.SyncObj == null ? user.GetComponent<MunObjSync>() : user.SyncObj;
                if (sync == null) continue;

                if (sync.EntityID == entieyId)
                {
                    return user;
                }
            }

            return null;
        }
    }
}
