/*
 * Rotation gimmick action that holds a target GameObject, an angle vector and a world-rotation
 * flag for the code that applies it, and reports the SetRotate type.
 */
using System;

using UnityEngine;

using IwSdk.Component.Gimmick.Base;
using IwSdk.Component.Gimmick.Util;
using IwSdk.Common.Constant;

namespace IwSdk.Component.Gimmick.Action
{
	public class IW_GimmickAction_Rotate : IW_GimmickActionCluster
	{
		[SerializeField] public GameObject targetObject_;
		[SerializeField] public Vector3 setAngular_;
		[SerializeField] public bool isWorldRot_ = false;

		//-------------------------------------------------------------------
		public override IW_GimmickActionType GetActionType()
		{
			return IW_GimmickActionType.SetRotate;
		}
		protected override void OnReset()
		{
			base.OnReset();
		}
	}
}
