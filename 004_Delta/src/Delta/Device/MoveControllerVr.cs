/*
 * VR movement that moves the rig (this transform) so the tracked head lands on a target, using two
 * helper objects. turnCam sits at the head and has turnCamCenter as a child placed at the rig, so
 * moving or rotating turnCam carries the rig around the head. MoveSimulateObjInstance must create
 * these before TurnHeadCenter, MoveTarget or QuickMove run. Each frame OnUpdate keeps the rig's
 * height following the head unless in teleport mode, and runs MoveTarget when MoveManager forces
 * it. MoveNav aims an arc line from lineOrigin and sets a MoveManager target; QuickMove steps in a
 * head-relative direction after checking the floor.
 */
using UnityEngine;
using UnityStandardAssets.CrossPlatformInput;
using DG.Tweening;
using UnityEngine.EventSystems;
using Delta.Core;
using Delta.Core.Utility;
using Delta.VtClient;
using Delta.Ui.Common;
using Delta.Device;
using Delta.Ui.GameMenu;
using Delta.Avatar;

namespace Delta.Device
{
    /// <summary>
    /// MoveControllerを継承したVR用のコントローラ
    /// </summary>
    public class MoveControllerVr : MoveController {
        /// <summary>
        /// 動きの方向
        /// </summary>
        public enum QuickMoveType
        {
            Forward = 0,
            Left,
            Right,
            Backward,
        }

        /// <summary>
        /// Reused if the object already has one, otherwise added in Initialize.
        /// </summary>
        private Archline line = null;
        /// <summary>
        /// Set by SetMoveNavTransform; MoveNav does nothing until it is set.
        /// </summary>
        private Transform lineOrigin = null;

        // VREquipment
        private GameObject turnObjCam = null;
        private GameObject turnObjCenter = null;

        /// <summary>
        /// レイ調整用
        /// </summary>
        private const float rayOffset = 0.05f;
        /// <summary>
        /// QuickMove steps only when the floor below the target is within this distance of the
        /// probe start.
        /// </summary>
        [HeaderAttribute("スティック移動での落下先があった場合、落ちるのを許容する距離")]
        [SerializeField]
        private float quickMoveFallOffset = 1f;
        public float quickMoveValue = 0.3f;

        protected CameraModeManager cameraModeMgr;
        protected Camera cam;

        /// <summary>
        /// 初期化処理
        /// </summary>
        public override void Initialize() {
            // 親の初期化
            base.Initialize();
            // Reuses an existing Archline instead of adding a second one.
            if (GetComponent<Archline>()) {
                line = GetComponent<Archline>();
            }
            else {
                line = gameObject.AddComponent<Archline>();
            }
            // Falls back to the singleton, then initializes the camera mode manager on every
            // Initialize call.
            if (cameraModeMgr == null) {
                cameraModeMgr = SingletonMonoBehaviour<CameraModeManager>.Instance;
            }
            cameraModeMgr.Initialize();
        }

        /// <summary>
        /// 移動シミュレート用オブジェクトを初期化
        /// </summary>
        public override void MoveSimulateObjInstance() {
            // 回転用オブジェクト
            turnObjCam = new GameObject();
            turnObjCam.name = "turnCam";
            turnObjCenter = new GameObject();
            turnObjCenter.name = "turnCamCenter";
            // 回転用カメラターゲットオブジェクトを子にしておく
            turnObjCenter.transform.parent = turnObjCam.transform;
        }

        protected override void OnUpdate() {
            SetVRAvatarRotation(0);
            if (!moveMgr || !moveMgr.AvatarPosObject) {
                return;
            }
            // In teleport mode the avatar copies MovePos's rotation. Otherwise
            // MoveCallBackOnlyHeight takes only the height from the head target.
            if (moveMgr.IsTeleport) {
                moveMgr.AvatarPosObject.transform.localEulerAngles = moveMgr.MovePos.transform.localEulerAngles;
            }
            else {
                // テレポモード以外はずっと浮遊状態にさせる
                moveMgr.SetTarget(head.position, Quaternion.identity, MoveCallBackOnlyHeight);
            }

            if(SingletonMonoBehaviour<MoveManager>.Instance.moveAnimForced)
            {
                MoveTarget(true);
            }
        }
        public void Jump() {
            moveMgr.Jump();
        }

        public void SetMoveNavTransform(Transform t) {
            lineOrigin = t;
        }

        public void TurnHeadCenter(float r)
        {
            turnObjCam.transform.position = head.position;
            turnObjCenter.transform.position = transform.position;
            turnObjCam.transform.Rotate(0, r, 0);
            transform.position = turnObjCenter.transform.position;
            transform.rotation = turnObjCenter.transform.rotation;
            SetVRAvatarRotation(r);
        }

        public void MoveNav() {
            if (!lineOrigin) {
                return;
            }
            if (line) {
                line.SetlineActive(true);
            }
            var target = line.ObmitUpdate(lineOrigin.position, lineOrigin.forward);
            // Returns if the arc does not land on a plane or lands within 0.1 of the avatar.
            if (target.onPlane == false)
                return;
            var dist = (SingletonMonoBehaviour<MoveManager>.Instance.AvatarPosTransform.position - target.pos).magnitude;
            if (dist < 0.1f) {
                return;
            }

            // MovePos turns to face the target, keeping only yaw.
            var rot = Quaternion.LookRotation(target.pos - SingletonMonoBehaviour<MoveManager>.Instance.AvatarPosTransform.position);
            moveMgr.MovePos.localEulerAngles = new Vector3(0, rot.eulerAngles.y, 0);
            SingletonMonoBehaviour<MoveManager>.Instance.SetTarget(target.pos, Quaternion.identity, null);
        }

