/*
 * A camera mode for inspecting one object. Initialize hands in the object, which is then rotated
 * in place by one-finger or left-mouse drags. A child object named Ghost, which the third-person
 * camera follows and looks at, is panned by two-finger or right-mouse drags. Zoom comes from a
 * pinch or the mouse wheel and is mirrored on the Ui3DView slider. Initialize rescales the target
 * once and records its original rotation and scale. GoBackGhost and ResetCameraMode put them back.
 * Awake must create Ghost before Initialize or ResetCameraMode use it.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

using Delta.Cinemachine;
using Delta.Core.Utility;
using Delta.Ui;
using Delta.Ui.Common;
using Delta.UserManager;

namespace Delta.Device
{

    public class ViewProductCameraMode : CameraModeBase
    {

        [SerializeField]
        protected V3DCamera tpsCam = null;

        /// <summary>
        /// The inspected object, passed to Initialize. Drags rotate this object itself, not the
        /// camera.
        /// </summary>
        GameObject lookAtTarget_ = null;

        /// <summary>
        /// Camera anchor created in Awake. Panning moves this object rather than the target.
        /// </summary>
        GameObject Ghost = null;

        const float AVATAR_HIDDEN_DISTANCE = 0.3f;

        /// <summary>
        /// ゴーストを本体の代わりとして位置を初回決定したかどうか
        /// </summary>
        private bool initializedGhost_ = false;

        /// <summary>
        /// The target's rotation and scale captured on first initialization, restored by
        /// GoBackGhost and by ResetCameraMode (rotation only).
        /// </summary>
        private Quaternion lookAtTargetRotation_ = Quaternion.identity;
        private Vector3 lookAtTargetScale_ = Vector3.one;

        private const float CAMERA_DISTANCE_MIN = 1f;

        private const float CAMERA_DISTANCE_MAX = 8f;

        /// <summary>
        /// Applied as tpsCam.radius on every ResetCameraMode.
        /// </summary>
        private const float CAMERA_DISTANCE_DEF = 2.5f;

        private Vector3 ray;

        private Vector3 line;

        private float mouseX = 0.0f;
        private float mouseY = 0.0f;

        private float localZoom = 0.5f;
        private float lastD = 0.0f;
        /// <summary>
        /// One-finger and two-finger gesture latches, so that start-of-gesture work runs only on
        /// the first frame of each gesture.
        /// </summary>
        private bool touch1 = false;
        private bool touch2 = false;

        /// <summary>
        /// Set when a press begins away from the ClickBlockScreen object. While it is set, Update
        /// returns early until every touch or mouse button is released.
        /// </summary>
        private bool holdFlag = false;
        /// <summary>
        /// Makes the UI hit test run only on the frame touches go from none to some.
        /// </summary>
        bool trigger = false;

        /// <summary>
        /// Camera axes captured when a pan starts, so the pan direction stays fixed for the whole
        /// drag.
        /// </summary>
        Vector3 cameraTransformUp_ = Vector3.zero;
        Vector3 cameraTransformRight_ = Vector3.zero;

        Vector3 eulerAngles_ = Vector3.zero;

        Vector3 centerPosition_ = Vector3.zero;

        /// <summary>
        /// Zoom value of the current pinch, written back to localZoom when the pinch ends.
        /// </summary>
        private float tempZoom_ = 0f;

        /// <summary>
        /// A two-finger gesture starts with both enabled. The first to clearly occur, zoom or pan,
        /// disables the other until the fingers lift.
        /// </summary>
        bool zoomEnabled_ = false;

        bool translateEnabled_ = false;

        public override CameraMode Mode
        {
            get
            {
                return CameraMode.ViewProduct;
            }
        }

        void Awake()
        {
            Ghost = new GameObject("Ghost");
            Ghost.transform.SetParent(this.transform);
        }

        public override void Initialize(object obj = null)
        {

            Debug.Log("ViewProductCameraMode:Initialize");
            // This runs before lookAtTarget_ is replaced, so the rotation restore inside
            // ResetCameraMode applies to the previously held target, if there is one.
            ResetCameraMode();
            ResetInputValue();

            lookAtTarget_ = (GameObject)obj;

            if (obj != null)
            {
                // Rescaling happens once per target, until GoBackGhost clears the flag; repeated
                // Initialize calls therefore do not shrink the object again.
                if (initializedGhost_ == false)
                {
                    lookAtTargetRotation_ = lookAtTarget_.transform.rotation;
                    lookAtTargetScale_ = lookAtTarget_.transform.localScale;

                    var collider = lookAtTarget_.GetComponent<BoxCollider>();
                    if (collider != null)
                    {
                        // Builds the collider's box (centre and size scaled by the target's scale)
                        // and combines it with the target's rotation. lossyScale.y then measures
                        // the box's height.
                        Matrix4x4 scaleMatrix = Matrix4x4.TRS(Vector3.Scale(collider.center, lookAtTargetScale_), Quaternion.identity, Vector3.Scale(collider.size, lookAtTargetScale_));
                        Matrix4x4 rotationMatrix = Matrix4x4.Rotate(lookAtTargetRotation_);

                        Matrix4x4 transformMatrix = scaleMatrix * rotationMatrix;

                        if (transformMatrix.lossyScale.y > 0f)
                        {
                            // Dividing by that height scales the target so its box is one unit
                            // tall. With an unrotated box 2 tall at scale 1, the factor is 0.5 and
                            // the new scale is 0.5.
                            float correctiveFactor = 1f / transformMatrix.lossyScale.y;

                            lookAtTarget_.transform.localScale = new Vector3(lookAtTargetScale_.x * correctiveFactor, lookAtTargetScale_.y * correctiveFactor, lookAtTargetScale_.z * correctiveFactor);
                        }
                    }
                }

                Ghost.transform.position = lookAtTarget_.transform.position;
                // Ghost faces 180° about Y from the target's recorded yaw, ignoring its pitch and
                // roll.
                Ghost.transform.localRotation = Quaternion.Euler(new Vector3(0, 180, 0)) * Quaternion.Euler(new Vector3(0, lookAtTargetRotation_.eulerAngles.y, 0));
                Ghost.transform.localScale = Vector3.one;

                initializedGhost_ = true;
            }

            if (Ui3DView.instance != null)
            {
                Ui3DView.instance.slider.GetComponent<Slider>().value = 0.5f;
            }
            // Slider and localZoom both start at 0.5, which forceZoom maps to a zoom of 0.
            localZoom = 0.5f;

        }

        /// <summary>
        /// Restores the target's recorded rotation and scale, and allows the next Initialize to
        /// measure and rescale it again.
        /// </summary>
        public void GoBackGhost()
        {
            lookAtTarget_.transform.rotation = lookAtTargetRotation_;
            lookAtTarget_.transform.localScale = lookAtTargetScale_;
            Ghost.transform.SetParent(this.transform);
            initializedGhost_ = false;
        }

        public override void OnChangeCameraMode()
        {

            // Detaches the orbit camera, then copies its local position to the avatar camera and
            // aims that camera at the target, so the switch keeps the current viewpoint.
            tpsCam.SetFollowTarget(null);
            tpsCam.SetPrevPos();

            var nextCam = Core.Utility.SingletonMonoBehaviour<CameraModeManager>.Instance.AvatarCamera;
            nextCam.transform.localPosition = this.tpsCam.transform.localPosition;

            if (lookAtTarget_ != null)
            {
                nextCam.transform.LookAt(lookAtTarget_.transform);
            }

        }

        public override void CameraModeUpdate(bool onGui)
        {

        }

        public override void ResetInputValue()
        {
            tpsCam.ResetInputValue();
        }

        public override void ResetCameraMode()
        {

            MoveManager.Instance.IsJumpable = true;
            DeviceTypeManager.Instance.GetHand(HandControllerBase.HandType.L).isEnableSelectGimmik = true;

            // Points the orbit camera at Ghost. The empty axis names keep it from reading input
            // axes itself, since Update here handles all input.
            if (tpsCam != null && Ghost != null)
            {

                tpsCam.SetLookAt(Ghost.transform);
                tpsCam.SetFollowTarget(Ghost.transform);

                tpsCam.SetInputAxisName("", "");

                tpsCam.radius = CAMERA_DISTANCE_DEF;

                if (lookAtTarget_ != null)
                {
                    lookAtTarget_.transform.rotation = lookAtTargetRotation_;
                }
            }

            SetCurrentViewType();


            base.ResetCameraMode();
        }

        public override void ForceCameraLookAt()
        {


        }

        public override void SetControllType()
        {
        }

        public override void ChangeViewType(CameraViewType viewType, UnityAction callback, bool blendEnabled)
        {

            Core.Utility.SingletonMonoBehaviour<CameraModeManager>.Instance.IsNowSelfieCam = false;

            this.viewType = viewType;

            SetControllType();


            // The orbit camera is the only camera this mode uses; Ghost serves as both look-at and
            // follow target.
            CurrentCamera = tpsCam;
            tpsCam.SetPrevPos();
            tpsCam.ResetInputValueY();

            CurrentLookAtTransform = Ghost.transform;
            CurrentFollowTransform = Ghost.transform;

            if (tpsCam.gameObject.activeSelf && CurrentCamera.gameObject != tpsCam.gameObject)
            {
                tpsCam.gameObject.SetActive(false);
            }

            CurrentCamera.gameObject.SetActive(true);

            CurrentCamera.UpdateCameraState();
        }

        protected override void DisableAllCamera()
        {
            tpsCam.SetFollowTarget(null);
            tpsCam.SetLookAt(null);
        }

        public void Update()
        {

            // Touch devices and mouse devices use separate paths. Both rotate the target, pan
            // Ghost and change the zoom, but with different speed factors.
            if (DeviceTypeManager.Instance.device == DeviceTypeManager.Device.Smartphone)
            {
                int touchCount = TouchUtility.GetTouchCount();

                // forceZoom is handed to the UI every frame. The pinch code below changes the zoom
                // only through the slider value, not by calling forceZoom itself.
                Ui3DView.instance?.ZoomValueChanged(forceZoom);

                if (holdFlag)
                {
                    if (touchCount >= 1)
                    {
                        return;
                    }
                    else
                    {
                        holdFlag = false;
                    }
                }

                if (touchCount >= 1)
                {
                    if (!trigger)
                    {
                        trigger = true;
                        bool triggerValue = false;

                        // A gesture counts only if, for at least one touch, the topmost UI hit is
                        // named ClickBlockScreen. A touch over nothing or over any other UI sets
                        // holdFlag, and from the next frame the touches are ignored.
                        for (int i = 0; i < touchCount; i++)
                        {
                            PointerEventData eventData = new PointerEventData(EventSystem.current);
                            eventData.position = TouchUtility.GetTouchPosition(i);
                            List<RaycastResult> results = new List<RaycastResult>();
                            EventSystem.current.RaycastAll(eventData, results);
                            if (results.Count > 0)
                            {
                                RaycastResult result = results[0];
                                if (result.gameObject.name == "ClickBlockScreen")
                                {
                                    triggerValue = true;
                                    break;
                                }
                            }
                        }

                        if (!triggerValue)
                        {
                            holdFlag = true;
                        }
                    }
                }
                else
                {
                    trigger = false;
                }



                var touchState1 = TouchUtility.GetTouchState();
                var touchState2 = TouchUtility.GetTouchState(1);

                // Index 0 and 1 states. Rotation needs exactly one active touch, so adding a
                // second finger ends rotation and calls RotOff.
                if (touchCount == 1 && touchState1 != TouchUtility.TouchState.None)
                {
                    if (!touch1)
                    {
                        touch1 = true;
                        Ui3DView.instance?.RotOn();

                        eulerAngles_ = lookAtTarget_.transform.localEulerAngles;
                    }
                    if (touchState1 == TouchUtility.TouchState.Moved)
                    {



                        Vector3 cameraTransformUp = DeviceTypeManager.Instance.Camera_.transform.up;
                        Vector3 cameraTransformRight = DeviceTypeManager.Instance.Camera_.transform.right;
                        Vector3 euler = Vector3.zero;
                        float multiple = 0.2f;
                        Vector3 deltaPos = TouchUtility.GetTouchDeltaPosition();
                        float touchValueX = deltaPos.x * multiple;
                        float touchValueY = deltaPos.y * multiple;

                        // Builds a world-space delta rotation applied before the current rotation.
                        // Dragging 10 px right turns the target −2° about the camera's up axis,
                        // and dragging up turns it about the camera's right axis.
                        Quaternion deltaRot = Quaternion.Euler(euler - cameraTransformUp * touchValueX + cameraTransformRight * touchValueY);

                        var rot0 = lookAtTarget_.transform.rotation;

                        lookAtTarget_.transform.rotation = deltaRot * rot0;

                    }
                }
                else
                {
                    if (touch1)
                    {
                        touch1 = false;
                        Ui3DView.instance?.RotOff();
                    }
                }

                if (touchCount == 2)
                {
                    var pos1 = TouchUtility.GetTouchPosition(0);
                    var pos2 = TouchUtility.GetTouchPosition(1);

                    if (!touch2)
                    {
                        touch2 = true;
                        zoomEnabled_ = true;
                        translateEnabled_ = true;
                        Ui3DView.instance?.MoveOn();

                        cameraTransformUp_ = DeviceTypeManager.Instance.Camera_.transform.up;
                        cameraTransformRight_ = DeviceTypeManager.Instance.Camera_.transform.right;
                        // Finger spread is scaled by 0.001, so 500 px becomes 0.5. It is measured
                        // only once per pinch, so zoom is relative to where the pinch started.
                        lastD = Vector3.Distance(pos1, pos2) * 0.001f;

                        // Without the UI, the zoom falls back to 0.5.
                        float zoomValue = Ui3DView.instance?.getZoomValue() ?? 0.5f;

                        float tempValue = localZoom = zoomValue;

                        tempZoom_ = tempValue;

                        centerPosition_ = (pos1 + pos2) / 2f;
                        


                    }

                    if (touchState1 == TouchUtility.TouchState.Moved && touchState2 == TouchUtility.TouchState.Moved)
                    {

                        Vector3 centerPosition = (pos1 + pos2) / 2f;

                        float centerDistance = Vector3.Distance(centerPosition_, centerPosition);

                        if (zoomEnabled_)
                        {

                            // Zoom is considered only while the fingers' midpoint stays within 40
                            // px of its starting point, or once panning has been ruled out.
                            if (translateEnabled_ == false || (translateEnabled_ == true && Mathf.Abs(centerDistance) < 40f))
                            {
                                float d = Vector3.Distance(pos1, pos2) * 0.001f;

                                float delta = lastD - d;

                                // 0.02 (20 px of spread) is a dead zone. Once exceeded, panning is
                                // disabled for this gesture.
                                if (Mathf.Abs(delta) > 0.02f)
                                {
                                    translateEnabled_ = false;
                                    // Subtracting the dead zone keeps the zoom continuous.
                                    // Spreading from 500 to 600 px gives delta −0.1 and a zoom of
                                    // localZoom + 0.08, clamped to [0, 1].
                                    tempZoom_ = localZoom - (delta - (Mathf.Sign(delta) * 0.02f));

                                    tempZoom_ = Mathf.Clamp(tempZoom_, 0f, 1f);
                                    Ui3DView.instance?.setZoomValue(tempZoom_);
                                }
                                // While zoom is still possible the frame ends here, even inside
                                // the dead zone, so panning begins only after the midpoint has
                                // moved 40 px.
                                return;
                            }
                        }

                        if (translateEnabled_)
                        {
                            zoomEnabled_ = false;

                            Vector3 deltaPos = TouchUtility.GetTouchDeltaPosition();
                            float multiple = 0.001f;

                            float touchValueX = deltaPos.x * multiple;
                            float touchValueY = deltaPos.y * multiple;

                            // Moves Ghost against the finger motion along the axes captured at the
                            // start: 100 px moves it 0.1 units.
                            Ghost.transform.position -= cameraTransformUp_ * touchValueY;
                            Ghost.transform.position -= cameraTransformRight_ * touchValueX;
                        }

                    }
                }
                else
                {
                    // Commits the pinch result only on the frame the two-finger gesture ends;
                    // MoveOff is still called every frame.
                    if (touch2)
                    {
                        localZoom = tempZoom_;
                    }

                    touch2 = false;
                    Ui3DView.instance?.MoveOff();
                }

            }
            else
            {

                if (holdFlag)
                {
                    if (Input.GetMouseButton(0) || Input.GetMouseButton(1))
                    {
                        return;
                    }
                    else
                    {
                        holdFlag = false;
                    }
                }

                if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
                {
                    // Unlike the touch path, a click that lands on no UI is processed. Only clicks
                    // over UI other than ClickBlockScreen set holdFlag.
                    if (EventSystem.current.IsPointerOverGameObject() == true)
                    {
                        bool triggerValue = false;

                        PointerEventData eventData = new PointerEventData(EventSystem.current);
                        eventData.position = Input.mousePosition;
                        List<RaycastResult> results = new List<RaycastResult>();
                        EventSystem.current.RaycastAll(eventData, results);
                        if (results.Count > 0)
                        {
                            RaycastResult result = results[0];
                            if (result.gameObject.name == "ClickBlockScreen")
                            {
                                triggerValue = true;
                            }
                        }

                        if (!triggerValue)
                        {
                            holdFlag = true;
                        }
                    }
                }

                if (Input.GetMouseButtonDown(0))
                {
                    Ui3DView.instance?.RotOn();

                    if (lookAtTarget_ != null)
                    {
                        eulerAngles_ = lookAtTarget_.transform.localEulerAngles;
                    }
                }

                if (Input.GetMouseButton(0))
                {
                    Vector3 cameraTransformUp = DeviceTypeManager.Instance.Camera_.transform.up;
                    Vector3 cameraTransformRight = DeviceTypeManager.Instance.Camera_.transform.right;
                    Vector3 euler = Vector3.zero;
                    // Mouse rotation multiplies axis input by 10, using the same axis arrangement
                    // as the one-finger drag.
                    float multiple = 10f;
                    float mouseValueX = Input.GetAxis("Mouse X") * multiple;
                    float mouseValueY = Input.GetAxis("Mouse Y") * multiple;

                    Quaternion deltaRot = Quaternion.Euler(euler - cameraTransformUp * mouseValueX + cameraTransformRight * mouseValueY);

                    if (lookAtTarget_ != null)
                    {
                        var rot0 = lookAtTarget_.transform.rotation;
                        lookAtTarget_.transform.rotation = deltaRot * rot0;

                    }



                }

                if (Input.GetMouseButtonUp(0))
                {
                    Ui3DView.instance?.RotOff();
                }

                if (Input.GetMouseButtonDown(1))
                {

                    Ui3DView.instance?.MoveOn();

                    // Captured on press, so a right-drag pans along a fixed pair of axes.
                    cameraTransformUp_ = DeviceTypeManager.Instance.Camera_.transform.up;
                    cameraTransformRight_ = DeviceTypeManager.Instance.Camera_.transform.right;
                }

                if (Input.GetMouseButton(1))
                {

                    float multiple = 0.1f;
                    float mouseValueX = Input.GetAxis("Mouse X") * multiple;
                    float mouseValueY = Input.GetAxis("Mouse Y") * multiple;

                    // Pans at 0.1 units per unit of mouse axis input, opposite to the mouse
                    // motion.
                    Ghost.transform.position -= cameraTransformUp_ * mouseValueY;
                    Ghost.transform.position -= cameraTransformRight_ * mouseValueX;
                }

                if (Input.GetMouseButtonUp(1))
                {
                    Ui3DView.instance?.MoveOff();
                }

                Ui3DView.instance?.ZoomValueChanged(forceZoom);

                var wheel = Input.GetAxis("Mouse ScrollWheel");
                if (wheel != 0)
                {
                    // Each unit of wheel moves the zoom by 0.5 within [0, 1]. It is applied
                    // directly through forceZoom and mirrored on the slider.
                    localZoom += wheel * 0.5f;
                    localZoom = Mathf.Clamp(localZoom, 0f, 1f);
                    forceZoom(localZoom);

                    Ui3DView.instance?.setZoomValue(localZoom);

                }
            }

        }

        /// <summary>
        /// Maps 0..1 onto −2..2 (f × 4 − 2): 0.5 gives 0, and 1 gives 2.
        /// </summary>
        void forceZoom(float f)
        {
            tpsCam.Zoom(f * CAMERA_DISTANCE_MAX / 2f - (CAMERA_DISTANCE_MAX / 4f));
        }
    }
}
