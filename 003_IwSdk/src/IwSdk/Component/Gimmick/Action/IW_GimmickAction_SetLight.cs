/*
 * Light action with paired fields for range, spot angle, intensity and color, each change flag
 * sitting beside the value it goes with. It reports the SetLight type.
 */
using UnityEngine;

using IwSdk.Component.Gimmick.Base;
using IwSdk.Common.Constant;

namespace IwSdk.Component.Gimmick.Action
{
	//+-------------------------------------------------------------------
	//
	//  @class       IW_GimmickAction_SetLight
	//
	//  @brief       ギミックアクション群「 自身がライトコンポーネントを所持する場合に実行可能」操作コンポーネント

	public class IW_GimmickAction_SetLight : IW_GimmickActionCluster
	{
		//---------------------------------------------------------------------------
		//　定数
		//---------------------------------------------------------------------------
		public enum ActionLightType
		{
			Point,
			Spot,
			Directional,
		}

		//メンバ変数
		[SerializeField]	public bool				changeRange_ = false;
		[SerializeField]	public float			range_ = 0.0f;
		[SerializeField]	public bool				changeSpotAngle_ = false;
		[SerializeField]	public float			spotAngle_ = 0.0f;
		[SerializeField]	public bool				changeIntensity_ = false;
		[SerializeField]	public float			intensity_ = 0.0f;
		[SerializeField]	public Color			color_ = Color.white;
		[SerializeField]	public bool				changeColor_ = false;

		//=============================================================================
		//	アクション種類を取得
		//=============================================================================
		public override IW_GimmickActionType GetActionType() { return IW_GimmickActionType.SetLight; }	
		/// <summary>
		/// Returns LightType.Directional whatever the fields hold.
		/// </summary>
		public LightType GetLightType() { return LightType.Directional; }
		//-------------------------------------------------------------------
		protected override void OnReset()
		{
			base.OnReset();
		}
	}
}
