/*
 * Keeps an in-memory set of blocked users keyed by uuid: Initialize empties it, AddBlockUser and
 * RemoveBlockUser change it, and IsExistBlockList answers lookups.
 */
using Delta.Core.Utility;
using Delta.Ui.Common;
using System.Collections.Generic;
using UnityEngine;

namespace Delta.Network
{
    /// <summary>
    /// 通報管理
    /// </summary>
    public class ReportManager : SingletonMonoBehaviour<ReportManager>
    {
        /// <summary> ブロック中のユーザー情報一覧 </summary>
        public Dictionary<string, UserData> BlockUserDic
        {
            get
            {
                // Returns the live dictionary, so any change a caller makes to it changes the
                // block list itself.
                return blockUserDic;
            }
        }
        /// <summary> ブロック中のユーザー情報一覧 </summary>
        private Dictionary<string, UserData> blockUserDic = new Dictionary<string, UserData>();

        /// <summary>
        /// 初期化処理
        /// </summary>
        public void Initialize()
        {
            blockUserDic.Clear();
        }

        /// <summary>
        /// ブロックユーザ追加
        /// </summary>
        /// <param name="uuid"></param>
        public void AddBlockUser(string uuid)
        {
            UserData userData = new UserData(uuid);
            // A null uuid is skipped, because dictionary keys cannot be null, and a duplicate uuid
            // is ignored so the first entry is kept.
            if( userData != null && userData.uuid != null && !blockUserDic.ContainsKey(userData.uuid))
            {
                blockUserDic.Add(userData.uuid, userData);
            }
        }

        /// <summary>
        /// ブロックユーザ削除
        /// </summary>
        /// <param name="uuid"></param>
        public void RemoveBlockUser(string uuid)
        {
            // Removing a uuid that is not in the list does nothing, but a null uuid makes
            // Dictionary.Remove throw.
            blockUserDic.Remove(uuid);
        }

        /// <summary>
        /// ブロック中リストに存在するかチェック
        /// </summary>
        /// <param name="uuid">ユニークID</param>
        /// <returns>true=いる false=いない</returns>
        public bool IsExistBlockList(string uuid)
        {
            // Null or empty uuids return false before the lookup, so a null uuid never reaches
            // ContainsKey.
            if(!string.IsNullOrEmpty(uuid) && blockUserDic.ContainsKey(uuid))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Holds only the uuid, which repeats the dictionary key it is stored under.
        /// </summary>
        public class UserData
        {
            public string   uuid;

            public UserData(string uuid)
            {
                this.uuid = uuid;
            }
        }
    }
}
