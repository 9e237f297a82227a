/*
 * Touch controls for moving and steering the camera on a phone, built on MoveControllerNonVR. Each
 * frame OnUpdate checks for an AR-supported area in real-camera mode; if so it only hides the
 * avatar and name plate and returns. Otherwise it runs the base update, the FPS or TPS update and
 * MoveUpdate. InputUpdate passes every touch to TouchSplit, which sorts it by a UI raycast. A
 * touch on "GameController"-tagged UI, or on empty space in the lower-left quarter of the screen,
 * drives the floating joystick. Other touches fill up to two finger slots, used for single-finger
 * camera drag and two-finger pinch zoom. Initialize must run before any update, because it sets
 * the "none" sentinels and saves the joystick's home position.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityStandardAssets.CrossPlatformInput;
using DG.Tweening;
using UnityEngine.EventSystems;
using Delta.Core.Utility;
using Delta.VtClient;
using Delta.Ui.Common;
using Delta.Device;
using Delta.Ui.GameMenu;
using Delta.Avatar;

namespace Delta.Device
{
    /// <summary>
    /// MoveControllerを継承したモバイル用コントローラ
    /// </summary>
    public class MoveControllerSmartphone : MoveControllerNonVR
    {
        /// <summary>
        /// Has a private setter. ARCameraReset runs each frame only while this is true.
        /// </summary>
        public bool isActiveARCamera { get; private set; }
        [SerializeField] private Camera arCam;

        [SerializeField]
        private float turnSensitive = 180.0f;
        /// <summary>
        /// Cached from head in Initialize; JoystickUpdate reads its forward vector.
        /// </summary>
        private Transform camtransform;
        [SerializeField]
        private RectTransform joystick = null;
        /// <summary>
        /// Receives OnPointerDown, OnDrag and OnPointerUp for the joystick finger. Its startPos
        /// follows the spawn point and returns to initPos on release.
        /// </summary>
        [SerializeField]
        private SmartphoneJoystick joystartpos = null;
        [SerializeField]
        private GameObject joystickUIObject = null;
        [SerializeField]
        private GameObject controlUIObject = null;
        [SerializeField]
        private GameObject arUIObject = null;
        /// <summary>
        /// 最初の回転用のJoystickの場所を保存する変数
        /// </summary>
        private Vector3 save = default;
        /// <summary>
        /// joystickを操作している指のID保存変数
        /// </summary>
        private int joystickFingerId;
        /// <summary>
        /// A stick magnitude above this sets running. Below it, the input is rescaled and eased in
        /// JoystickUpdate.
        /// </summary>
        [SerializeField]
        private float joystickRunValue = 0.95f;
        /// <summary>
        /// A stick vector with magnitude at or below this produces no movement and leaves
        /// OnMoveInput false.
        /// </summary>
        private float joystickDeadZone = 0.2f;

        /// <summary>
        /// Two slots, each holding a Unity fingerId or the None sentinel. A third camera finger is
        /// ignored while both are taken.
        /// </summary>
        private int[] FingerIDs = new int[NumFingers];
        /// <summary>
        /// None is the shared "empty" marker for finger IDs and for slot indices.
        /// </summary>
        public enum FingerIDInfo {
            None = 99 // ID7,8は無さそうだったので99
        }
        /// <summary>
        /// Per-slot touch positions: where the touch began, where it was last frame and where it is
        /// now. ZoomUpdate uses prev and now.
        /// </summary>
        private Vector2[] startTouchPos = new Vector2[NumFingers];
        private Vector2[] prevTouchPos = new Vector2[NumFingers];
        private Vector2[] nowTouchPos = new Vector2[NumFingers];
        private const int NumFingers = 2;
        private const int HousingInputCameraIdx = 0;
        private const float Window_Width = 1920.0f;

        /// <summary>
        /// Holds a slot index (0 or 1), not a fingerId, or None when no camera finger is down.
        /// </summary>
        private int cameraFingerIndex; //カメラ操作に使っている指のインデックス
        /// <summary>
        /// Set true in Initialize; touches are read only while it is true.
        /// </summary>
        private bool startTouchFlag;
        private bool findActiveFinger; //カメラ操作に使う指を見つけた
        private int activeFingerCount; //使用している指の本数
        /// <summary>
        /// True while exactly one slot is in use. Drag runs only when it is true, and pinch zoom
        /// only when it is false.
        /// </summary>
        private bool singleTouchFinger; //シングルタッチの場合はtrue

        public enum RayInfo
        {
            None = 0,
            JoyStick,
            Ui,

        }

        /// <summary>
        /// False until the first ResetControllerInfo call, which stores the joystick's home
        /// position instead of resetting it.
        /// </summary>
        private bool isInit;

        /// <summary>
        /// Drag smoothing state. prevInputPosition_ trails the finger, and stopInputPosition_ keeps
        /// the last finger position so the drag can ease out after release.
        /// </summary>
        private Vector2 prevInputPosition_ = Vector2.zero;
        private Vector2 stopInputPosition_ = Vector2.zero;
        private bool isInputDown_;  // 入力開始状態フラグ
        private bool isMoving_;

        private HandControllerSmartphone handController_;

        #region ZoomSetting
		// ズームをパッと入力をやめると推しちぎられてしまう件の対応。わずかな時間で入力値を減衰させて、パッと入力をやめても一端ゼロに戻るようにしておく。
        private const float ZoomStopTimer = 0.25f;
        /// <summary>
        /// Restarts at ZoomStopTimer on every FPS pinch frame and counts down after the pinch ends.
        /// </summary>
        private float zoomStopTimer_ = 0;

        /// <summary>
        /// The last FPS pinch value, scaled down linearly as the timer runs out. For example, 0.4
        /// with half the timer left gives 0.2.
        /// </summary>
        private float zoomInputStart_ = 0;
        #endregion

        /// <summary>
        /// 初期化処理
        /// </summary>
        public override void Initialize()
        {
            // 親の初期化
            base.Initialize();
            // 一応保管しておく
            camtransform = head?.transform;
            // Both sentinels start as None, so no joystick or camera finger is active.
            joystickFingerId = (int)FingerIDInfo.None;
            cameraFingerIndex = (int)FingerIDInfo.None;
            // 指のID配列を初期化
            for (int i = 0; i < NumFingers; i++) {
                FingerIDs[i] = (int)FingerIDInfo.None;
            }
            findActiveFinger = false;
            singleTouchFinger = false;
            activeFingerCount = 0;
            // 最初の回転用のJoystickの場所を保存
            save = joystick.position;

            // 操作者と対象とで抱えているコンポーネントから取得した方が無駄がないので取得処理を移行
            handController_ = gameObject.GetComponent<HandControllerSmartphone>();

            // Making the joystick start image a raycast target lets the EventSystem raycast in
            // isRayHit find touches on it.
            var img = joystartpos.gameObject.GetComponent<UnityEngine.UI.Image>();
            if (img)
            {
                img.raycastTarget = true;
            }

            startTouchFlag = true;

            // UI類
            SetActiveObject(false);

            if (controlUIObject != null)
            {
                controlUIObject.SetActive(false);
            }
        }

        /// <summary>
        /// スマホ使用時には上記の入力を使用して操作
        /// </summary>
        protected override void OnUpdate()
        {
            // Stays false, so the calls below hide the avatar and its name plate.
            bool activeCache = false;

            var area = SingletonMonoBehaviour<RoomInfoManager>.Instance._nowEventAreaInfo;

            // In the AR real-camera view the method returns early, so no base update, touch input,
            // movement or AR camera reset runs.
            if (area != null
                && area.isARSupportedArea
                && SingletonMonoBehaviour<ARServiceManager>.Instance.cameraMode == ARServiceManager.CameraMode.Real)
            {
                // 地面からの足が見えちゃわないように消す
                SingletonMonoBehaviour<MoveManager>.Instance.AvatarShowUpdate(activeCache);
                SingletonMonoBehaviour<Delta.Network.RealTime.NetworkPlayerManager>.Instance.SelfAvatar?.SetNamePlateActiveByCameraDistance(activeCache);

                // フォトモードの時に名前表示ボタンの表示状態も変えたい
                if (CameraModeManager.CurrentCameraMode == CameraMode.Photo)
                {
                    // In photo mode the name-plate button state is synced to the current camera
                    // view type.
                    var cameraMode = CameraModeManager.GetCurrentCameraModeInstance();

                    if (cameraMode != null
                        && SingletonMonoBehaviour<CameraUIManager>.HasInstance)
                    {
                        var cameraUiManager = SingletonMonoBehaviour<CameraUIManager>.Instance;
                        cameraUiManager.UpdateCameraNamePlateEnable(cameraMode.ViewType);
                        cameraUiManager.CameraNamePlateButtonSet(cameraMode.ViewType);
                    }
                }
                return;
            }

            base.OnUpdate();

            if (controllType == ControllType.Fps) {
                FpsTypeUpdate();
            }
            else {
                TpsTypeUpdate();
            }

            MoveUpdate();

            if (isActiveARCamera)
            {
                // ARカメラのリセット
                ARCameraReset();
            }
        }

        /// <summary>
        /// User環境入力
        /// </summary>
        protected override void InputUpdate()
        {
            OnMoveInput = false;
            axisInput = Vector2.zero;
            dragInput = Vector2.zero;

            if (Input.touchCount > 0 && startTouchFlag)
            {
                for (int i = 0; i < Input.touchCount; i++) {
                    TouchSplit(i);
                }
            }
            if (joystickFingerId != (int)FingerIDInfo.None)
            {
                joystartpos.insideJoystick = true;
                JoystickUpdate();
            }
            else
            {
                joystartpos.insideJoystick = false;
            }

            float leap = 0;
            float speed = 0;
            if (controllType == ControllType.Fps) {
                leap = fpsLeap;
                speed = fpsSpeed;
            }
            else if (controllType == ControllType.Tps) {
                leap = tpsLeap;
                speed = tpsSpeed;
            }
            // Turns the per-frame smoothing factor into a frame-rate based one, capped at 1.
            // Example: leap 0.2 at 60 fps gives about 0.333; at 10 fps it gives 2, which is capped
            // to 1.
            leap *= 100 * Time.deltaTime;
            if (leap > 1) {
                leap = 1;
            }
            // Drag needs exactly one camera finger; with two fingers, ZoomUpdate handles the pinch
            // instead.
            if (cameraFingerIndex != (int)FingerIDInfo.None && singleTouchFinger) {
                var nowInputPosition = nowTouchPos[cameraFingerIndex];

                // 入力開始直後
                if (!isInputDown_)
                {
                    // On the first frame of a touch, prev is set to the finger position so a stale
                    // position cannot cause a jump.
                    prevInputPosition_ = nowInputPosition;
                    isInputDown_ = true;
                }

                // Moves a leap fraction of the gap toward the finger. Example: a 100 px gap with
                // leap 0.333 gives diff 33.3 px; dragInput is 33.3 × speed and prev ends 66.7 px
                // behind.
                var diff = (nowInputPosition - prevInputPosition_) * leap;

                // 入力
                dragInput = diff * speed;

                // 入力を停止したときのために保存
                stopInputPosition_ = nowInputPosition;

                // 前回入力位置を更新
                prevInputPosition_ += diff;

                isMoving_ = true;
            }
            else
            {
                isInputDown_ = false;

                // 入力再開
                if (isMoving_)
                {
                    // After release, the drag keeps easing toward the last finger position until
                    // the gap closes.
                    var diff = (stopInputPosition_ - prevInputPosition_) * leap;
                    dragInput = diff * speed;

                    var distance = diff.magnitude;
                    // True when one step would cover the whole remaining gap, such as leap at 1.
                    // The remaining gap itself becomes the final drag, and easing stops.
                    if ((stopInputPosition_ - prevInputPosition_).magnitude <= distance)
                    {
                        dragInput = stopInputPosition_ - prevInputPosition_;
                        isMoving_ = false;
                    }
                    else if (Vector2.Distance(stopInputPosition_, prevInputPosition_) < 0.01f)
                    {
                        dragInput = stopInputPosition_ - prevInputPosition_;
                        isMoving_ = false;
                    }
                    else
                    {
                        // 前回入力位置を更新
                        prevInputPosition_ += diff;
                    }

                }
            }

            var cameraModeInstance = CameraModeManager.GetCurrentCameraModeInstance();
            // Drag is divided by the current camera's ZoomLevel. For example, ZoomLevel 2 halves
            // it.
            if (cameraModeInstance?.CurrentCamera != null)
            {
                // ズーム
                var zoom = CameraModeManager.GetCurrentCameraModeInstance().CurrentCamera.ZoomLevel;
                dragInput = dragInput / zoom;
            }
        }

        private void TouchSplit(int finger)
        {
            Touch touch = Input.GetTouch(finger);
            switch (touch.phase)
            {
                case TouchPhase.Began:
                    // isRayHit also sets onGUI, which the Moved phase below checks.
                    switch (isRayHit(touch.position))
                    {
                        case RayInfo.Ui:
                            break;
                        case RayInfo.JoyStick:
                            joystickFingerId = touch.fingerId;
                            break;
                        case RayInfo.None:
                            // Touch positions start at the bottom-left, so this test matches the
                            // lower-left quarter of the screen. There, a tap spawns the joystick
                            // unless a gimmick takes it.
                            if (Screen.width / 2 > touch.position.x && Screen.height / 2 > touch.position.y) {
                                //ギミック選択中は何もしない
                                if (PushGimmickCheck(touch.position) == false)
                                {
                                    joystartpos.startPos = touch.position;
                                    joystick.position = touch.position;
                                    var img = joystickUIObject.GetComponentInChildren<UnityEngine.UI.Image>();
                                    if (img != null)
                                    {
                                        img.transform.position = touch.position;
                                    }
                                    joystickFingerId = touch.fingerId;
                                    joystartpos.OnPointerDown();
                                }
                            } else {
                                // A touch outside that quarter takes the first free slot. If both
                                // slots are in use, it is ignored.
                                for (int i = 0; i < NumFingers; ++i) {
                                    if (FingerIDs[i] == (int)FingerIDInfo.None) {
                                        FingerIDs[i] = touch.fingerId;
                                        nowTouchPos[i] = touch.position;
                                        prevTouchPos[i] = touch.position;
                                        startTouchPos[i] = touch.position;
                                        // Only the first finger of a gesture becomes the camera
                                        // finger; later fingers leave cameraFingerIndex unchanged.
                                        if (!findActiveFinger) {
                                            cameraFingerIndex = i;
                                        }
                                        findActiveFinger = true;
                                        activeFingerCount += 1;
                                        singleTouchFinger = (activeFingerCount == 1);
                                        break;
                                    }
                                }
                            }
                            break;
                    }
                    break;
                case TouchPhase.Stationary:
                case TouchPhase.Moved:
                    if (joystickFingerId == touch.fingerId)
                    {
                        joystartpos.OnDrag(touch.position);
                        break;
                    }
                    int existIndex;
                    // Slot positions update only while onGUI is false. onGUI comes from the latest
                    // Began touch and is cleared when any touch ends.
                    if (!onGUI) {
                        existIndex = -1;
                        for (int i = 0; i < NumFingers; ++i) {
                            if (FingerIDs[i] == touch.fingerId) {
                                existIndex = i;
                                break;
                            }
                        }
                        if (existIndex >= 0) {
                            // Shifting now into prev gives ZoomUpdate this frame's change in pinch
                            // distance.
                            prevTouchPos[existIndex] = nowTouchPos[existIndex];
                            nowTouchPos[existIndex] = touch.position;
                        }
                    }
                    break;
                case TouchPhase.Canceled:
                case TouchPhase.Ended:
                    // Any ending touch clears onGUI.
                    onGUI = false;
                    if (joystickFingerId == touch.fingerId)
                    {
                        ResetJoystickData();
                        break;
                    }
                    // A touch not found in any slot, such as one that began on UI, changes no
                    // counters here.
                    int removeIndex = -1;
                    int nextIndex = -1;
                    // nextIndex becomes the other slot, so the camera finger moves to slot 0
                    // when slot 1 lifts and to slot 1 when slot 0 lifts.
                    for (int i = 0; i < NumFingers; ++i) {
                        if (FingerIDs[i] != touch.fingerId) {
                            if (nextIndex == -1) {
                                nextIndex = i;
                            }
                            continue;
                        }
                        nextIndex = (i + 1) % NumFingers;
                        removeIndex = i;
                        FingerIDs[removeIndex] = (int)FingerIDInfo.None;
                        // When the second finger lifts, the remaining slot's start and prev are
                        // set to its current position. This stops the next drag frame from
                        // jumping.
                        if (!singleTouchFinger) {
                            if (cameraFingerIndex == removeIndex) {
                                cameraFingerIndex = nextIndex;
                            }
                            startTouchPos[cameraFingerIndex] =
                                prevTouchPos[cameraFingerIndex] =
                                nowTouchPos[cameraFingerIndex];
                        }
                        activeFingerCount -= 1;
                        // The last finger lifting clears the camera finger; one remaining finger
                        // brings back single-touch drag.
                        if (activeFingerCount == 0) {
                            cameraFingerIndex = (int)FingerIDInfo.None;
                            findActiveFinger = false;
                            singleTouchFinger = false;
                        }
                        else if (activeFingerCount == 1) {
                            singleTouchFinger = true;
                        }
                        break;
                    }
                    break;
            }
        }

        /// <summary>
        /// The FPS camera can turn unless the last touch began on UI; joystick movement overrides
        /// that.
        /// </summary>
        protected override bool CanFpsCameraUpdate() {
            return !onGUI || OnMoveInput;
        }

        protected override void ZoomUpdate()
        {
            // Pinch needs two active slots. Otherwise, an FPS zoom that was in progress fades to
            // zero over ZoomStopTimer.
            if (cameraFingerIndex == (int)FingerIDInfo.None
                || findActiveFinger == false
                || singleTouchFinger)
            {
                if (zoomStopTimer_ > 0)
                {
                    zoomStopTimer_ -= Time.deltaTime;
                    if (zoomStopTimer_ < 0)
                    {
                        zoomStopTimer_ = 0f;
                    }
                    ZoomInput = zoomInputStart_ * (zoomStopTimer_/ZoomStopTimer);
                }
                return;
            }
            // Dividing by screen width and height makes pinch distance independent of resolution.
            Vector2 prevpos0 = new Vector2(prevTouchPos[0].x / Screen.width, prevTouchPos[0].y / Screen.height);
            Vector2 prevpos1 = new Vector2(prevTouchPos[1].x / Screen.width, prevTouchPos[1].y / Screen.height);
            Vector2 nowpos0 = new Vector2(nowTouchPos[0].x / Screen.width, nowTouchPos[0].y / Screen.height);
            Vector2 nowpos1 = new Vector2(nowTouchPos[1].x / Screen.width, nowTouchPos[1].y / Screen.height);

            float prevDis = (prevpos0 - prevpos1).magnitude;
            float nowDis = (nowpos0 - nowpos1).magnitude;
            // Spreading the fingers gives a positive change. Example: 0.30 apart last frame and
            // 0.35 now gives 0.05 × zoomSensitivity.
            float disDelta = nowDis - prevDis;
            if (controllType == ControllType.Fps) {
                ZoomInput = disDelta * zoomSensitivity;
                zoomInputStart_ = ZoomInput;
                zoomStopTimer_ = ZoomStopTimer;
            }
            else {
                // In TPS the pinch adds to a zoom value kept between 0 and 1.
                cameraZoomValue += disDelta * zoomSensitivity;
                cameraZoomValue = Mathf.Clamp01(cameraZoomValue);
            }
        }

        /// <summary>
        /// スマートフォンのJoystick使用時入力
        /// </summary>
        private void JoystickUpdate()
        {
            var joy_x = CrossPlatformInputManager.GetAxisRaw("Horizontal");
            var joy_y = CrossPlatformInputManager.GetAxisRaw("Vertical");
            var inputVec = new Vector2(joy_x, joy_y);
            // Returns before OnMoveInput is set, so a stick inside the dead zone counts as no
            // input.
            if (inputVec.magnitude <= joystickDeadZone) {
                return;
            }
            OnMoveInput = true;
            // OnMoveInput is already true, but axisInput stays zero unless the avatar is standing.
            if (!moveMgr.IsStanding) {
                return;
            }

            var cameraF = Vector3.Scale(camtransform.forward, new Vector3(1, 0, 1)).normalized;

            float mag = inputVec.magnitude;
            // Running is cleared every frame and is set again only by the checks below.
            moveMgr.IsRun = false;

            if (AppConfig.Instance.lrInputOperation == AppConfig.LRInputOperation.Off)
            {
                // Below the run threshold, each axis is rescaled to 0..1 and passed through a sine
                // curve. Example: x 0.5 → 0.526 → sin(0.826) ≈ 0.736.
                if (mag <= joystickRunValue)
                {
                    inputVec /= joystickRunValue;
                    inputVec.x = Mathf.Sin(inputVec.x * Mathf.PI * 0.5f);
                    inputVec.y = Mathf.Sin(inputVec.y * Mathf.PI * 0.5f);
                }
                else
                {
                    moveMgr.IsRun = true;
                }
            }
            else if (joy_y >= joystickRunValue) // 前方向への入力のみ
            {
                moveMgr.IsRun = true;
            }
            axisInput = inputVec;
        }

        private RayInfo isRayHit(Vector3 scrPos)
        {
            List<RaycastResult> uiList;
            onGUI = MoveController.IsUGUIHit(scrPos, out uiList);
            if (onGUI)
            {
                // Hits are ordered by their sortingOrder compared as text, and the last one
                // decides the result.
                uiList.Sort((ui1, ui2) => string.Compare(ui1.sortingOrder.ToString(), ui2.sortingOrder.ToString()));
                if (uiList[uiList.Count-1].gameObject.tag == "GameController")
                {
                    return RayInfo.JoyStick;
                }
                return RayInfo.Ui;
            }
            return RayInfo.None;
        }

        /// <summary>
        /// Raycasts every UI element under the point and ignores hits on layer "Delta_System1".
        /// Returns false when no EventSystem exists.
        /// </summary>
        public static bool isGUIHit(Vector3 scrPos)
        {
            if (null == EventSystem.current)
            {
                return false;
            }
            PointerEventData cursor = new PointerEventData(EventSystem.current);
            cursor.position = scrPos;
            List<RaycastResult> output = new List<RaycastResult>();
            EventSystem.current.RaycastAll(cursor, output);
            for (int i = 0; i < output.Count; i++)
            {
                if (output[i].gameObject.layer == LayerMask.NameToLayer("Delta_System1"))
                {
                    output.RemoveAt(i);
                    // Stepping back after RemoveAt makes the loop check the element that moved
                    // into this index.
                    i--;
                }
            }
            return output.Count > 0;
        }

        public void SetActiveARCamera(bool active)
        {
        }

        public override void ChangeWorld(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode loadSceneMode)
        {
            base.ChangeWorld(scene, loadSceneMode);
        }

        /// <summary>
        /// Puts the AR camera one unit in front of the avatar, 0.2 below its height, looking back
        /// at that point.
        /// </summary>
        private void ARCameraReset()
        {
            var forward = moveMgr.AvatarPosTransform.rotation * Vector3.forward;
            var pos = moveMgr.AvatarPosTransform.position + Vector3.up * (moveMgr.Height - 0.2f);
            arCam.transform.position = pos + forward;
            arCam.transform.LookAt(pos);
        }

        /// <summary>
        /// Hiding always applies; showing is refused in the cases below.
        /// </summary>
        public override void SetActiveObject(bool flg) {
            if (flg) {
                var area = SingletonMonoBehaviour<RoomInfoManager>.Instance._nowEventAreaInfo;
                if (area != null
                    && area.isARSupportedArea
                    && SingletonMonoBehaviour<ARServiceManager>.Instance.cameraMode == ARServiceManager.CameraMode.Real) {
                    // Even when asked to show it, the joystick UI stays hidden in the AR
                    // real-camera view and in any scene other than Normerel_Main.
                    flg = false;
                }
                else if (SingletonMonoBehaviour<Core.Utility.SceneManager>.Instance.CurrentScene != SceneManager.SceneName.Normerel_Main) {
                    // シーンによってはUIを表示しない
                    flg = false;
                }
            }
            joystickUIObject.SetActive(flg);
        }

        public void ShowOtherJoyStickUI()
        {
        }

        public void HideOtherJoyStickUI()
        {
        }

        public override void DeviceCameraSetting()
        {
            base.DeviceCameraSetting();

            // Touch and joystick state is cleared whenever the device camera is set up.
            ResetControllerInfo();
        }

        public void ResetControllerInfo()
        {
            // Clears only the slot positions; FingerIDs and counters stay as they are.
            for (int i = 0; i < 2; ++i)
            {
                startTouchPos[i] = nowTouchPos[i] = prevTouchPos[i] = Vector2.zero;
            }

            if (isInit == false)
            {
                save = joystick.anchoredPosition;
                isInit = true;
            }
            else
            {
                ResetJoystickData();
            }

            if (controllType == ControllType.Fps)
            {
                // In FPS the camera pivot takes the avatar's rotation.
                fpsCameraPos.rotation = SingletonMonoBehaviour<MoveManager>.Instance.AvatarPosTransform.rotation;
            }
        }
        /// <summary>
        /// 映かぎ系のギミックをタップして動かすかどうか
        /// </summary>
        private bool PushGimmickCheck(Vector2 pos)
        {
            var ishit = isGUIHit(pos);

            // Gimmick selection is tried only when the hand controller allows it and the UI button
            // cooldown has run out.
            if (handController_.isEnableSelectGimmik
                && SingletonMonoBehaviour<UiButtonManager>.Instance.disableTimer <= 0)
            {
                var ray = SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_.ScreenPointToRay(pos);
                Vector3 nextHit;
                // Casts a ray from the device camera through the touch point and passes along
                // whether UI was hit, with the left hand type.
                if(SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.UpdateGimmickSelect(ray, ishit, out nextHit, HandControllerBase.HandType.L, 10f))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Releases the joystick finger: moves the stick and its image back home, resets the start
        /// position and clears running.
        /// </summary>
        private void ResetJoystickData()
        {
            joystartpos.OnPointerUp();
            UnityEngine.UI.Image img = joystickUIObject.GetComponentInChildren<UnityEngine.UI.Image>();
            joystick.anchoredPosition = save;
            if (img != null)
            {
                img.rectTransform.anchoredPosition = save;
            }

            joystartpos.startPos = joystartpos.initPos;

            joystickFingerId = (int)FingerIDInfo.None;
            moveMgr.IsRun = false;
        }
    }
}
