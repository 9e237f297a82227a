/*
 * Schedule-offset action that carries a float offset, a target title string and a target
 * GameObject. Callers can read and replace the offset and the title through properties, while the
 * GameObject is reachable only from this class and its subclasses.
 */
using UnityEngine;

using IwSdk.Component.Gimmick.Base;
using IwSdk.Common.Constant;

namespace IwSdk.Component.Gimmick.Action
{
	//+-------------------------------------------------------------------
	//
	//  @class       IW_GimmickAction_ScheduleOffset
	//
	//  @brief       ギミックアクション群「時間オフセット」操作コンポーネント
	//				ギミックセーブデータの時間を調整します

	public class IW_GimmickAction_ScheduleOffset : IW_GimmickActionCluster
	{
		[SerializeField]	float			offset_			= 0.0f;
		[SerializeField]	string			targetTitle_	= "";
		/// <summary>
		/// Unlike the other fields this one is protected, and no property here exposes it.
		/// </summary>
		[SerializeField]	protected GameObject	targetGimmick_ = null;

		//-------------------------------------------------------------------
		public float Offset {
			get { return offset_; }
			set { offset_ = value; }
		}
		public string Target {
			get { return targetTitle_; }
			set { targetTitle_ = value; }
		}

		//-------------------------------------------------------------------
		public override IW_GimmickActionType GetActionType()
		{
			return IW_GimmickActionType.ScheduleOffset;
		}

		//-------------------------------------------------------------------
		protected override void OnReset()
		{
			base.OnReset();
		}
	}
}
