/*
 * Force action whose inspector settings describe a direction and an amount: a receiver-direction
 * flag with one of six named directions, a free vector, a target-object flag with an optional
 * object, and a force value. Direction, Position and Power are separate read/write slots that
 * other code fills. Reset only defers to the base class, so it restores none of these fields.
 */
using UnityEngine;

using IwSdk.Component.Gimmick.Base;
using IwSdk.Common.Constant;

namespace IwSdk.Component.Gimmick.Action
{
	//+-------------------------------------------------------------------
	//
	//  @class       IW_GimmickAction_SetForce
	//
	//  @brief       ギミックアクション群｢AddForce操作｣操作コンポーネント
	//                   発動ギミックの受信者に対して影響を及ぼす

	public class IW_GimmickAction_SetForce : IW_GimmickActionCluster
	{
		/// <summary>
		/// Front is 0 and the rest run in declaration order up to Down at 5. This enum is a
		/// separate type from SetVelocity's enum of the same name.
		/// </summary>
		public enum eTransFormDir
		{
			Front,
			Back,
			Right,
			Left,
			Up,
			Down,
		}

		//メンバ変数
		[SerializeField]	public bool				isTransformDir_		= false;			// 受信者のどの方向に出力するか
		[SerializeField]	public eTransFormDir	forceDirType_		= eTransFormDir.Front;
		[SerializeField]	public Vector3			setForceDir_		= Vector3.zero;
		[SerializeField]	public float			setForce_			= 0.0f;
		[SerializeField]	public bool				isAnyTargetDir_		= false;
		[SerializeField]	public GameObject		setDirTargetObject	= null;				// Dir計算を行う任意のオブジェクト

		/// <summary>
		/// These are serialized despite being private, unlike plain private fields, and their only
		/// access is through the three properties below.
		/// </summary>
		[SerializeField]	Vector3					direction_			= Vector3.zero;
		[SerializeField]	Vector3					position_			= Vector3.zero;
		[SerializeField]	float					power_				= 0.0f;

		//-------------------------------------------------------------------
		// プロパティ
		//-------------------------------------------------------------------
		public Vector3 Direction
		{
			get { return direction_; }
			set { direction_ = value; }
		}
		public Vector3 Position
		{
			get { return position_; }
			set { position_ = value; }
		}
		public float Power
		{
			get { return power_; }
			set { power_ = value; }
		}

		//=============================================================================
		//	リセットメソッド
		//=============================================================================
		protected override void OnReset()
		{
			base.OnReset();
		}
		//=============================================================================
		//	アクション種類を取得
		//=============================================================================
		public override IW_GimmickActionType GetActionType() { return IW_GimmickActionType.SetForce; }
	}
}
