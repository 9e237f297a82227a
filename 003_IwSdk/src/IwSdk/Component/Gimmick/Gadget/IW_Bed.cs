/*
 * Bed gimmick that keeps lie and sit anchor objects, a buff id and the avatar using it. It builds
 * two trigger clusters: an OnInteract cluster holding a LieBed action, and a None cluster holding
 * a SetBuff action. OnReset clears the anchors, restores the default buff id and builds the
 * clusters with the flag set to true. MakeDynamicAction builds the interact cluster with the flag
 * set to false, registers this GameObject as receiver of both actions and hands buffId_ to the
 * SetBuff action. SetConstructor copies one bed's settings onto another.
 */
using UnityEngine;

using IwSdk.Common.Constant;

namespace IwSdk.Component.Gimmick.Gadget
{
	public class IW_Bed : IW_GimmickBase
	{
		#region Constants.

		/// <summary>
		/// Initial value of buffId_, and the value OnReset puts back.
		/// </summary>
		private const uint DEFAULT_BUFF_ID = 5000001;

		#endregion




		#region Fields.

		[SerializeField]
		public GameObject dirLieObject_;

		[SerializeField]
		public GameObject posLieObject_;

		[SerializeField]
		public GameObject dirSitObject_;

		[SerializeField]
		public GameObject posSitObject_;

		[SerializeField]
		private uint buffId_ = DEFAULT_BUFF_ID;

		#endregion




		#region SycnBed

		[SerializeField]
		public IW_Bed syncBed_;

		[SerializeField]
		public SyncBedType syncBedType_;

		public string userId;

		private Transform avatarObjectRef_;

		public Transform AvatarObject
		{
			get
			{
				return avatarObjectRef_;
			}

			set
			{
				avatarObjectRef_ = value;
				// The base position is read once, when the property is assigned, so it does not
				// follow the avatar if the avatar moves afterwards; assigning null stores
				// Vector3.zero.
				avatarObjectBasePos_ = avatarObjectRef_ == null ? Vector3.zero : avatarObjectRef_.transform.position;
			}
		}

		private Vector3 avatarObjectBasePos_;
		public Vector3 AvatarBasePos => avatarObjectBasePos_;

		public uint buffId => buffId_;

		#endregion




		#region Methods.

		/// <summary>
		/// リセット時に呼ばれるメソッド
		/// </summary>
		protected override void OnReset()
		{
			base.OnReset();

			dirLieObject_ = null;
			posLieObject_ = null;
			dirSitObject_ = null;
			posSitObject_ = null;
			buffId_ = DEFAULT_BUFF_ID;

			// OnReset only creates the interact cluster and its LieBed action; it registers no
			// receiver, and MakeDynamicAction does that.
			var trigger = MakeTriggerCluster(IW_GimmickTriggerType.OnInteract, true);
			if (trigger != null)
			{
				var cluster = trigger.GetComponent<IW_GimmickTriggerCluster>();
				if (cluster != null)
				{
					var action = cluster.MakeActionCluster(IW_GimmickActionType.LieBed, true);
					if (action != null)
					{
						var bed = action.GetComponent<Action.IW_GimmickAction_LieBed>();
						if (bed != null)
						{
							
						}
					}
				}
			}

			// The buff cluster uses trigger type None, so interaction does not start it.
			trigger = MakeTriggerCluster(IW_GimmickTriggerType.None, true);
			if (trigger != null)
			{
				var cluster = trigger.GetComponent<IW_GimmickTriggerCluster>();
				if (cluster != null)
				{
					var action = cluster.MakeActionCluster(IW_GimmickActionType.SetBuff, true);
					if (action != null)
					{
						var buff = action.GetComponent<Action.IW_GimmickAction_SetBuff>();
					}
				}
			}
		}

		public void MakeDynamicAction()
		{
			// Unlike OnReset, this passes false when creating the interact cluster and its LieBed
			// action, but still passes true for the buff cluster below.
			var trigger = MakeTriggerCluster(IW_GimmickTriggerType.OnInteract, false);
			if (trigger != null)
			{
				var cluster = trigger.GetComponent<IW_GimmickTriggerCluster>();
				if (cluster != null)
				{
					var action = cluster.MakeActionCluster(IW_GimmickActionType.LieBed, false);
					if (action != null)
					{
						var bed = action.GetComponent<Action.IW_GimmickAction_LieBed>();
						if (bed != null)
						{
							// Registers this bed's own GameObject as the receiver of the LieBed
							// action.
							bed.AddReceiver(gameObject);
						}
					}
				}
			}

			trigger = MakeTriggerCluster(IW_GimmickTriggerType.None, true);
			if (trigger != null)
			{
				var cluster = trigger.GetComponent<IW_GimmickTriggerCluster>();
				if (cluster != null)
				{
					var action = cluster.MakeActionCluster(IW_GimmickActionType.SetBuff, true);
					if (action != null)
					{
						var buff = action.GetComponent<Action.IW_GimmickAction_SetBuff>();
						if (buff != null)
						{
							buff.AddReceiver(gameObject);
							// The uint is copied at this moment, so changing buffId_ later reaches
							// the action only if this method runs again.
							buff.mstBuffId = buffId_;
						}
					}
				}
			}
		}

		/// <summary>
		/// 指定したベッドの情報を自分にコピーします
		/// </summary>
		public void SetConstructor(IW_Bed bed_)
		{
			// The anchor GameObjects are copied as references, so both beds point at the same
			// objects. syncBed_, userId and the avatar are not copied, and a null bed_ throws
			// NullReferenceException.
			dirLieObject_ = bed_.dirLieObject_;
			posLieObject_ = bed_.posLieObject_;
			dirSitObject_ = bed_.dirSitObject_;
			posSitObject_ = bed_.posSitObject_;
			syncBedType_ = bed_.syncBedType_;
			buffId_ = bed_.buffId_;
		}

		#endregion
		
		/// <summary>
		/// Numbered None = 0, Lift = 1, Right = 2; stored in syncBedType_ and copied by
		/// SetConstructor.
		/// </summary>
		public enum SyncBedType
		{
			None = 0,
			Lift,
			Right,
		}
	}
}
