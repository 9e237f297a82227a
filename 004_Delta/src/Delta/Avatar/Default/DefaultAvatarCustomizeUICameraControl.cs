/*
 * Moves a preview camera around an avatar for customization. SetCamera reads a registered focus
 * transform for a body part and starts iTween moves of the focus object and the camera, and
 * rotates the avatar back to zero. Update keeps the camera aimed at the focus. Drag input from the
 * UiColliderEventTrigger turns the avatar, tilts the camera or pans it, and the scroll wheel or a
 * two-finger pinch changes the distance. Any input during a tween first calls FixPreviewScreen,
 * which snaps every tweened object to the target recorded in nextPreviewScreenInfo_.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Delta.Core.Scriptable;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Ui.Common;
using TMPro;

namespace Delta.Avatar.Default
{
    [RequireComponent(typeof(Camera))]
    public class DefaultAvatarCustomizeUICameraControl : MonoBehaviour
    {
        /// <summary>
        /// Applied only while a tween runs; onMoveToComplete puts back the value saved in Awake.
        /// </summary>
        private static readonly float nearClipPlane = 0.1f;

        /// <summary>
        /// One slot per Type below MAX, indexed by (int)type, so the length is 11; every slot
        /// starts null until SetCameraFocus fills it.
        /// </summary>
        private Transform[] focuses_ = Enumerable.ToArray(Enumerable.Repeat((Transform)null, (int)Type.MAX));

        [SerializeField]
        private float moveFocusTime = 1.0f;
        [SerializeField]
        private float moveCameraPosTime = 1.0f;

        /// <summary>
        /// Per-pixel factors, each multiplied by dragSpeed in OnDrag: X becomes degrees of avatar
        /// yaw, and Y becomes camera movement along its local up axis.
        /// </summary>
        [SerializeField]
        private float dragAmountX = 0.2f;
        [SerializeField]
        private float dragAmountY = 0.0035f;
        [SerializeField, Range(0, 1)]
        private float dragSpeed = 0.5f;
        /// <summary>
        /// This is the full cone width. OnDrag compares against half of it, so 90 allows 45 degrees
        /// of tilt.
        /// </summary>
        [SerializeField, Range(0, 180)]
        private float rotateAngleLimit = 90f;

        [SerializeField, Range(0f, 2f)]
        private float pinchSpeed = 1.0f;

        [SerializeField]
        private Transform cameraFocus = null;

        /// <summary>
        /// nearDistance, middleDistance and farDistance are the Z offsets of the camera from the
        /// focus in SetCamera; near and far also bound every zoom.
        /// </summary>
        [SerializeField, Range(0.5f, 2f)]
        private float farDistance = 2f;
        private float middleDistance = 1.1f;
        [SerializeField, Range(0f, 2.0f)]
        private float nearDistance = 0.5f;

        [SerializeField]
        private UiColliderEventTrigger trigger = null;

        /// <summary>
        /// When true, pinch movement is divided by Screen.width; otherwise by Screen.height.
        /// </summary>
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

        /// <summary>
        /// Starts at MAX, so the first SetCamera call with any real part is never skipped by the
        /// same-type check.
        /// </summary>
        private Type currentType = Type.MAX;
        private Type previousType = Type.MAX;

        private float originalNearClipPlane;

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
            MAX,
        }

        private Vector3 initCameraPos;

        /// <summary>
        /// Height difference between camera and focus above which Update re-aims the camera.
        /// </summary>
        private const float LOOK_AT_ACCEPT_RANGE = 1e-4f;

        private DefaultPreviewAvatarControl previewAvatarControl_ = null;
        public DefaultPreviewAvatarControl previewAvatarControl
        {
            set => previewAvatarControl_ = value;
            get => previewAvatarControl_;
        }

        /// <summary>
        /// True from SetCamera until onMoveToComplete runs, either as the iTween completion
        /// callback or through FixPreviewScreen.
        /// </summary>
        bool isInterpolating = false;

        // mouse
        Vector2 beginMousePos;

        // pinch
        private delegate void PinchHander();

        /// <summary>
        /// Assigned once in Awake and polled every frame from Update.
        /// </summary>
        PinchHander OnPinchEvent;
        float startDistance = 0f;
        /// <summary>
        /// Finger separation in pixels at the previous pinch step; each Moved step compares against
        /// it and then overwrites it.
        /// </summary>
        float oldDistance = 0f;

        /// <summary>
        /// Holds the end state of each tween started, so FixPreviewScreen can jump straight to it.
        /// A null avatar.obj means no avatar tween was started.
        /// </summary>
        private class PreviewScreenInfo
        {
            public class Data
            {
                public GameObject obj = null;
                public Vector3 vec = new Vector3();
            }

            public Data lookat = new Data();
            public Data camera = new Data();
            public Data avatar = new Data();
        }
        PreviewScreenInfo nextPreviewScreenInfo_ = new PreviewScreenInfo();

        void Awake()
        {
            camera = gameObject.GetComponent<Camera>();
            cameraTransform = camera.transform;

            // 初期値を記憶しておく
            originalNearClipPlane = camera.nearClipPlane;

            // The drag start handler is the same on both device types; only the drag and pinch
            // handlers differ.
            trigger.OnBeginDragEvent = OnBeginDrag;

            if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device == Device.DeviceTypeManager.Device.Smartphone)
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
            // Must run before SetCamera, because most camera targets take their X from this
            // resting position.
            initCameraPos = cameraPos;
        }

        /// <summary>
        /// The camera re-aims whenever it is off level with the focus, and on every frame of a
        /// tween because both ends move.
        /// </summary>
        void Update()
        {
            // カメラの注目点の選択が変わったら
            if (Mathf.Abs(cameraPos.y - cameraFocusPos.y) > LOOK_AT_ACCEPT_RANGE)
            {
                // カメラの注目点を更新する
                cameraTransform.LookAt(cameraFocusPos);
            }

            if (isInterpolating)
            {
                cameraTransform.LookAt(cameraFocusPos);
            }

            OnPinchEvent?.Invoke();
        }

        private void SetTweenToAvatarRotate()
        {
            // With no avatar, a null object is still recorded so that FixPreviewScreen skips the
            // rotation step.
            GameObject avatar = previewAvatarControl?.avatar;

            if (avatar == null)
            {
                nextPreviewScreenInfo_.avatar.obj = avatar;
                nextPreviewScreenInfo_.avatar.vec = Vector3.zero;
                return;
            }

            // Turns the avatar to zero world rotation over the same time as the camera move, so
            // both finish together.
            Hashtable args = new Hashtable();
            args.Add("rotation", Vector3.zero);
            args.Add("time", moveCameraPosTime);
            args.Add("isLocal",false);

            iTween.RotateTo(avatar, args);
            nextPreviewScreenInfo_.avatar.obj = avatar;
            nextPreviewScreenInfo_.avatar.vec = Vector3.zero;
        }

        private void SetTweenToCamera(Vector3 lookat_pos, Vector3 camera_pos)
        {
            // The near clip is set before the move starts; the saved value comes back when the
            // tween completes or is cut short.
            camera.nearClipPlane = nearClipPlane;

            Hashtable focus_args = new Hashtable();
            focus_args.Add("position", lookat_pos);
            focus_args.Add("time", moveFocusTime);
            focus_args.Add("isLocal", false);

            iTween.MoveTo(cameraFocus.gameObject, focus_args);
            nextPreviewScreenInfo_.lookat.obj = cameraFocus.gameObject;
            nextPreviewScreenInfo_.lookat.vec = lookat_pos;

            Hashtable args = new Hashtable();
            args.Add("time", moveCameraPosTime);
            args.Add("isLocal", false);
            // iTween looks up this callback by name on the camera object, so renaming
            // onMoveToComplete would leave isInterpolating stuck true.
            args.Add("oncomplete", "onMoveToComplete");



            // 注視点とカメラの位置更新
            if (previousType == Type.BACK || currentType == Type.BACK)
            {
                // A move to or from BACK goes through a point pushed sideways by nearDistance, at
                // right angles to the straight path. For example, a camera moving from (0,1,1) to
                // (0,1,-0.5) with nearDistance 0.5 gets a direction of (0,0,-1). Its cross product
                // with up is (1,0,0), so it passes (0.5,1,0.25).
                Vector3 unit_vec = (camera_pos - cameraPos).normalized;

                // 注視点とカメラ位置の中間地点からカメラまでの方向 × nearDistance だけ離れた位置を
                // path にいれてカメラをなめらかに移動させる
                Vector3 midpoint = (camera_pos + cameraPos) * 0.5f + Vector3.Cross(unit_vec, Vector3.up) * nearDistance;
                Vector3[] paths = new Vector3[] { midpoint, camera_pos };
                args.Add("path", paths);

            }
            else
            {

                args.Add("position", camera_pos);
            }
            iTween.MoveTo(camera.gameObject, args);
            nextPreviewScreenInfo_.camera.obj = camera.gameObject;
            nextPreviewScreenInfo_.camera.vec = camera_pos;
        }

        /// <summary>
        /// カメラの注視点をラップする関数
        /// </summary>
        public void SetCameraFocus(Type type, Transform lookat, Vector3 offset = default)
        {
            // Only the transform is stored; SetCamera reads its position when the part is next
            // selected.
            focuses_[(int)type] = lookat;
        }

        public void ResetCameraFocus(Type type = Type.MAX)
        {
            // Passing MAX, which is the default, clears every slot.
            if (type == Type.MAX)
            {
                for (var t = Type.FACE; t < Type.MAX; ++t)
                {
                    focuses_[(int)t] = null;
                }
                return;
            }
            focuses_[(int)type] = null;
        }

        /// <summary>
        /// カメラの位置を更新する関数
        /// </summary>
        public void SetCamera(Type type)
        {
            // Picking the current part again does nothing, so no new tween starts. With no avatar,
            // neither type field changes.
            if (currentType == type)
            {
                return;
            }

            GameObject avatar = previewAvatarControl?.avatar;

            if (avatar == null)
            {
                return;
            }
            previousType = currentType;
            currentType = type;
            isInterpolating = true;


            // カメラ注視点の更新
            var originRot = avatar.transform.rotation;
            avatar.transform.rotation = Quaternion.identity;
            var focus = focuses_[(int)type].position;
            avatar.transform.rotation = originRot;

            switch (type)
            {
                // Each case puts the camera on +Z from the focus, except BACK, which uses -Z.
                // FACE, BODY and NECK keep X at initCameraPos.x. For example, with focus
                // (0.1,1.5,0), nearDistance 0.5 and initCameraPos.x 0, the FACE camera goes to
                // (0,1.5,0.5).
                case Type.FACE:
                    SetTweenToAvatarRotate();
                    SetTweenToCamera(focus, new Vector3(initCameraPos.x, focus.y, focus.z + nearDistance));
                    break;

                case Type.BODY:
                    SetTweenToAvatarRotate();
                     SetTweenToCamera(focus, new Vector3(initCameraPos.x, focus.y, focus.z + farDistance));
                    break;

                case Type.UPPER_BODY:
                    SetTweenToAvatarRotate();
                    SetTweenToCamera(focus, new Vector3(initCameraPos.x, focus.y, focus.z + middleDistance));
                    break;

                case Type.LOWER_BODY:
                    SetTweenToAvatarRotate();
                    // LOWER_BODY and FOOT also move the look-at point onto initCameraPos.x, so the
                    // camera faces straight ahead rather than turning.
                    focus.x = initCameraPos.x;
                    SetTweenToCamera(focus, new Vector3(initCameraPos.x, focus.y, focus.z + middleDistance));
                    break;

                case Type.FOOT:
                    SetTweenToAvatarRotate();
                    focus.x = initCameraPos.x;
                    SetTweenToCamera(focus, new Vector3(initCameraPos.x, focus.y, focus.z + middleDistance));
                    break;

                // Ears and hands use the focus X itself, so the camera sits directly in front of
                // that part.
                case Type.RIGHT_EAR:
                    SetTweenToAvatarRotate();
                    SetTweenToCamera(focus, new Vector3(focus.x, focus.y, focus.z + nearDistance));
                    break;

                case Type.LEFT_EAR:
                    SetTweenToAvatarRotate();
                    SetTweenToCamera(focus, new Vector3(focus.x, focus.y, focus.z + nearDistance));
                    break;

                case Type.NECK:
                    SetTweenToAvatarRotate();
                    SetTweenToCamera(focus, new Vector3(initCameraPos.x, focus.y, focus.z + nearDistance));
                    break;

                case Type.BACK:
                    SetTweenToAvatarRotate();
                    SetTweenToCamera(focus, new Vector3(initCameraPos.x, focus.y, focus.z - nearDistance));
                    break;

                case Type.RIGHT_HAND:
                    SetTweenToAvatarRotate();
                    SetTweenToCamera(focus, new Vector3(focus.x, focus.y, focus.z + nearDistance));
                    break;

                case Type.LEFT_HAND:
                    SetTweenToAvatarRotate();
                    SetTweenToCamera(focus, new Vector3(focus.x, focus.y, focus.z + nearDistance));
                    break;

                // どこも当てはまらないタイプの場合(未実装場所)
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


        /// <summary>
        /// Zoom happens only when the top UI raycast hit is an enabled, raycast-target Image named
        /// "PreviewAvatarControlArea". A positive scroll shortens the distance: at distance 1.5
        /// with scroll 0.1 and pinchSpeed 1, the camera moves to 1.4, clamped to the range
        /// nearDistance to farDistance.
        /// </summary>
        private void OnPinchPc()
        {
            var mouseScrollValue = Input.GetAxis("Mouse ScrollWheel");
            if (0.0f != mouseScrollValue)
            {
                if (isInterpolating)
                {
                    // This runs on any scroll, even off the preview area, so a running tween ends
                    // before the zoom is measured.
                    FixPreviewScreen();
                }

                var pointerEventData = new PointerEventData(EventSystem.current);
                pointerEventData.position = Input.mousePosition;

                List<RaycastResult> raycastResults = new List<RaycastResult>();
                EventSystem.current.RaycastAll(pointerEventData, raycastResults);
                if (raycastResults.Count > 0)
                {
                    var result = raycastResults[0];
                    var image = result.gameObject.GetComponent<Image>();
                    if (image != null && image.enabled && image.raycastTarget && result.gameObject.name == "PreviewAvatarControlArea")
                    {
                        // The camera moves only along the focus-to-camera line, so the viewing
                        // direction is kept.
                        Vector3 focusToCamVec = cameraFocusPos - cameraPos;
                        float focusToCamVecLength =
                            Mathf.Clamp(focusToCamVec.magnitude - mouseScrollValue * pinchSpeed, nearDistance, farDistance);
                        Vector3 newCamPos = cameraFocusPos - focusToCamVec.normalized * focusToCamVecLength;
                        cameraPos = newCamPos;
                    }
                }
            }
        }

        /// <summary>
        /// Two-finger gestures are split by direction. Here fingers moving apart or together
        /// (negative dot product) zoom, while OnDragSmartPhone pans when the fingers move the same
        /// way.
        /// </summary>
        private void OnPinchSmartPhone()
        {
            // スワイプで回転だからピンチ操作とかぶらない
            if (Input.touchCount == 2)
            {
                if (isInterpolating)
                {
                    FixPreviewScreen();
                }
                // The phase comes from the touch whose fingerId is 1 if it sits at index 1;
                // otherwise touch 0 is used.
                var touch = Input.touches[1].fingerId == 1 ? Input.touches[1] : Input.touches[0];
                switch (touch.phase)
                {
                    case TouchPhase.Began:
                        oldDistance = Vector2.Distance(Input.touches[0].position, Input.touches[1].position);
                        break;
                    case TouchPhase.Moved:

                        // タッチ移動方向の内積
                        var dir = Vector2.Dot(Input.touches[0].deltaPosition.normalized, Input.touches[1].deltaPosition.normalized);

                        // 方向が違う ほんとはpi/2以上の角度differenceをとった方がいいけどめんどいから
                        if (0 > dir)
                        {
                            // ピンチ距離の差(移動量)
                            float newDistance = Vector2.Distance(Input.touches[0].position, Input.touches[1].position);
                            float distance = newDistance - oldDistance;
                            oldDistance = newDistance;

                            // On a 1000-pixel-wide screen, spreading the fingers 100 pixels gives
                            // 0.1, which moves the camera 0.1 × pinchSpeed closer.
                            var lengthPixel = widthReference ? Screen.width : Screen.height;
                            distance /= lengthPixel;

                            Vector3 focusToCamVec = cameraFocusPos - cameraPos;
                            float focusToCamVecLength =
                                Mathf.Clamp(focusToCamVec.magnitude - distance * pinchSpeed, nearDistance, farDistance);
                            Vector3 newCamPos = cameraFocusPos - focusToCamVec.normalized * focusToCamVecLength;
                            cameraPos = newCamPos;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// The start position is stored so the first OnDrag measures from where the press began.
        /// </summary>
        public void OnBeginDrag(PointerEventData pointData)
        {
            beginMousePos = pointData.position;
        }

        /// <summary>
        /// Works step by step: beginMousePos is reset at the end, so each call uses only the
        /// movement since the last event.
        /// </summary>
        private void OnDrag(PointerEventData pointData)
        {
            if (isInterpolating)
            {
                FixPreviewScreen();
            }

            GameObject avatar = previewAvatarControl?.avatar;

            if (avatar == null)
            {
                return;
            }

            Vector2 nowMousePos = pointData.position;
            Vector2 screenMouseVec = nowMousePos - beginMousePos;

            // カメラから見上げ見下げ
            {
                // 水平
                float dragAmount_Y = dragAmountY;
                // A drag up makes the step positive, which moves the camera down its local up
                // axis; a drag down raises it. For example, with dy 20, dragSpeed 0.5 and
                // dragAmountY 0.0035, the camera moves 0.035 units.
                if (screenMouseVec.y < 0)
                {
                    dragAmount_Y *= -1.0f;
                }

                // 移動量
                float dragAmt_Y = (new Vector2(0, screenMouseVec.y)).magnitude * dragSpeed;

                // 移動前の位置と角度
                Vector3 beforLocalPosition = cameraPos;

                cameraTransform.Translate(0, -dragAmount_Y * dragAmt_Y, 0);

                // 角度制限を超える場合、移動をキャンセルする
                float angle = 0;
                // Tilt is measured from -Z for BACK because the camera sits behind the focus;
                // otherwise it is measured from +Z. A step past half the limit is undone entirely
                // rather than clamped.
                if (currentType == Type.BACK)
                {
                    angle = Vector3.Angle(cameraPos - cameraFocusPos, new Vector3(0.0f, 0.0f, -1.0f));
                }
                else
                {
                    angle = Vector3.Angle(cameraPos - cameraFocusPos, new Vector3(0.0f, 0.0f, 1.0f));
                }

                if (angle > rotateAngleLimit * 0.5f)
                {
                    cameraPos = beforLocalPosition;
                }
            }

            {
                // カメラから見て左右回転
                // 垂直
                float dragAmount_X = dragAmountX;
                // A drag to the right turns the avatar by a negative yaw: dx 10 with dragSpeed 0.5
                // and dragAmountX 0.2 gives -1 degree.
                if (screenMouseVec.x > 0)
                {
                    dragAmount_X *= -1.0f;
                }

                // 移動量
                float dragAmt_X = (new Vector2(screenMouseVec.x, 0)).magnitude * dragSpeed;

                avatar.transform.eulerAngles += new Vector3(0, dragAmt_X * dragAmount_X, 0);
            }

            beginMousePos = pointData.position;
        }
        /// <summary>
        /// The pixel delta becomes viewport fractions and is applied in world X and Y to both the
        /// camera and the focus, so the view direction stays the same. X is mirrored for BACK
        /// because that camera faces the opposite way.
        /// </summary>
        private void ParallelTranslateCamera(PointerEventData pointData)
        {
            Vector2 pos = camera.ScreenToViewportPoint(pointData.delta);

            if (currentType == Type.BACK)
            {
                pos.x *= -1;
            }

            Vector3 translate = new Vector3(pos.x, -pos.y, 0.0f);
            cameraTransform.position += translate;
            cameraFocus.position += translate;
        }
        public void OnDragPc(PointerEventData pointData)
        {
            if (isInterpolating)
            {
                FixPreviewScreen();
            }

            // Holding the right mouse button pans the view; any other drag rotates and tilts.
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
            {
                FixPreviewScreen();
            }

            // One finger rotates and tilts. Two fingers moving the same way pan, and other touch
            // counts are ignored.
            switch (Input.touchCount)
            {
                case 1:
                    OnDrag(pointData);
                    break;

                case 2:
                    // タッチ移動方向の内積
                    var dir = Vector2.Dot(Input.touches[0].deltaPosition.normalized, Input.touches[1].deltaPosition.normalized);

                    // 方向が同じ
                    if (0 < dir)
                    {
                        ParallelTranslateCamera(pointData);
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// カメラの動作がTween途中だったら、その間のプレビュースクリーンの座標を
        /// Tween先の座標に更新させる関数
        /// </summary>
        private void FixPreviewScreen()
        {
            if (isInterpolating)
            {
                iTween.Stop(nextPreviewScreenInfo_.lookat.obj);
                nextPreviewScreenInfo_.lookat.obj.transform.position = nextPreviewScreenInfo_.lookat.vec;
                iTween.Stop(nextPreviewScreenInfo_.camera.obj);
                nextPreviewScreenInfo_.camera.obj.transform.position = nextPreviewScreenInfo_.camera.vec;

                if (nextPreviewScreenInfo_.avatar.obj != null)
                {
                    iTween.Stop(nextPreviewScreenInfo_.avatar.obj);
                    nextPreviewScreenInfo_.avatar.obj.transform.rotation = Quaternion.Euler(nextPreviewScreenInfo_.avatar.vec);
                }

                onMoveToComplete();
            }

        }
    }
}
