/*
 * Describes a BuyContent gimmick action holding a trade id string and a Transform for a menu
 * position, both readable and writable from code. Reset only defers to the base class.
 */
using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
	// 購入アクション
	public class IW_GimmickAction_BuyContent : IW_GimmickActionCluster
	{
		// 購入用情報
		[SerializeField]
		private string tradeId_;
		public string TradeId
		{
			get
			{
				return tradeId_;
			}
			set
			{
				tradeId_ = value;
			}
		}

		[SerializeField]
		private Transform menuPosition_;
		public Transform MenuPosition
		{
			get
			{
				return menuPosition_;
			}
			set
			{
				menuPosition_ = value;
			}
		}

		public override IW_GimmickActionType GetActionType()
		{
			return IW_GimmickActionType.BuyContent;
		}

		protected override void OnReset()
		{
			base.OnReset();
		}
	}
}
