/*
 * Texture action that holds one Texture and a bank index hidden in the inspector, which starts at
 * -1. GetTexture returns the texture reference, and BankIndex reads or replaces the index.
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
	//  @class       IW_GimmickAction_SetTexture
	//
	//  @brief       ギミックアクション群「テクスチャ操作」操作コンポーネント
	//               受信者の｢.material｣を操作

	public class IW_GimmickAction_SetTexture : IW_GimmickActionCluster
	{
		//メンバ変数
		[HideInInspector]	[SerializeField]	int				bankIndex_ = -1;
		[SerializeField]		Texture			texture_ = null;

		//-------------------------------------------------------------------
		// アクセサ
		//-------------------------------------------------------------------
		public Texture GetTexture()
		{
			// Returns null until a texture is assigned.
			return texture_;
		}
		/// <summary>
		/// The field is hidden in the inspector but still serialized, so values set here are stored
		/// with the component.
		/// </summary>
		public int BankIndex
		{
			get { return bankIndex_; }
			set { bankIndex_ = value; }
		}
		//=============================================================================
		//	アクション種類を取得
		//=============================================================================
		public override IW_GimmickActionType GetActionType() { return IW_GimmickActionType.SetTexture; }
		//-------------------------------------------------------------------
		protected override void OnReset()
		{
			base.OnReset();
		}
	}
}
