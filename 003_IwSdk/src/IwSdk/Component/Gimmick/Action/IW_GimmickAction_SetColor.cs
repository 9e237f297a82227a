/*
 * Color action that holds one Color, white by default, which callers read or replace through the
 * color property. Reset only defers to the base class and leaves the color as it is.
 */
using UnityEngine;

using IwSdk.Component.Gimmick.Base;
using IwSdk.Common.Constant;

namespace IwSdk.Component.Gimmick.Action
{
	//+-------------------------------------------------------------------
	//
	//  @class       IW_GimmickAction_SetColor
	//
	//  @brief       ギミックアクション群の「Color操作パネル」操作コンポーネント
	//               受信者の｢Color｣を操作
	//		　		　カラーテクスチャを操作する

	public class IW_GimmickAction_SetColor : IW_GimmickActionCluster
	{
		//メンバ変数
		[SerializeField]		Color			color_ = Color.white;

		//-------------------------------------------------------------------
		// プロパティ
		//-------------------------------------------------------------------
		public Color color
		{
			// Color is a struct, so this returns a copy, and changing fields on the result does
			// not change this component; assign through the setter instead.
			get { return color_; }
			set { color_ = value; }
		}
		//=============================================================================
		//	アクション種類を取得
		//=============================================================================
		public override IW_GimmickActionType GetActionType() { return IW_GimmickActionType.SetColor; }
		//-------------------------------------------------------------------
		protected override void OnReset()
		{
			base.OnReset();
		}
	}
}
