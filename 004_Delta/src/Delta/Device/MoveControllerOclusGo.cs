/*
 * Moves a VR avatar by pointing: an Archline arc cast from the transform given to
 * SetMoveNavTransform picks a ground point, MoveNav turns the move marker toward it and makes it
 * the MoveManager target, and MoveTarget hides the arc and jumps the controller to the avatar.
 */
using UnityEngine;
using Delta.Core.Utility;
using Delta.Avatar;

namespace Delta.Device {
	public class MoveControllerOclusGo : MoveController {
		private Archline line;

		private Transform lineOrigin;

		public override void Initialize()
		{
			base.Initialize();
			// Reuses an Archline already on the object, otherwise adds one.
			if (GetComponent<Archline>())
			{
				line = GetComponent<Archline>();
			}
			else
			{
				line = gameObject.AddComponent<Archline>();
			}
		}

		protected override void OnUpdate()
		{
			SetVRAvatarRotation(0);
			// Only VR device types, which sit below Pc in the enum, copy the move marker's
			// rotation onto the avatar.
			if (DeviceTypeManager.Instance.device < DeviceTypeManager.Device.Pc)
			{
				if (!moveMgr || !moveMgr.AvatarPosObject)
				{
					return;
				}
				moveMgr.AvatarPosObject.transform.localEulerAngles = moveMgr.MovePos.transform.localEulerAngles;
			}
		}

		public void SetMoveNavTransform(Transform t)
		{
			lineOrigin = t;
		}

		public void MoveNav()
		{
			// Nothing happens until SetMoveNavTransform has supplied an origin.
			if (!lineOrigin)
			{
				return;
			}
			line.SetlineActive(true);
			Archline.MovePoint mTouchPos = line.ObmitUpdate(lineOrigin.position, lineOrigin.forward);
			if (!mTouchPos.onPlane)
			{
				return;
			}
			// Points within 0.1 units of the avatar are ignored, which also keeps LookRotation off
			// a near-zero vector.
			if ((SingletonMonoBehaviour<MoveManager>.Instance.AvatarPosTransform.position - mTouchPos.pos).magnitude < 0.1f)
			{
				return;
			}
			var rotationTarget = Quaternion.LookRotation(mTouchPos.pos - SingletonMonoBehaviour<MoveManager>.Instance.AvatarPosTransform.position);
			// Only the yaw toward the point is kept, so the marker stays upright.
			moveMgr.MovePos.localEulerAngles = new Vector3(0, rotationTarget.eulerAngles.y, 0);
			moveMgr.SetTarget(mTouchPos.pos, Quaternion.identity, null);
		}

		public void MoveTarget()
		{
			if (SingletonMonoBehaviour<UserInfoManager>.Instance.IsAvatarParam())
			{
				SingletonMonoBehaviour<UserInfoManager>.Instance.SetAnimationParameter(moveMgr.MoveDirParam, 0);
			}
			line.SetlineActive(false);
			base.transform.position = SingletonMonoBehaviour<MoveManager>.Instance.JumpAvter().position;
		}

		public void TurnHeadCenter(float r)
		{
			// Rotates the rig by r degrees about Y and passes the same angle to
			// SetVRAvatarRotation.
			base.transform.Rotate(0f, r, 0f);
			SetVRAvatarRotation(r);
		}

		public override void DeviceCameraSetting()
		{
			MoveTarget();
		}
	}
}
