/*
 * Singleton MonoBehaviour that holds the head, hand and foot transforms and the camera rig of a
 * device, hands them to MoveManager in Initialize, and keeps its own transform in step with
 * MoveManager through the move-complete callback. Initialize also subscribes ChangeWorld to
 * sceneLoaded. On each scene load, ChangeWorld resets animation and warps to a spawn point when
 * MoveManager finds one. OnDestroy removes both hooks. Control and the bridge gimmick are each
 * gated by a bool flag combined with a KeyStacker. Update runs OnUpdate only while control is
 * enabled, and virtual no-op members let device-specific subclasses add their own setup.
 */
using Delta.Avatar;
using Delta.Core.Utility;
using Delta.Ui.Common;
using IwSdk.Component.Gimmick.Avatar;
using IwSdk.Core.Task;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.XR;

namespace Delta.Device
{
    /// <summary>
    /// VRデバイスコントローラ
    /// </summary>
    public class MoveController : SingletonMonoBehaviour<MoveController>
    {
        /// <summary>
        /// Only LFoot and RFoot are acted on by ChangeTrackerSettingIndividually; any other value
        /// makes it return without changes.
        /// </summary>
        public enum TrackingType
        {
            Head,
            RHand,
            LHand,
            LFoot,
            RFoot,
        }

        /// <summary>
        /// Cached in Initialize and null before it, so SetVRAvatarRotation, the tracker methods and
        /// ChangeWorld skip their MoveManager work until Initialize has run.
        /// </summary>
        protected MoveManager moveMgr;

        /// <summary>
        /// Start looks for a Camera under head, Initialize copies its position onto this object,
        /// and SetVRAvatarRotation reads its forward vector.
        /// </summary>
        [SerializeField]
        protected Transform head;
        [SerializeField]
        protected Transform lhand;
        [SerializeField]
        protected Transform rhand;
        [SerializeField]
        protected Transform lfoot;
        [SerializeField]
        protected Transform rfoot;
        /// <summary>
        /// Scaled by SetCameraAvatarCustom; it may be unassigned, so every use checks it first.
        /// </summary>
        [SerializeField]
        protected Transform cameraRig;

        public Vector2 ReverseCam = new Vector2(1, 1);

        /// <summary>
        /// Read here only through GetTypeB_TPSSpeed and GetTypeB_FPSSpeed.
        /// </summary>
        [SerializeField]
        protected float typeBCameraRollValueTPS = 3.0f;
        [SerializeField]
        protected float typeBCameraRollValueFPS = 3.0f;

        /// <summary>
        /// This and the other locomotion flags below are plain stored values; nothing in this class
        /// reads them.
        /// </summary>
        protected bool moveTypeLRisRoll;
        public bool MoveTypeLRisRoll
        {
            get { return moveTypeLRisRoll; }
            set { moveTypeLRisRoll = value; }
        }

        protected bool isVRLocomotionTypeHoloPort;
        public bool IsVRLocomotionTypeHoloPort
        {
            get { return isVRLocomotionTypeHoloPort; }
            set { isVRLocomotionTypeHoloPort = value; }
        }

        protected bool isVRParallelMovementTypeWarp;
        public bool IsVRParallelMovementTypeWarp
        {
            get { return isVRParallelMovementTypeWarp; }
            set { isVRParallelMovementTypeWarp = value; }
        }

        protected bool isVRTurnTypeWarp;
        public bool IsVRTurnTypeWarp
        {
            get { return isVRTurnTypeWarp; }
            set { isVRTurnTypeWarp = value; }
        }

        public bool TypeBCameraRoll { get; set; }

        public Transform CameraRig
        {
            get { return cameraRig; }
        }

        /// <summary>
        /// 画面サイズに対しどれぐらい小さくなっているのか、判別を目的とする変数
        /// </summary>
        public float CameraRigScale { get; set; } = 1;

        /// <summary>
        /// Works with EnableControl_: control is on only while this stacker reports zero.
        /// </summary>
        private KeyStacker EnableControlStacker_ = new KeyStacker();
        public KeyStacker EnableControlStacker
        {
            get { return EnableControlStacker_; }
        }

