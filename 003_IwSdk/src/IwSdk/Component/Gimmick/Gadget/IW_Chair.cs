/*
 * Chair gimmick holding a facing object, a position object, a posIsSeet_ flag and the seated
 * avatar. OnReset clears these settings and builds an OnInteract cluster with a ChairSit action.
 * MakeDynamicAction builds the same pair with the flag set to false and registers this GameObject
 * as the action's receiver.
 */
using UnityEngine;

using IwSdk.Common;
using IwSdk.Common.Constant;

namespace IwSdk.Component.Gimmick.Gadget
{
	public class IW_Chair : IW_GimmickBase
	{
		#region Fields.

		[SerializeField]
		public GameObject dirGetObject_;

		[SerializeField]
		public GameObject posGetObject_;

		[SerializeField]
		public bool posIsSeet_;

		private Transform sitAvatarObjectRef_;
		/// <summary>
		/// Records the avatar's position once, when the property is assigned; assigning null stores
		/// Vector3.zero.
		/// </summary>
		public Transform SitAvatarObject { get { return sitAvatarObjectRef_; } set { sitAvatarObjectRef_ = value; sitAvatarObjectBasePos_ = sitAvatarObjectRef_ == null ? Vector3.zero : sitAvatarObjectRef_.transform.position; } }

		private Vector3 sitAvatarObjectBasePos_;
		public Vector3 SitAvatarBasePos => sitAvatarObjectBasePos_;

		#endregion




		#region Methods.

		/// <summary>
		/// リセット時に呼ばれるメソッド
		/// </summary>
		protected override void OnReset()
		{
			base.OnReset();
			dirGetObject_ = null;
			posGetObject_ = null;
			// Reset puts the flag back to false together with both anchor objects.
			posIsSeet_ = false;
			
			var trigger = MakeTriggerCluster(IW_GimmickTriggerType.OnInteract, true);
			if (trigger != null)
			{
				var cluster = trigger.GetComponent<IW_GimmickTriggerCluster>();
				if (cluster != null)
				{
					var action = cluster.MakeActionCluster(IW_GimmickActionType.ChairSit, true);
					if (action != null)
					{
						var chair = action.GetComponent<Action.IW_GimmickAction_ChairStation>();
						if (chair != null)
						{
							
						}
					}
				}
			}

			// Logs on every reset, including each reset done in the editor.
			Debug.Log(">. IW_Chair OnReset ..." );
		}

		public void MakeDynamicAction()
		{
			// Passes false where OnReset passes true, both for the cluster and for the action.
			var trigger = MakeTriggerCluster(IW_GimmickTriggerType.OnInteract, false);
			if (trigger != null)
			{
				var cluster = trigger.GetComponent<IW_GimmickTriggerCluster>();
				if (cluster != null)
				{
					var action = cluster.MakeActionCluster(IW_GimmickActionType.ChairSit, false);
					if (action != null)
					{
						var chair = action.GetComponent<Action.IW_GimmickAction_ChairStation>();
						if (chair != null)
						{
							// The ChairStation action receives this chair's GameObject.
							chair.AddReceiver(gameObject);
						}
					}
				}
			}
		}

		#endregion
	}
}
