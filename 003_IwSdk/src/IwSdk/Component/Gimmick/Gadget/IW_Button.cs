/*
 * Button gimmick: after the base reset it creates one interact-triggered cluster and adds no
 * action of its own to it.
 */
using UnityEngine;

using IwSdk.Common;
using IwSdk.Common.Constant;

namespace IwSdk.Component.Gimmick.Gadget
{
	/// <summary>
	/// ボタンギミック
	/// </summary>
	public class IW_Button : IW_Trigger
	{
		#region Methods.

		/// <summary>
		/// リセット時
		/// </summary>
		protected override void OnReset()
		{
			base.OnReset();
			MakeTriggerCluster(IW_GimmickTriggerType.OnInteract, true);
		}

		#endregion
	}
}
