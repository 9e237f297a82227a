/*
 * Room-door gimmick action that stores a reference to an IW_Door. On reset, it fills that
 * reference from the nearest IW_Door on this object or its parents.
 */
using UnityEngine;

using IwSdk.Component.Gimmick.Base;
using IwSdk.Component.Gimmick.Gadget;
using IwSdk.Common.Constant;

namespace IwSdk.Component.Gimmick.Action
{
	//+-------------------------------------------------------------------
	//
	//  @class       IW_GimmickAction_RoomDoor
	//
	//  @brief       ギミックアクション群の“ルーム・ドア操作”操作コンポーネント

	public class IW_GimmickAction_RoomDoor : IW_GimmickActionCluster
	{
		/// <summary>
		/// Every reset overwrites this with the result of GetComponentInParent, which is null when
		/// no IW_Door exists above, so any earlier assignment is lost.
		/// </summary>
		[SerializeField] public IW_Door gmkRoomDoor_;

		//-------------------------------------------------------------------
		public override IW_GimmickActionType GetActionType()
		{
			return IW_GimmickActionType.RoomDoor;
		}
		protected override void OnReset()
		{
			base.OnReset();

			// 親階層に存在するものをinspector上で自動で設定する
			gmkRoomDoor_ = transform.GetComponentInParent<IW_Door>();
		}


	}
}
