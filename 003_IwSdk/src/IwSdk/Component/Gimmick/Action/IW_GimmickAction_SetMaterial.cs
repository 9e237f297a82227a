/*
 * Material action that holds one Material and a bank index hidden in the inspector, which starts
 * at -1. GetMaterial returns the material reference as stored.
 */
using UnityEngine;

using IwSdk.Core;
using IwSdk.Common;
using IwSdk.Component.Gimmick.Base;
using IwSdk.Common.Constant;

namespace IwSdk.Component.Gimmick.Action
{
	//+-------------------------------------------------------------------
	//
	//  @class       IW_GimmickAction_SetMaterial
	//
	//  @brief       ギミックアクション群「マテリアル操作」操作コンポーネント
	//               受信者の｢.material｣を操作

	public class IW_GimmickAction_SetMaterial : IW_GimmickActionCluster
	{
		//メンバ変数
		[HideInInspector]	[SerializeField]	public int				bankIndex_ = -1;
		/// <summary>
		/// Null by default, so GetMaterial returns null until a material is assigned.
		/// </summary>
		[SerializeField]		public Material			material_ = null;

		//-------------------------------------------------------------------
		// アクセサ
		//-------------------------------------------------------------------
		//=============================================================================
		//	アクション種類を取得
		//=============================================================================
		public override IW_GimmickActionType GetActionType() { return IW_GimmickActionType.SetMaterial; }

		/// <summary>
		/// Material is a reference type, so this hands back the same object the field holds, not a
		/// copy.
		/// </summary>
		public Material GetMaterial()
		{
			return material_;
		}
		//-------------------------------------------------------------------
		protected override void OnReset()
		{
			base.OnReset();
		}
	}
}
