/*
 * Reports the lifetime of the housing root through two static delegates: worldHousingBegin_ is
 * raised in Awake and worldHousingEnded_ in OnDestroy, and each is skipped when nothing is
 * assigned.
 */
using System.Collections.Generic;
using UnityEngine;

namespace IwSdk.Component.Gimmick.World.Housing
{
    public class IW_HousingFoundation : MonoBehaviour
    {
        /// <summary>
        /// Stored here only; nothing in this class reads it.
        /// </summary>
        [SerializeField] public double updateHousingJsonServerTime;

        /// <summary>
        /// 削除リストに乗っているオブジェクトのゲームイベントID
        /// </summary>
        //! ハウジング親オブジェクトが削除されました後、
        //! サーバーと衝突しない為に、　オブジェクトリストを作成に削除リストに乗っている
        //! オブジェクトを オブジェクトリストから消去します
        //! 最後に　オブジェクトリストから、　オフジェクトを再作成します
        [SerializeField]
        public List<ulong> deletedArray = new List<ulong>();

        public delegate void HousingWorldActive(IW_HousingFoundation housing);

        /// <summary>
        /// Static, so every foundation raises the same delegates; a subscriber added after a
        /// foundation's Awake misses that foundation's begin notification.
        /// </summary>
        public static HousingWorldActive worldHousingBegin_;
        public static HousingWorldActive worldHousingEnded_;


        private void Awake()
        {
            // ワールド同期に必須なもののため、
            // 初期化待ち状態としく
            // 初期化完了通知が必要
            if (worldHousingBegin_ != null)
                worldHousingBegin_(this);
        }
        private void OnDestroy()
        {
            // ワールド同期に必須なものなため、
            // 知らせる。
            if (worldHousingEnded_ != null)
                worldHousingEnded_(this);
        }
    }

}
