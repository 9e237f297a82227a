/*
 * Base component for objects created at run time. A subclass fills in CallOnEntity and
 * CallOnDelete, while other code registers extra callbacks through SetEntityDelegate and
 * SetDeleteDelegate. CallEntityDelegate and CallDeleteDelegate always run the virtual hook first
 * and the registered delegate after it, and each setter replaces any delegate set before.
 * GetDestroyAction searches the object's gimmick triggers for a DestroyObject action.
 */
using System.Collections.Generic;
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick;
using UnityEngine;

namespace IwSdk.Component
{
    /// <summary>
    /// 動的オブジェクト基底クラス (チャットは別途出力を行う)
    /// </summary>
    public class IW_DynamicCreateObjectBase : MonoBehaviour
    {
        /// <summary>
        /// Parameter
        /// </summary>
        public class DynamicObjectBuffer
        {
            public string str_ = "";
            public ulong ui64_ = 0;
            public int[] i32_ = null;
            public ulong entityID_ = 0;     // Destroy 用
            public EntityDelegate entityDelegate_ = null;
        }

        /// <summary>
        /// 生成時に行われるmonobehaviourから呼出されるデリゲート
        /// </summary>
        public delegate void EntityDelegate(IW_DynamicCreateObjectBase rThis);
        /// <summary>
        /// 削除時に呼ばれるデリゲート
        /// </summary>
        public delegate void DeleteDelegate(IW_DynamicCreateObjectBase rThis);

        /// <summary>
        /// デリゲートの識別タイプ
        /// </summary>
        public enum DelegateType
        {
            None = 0,       // NONE
            GameTable,      // テーブルオセロ
            PickupableChat, // チャットPicup
            HousingGhost,   // 住宅ゴースト
            HousingGimmick, // 住宅ギミック
            PresentBox, // プレゼントボックス
        }

        public DelegateType GetDelegateType()
        {
            return delegateType;
        }

        [SerializeField] private DelegateType delegateType = DelegateType.None; // デリゲートタイプ
        [SerializeField] private ulong authorId_ = 0;       // 作者ID
        /// <summary>
        /// Each component gets its own DynamicObjectBuffer; because this is a public field, callers
        /// can replace the whole object and not only its values.
        /// </summary>
        public DynamicObjectBuffer parameter_ = new DynamicObjectBuffer();      // 個別パラメータ
        private bool isDestroy_ = true;                     // 不意のデストロイを行いたくない場合はfalseにしてください
        private EntityDelegate entityDelegate_ = null;      // 生成時のデリゲート
        private DeleteDelegate deleteDelegate_ = null;      // 工場Itemデリゲートで設定

        public ulong AuthorId { get { return authorId_; } set { authorId_ = value; } }
        public bool IsDestroy { get { return isDestroy_; } set { isDestroy_ = value; } }

        /// <summary>
        /// ゴーストアバター or アバター生成時に呼ばれプロパティをセット
        /// </summary>
        public virtual void CallOnEntity()
        {
        }

        /// <summary>
        /// 削除時に呼ばれる
        /// </summary>
        public virtual void CallOnDelete()
        {
        }

        /// <summary>
        /// 生成時デリゲート登録
        /// </summary>
        public void SetEntityDelegate(EntityDelegate delg)
        {
            entityDelegate_ = delg;
        }

        /// <summary>
        /// 生成時デリゲート実行環境
        /// </summary>
        public void CallEntityDelegate()
        {
            CallOnEntity();
            // The registered delegate may be null, and then only the hook runs.
            entityDelegate_?.Invoke(this);
        }

        /// <summary>
        /// 削除時デリゲート登録
        /// </summary>
        public void SetDeleteDelegate(DeleteDelegate delg)
        {
            // Only one delete delegate is kept, so a second call replaces the first.
            deleteDelegate_ = delg;
        }

        /// <summary>
        /// 削除時デリゲート実行環境
        /// </summary>
        public void CallDeleteDelegate()
        {
            CallOnDelete();
            deleteDelegate_?.Invoke(this);
        }

        /// <summary>
        /// ゴーストアバターのAwakeよりも先に設定を記述する。MonoBehaviourコンポーネントのAwakeはActiveで直ちに動くことを利用。
        /// </summary>
        public virtual void InCheckAwake()
        {
        }

        public IwSdk.Component.Gimmick.IW_GimmickActionCluster GetDestroyAction()
        {
            // Only an IW_GimmickBase on this same GameObject is searched, not one on its children;
            // without one the method returns null.
            IW_GimmickBase setComponent = this.gameObject.GetComponent<IW_GimmickBase>();
            if (setComponent == null)
            {
                return null;
            }

            // Triggers are visited in list order and the first match wins; objects in the list
            // that have no IW_GimmickTriggerCluster are skipped.
            List<GameObject> containedGimmick = setComponent.GetTriggerList();    // チェック項目
            foreach (GameObject triggerObj in containedGimmick)
            {
                IW_GimmickTriggerCluster currentTrigger = triggerObj.GetComponent<IW_GimmickTriggerCluster>();
                if (currentTrigger == null)
                {
                    continue;
                }

                var replyAct = currentTrigger.FindAction(IW_GimmickActionType.DestroyObject);
                if (replyAct != null && replyAct.Count > 0) // 実質的に配列は1
                {
                    // A null or empty result moves on to the next trigger, and the method returns
                    // null when no trigger matches.
                    return replyAct[0];
                }
            }
            return null;
        }
    }
}
