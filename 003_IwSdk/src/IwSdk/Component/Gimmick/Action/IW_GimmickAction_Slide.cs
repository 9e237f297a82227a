/*
 * Slide action that stores a slide type and a reference to an IW_Slide. Reset picks the nearest
 * IW_Slide on this object or its parents, inactive ones included, and sets the type to NONE.
 * CorrectReceiver answers false.
 */
using UnityEngine;

using IwSdk.Component.Gimmick.Base;
using IwSdk.Component.Gimmick.Gadget;
using IwSdk.Common.Constant;

namespace IwSdk.Component.Gimmick.Action
{
	public class IW_GimmickAction_Slide : IW_GimmickActionCluster
	{
		[SerializeField]	public	IW_Slide.eSLIDE_TYPE	slideType_ = IW_Slide.eSLIDE_TYPE.NONE;
		[SerializeField]	public IW_Slide					slideGimmick_ = null;

		//-------------------------------------------------------------------
		public override IW_GimmickActionType GetActionType()
		{
			return IW_GimmickActionType.SetSlide;
		}
		protected override void OnReset()
		{
			base.OnReset();

			IW_Slide slideParent = GetComponentInParent<IW_Slide>( true );
			// Null when no IW_Slide is found, which replaces any earlier reference.
			slideGimmick_ = slideParent;

			slideType_ = IW_Slide.eSLIDE_TYPE.NONE;
		}

		//-------------------------------------------------------------------
		public override bool CorrectReceiver( IW_GimmickBase gimmic, IW_GimmickTriggerCluster trigger )
		{
			// このActionには、Receiver登録は不要
			return false;
		}

	}
}
