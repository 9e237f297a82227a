/*
 * Action that reports the SetPos type and stores a target object, a position that defaults to
 * Vector3.zero, and a flag, false by default, for giving that position in world coordinates.
 * OnReset only runs the base reset.
 */
using IwSdk.Common.Constant;
using System;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// 座標のセットを行うアクション
    /// </summary>
    public class IW_GimmickAction_Pos : IW_GimmickActionCluster
    {

        /// <summary>
        /// 座標を変更する対象オブジェクト
        /// </summary>
        [SerializeField] public GameObject targetObject_ = null;

        /// <summary>
        /// 座標
        /// </summary>
        [SerializeField] public Vector3 setPos_ = Vector3.zero;

        /// <summary>
        /// ワールド座標で指定する場合
        /// </summary>
        [SerializeField] public bool isWorldPos_ = false;

        public override IW_GimmickActionType GetActionType() => IW_GimmickActionType.SetPos;
        protected override void OnReset()
        {
            base.OnReset();
        }
    }
}
