/*
 * Velocity action with a set-or-add mode, direction settings (a receiver-direction flag with six
 * named directions, a free vector, and a target-object flag with an optional object) and a force
 * amount. It also keeps a lazily created list of CVelocityData records, each holding one enable
 * flag, and an entry-sync flag. Reset restores the direction settings, sets the force to 1, and
 * clears entry sync and the target object, but leaves the set/add mode unchanged.
 * IsExtraReceiverAction answers true.
 */
using System.Collections.Generic;

using UnityEngine;

using IwSdk.Component.Gimmick.Base;
using IwSdk.Common.Constant;

namespace IwSdk.Component.Gimmick.Action
{
	//+-------------------------------------------------------------------
	//
	//  @class       IW_GimmickAction_SetVelocity
	//
	//  @brief       ギミックアクション群⑬｢Velocity操作｣操作コンポーネント
	//                   発動ギミックの受信者に対して影響を及ぼす

	public class IW_GimmickAction_SetVelocity : IW_GimmickActionCluster
	{
		/// <summary>
		/// Replace aliases Set, so both are 0 and Add is 1.
		/// </summary>
		public enum eSetType
		{
			Set,
			Add,
			// The same values under the names the app uses.
			Replace = Set,
		}
		/// <summary>
		/// Forward aliases Front at 0; the others run from Back at 1 through Down at 5.
		/// </summary>
		public enum eTransFormDir
		{
			Front,
			Back,
			Right,
			Left,
			Up,
			Down,
			// The same values under the names the app uses.
			Forward = Front,
		}

		public class CVelocityData
		{
			public bool				isVelocityEnable_ = false;			// 発射判定有効フラグ
		}

		public static string AVATAR_VELOCITY_COLLISION_ENTER		= "__avatar_velocity_object_enter";
		public static string AVATAR_VELOCITY_COLLISION_EXIT			= "__avatar_velocity_object_exit";

		//メンバ変数
		[SerializeField]	public eSetType			setVelocityType_ = eSetType.Set;
		[SerializeField]	public bool				isTransformDir_ = false;			// 受信者のどの方向に出力するか
		[SerializeField]	public eTransFormDir	velocityDirType_ = eTransFormDir.Front;
		[SerializeField]	public Vector3			setVelocityDir_ = Vector3.zero;
		[SerializeField]	public float			setVelocityForce_ = 0.0f;
		[SerializeField]	public bool				isAnyTargetDir_  = false;
		[SerializeField]	public GameObject		setDirTargetObject = null;			// Dir計算を行う任意のオブジェクト

		/// <summary>
		/// Null until the first CreateVelocityData call, and no member here removes entries.
		/// </summary>
		List<CVelocityData>	velocityDataList_ = null;
		bool				isEntrySync_ = false;

		//-------------------------------------------------------------------
		// プロパティ
		//-------------------------------------------------------------------
		public bool EntrySync {
			get { return isEntrySync_; }
			set { isEntrySync_ = value; }
		}

		//-------------------------------------------------------------------
		// アクセサ
		//-------------------------------------------------------------------
		public CVelocityData CreateVelocityData()
		{
			// Each call appends a new record and returns it, so the caller holds the same object
			// the list keeps; three calls leave three records.
			if ( velocityDataList_ == null ) {velocityDataList_ = new List<CVelocityData>();}
			CVelocityData data = new CVelocityData();
			velocityDataList_.Add( data );

			return data;
		}
		//=============================================================================
		//	リセットメソッド
		//=============================================================================
		protected override void OnReset()
		{
			base.OnReset();
			isTransformDir_			= false;
			velocityDirType_		= eTransFormDir.Front;
			setVelocityDir_			= Vector3.zero;
			// Reset uses 1 even though the field starts at 0.
			setVelocityForce_		= 1.0f;
			isEntrySync_			= false;
			setDirTargetObject		= null;
			isAnyTargetDir_			= false;
		}
		//=============================================================================
		//	アクション種類を取得
		//=============================================================================
		public override IW_GimmickActionType GetActionType()
		{
			return IW_GimmickActionType.SetVelocity; 
		}
		//=============================================================================
		//	固有のレシーバーを所有するか
		//=============================================================================
		public override bool IsExtraReceiverAction()
		{
			return true;
		}
	}
}
