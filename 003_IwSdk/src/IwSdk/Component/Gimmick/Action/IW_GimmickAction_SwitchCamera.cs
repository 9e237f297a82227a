/*
 * Camera-switch action that holds a list of cameras and a current index, both public and
 * serialized for other code to read.
 */
using System.Collections.Generic;
using UnityEngine;

using IwSdk.Component.Gimmick.Base;
using IwSdk.Common.Constant;

namespace IwSdk.Component.Gimmick.Action
{
	//+-------------------------------------------------------------------
	//
	//  @class       IW_GimmickAction_SwitchCamera
	//
	//  @brief       ギミックアクション群の「カメラ切り替え操作」操作コンポーネント
	//				　指定した対象のカメラの切り替え

	public class IW_GimmickAction_SwitchCamera : IW_GimmickActionCluster
	{
		/// <summary>
		/// -1 by default, which is outside every valid list index.
		/// </summary>
		[SerializeField] public int					current = -1;
		/// <summary>
		/// Starts as an empty list rather than null.
		/// </summary>
		[SerializeField] public List<Camera>		cameras = new List<Camera>();

		//-------------------------------------------------------------------
		public override IW_GimmickActionType GetActionType()
		{
			return IW_GimmickActionType.SwitchCamera;
		}
		protected override void OnReset()
		{
			base.OnReset();
		}
	}
}