        private bool EnableControl_;
        /// <summary>
        /// Setting true writes only the flag, so it cannot override stacked keys; with the flag
        /// true and the stacker not at zero, the getter still returns false.
        /// </summary>
        public bool EnableControl
        {
            get { return EnableControlStacker_.IsZero() && EnableControl_; }
            set { EnableControl_ = value; }
        }

        private KeyStacker EnableBridgeGimmickStacker_ = new KeyStacker();
        public KeyStacker EnableBridgeGimmickStacker
        {
            get { return EnableBridgeGimmickStacker_; }
        }

        /// <summary>
        /// Starts true, unlike EnableControl_, which starts false, so control stays off until
        /// Initialize sets it.
        /// </summary>
        bool EnableBridgeGimmick_ = true;
        public bool EnableBridgeGimmick
        {
            get { return EnableBridgeGimmickStacker_.IsZero() && EnableBridgeGimmick_; }
            set { EnableBridgeGimmick_ = value; }
        }

        public bool OnMoveInput { get; set; }

        /// <summary>
        /// カメラの角度やら何やらの設定。
        /// 処理長いので個別切り分け
        /// </summary>
        public virtual void DeviceCameraSetting() { }

        /// <summary>
        /// Points DeviceTypeManager at the camera under head. Exceptions, such as an unassigned
        /// head, are logged and not rethrown. If Initialize runs later, it replaces this target
        /// with a camera found under this object.
        /// </summary>
        public virtual void Start()
        {
            try
            {
                DeviceTypeManager dtMgr = DeviceTypeManager.Instance;
                if (!dtMgr)
                {
                    UnityEngine.Debug.LogError("class:MoveController Start() not DeviceTypeManager");
                    return;
                }
                dtMgr.TargetCamera = head.GetComponentInChildren<Camera>();
            }
            catch (System.Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }
        /// <summary>
        /// Must be called from outside. It wires the tracked transforms and callback into
        /// MoveManager, places this object under the head, hooks scene loads, sets the target
        /// camera, and finally enables control.
        /// </summary>
        public virtual void Initialize()
        {
            moveMgr = MoveManager.Instance;
            if (!moveMgr)
            {
                UnityEngine.Debug.LogError("class:MoveController Start() not MoveManager");
            }
            else
            {
                // Resets MoveManager's speed to its constant each time Initialize runs.
                moveMgr.moveSpeed = MoveManager.MOVE_SPEED;
                moveMgr.HeadObj = head;
                moveMgr.LHandObj = lhand;
                moveMgr.RHandObj = rhand;
                moveMgr.LFootObj = lfoot;
                moveMgr.RFootObj = rfoot;
                // From here on, MoveManager moves this transform through MoveCallBack. OnDestroy
                // clears the callback.
                moveMgr.SetMoveCompleteCallBack(MoveCallBack);
                if (head)
                {
                    // Places the controller under the head horizontally but on the ground; a head
                    // at (2, 1.6, 3) puts this object at (2, 0, 3).
                    transform.position = head.position;
                    Vector3 pos = transform.position;
                    pos.y = 0;
                    transform.position = pos;
                    SetCameraAvatarCustom();
                }
            }

            UnityEngine.SceneManagement.SceneManager.sceneLoaded += ChangeWorld;

            DeviceTypeManager dtMgr = DeviceTypeManager.Instance;
            if (!dtMgr)
            {
                UnityEngine.Debug.LogError("class:MoveController Start() not DeviceTypeManager");
            }
            else
            {
                // Searches this object's children, not head's.
                dtMgr.TargetCamera = GetComponentInChildren<Camera>();
            }


            // Drops all keys, so EnableControl depends only on the flag set at the end of
            // Initialize.
            EnableControlStacker.Clear();

            //PCとVRじゃないときは解除できます。
            if ((int)DeviceTypeManager.Instance.device < 4 ||
                 DeviceTypeManager.Instance.ui3D)
            {
                //VRで橋のギミック禁止しているので
                EnableBridgeGimmickStacker.Clear();
            }

            EnableControl = true;
        }

        private void OnDestroy()
        {
            // The null-conditional call covers destruction before Initialize has cached moveMgr.
            moveMgr?.SetMoveCompleteCallBack(null);
            UnityEngine.SceneManagement.SceneManager.sceneLoaded -= ChangeWorld;
        }

        public virtual void MoveSimulateObjInstance() { }


        /// <summary>
        /// AvatarCustomをしている場合と、していない場合でのカメラ位置の高さ設定を行う。
        /// </summary>
        public virtual void SetCameraAvatarCustom()
        {
            // Only the four listed devices are affected; other devices leave the rig untouched.
            // With a custom avatar and camera transform, the rig is scaled uniformly by avatar
            // head height divided by DEFAULT_HEAD_HEIGHT. A height of 1.2 gives a ratio of 0.8, a
            // rig scale of (0.8, 0.8, 0.8), a CameraRigScale of 0.8 and menus scaled by 0.8.
            if (UserInfoManager.Instance.IsAvatarCustom())
            {
                switch (DeviceTypeManager.Instance.device)
                {
                    case DeviceTypeManager.Device.Vive:
                    case DeviceTypeManager.Device.Daydream:
                    case DeviceTypeManager.Device.OculusGo:
                    case DeviceTypeManager.Device.OculusQuest:
                        if (UserInfoManager.Instance.AvatarInfo.AvatarCustom.CameraTransform != null)
                        {
                            // Recenters XR tracking before the height is measured and the rig is
                            // rescaled.
                            InputTracking.Recenter();
                            Vector3 heightVec = this.GetVecRootTo(UserInfoManager.Instance.AvatarInfo.AvatarCustom.CameraTransform);
                            // A zero or negative height, including the zero vector GetVecRootTo
                            // returns when no avatar root is found, falls back to the default,
                            // giving a ratio of 1.
                            if (heightVec.y <= 0)
                            {
                                heightVec.y = DEFAULT_HEAD_HEIGHT;
                            }
                            float ratio = heightVec.y / DEFAULT_HEAD_HEIGHT;
                            heightVec.x = ratio;
                            heightVec.y = ratio;
                            heightVec.z = ratio;
                            if (cameraRig)
                            {
                                cameraRig.localScale = heightVec;
                            }
                            // Exposes the ratio so other code can tell how far the rig has shrunk.
                            this.CameraRigScale = ratio;

                            //Ui
                            if (CommonMenu.Instance)
                            {
                                // Menus and popups get the same ratio as the rig and are then
                                // placed in front again.
                                CommonMenu.Instance.SetWorldSpaceMenuScale(ratio);
                                CommonMenu.Instance.SetCommonMenueFront();
                            }
                            if (PopupManager.Instance)
                            {
                                PopupManager.Instance.SetWorldSpaceMenuScale(ratio);
                                PopupManager.Instance.SetPopupMenueFront();
                            }
                        }
                        break;
                }
            }
            else
            {
                switch (DeviceTypeManager.Instance.device)
                {
                    case DeviceTypeManager.Device.Vive:
                    case DeviceTypeManager.Device.Daydream:
                    case DeviceTypeManager.Device.OculusGo:
                    case DeviceTypeManager.Device.OculusQuest:
                        // Without a custom avatar, the rig returns to unit scale after
                        // recentering.
                        InputTracking.Recenter();
                        if (cameraRig)
                        {
                            cameraRig.localScale = Vector3.one;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Returns the camera point lowered by MoveManager.Height × CameraOffset, relative to the
        /// nearest IW_AvatarParameter in t's parents. With Height 1.6 and CameraOffset 0.1, the
        /// offset is 0.16, so t at y 1.66 over a root at y 0 gives y 1.5. If t is null or no
        /// parameter is found, it returns zero.
        /// </summary>
        protected Vector3 GetVecRootTo(Transform t)
        {
            Vector3 result = Vector3.zero;
            if (t)
            {
                //カメラオフセットから計算してアバターRootを出す
                float offset = MoveManager.Instance.Height * MoveManager.Instance.CameraOffset;
                Vector3 tmpPos = t.position - new Vector3(0, offset, 0);
                IW_AvatarParameter capsuleParam = t.GetComponentInParent<IW_AvatarParameter>();
                if (capsuleParam != null)
                {
                    result = tmpPos - capsuleParam.transform.position;
                }
            }
            return result;
        }

        void Update()
        {
            // All per-frame work, including subclass overrides of OnUpdate, stops while control is
            // disabled or any key is stacked.
            if (EnableControl)
            {
                this.OnUpdate();
            }
        }

        /// <summary>
        /// A left-button press records whether the pointer is over UI. onGUI then stays true until
        /// the button is no longer held, and while it is true the method returns early.
        /// </summary>
        protected virtual void OnUpdate()
        {
            if (Input.GetMouseButtonDown(0))
            {
                List<RaycastResult> results = null;
                // Only the hit/no-hit result is kept; the raycast list is discarded.
                onGUI = IsUGUIHit(Input.mousePosition, out results);
            }

            if (onGUI)
            {
                //タッチして、キャプチャしてた場合に、右クリック長押しで押すと誤検知する可能性がある為のスラッシュ
                if (!(Input.GetMouseButton(0)) || Input.GetMouseButtonUp(0))
                {
                    //当たり判定を保存しておいて解除
                    onGUI = false;
                }
                return;
            }
        }
        /// <summary>
        /// Also cleared by ChangeWorld after a successful warp.
        /// </summary>
        protected bool onGUI;

        /// <summary>
        /// 移動完了時のイベントコールバック
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="rot"></param>
        public void MoveCallBack(Vector3 pos, Quaternion? rot = null)
        {
            // Position is always applied; rotation only when MoveManager supplies one.
            transform.position = pos;
            if (rot.HasValue)
            {
                transform.rotation = rot.Value;
            }
        }

        /// <summary>
        /// VRコントローラー操作のアバター角度更新
        /// 現在は頭などの角度を基準としている。
        /// </summary>
        /// <param name="offset">オフセット角度</param>
        public void SetVRAvatarRotation(float offset = 0.0f)
        {
            if (moveMgr)
            {
                // Flattens the head's forward vector to yaw only: (0.6, 0.8, 0) becomes (0.6, 0,
                // 0), which faces +x.
                Vector3 dir = head.forward;
                dir.y = 0;
                Quaternion rot = Quaternion.LookRotation(dir, Vector3.up);
                moveMgr.SetAvatarRotation(rot, false);
            }
        }

        /// <summary>
        /// ワールド遷移時のコールバック
        /// </summary>
        /// <param name="scene">遷移先シーン</param>
        /// <param name="loadSceneMode">遷移種類</param>
        virtual public void ChangeWorld(Scene scene, LoadSceneMode loadSceneMode)
        {
            // Skips everything while a sub scene is loading. Otherwise it turns gravity on, resets
            // the transform for the title scene, resets animation, then warps to the world spawn
            // point.
            if (Delta.SubScene.SubSceneManager.Instance.IsLoading)
                return;

            if (moveMgr)
            {
                moveMgr.SetGravityUpdate(true);
            }

            // The title scene always starts this object at the origin with no rotation.
            if (scene.name == Delta.Core.Utility.SceneManager.SceneName.Normerel_Title.ToString())
            {
                transform.position = Vector3.zero;
                transform.rotation = Quaternion.identity;
            }


            Transform spawnJump = null;
            if (moveMgr)
            {
                moveMgr.ResetAnimation();
            }

            // With no spawn point it returns before the warp and before onGUI is cleared; the log
            // appears only for additive loads.
            if (!MoveManager.GetWorldSpawnPoint(ref spawnJump))
            {
                if (loadSceneMode == LoadSceneMode.Additive)
                {
                    Debug.Log("No spawn position!");
                }
                return;
            }


            if (moveMgr)
            {
                moveMgr.SetWarpMove(spawnJump);
            }

            onGUI = false;
        }

        /// <summary>
        /// 足トラッカーのオンオフ
        /// </summary>
        /// <param name="flag">オンオフ設定</param>
        /// <param name="lFoot">左足のTransform(SGRで使用)</param>
        /// <param name="rFoot">右足のTransform(SGRで使用)</param>
        public void ChangeTrackerSetting(bool flag, Transform lFoot, Transform rFoot)
        {
            // A false flag clears both feet whatever transforms are passed.
            lfoot = flag ? lFoot : null;
            rfoot = flag ? rFoot : null;

            if (moveMgr)
            {
                moveMgr.LFootObj = lfoot;
                moveMgr.RFootObj = rfoot;
            }

            // Turning the trackers off replays the IK reset so the avatar's feet stop following
            // the removed transforms.
            if (flag == false)
            {
                PlayIKResetAnimation();
            }
        }

        /// <summary>
        /// ノービット用足トラッカーのオンオフ
        /// </summary>
        /// <param name="trackingType">どちらのTracker操作なのかをType分けする</param>
        /// <param name="flag">オンオフ設定</param>
        public void ChangeTrackerSettingIndividually(TrackingType trackingType,bool flag, Transform obj)
        {
           
            // Non-foot types return before anything changes.
            if (trackingType != TrackingType.LFoot && trackingType != TrackingType.RFoot)
            {
                return;
            }
            if (trackingType==TrackingType.LFoot)
            {
                // obj is stored as given even when flag is false; flag only decides whether the IK
                // reset runs.
                lfoot = obj;
            }
            if (trackingType == TrackingType.RFoot)
            {
                rfoot = obj;
            }

            if (moveMgr)
            {
                if (trackingType == TrackingType.LFoot)
                {
                    moveMgr.LFootObj = obj;
                }
                if (trackingType == TrackingType.RFoot)
                {
                    moveMgr.RFootObj = obj;
                }
               
            }

            if (flag == false)
            {
                PlayIKResetAnimation();
            }
        }

        /// <summary>
        /// UI上で操作しているかどうか
        /// </summary>
        /// <param name="srcPos">当たり判定の個所</param>
        /// <param name="results">当たっているUIのRaycastResult</param>
        /// <returns></returns>
        public static bool IsUGUIHit(Vector3 srcPos, out List<RaycastResult> results)
        {
            // Raycasts all UI through EventSystem.current at a screen position. results is always
            // a new list, and the method returns true when anything was hit.
            PointerEventData pointer = new PointerEventData(EventSystem.current);
            pointer.position = srcPos;
            results = new List<RaycastResult>();
            EventSystem.current.RaycastAll(pointer, results);
            return results.Count > 0;
        }

        /// <summary>
        /// アバター用足Tracker用にIKリセットアニメを流して初期化する。
        /// 足のTracker解除時に再生させます。
        /// </summary>
        private void PlayIKResetAnimation()
        {
            // Runs only when avatar parameters exist. It clears IK parameters and sets
            // MoveManager's move-direction animation parameter to 0, so it relies on moveMgr
            // having been set by Initialize.
            if (UserInfoManager.Instance.IsAvatarParam())
            {
                UserInfoManager.Instance.AvatarInfo.AvatarParameter.IKParamNull();
                AnimationManager animMan = UserInfoManager.Instance.AvatarInfo.AvatarParameter.AnimationManager;
                UserInfoManager.Instance.SetAnimationParameter(moveMgr.MoveDirParam, 0);
            }
        }
        /// <summary>
        /// No-op hooks for subclasses, like DeviceCameraSetting and MoveSimulateObjInstance.
        /// </summary>
        virtual public void SetActiveObject(bool flg) { }

        virtual public void AppConfigPropertySetting() { }

        public float GetTypeB_TPSSpeed() { return typeBCameraRollValueTPS; }
        public float GetTypeB_FPSSpeed() { return typeBCameraRollValueFPS; }

        /// <summary>
        /// Divisor for the rig scale ratio and fallback head height in SetCameraAvatarCustom. The
        /// two camera heights below are not read in this class.
        /// </summary>
        public const float DEFAULT_HEAD_HEIGHT = 1.5f;
        public const float DEFAULT_FPS_CAMERA_HEIGHT = 1.7f;
        public const float DEFAULT_TPS_CAMERA_HEIGHT = 1.7f;  //TPS視点
    }
}
