/*
 * Maps Vive pad presses to movement for a VR hand. The left pad jumps when pressed near its centre
 * and otherwise quick-moves toward the pressed spot. The right pad starts a teleport when its
 * upper region is pressed and no camera UI is held, and turns the view 30 degrees for its side
 * regions. Releasing the pad ends the teleport.
 */
namespace Delta.Device
{
	/// <summary>
	/// Viveハンドコントローラ
	/// </summary>
	public class HandControllerVive : HandControllerVr
	{
		#region protected function

		/// <summary>
		/// 左操作
		/// </summary>
		protected override void HandActionLeft()
		{
			if (xrInput.GetPadStickDown(GetDeviceRoleByHandType(handType), 0))
			{
				var stickValue = xrInput.GetPadStickValue(GetDeviceRoleByHandType(handType), 0);
				// The dead zone is strictly inside ±0.3 on both axes; (0.2, -0.1) jumps, (0.3, 0)
				// moves.
				if (-0.3f < stickValue.x && stickValue.x < 0.3f && -0.3f < stickValue.y && stickValue.y < 0.3f)
				{
					moveCtl.Jump();
				}
				else
				{
					QuickMoveByPos(stickValue);
				}
			}
		}

		/// <summary>
		/// 右制御
		/// </summary>
		protected override void HandActionRight()
		{
			if (xrInput.GetPadStickDown(GetDeviceRoleByHandType(handType), 0))
			{
				var stickValue = xrInput.GetPadStickValue(GetDeviceRoleByHandType(handType), 0);
				if (-0.3f < stickValue.x && stickValue.x < 0.3f && -0.3f < stickValue.y && stickValue.y < 0.3f)
				{
					return;
				}

				if (!PickUpUIManagerVR.Instance.isCameraUIPickedUp(HandType.L)
					&& !PickUpUIManagerVR.Instance.isCameraUIPickedUp(HandType.R))
				{
					// The diagonals split the pad: (0.1, 0.8) is up for teleport, (0.8, 0.1) turns
					// +30, and (-0.8, 0.1) turns -30; the lower region does nothing.
					if (stickValue.y > stickValue.x && stickValue.y > -stickValue.x)
					{
						moveCtl.SetMoveNavTransform(transform);
						ChangeCameraDispLayer(true);

						state = State.Teleport;
					}
				}

				if (stickValue.y < stickValue.x && stickValue.y > -stickValue.x)
				{
					moveCtl.TurnHeadCenter(30f);
				}

				if (stickValue.y > stickValue.x && stickValue.y < -stickValue.x)
				{
					moveCtl.TurnHeadCenter(-30f);
				}
			}
		}

		/// <summary>
		/// テレポートの離し判定
		/// </summary>
		protected override bool TeleportRelease()
		{
			// Teleport ends on the frame the pad is released.
			return xrInput.GetPadStickUp(GetDeviceRoleByHandType(handType), 0);
		}

		#endregion
	}
}
