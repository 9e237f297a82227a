/*
 * Holds one on/off flag for a renderer-visibility gimmick action, exposes it read-only through
 * IsOn, and reports the RendererVisibility action type.
 */
using UnityEngine;

using IwSdk.Component.Gimmick.Base;
using IwSdk.Component.Gimmick.Event;
using IwSdk.Common.Constant;

namespace IwSdk.Component.Gimmick.Action
{
	//+-------------------------------------------------------------------
	//
	//  @class       IW_GimmickAction_RendererVisibility
	//
	//  @brief       ギミックアクション群｢RendererVisibility｣操作コンポーネント

	public class IW_GimmickAction_RendererVisibility : IW_GimmickActionCluster
	{
		/// <summary>
		/// This can only be set in the inspector, because no member here writes to it.
		/// </summary>
		[SerializeField]	bool						isOn_ = false;

		public bool IsOn {
			get { return isOn_; }
		}

		public override IW_GimmickActionType GetActionType() { return IW_GimmickActionType.RendererVisibility; }
		protected override void OnReset()
		{
			base.OnReset();
		}
	}
}
