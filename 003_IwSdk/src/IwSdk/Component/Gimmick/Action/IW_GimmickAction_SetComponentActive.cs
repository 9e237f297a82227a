/*
 * Component-active action that names one target component, a selected index and an active flag. It
 * refuses receiver registration by answering false to CorrectReceiver.
 */
using UnityEngine;

using IwSdk.Component.Gimmick.Base;

using Object = System.Object;
using IwSdk.Common.Constant;

namespace IwSdk.Component.Gimmick.Action
{
	//+-------------------------------------------------------------------
	//
	//  @class       IW_GimmickAction_SetComponentActive
	//
	//  @brief       ギミックアクション群の「コンポーネントのアクティブ操作」操作コンポーネント
	//				　指定したコンポーネントのSetActiveを操作する

	public class IW_GimmickAction_SetComponentActive : IW_GimmickActionCluster
	{
		[SerializeField] public UnityEngine.Component targetComponent_ = null;
		/// <summary>
		/// This has no SerializeField attribute, but as a public int Unity serializes it anyway.
		/// </summary>
		public int selectedIndex = 0;
		[SerializeField] public bool setActive_ = false;

		//-------------------------------------------------------------------
		public override IW_GimmickActionType GetActionType()
		{
			return IW_GimmickActionType.SetComponentActive;
		}
		protected override void OnReset()
		{
			base.OnReset();
		}

		//-------------------------------------------------------------------
		public override bool CorrectReceiver( IW_GimmickBase gimmic, IW_GimmickTriggerCluster trigger )
		{
			// Returns false for every gimmick and trigger, whatever the arguments are.
			return false;
		}
	}
}
