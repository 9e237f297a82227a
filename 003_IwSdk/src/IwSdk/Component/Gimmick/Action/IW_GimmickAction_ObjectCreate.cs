/*
 * Configuration for an action that creates objects. It holds either a single object or a list of
 * objects picked by listId_, an optional placement transform, and flags for position sync and
 * removal on leave. IsBuilt starts false and is never set here. The only behaviour is OnReset,
 * which runs the base reset and then registers the enclosing gimmick base as a receiver.
 */
using IwSdk.Common.Constant;
using System.Collections.Generic;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// 任意の座標にオブジェクトを生成するアクション
    /// </summary>
    public class IW_GimmickAction_ObjectCreate : IW_GimmickActionCluster
    {
        /// <summary>
        /// 生成するオブジェクト１つ使用時
        /// </summary>
        public GameObject createObject_ = null;

        /// <summary>
        /// 任意の場所に生成した時
        /// </summary>
        public Transform createTransform_ = null;

        /// <summary>
        /// 複数オブジェクトを配列生成して使用時
        /// </summary>
        [HideInInspector] public List<GameObject> createObjList_;
        [SerializeField] public int listId_;

        /// <summary>
        /// Sync用の生成オブジェクトに座標を設定するかどうか
        /// </summary>
        [SerializeField][HideInInspector] public bool isSyncPosition_ = false;

        /// <summary>
        /// 退出した際に生成オブジェクトを消すかどうか
        /// </summary>
        [SerializeField] public bool destoyOnLeave_ = false;

        public bool IsBuilt { get; set; } = false;


        public override IW_GimmickActionType GetActionType() => IW_GimmickActionType.CreateObject;
        protected override void OnReset()
        {
            base.OnReset();

            // Passing true lets the search find an IW_GimmickBase even when that parent is
            // inactive. When no ancestor has one, no receiver is added.
            IW_GimmickBase g = GetComponentInParent<IW_GimmickBase>(true); //自分が所属するGimmickBaseを装着したオブジェクトを返す
            if (g != null) AddReceiver(g.gameObject);
        }
    }
}
