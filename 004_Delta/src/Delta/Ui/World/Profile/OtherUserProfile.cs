/*
 * Opens and closes a simplified profile of another player in the room. It finds the player by
 * matching the given id against the character ids of the avatars that the other-avatar manager
 * tracks. OpenProfile only forwards to this lookup, and the pile-up menu does the displaying.
 */
using UnityEngine;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Ui.GameMenu;
using Delta.Ui.Common;
using Delta.Network.Thumbnail;
using Cysharp.Threading.Tasks;

namespace Delta.Ui.World.Profile
{
    /// <summary>
    /// 他ユーザーのプロフィール
    /// </summary>
    public class OtherUserProfile : SingletonMonoBehaviour<OtherUserProfile>
    {
        #region Unityイベント
        /// <summary>
        /// 有効化時に行う処理
        /// </summary>
        private void OnEnable()
        {
        }
        /// <summary>
        /// 無効化時に行う処理
        /// </summary>
        private void OnDisable()
        {
        }
        #endregion

        #region 内部処理
        /// <summary>
        /// ルーム内のユーザー情報からプロフィールを開く
        /// </summary>
        private void RoomUserRealTime(string uuid)
        {
            //アバターから、対象ユーザーのIDを取得する
            foreach (System.Collections.Generic.KeyValuePair<string, Avatar.OtherPlayer> player in SingletonMonoBehaviour<Avatar.OtherAvatarManager>.Instance.OtherList.UserDic)
            {
                Network.RealTime.MunObjSync sync = player.Value.SyncObj;
                // Stops at the first match; an id that matches no tracked avatar opens nothing.
                if (uuid == sync.CharacterID)
                {
                    // One fixed avatar code is excluded, and no profile opens for a player using
                    // it.
                    if (!string.IsNullOrEmpty(sync.AvatarCode) && (sync.AvatarCode.Equals("avt_99999999-9999-9999-9999-999999999999") == true))
                    {
                        return;
                    }

                    // Skipped when the main menu has no pile-up component.
                    if (MainMenu.Instance.PileUp)
                    {
                        MainMenu.Instance.PileUp.OpenPileSimpleOtherPlayer(sync.CharacterName, sync.CharacterID);
                    }

                    break;
                }
            }
        }
        #endregion

        #region 外部デリゲート
        /// <summary>
        /// プロフィールを開く
        /// </summary>
        /// <param name="uuid"></param>
        public void OpenProfile(string uuid)
        {
            // Returns without any signal whether or not a profile was opened.
            RoomUserRealTime(uuid);
        }

        /// <summary>
        /// プロフィールを閉じる
        /// </summary>
        public void CloseProfile()
        {
            // プロフィール解放
            MainMenu.Instance.PileUp.ClosePileSimpleOtherPlayer();
        }
        #endregion
    }
}
