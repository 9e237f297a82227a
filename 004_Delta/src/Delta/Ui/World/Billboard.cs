/*
 * Turns a name plate toward the active camera each frame and scales it so it keeps about the same
 * on-screen size. Start registers the billboard of the own avatar and of each other avatar with
 * UIViewAndHideManager, keyed by character ID and skipping IDs already present. LateUpdate re-aims
 * the plate through UpdateTransform, which picks the camera and caches its angles and position;
 * SizeScaling reuses that cache. Both do nothing while the manager reports IsHide.
 */
namespace Delta.Ui.World
{
	using UnityEngine;

	using Delta.Core.Utility;

	using Delta.Ui.GameMenu;
	using Delta.Network.RealTime;
	using Delta.VtClient;
	using Delta.Device;
	using Delta.Avatar;

	/// <summary>
	/// Order 100 runs after scripts with the default order 0, so the camera has already moved for
	/// this frame when LateUpdate reads it.
	/// </summary>
	[DefaultExecutionOrder(100)]
	public class Billboard : MonoBehaviour
	{
		Camera targetCamera;
		Vector3 targetCameraEulerAngles;
		Vector3 targetCameraPosition;
		const float baseScale = 0.0009f;
		const float baseFoV = 40;
		const float baseDistance = 6f;
		// Use this for initialization

		private void Start()
		{
			if (SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar)
			{
				MunObjSync munObjSync = SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar;
				if (!UIViewAndHideManager.Instance.SearchNamePlateDict(munObjSync.CharacterID))
				{
					UIViewAndHideManager.Instance.AddNamePlateDict(munObjSync.CharacterID, munObjSync.getBillboard());
				}
			}

			foreach (var player in SingletonMonoBehaviour<OtherAvatarManager>.Instance.OtherList.UserDic)
			{
				MunObjSync munObjSync = player.Value.SyncObj;

				if (!UIViewAndHideManager.Instance.SearchNamePlateDict(munObjSync.CharacterID))
				{
					UIViewAndHideManager.Instance.AddNamePlateDict(munObjSync.CharacterID, munObjSync.getBillboard());
				}
			}
		}
		// Update is called once per frame

		void LateUpdate()
		{
			UpdateTransform();
		}


		public void UpdateTransform()
		{
			if (!UIViewAndHideManager.Instance.IsHide)
			{
				TargetCameraSelect();
				// Copies the camera's yaw plus 180 and its negated pitch with no roll, so the
				// plate lies parallel to the view plane; in Photo mode it instead points straight
				// at the camera position.
				transform.eulerAngles = new Vector3(-targetCameraEulerAngles.x, targetCameraEulerAngles.y + 180, 0);
				if (CameraModeManager.CurrentCameraMode == CameraMode.Photo)
				{
					transform.LookAt(targetCamera.transform);
				}
			}
		}

		public void SizeScaling()
		{
			if (!UIViewAndHideManager.Instance.IsHide)
			{
				// Otherwise the angles and position cached by the last TargetCameraSelect call are
				// used, normally the ones from this frame's LateUpdate.
				if (targetCamera == null)
				{
					TargetCameraSelect();
				}
				float baseWidth = 2 * baseDistance * Mathf.Tan(baseFoV / 2 * Mathf.Deg2Rad);
				float cameraWidth = 2 * (targetCameraPosition - transform.position).magnitude * Mathf.Tan(targetCamera.fieldOfView / 2 * Mathf.Deg2Rad);
				// baseWidth is the view width at 6 units with a 40 degree FoV, about 4.37. At 12
				// units with the same FoV cameraWidth is about 8.73, so the scale doubles to
				// 0.0018 and the on-screen size stays the same.
				float scale = baseScale * cameraWidth / baseWidth;
				Vector3 position = (targetCameraPosition - transform.position).normalized;
				Vector3 direction = Quaternion.Euler(new Vector3(-targetCameraEulerAngles.x, targetCameraEulerAngles.y + 180, 0)) * Vector3.forward;
				// dot is the cosine between the direction to the camera and the plate's facing, so
				// plates away from the view axis shrink, down to 0 at 90 degrees.
				var dot = Vector3.Dot(position, direction);

				// スクリーンショットはビルボード化をやめる
				if (CameraModeManager.CurrentCameraMode == CameraMode.Photo)
				{
					dot = 1;
				}

				transform.localScale = new Vector3(scale * dot, scale * dot, 1);
			}
		}

		private void TargetCameraSelect()
		{
			//リアルタイム設計に変わった為に、アバターは全員出力されているので、Bilboardは非表示にしない

			// AR GimmickThumbnail
			if (SingletonMonoBehaviour<ARServiceManager>.Instance.cameraMode == ARServiceManager.CameraMode.Real)
			{
				targetCamera = SingletonMonoBehaviour<ARServiceManager>.Instance.serialize.realWorldCamera;
			}
			// VtPlayer
			else if (SingletonMonoBehaviour<IW_Bridge>.Instance.GetSelectedGimmickCamera() != null)
			{
				targetCamera = SingletonMonoBehaviour<IW_Bridge>.Instance.GetSelectedGimmickCamera();
			}
			// before vtclient
			else
			{
				targetCamera = SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_;
			}

			targetCameraEulerAngles = targetCamera.transform.eulerAngles;
			targetCameraPosition = targetCamera.transform.position;
		}
	}
}
