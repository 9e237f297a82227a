/*
 * Drives a preview camera around a loaded object. Callers register one focus Transform per part
 * type, and SetCamera uses iTween to move both the camera and an empty focus object toward that
 * part while turning the object back to zero rotation. Awake chooses PC or smartphone handlers and
 * hooks them to the collider trigger's drag events, and Update runs the chosen pinch handler every
 * frame. Drags rotate the object about world Y, raise or lower the camera within an angle limit,
 * or pan the camera and focus together. While a tween runs, isInterpolating blocks drag, pinch and
 * scroll handling; SetCamera sets it and onMoveToComplete clears it.
 */
using System.Linq;
using Delta.Core.Utility;
using Delta.Device;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Delta.Ui.Common
{
	[RequireComponent(typeof(Camera))]
	public class UiPreviewCamera : MonoBehaviour
	{
		// 部位の種類
		public enum Type
		{
			FACE,
			BODY,
			UPPER_BODY,
			LOWER_BODY,
			FOOT,
			RIGHT_EAR,
			LEFT_EAR,
			NECK,
			BACK,
			RIGHT_HAND,
			LEFT_HAND,
			OBJ,
			MAX
		};

		// 注視先リスト
		private Transform[] focuses_ =
			Enumerable.Repeat<Transform>(null, (int)Type.MAX).ToArray<Transform>();
		/// <summary>
		/// Starts at FACE, the enum's default value, so a first SetCamera(FACE) returns early;
		/// previousType is read only to choose the arc path when entering or leaving BACK.
		/// </summary>
		private Type currentType;
		private Type previousType;
		/// <summary>
		/// Captured in Awake and restored when a tween completes, because SetTweenToCamera lowers
		/// the near plane to nearClipPlane for the move.
		/// </summary>
		private float originalNearClipPlane;

		// 空のオブジェクト
		[SerializeField]
		private Transform cameraFocus;
		[SerializeField]
		private UiColliderEventTrigger trigger;

		// 部位アップ時間カメラのペダル移動時間
		[SerializeField]
		private float moveFocusTime = 1.0f;
		[SerializeField]
		private float moveCameraPosTime = 1.0f;
		[SerializeField]
		private float dragAmountX = 0.2f;
		[SerializeField]
		private float dragAmountY = 0.0035f;

		[Range(0f, 1f), SerializeField]
		private float dragSpeed = 0.5f;

		[Range(0f, 180f), SerializeField]
		private float rotateAngleLimit = 90f;
		[Range(0f, 2f), SerializeField]
		private float pinchSpeed = 1f;

		/// <summary>
		/// Serves as the minimum zoom distance, the offset for close-up targets and the sideways
		/// bulge of the BACK arc; at its default of 0 the arc becomes a straight line.
		/// </summary>
		[Range(0f, 2f), SerializeField]
		private float nearDistance;

		/// <summary>
		/// Maximum zoom distance, and the camera offset used for BODY.
		/// </summary>
		[Range(0.5f, 2f), SerializeField]
		private float farDistance = 0.5f;

		// 中くらいの位置の距離
		private float middleDistance = 1.1f;

		private static readonly float nearClipPlane = 0.1f;
		private bool widthReference = true;

		private Camera camera { get; set; }
		private Transform cameraTransform { get; set; }

		private Vector3 cameraPos
		{
			get { return cameraTransform.position; }
			set { cameraTransform.position = value; }
		}
		private Vector3 cameraFocusPos
		{
			get { return cameraFocus.position; }
		}


		private Vector3 initCameraPos;
		/// <summary>
		/// Height difference below which Update skips LookAt outside of tweens.
		/// </summary>
		private const float LOOK_AT_ACCEPT_RANGE = 0.0001f;

		private bool isInterpolating;
		private Vector2 beginMousePos;

		private delegate void PinchHander();
		private PinchHander OnPinchEvent;

		private float startDistance;
		private float oldDistance;


		//------------------------------------------
		// Initialize

		void Awake()
		{
			camera = gameObject.GetComponent<Camera>();
			cameraTransform = camera.transform;
			originalNearClipPlane = camera.nearClipPlane;


			// The serialized trigger is dereferenced here, so it must be assigned before Awake
			// runs.
			trigger.OnBeginDragEvent = OnBeginDrag;
			if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device == DeviceTypeManager.Device.Smartphone)
			{
				trigger.OnDragEvent = OnDragSmartPhone;
				OnPinchEvent = OnPinchSmartPhone;
			}
			else
			{
				trigger.OnDragEvent = OnDragPc;
				OnPinchEvent = OnPinchPc;
			}
		}

		public void Initialize()
		{
			// SetCamera builds most targets from this x, so call this once the camera is in its
			// start pose; until then it is the zero vector.
			initCameraPos = cameraPos;
		}

		//------------------------------------------
		// Update
		void Update()
		{
			// Re-aims the camera only when it sits above or below the focus, or while a tween is
			// moving both of them.
			if (Mathf.Abs(cameraPos.y - cameraFocusPos.y) > LOOK_AT_ACCEPT_RANGE)
			{
				cameraTransform.LookAt(cameraFocusPos);
			}

			if (isInterpolating)
			{
				cameraTransform.LookAt(cameraFocusPos);
			}

			if (OnPinchEvent != null)
			{
				OnPinchEvent();
			}
		}

		/// <summary>
		/// Tweens the loaded object back to world rotation zero over the same time as the camera
		/// move, so it ends in the pose SetCamera sampled the focus in.
		/// </summary>
		private void SetTweenToObjRotate()
		{
			GameObject obj = UiPreviewMenu.Instance.PreviewControll.loadObj;
			if (obj == null)
			{
				return;
			}

			var objRotArg = new System.Collections.Hashtable();
			objRotArg.Add("rotation", Vector3.zero);
			objRotArg.Add("time", moveCameraPosTime);
			objRotArg.Add("isLocal", false);
			iTween.RotateTo(obj, objRotArg);
		}

		private void SetTweenToCamera(Vector3 lookat_pos, Vector3 camera_pos)
		{
			// Lowered for the move and restored in onMoveToComplete.
			camera.nearClipPlane = nearClipPlane;

			// カメラの注視先(フォーカス)を動かす
			var focusArg = new System.Collections.Hashtable();
			focusArg.Add("position", lookat_pos);
			focusArg.Add("time", moveFocusTime);
			focusArg.Add("isLocal", false);
			iTween.MoveTo(cameraFocus.gameObject, focusArg);

			// カメラを動かす
			var cameraArg = new System.Collections.Hashtable();
			cameraArg.Add("time", moveCameraPosTime);
			cameraArg.Add("isLocal", false);
			// iTween calls onMoveToComplete on this GameObject when the camera tween ends.
			cameraArg.Add("oncomplete", "onMoveToComplete");
			// A move into or out of BACK goes around the object through a sideways waypoint.
			// Example: camera at (0,1,2), target (0,1,-2), so the direction is (0,0,-1), the
			// midpoint is (0,1,0) and Cross gives (1,0,0); with nearDistance 0.3 the path passes
			// through (0.3,1,0).
			if (previousType == Type.BACK || currentType == Type.BACK)
			{
				// 1カーブベジェ
				// 半球の上を通る方程式を求める
				Vector3 test = (camera_pos - cameraPos).normalized;

				Vector3 routerp = ((camera_pos + cameraPos) * 0.5f);
				Vector3 anchor = Vector3.Cross(test, Vector3.up) * nearDistance;

				Vector3[] hoge_hoge = { routerp + anchor, camera_pos };
				cameraArg.Add("path", hoge_hoge);
			}
			else
			{
				// スムーズ移動
				cameraArg.Add("position", camera_pos);
			}
			iTween.MoveTo(gameObject, cameraArg);
		}

		public void SetCameraFocus(Type type, Transform lookat, Vector3 offset = default(Vector3))
		{
			// One slot per type, indexed by its enum value. Assigning replaces any earlier
			// Transform, and null clears the slot.
			focuses_[(int)type] = lookat;
		}

		public void ResetCameraFocus(Type type = Type.MAX)
		{
			// MAX is used as "all types" and clears every slot.
			if (type == Type.MAX)
			{
				for (Type loop_type = Type.FACE; loop_type < Type.MAX; ++loop_type)
				{
					focuses_[(int)loop_type] = null;
				}
			}
			else
			{
				focuses_[(int)type] = null;
			}
		}

		/// <summary>
		/// Does nothing if the type is already current, if no object is loaded or if no focus is
		/// registered for the type.
		/// </summary>
		public void SetCamera(Type type)
		{
			// 異なる場所の部位アップだったら
			if (currentType == type)
			{
				return;
			}

			GameObject obj = UiPreviewMenu.Instance.PreviewControll.loadObj;
			if (obj == null)
			{
				return;
			}

			if (focuses_[(int)type] == null)
			{
				return;
			}

			previousType = currentType;
			currentType = type;
			isInterpolating = true;


			// オブジェクトの回転を無効にして値を取れるように
			Quaternion rotate = obj.transform.rotation;
			// The focus is read with the object at identity rotation, which matches where
			// SetTweenToObjRotate will leave it.
			obj.transform.rotation = Quaternion.identity;
			// A focus for this type was checked above to be set.
			Vector3 lookatPos = focuses_[(int)type].position;
			obj.transform.rotation = rotate;
			// Targets keep the focus height and sit in front of it on +Z. Example: FACE with
			// lookatPos (0.1,1.5,0), nearDistance 0.3 and initCameraPos.x 0 gives (0,1.5,0.3). The
			// ear and hand cases keep the focus x instead.
			switch (type)
			{
				case Type.FACE:
					SetTweenToObjRotate();
					SetTweenToCamera(lookatPos, new Vector3(
						initCameraPos.x, lookatPos.y,
						lookatPos.z + nearDistance));
					break;
				case Type.BODY:
					SetTweenToObjRotate();
					SetTweenToCamera(lookatPos, new Vector3(
						initCameraPos.x, lookatPos.y,
						lookatPos.z + farDistance));
					break;
				case Type.UPPER_BODY:
					SetTweenToObjRotate();
					SetTweenToCamera(lookatPos, new Vector3(
						initCameraPos.x, lookatPos.y,
						lookatPos.z + middleDistance));
					break;
				case Type.LOWER_BODY:
					SetTweenToObjRotate();
					// Also centres the focus itself on the start x, so the camera looks straight
					// along Z.
					lookatPos.x = initCameraPos.x;
					SetTweenToCamera(lookatPos, new Vector3(
						initCameraPos.x, lookatPos.y,
						lookatPos.z + middleDistance));
					break;
				case Type.FOOT:
					SetTweenToObjRotate();
					lookatPos.x = initCameraPos.x;
					SetTweenToCamera(lookatPos, new Vector3(
						initCameraPos.x, lookatPos.y,
						lookatPos.z + middleDistance));
					break;
				case Type.RIGHT_EAR:
					SetTweenToObjRotate();
					SetTweenToCamera(lookatPos, new Vector3(
						lookatPos.x, lookatPos.y,
						lookatPos.z + nearDistance));
					break;
				case Type.LEFT_EAR:
					SetTweenToObjRotate();
					SetTweenToCamera(lookatPos, new Vector3(
						lookatPos.x, lookatPos.y,
						lookatPos.z + nearDistance));
					break;
				case Type.NECK:
					SetTweenToObjRotate();
					SetTweenToCamera(lookatPos, new Vector3(
						initCameraPos.x, lookatPos.y,
						lookatPos.z + nearDistance));
					break;
				case Type.BACK:
					SetTweenToObjRotate();
					// The only case placed on −Z, behind the object.
					SetTweenToCamera(lookatPos, new Vector3(
						initCameraPos.x, lookatPos.y,
						lookatPos.z - nearDistance));
					break;
				case Type.RIGHT_HAND:
					SetTweenToObjRotate();
					SetTweenToCamera(lookatPos, new Vector3(
						lookatPos.x, lookatPos.y,
						lookatPos.z + nearDistance));
					break;
				case Type.LEFT_HAND:
					SetTweenToObjRotate();
					SetTweenToCamera(lookatPos, new Vector3(
						lookatPos.x, lookatPos.y,
						lookatPos.z + nearDistance));
					break;
				case Type.OBJ:
					SetTweenToObjRotate();
					SetTweenToCamera(lookatPos, new Vector3(
						initCameraPos.x, lookatPos.y,
						lookatPos.z + middleDistance));
					break;
				default:
					isInterpolating = false;
					break;
			}
		}

		void onMoveToComplete()
		{
			isInterpolating = false;
			camera.nearClipPlane = originalNearClipPlane;
		}

		void OnPinchPc()
		{
			if (isInterpolating)
				return;

			// Example with the field defaults: a distance of 1.0 and a wheel value of 0.1 give
			// 0.9, which is clamped to farDistance 0.5.
			float wheelValue = Input.GetAxis("Mouse ScrollWheel");

			// 注視点までの距離.
			Vector3 dir = (cameraFocusPos - cameraPos);
			// スクロール値で距離更新.
			float currentDist = Mathf.Clamp(dir.magnitude - (wheelValue * pinchSpeed), nearDistance, farDistance);
			// 注視点から一定距離に設定しなおす.
			Vector3 destPos = cameraFocusPos - (dir.normalized * currentDist);

			cameraPos = destPos;
		}

		void OnPinchSmartPhone()
		{
			if (isInterpolating)
				return;

			// ピンチされてたら
			if (Input.touchCount == 2)
			{
				// Phase is read from the touch with fingerId 1 when it is second in the list,
				// otherwise from the first touch.
				var touch = Input.touches[1].fingerId == 1 ? Input.touches[1] : Input.touches[0];

				if (touch.phase == TouchPhase.Began)
				{
					// 最初の指の距離
					oldDistance = Vector2.Distance(Input.touches[0].position, Input.touches[1].position);
				}
				else if (touch.phase == TouchPhase.Moved)
				{
					// 向きに差がないか
					float dot = Vector2.Dot(Input.touches[0].deltaPosition.normalized, Input.touches[1].deltaPosition.normalized);
					// Only fingers moving in opposite directions count as a pinch; same-direction
					// pairs are panned by OnDragSmartPhone.
					if (dot < 0f)
					{
						// 2本の指の距離
						float newDistance = Vector2.Distance(Input.touches[0].position, Input.touches[1].position);

						// 前の距離と、今の距離の差で拡縮を決める
						float pinch = newDistance - oldDistance;
						oldDistance = newDistance;

						// Scales the pixel change by screen width. Example: spacing going from 300
						// to 360 on a 1200-pixel-wide screen gives 0.05, so with pinchSpeed 1 the
						// camera moves 0.05 closer.
						float device_width_height = widthReference ? Screen.width : Screen.height;
						pinch /= device_width_height;


						// 注視点までの距離.
						Vector3 dir = (cameraFocusPos - cameraPos);
						// スクロール値で距離更新.
						float currentDist = Mathf.Clamp(dir.magnitude - (pinch * pinchSpeed), nearDistance, farDistance);
						// 注視点から一定距離に設定しなおす.
						Vector3 destPos = cameraFocusPos - (dir.normalized * currentDist);

						cameraPos = destPos;
					}
				}
			}
		}

		public void OnBeginDrag(PointerEventData pointData)
		{
			// Start point for the first OnDrag delta.
			beginMousePos = pointData.position;
		}

		void OnDrag(PointerEventData pointData)
		{
			if (isInterpolating)
				return;

			GameObject obj = UiPreviewMenu.Instance.PreviewControll.loadObj;
			if (obj == null)
			{
				return;
			}

			// beginMousePos is reset at the end of each call, so this is the movement since the
			// last event.
			Vector2 mouseDir = pointData.position - beginMousePos;

			// 上下回転
			// カメラを上下回転させる回転量
			float rotateVolume = dragAmountY;
			if (mouseDir.y < 0.0f)
			{
				rotateVolume *= -1;
			}
			// Example: a vertical delta of 20 pixels with the defaults moves the camera 0.0035 ×
			// 20 × 0.5 = 0.035 units up.
			var moveY = new Vector2(0.0f, mouseDir.y).magnitude * dragSpeed;

			var cachecameraPos = cameraPos;
			cameraTransform.Translate(0.0f, rotateVolume * moveY, 0.0f, Space.World);

			// とりあえず向きを90度くらいに制限しとく
			float cameraToFocusAngle = 0f;
			if (currentType == Type.BACK)
			{
				cameraToFocusAngle = Vector3.Angle(cameraPos - cameraFocusPos, new Vector3(0f, 0f, -1f));
			}
			else
			{
				cameraToFocusAngle = Vector3.Angle(cameraPos - cameraFocusPos, new Vector3(0f, 0f, 1f));
			}
			// With the default limit of 90, the move is undone if the camera leaves a 45° cone
			// around +Z (−Z for BACK), measured from the focus.
			if (cameraToFocusAngle > rotateAngleLimit * 0.5f)
			{
				cameraPos = cachecameraPos;
			}

			// 左右回転
			float objRot = dragAmountX;
			if (mouseDir.x > 0.0f)
			{
				objRot *= -1;
			}

			// Example: a horizontal delta of 10 gives 10 × 0.5 × 0.2 = 1 degree, negated for a
			// rightward drag.
			var moveX = new Vector2(mouseDir.x, 0.0f).magnitude * dragSpeed;

			// オブジェクトの回転
			obj.transform.eulerAngles += new Vector3(0.0f, moveX * objRot, 0.0f);

			beginMousePos = pointData.position;
		}

		void ParallelTranslateCamera(PointerEventData pointData)
		{
			// The pointer delta is converted to viewport units and applied as a world-space offset
			// to both camera and focus, so the view direction stays the same; x is flipped when
			// viewing from behind.
			Vector2 moveValue = camera.ScreenToViewportPoint(pointData.delta);
			if (currentType == Type.BACK)
			{
				moveValue.x *= -1f;
			}
			Vector3 moveDir = new Vector3(
				moveValue.x,
				-moveValue.y,
				0f
				);

			cameraTransform.position += moveDir;
			cameraFocus.position += moveDir;
		}

		public void OnDragPc(PointerEventData pointData)
		{
			if (isInterpolating)
				return;

			// Dragging with the right button pans; any other drag rotates.
			if (Input.GetMouseButton(1))
			{
				ParallelTranslateCamera(pointData);
			}
			else
			{
				OnDrag(pointData);
			}
		}

		public void OnDragSmartPhone(PointerEventData pointData)
		{
			if (isInterpolating)
				return;

			switch (Input.touchCount)
			{
				// 回転
				case 1:
					OnDrag(pointData);
					break;

				// 平行移動
				case 2:
					// 向きに差があるか
					float dot = Vector2.Dot(Input.touches[0].deltaPosition.normalized, Input.touches[1].deltaPosition.normalized);
					// Same-direction two-finger drags pan, while opposite directions are left to
					// the pinch handler in Update.
					if (dot > 0f)
					{
						ParallelTranslateCamera(pointData);
					}
					break;
			}
		}
	}
}
