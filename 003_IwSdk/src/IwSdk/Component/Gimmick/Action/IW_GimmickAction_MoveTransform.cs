/*
 * Declares two gimmick action components. The first holds serialized settings for moving a
 * transform between a start and end position, rotation and scale over a time, plus flags for which
 * of these apply and a rotation auto-aim mode. The second holds no data and only identifies
 * itself. Both report their kind through GetActionType and pass OnReset straight to the base
 * class. The move class has no movement logic of its own and only stores the settings.
 */
using System;
using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    //	トランスフォーム移動用の基本IW_GimmickActionクラス
    public class IW_GimmickAction_MoveTransform : IW_GimmickActionCluster
    {
        /// <summary>
        /// MoveType is serialized as an int, and FromNow_ToB is 0, so it is the default for a new
        /// component.
        /// </summary>
        public enum MoveType
        {
            FromNow_ToB = 0, // 現在の位置から指定した位置に移動
            FromA_ToB        // 指定した位置から指定した位置に移動
        }

        /// <summary>
        /// Position, rotation and scale each have their own use flag. Position and rotation are on
        /// by default, and scale is off.
        /// </summary>
        [SerializeField]
        private MoveType type_;             // 移動アクションタイプ
        [SerializeField]
        private bool usePosition_ = true;   // ポジションを使用する
        [SerializeField]
        private Vector3 fromPosition_ = Vector3.zero;    // ポジションA
        [SerializeField]
        private Vector3 toPosition_ = Vector3.zero;      // ポジションB
        /// <summary>
        /// None is 0, so auto-aim is off unless another mode is chosen.
        /// </summary>
        public enum RotateAutoAim
        {
            None = 0,
            Player,
            Camera
        }
        [SerializeField]
        private bool useRotation_ = true;       // 回転を使用する
        /// <summary>
        /// Both rotations default to identity, which is no rotation.
        /// </summary>
        [SerializeField]
        private Quaternion fromRotation_ = Quaternion.identity;                  // 回転A
        [SerializeField]
        private Quaternion toRotation_ = Quaternion.identity;                    // 回転B
        [SerializeField]
        private RotateAutoAim autoAim_;         // 回転(自動向き)制御

        [SerializeField]
        private bool useScale_;                // スケールを使用する
        /// <summary>
        /// Kept as a flag separate from useScale_. Only a getter is exposed for it.
        /// </summary>
        [SerializeField]
        private bool useLossyScale_;                // LossyScaleを使用する
        [SerializeField]
        private Vector3 fromScale_ = Vector3.one;        // スケールA
        [SerializeField]
        private Vector3 toScale_ = Vector3.one;          // スケールB

        /// <summary>
        /// Defaults to 0.
        /// </summary>
        [SerializeField]
        private float time_;                // 移動時間

        /// <summary>
        /// The move type, endpoints and time have setters. The use flags and AutoAim are read-only
        /// here, so they change only through serialized data.
        /// </summary>
        public MoveType Type { get { return type_; } set { type_ = value; } }
        public Vector3 FromPosition { get { return fromPosition_; } set { fromPosition_ = value; } }
        public Vector3 ToPosition { get { return toPosition_; } set { toPosition_ = value; } }
        public Quaternion FromRotation { get { return fromRotation_; } set { fromRotation_ = value; } }
        public Quaternion ToRotation { get { return toRotation_; } set { toRotation_ = value; } }
        public Vector3 FromScale { get { return fromScale_; } set { fromScale_ = value; } }
        public Vector3 ToScale { get { return toScale_; } set { toScale_ = value; } }
        public bool UsePosition { get { return usePosition_; } }
        public bool UseRotation { get { return useRotation_; } }
        public bool UseScale { get { return useScale_; } }
        public bool UseLossyScale { get { return useLossyScale_; } }
        public RotateAutoAim AutoAim { get { return autoAim_; } }
        public float Time { get { return time_; } set { time_ = value; } }

        //	派生クラスの種類取得処理
        public override IW_GimmickActionType GetActionType() { return IW_GimmickActionType.MoveTransform; }

        //	初期化
        protected override void OnReset()
        {
            //	親クラスの初期化
            base.OnReset();
        }
    }

    //	何もしないアクション用の基本IW_GimmickActionクラス
    public class IW_GimmickAction_None : IW_GimmickActionCluster
    {
        //	派生クラスの種類取得処理
        public override IW_GimmickActionType GetActionType() { return IW_GimmickActionType.None; }

        //	初期化
        protected override void OnReset()
        {
            //	親クラスの初期化
            base.OnReset();
        }
    }
}