        public void MoveTarget(bool roll = false) {
            if (!head) {
                return;
            }
            //リグと移動開始
            if (SingletonMonoBehaviour<UserInfoManager>.Instance.IsAvatarParam())
            {
                SingletonMonoBehaviour<UserInfoManager>.Instance.SetAnimationParameter(moveMgr.MoveDirParam,0);
            }
            line.SetlineActive(false);

            // The move runs only if JumpAvter returns a destination.
            Transform t = SingletonMonoBehaviour<MoveManager>.Instance.JumpAvter();
            if (t) {
                RigTramsFormMove(t, roll);
            }
        }

        private void RigTramsFormMove(Transform t, bool roll = false) {
            // The head pose is copied with pitch and roll removed, so only yaw carries over to the
            // rig.
            turnObjCam.transform.position = head.position;
            turnObjCam.transform.rotation = head.rotation;
            var vec = turnObjCam.transform.eulerAngles;
            vec.x = 0;
            vec.z = 0;
            turnObjCam.transform.eulerAngles = vec;

            turnObjCenter.transform.position = transform.position;
            turnObjCenter.transform.rotation = transform.rotation;

            // 移動後の高さを、目標地点と今いる地点とが、カメラが離れた分だけズレたところになるようにする
            var pos = t.position;
            // The child's local y is the rig's height relative to the head. Example: head 1.6
            // above the rig gives −1.6, so the head goes 1.6 above t and the rig ends at t's
            // height.
            pos.y -= turnObjCenter.transform.localPosition.y;
            turnObjCam.transform.position = pos;

            //頭の方向も回転
            if (roll == true)
            {
                vec = t.eulerAngles;
                vec.x = 0;
                vec.z = 0;
                turnObjCam.transform.eulerAngles = vec;
            }

            transform.position = turnObjCenter.transform.position;
            transform.rotation = turnObjCenter.transform.rotation;
            moveMgr.SetMoveCompleteCallBack(MoveCallBack);
        }

        /// <summary>
        /// クイックモードでの動作
        /// </summary>
        /// <param name="type"></param>
        public void QuickMove(QuickMoveType type) {
            if (!moveMgr.AvatarPosObject) {
                return;
            }
            var player = moveMgr.AvatarPosObject.transform;
            Vector3 dir = Vector3.zero;
            switch (type)
            {
                case QuickMoveType.Forward:
                    dir = head.forward;
                    break;
                case QuickMoveType.Backward:
                    dir = -head.forward;
                    break;
                case QuickMoveType.Left:
                    dir = -head.right;
                    break;
                case QuickMoveType.Right:
                    dir = head.right;
                    break;
            }
            // The vertical part is removed but the vector is not normalised again.
            dir.y = 0;
            float speed = moveMgr.runSpeed * 4;

            RaycastHit hit;
            // The probe ray starts rayOffset above the move target position, so a floor exactly at
            // foot level is still hit. Up to quickMoveFallOffset of drop is allowed.
            Vector3 moveNextPos = player.position + dir * speed + Vector3.up * rayOffset;
            Ray ray = new Ray(moveNextPos, Vector3.down);
            bool isFloorHit = false;
            {
                // The ray has no length limit; a hit counts only within quickMoveFallOffset.
                if (Physics.Raycast(ray, out hit)) {
                    if (hit.distance <= quickMoveFallOffset) {
                        isFloorHit = true;
                    }
                }
            }
            if (isFloorHit) {
                // The step moves the full speed (4× run speed) along dir to the probed spot.
                // dir is not normalised after y is zeroed, so looking up or down
                // shortens it.
                Vector3 moveTargetPos = player.position + dir * speed;
                SingletonMonoBehaviour<MoveManager>.Instance.SetTargetAndMove(moveTargetPos, Quaternion.Euler(new Vector3(0, head.eulerAngles.y, 0)), false);
            }
            // MoveTarget runs even when no floor was found.
            MoveTarget();
        }

        public override void DeviceCameraSetting()
        {
            // Does not call the base; it only snaps the rig to the MoveManager destination, head
            // yaw included.
            MoveTarget(true);
        }

        /// <summary>
        /// カメラのモード切替
        /// </summary>
        /// <param name="mode"></param>
        public void ChangeCameraMode(CameraMode mode)
        {
            cameraModeMgr.ChangeCameraMode(mode);
        }

        /// <summary>
        /// Applies only the y of pos and keeps the rig's x and z. Rotation changes only when rot is
        /// given.
        /// </summary>
        public void MoveCallBackOnlyHeight(Vector3 pos, Quaternion? rot = null) {
            pos.x = base.transform.position.x;
            pos.z = base.transform.position.z;

            base.transform.position = pos;
            if (rot.HasValue)
                base.transform.rotation = rot.Value;
        }
    }
}
