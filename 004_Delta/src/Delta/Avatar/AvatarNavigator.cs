/*
 * Moves a networked avatar toward the positions and rotations queued by AddRouteData, taking one
 * route point at a time. On each Update, if no target is active, the head of the routeDatas queue
 * becomes targetRouteData and flags are set for a received position or rotation.
 * CheckReceiveAvatarPos then turns those flags into a direction, moveDir and speed, and
 * UpdateAvatarTransform moves and rotates the transform with them. A target is dropped when the
 * avatar passes it, when speed is zero, or when the move is a teleport or chair-bound, and at that
 * point X and Z snap to it. Local move types work in localPosition relative to an attached object,
 * and the others work in world space.
 */
using Delta.Avatar.Animation;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network.RealTime;
using UnityEngine;

namespace Delta.Avatar
{
    /// <summary>
    /// Plain class, not a component: Initialize must run before Update, because Update dereferences
    /// munObjSync and transform without checks.
    /// </summary>
    public class AvatarNavigator
    {
        /// <summary>
        /// One queued waypoint: the target position, the target rotation and the kind of move that
        /// produced them.
        /// </summary>
        public class RouteData
        {
            public Vector3 pos;
            public Quaternion rot;
            public IWPriorityFactor.MoveType moveType;

            /// <summary>
            /// Both the global and local run variants count as running; isTeleport below uses the
            /// same pairing.
            /// </summary>
            public bool isRun => moveType == IWPriorityFactor.MoveType.GlobalRun || moveType == IWPriorityFactor.MoveType.LocalRun;

            public bool isTeleport => moveType == IWPriorityFactor.MoveType.GlobalTeleport || moveType == IWPriorityFactor.MoveType.LocalTeleport;

            /// <summary>
            /// Decides whether pos is compared against the transform's localPosition or its world
            /// position.
            /// </summary>
            public bool isLocal => IWPriorityFactor.IsLocal(moveType);

            public RouteData(Vector3 pos, Quaternion rot, IWPriorityFactor.MoveType moveType)
            {
                this.pos = pos;
                this.rot = rot;
                this.moveType = moveType;
            }
        }

        private MunObjSync munObjSync_;

        private Transform transform_;

        /// <summary>
        /// The point currently being walked toward; null means there is no active target, which
        /// lets Update take the next queued point.
        /// </summary>
        private AvatarNavigator.RouteData targetRouteData_;

        public MunObjSync munObjSync { get => munObjSync_; private set => munObjSync_ = value; }
        public Transform transform { get => transform_; private set => transform_ = value; }
        public AvatarNavigator.RouteData targetRouteData { get => targetRouteData_; set => targetRouteData_ = value; }

        /// <summary>
        /// FIFO queue: index 0 is read by GetRouteData and then removed by NextRouteData.
        /// </summary>
        private System.Collections.Generic.List<AvatarNavigator.RouteData> routeDatas_ = new System.Collections.Generic.List<AvatarNavigator.RouteData>();
        public System.Collections.Generic.List<AvatarNavigator.RouteData> routeDatas => routeDatas_;

        /// <summary>
        /// Position recorded when the current target was taken; IsArrived measures the total
        /// displacement from here, not the step taken in one frame.
        /// </summary>
        private UnityEngine.Vector3 prevPos_ = UnityEngine.Vector3.zero;
        public UnityEngine.Vector3 prevPos { get => prevPos_; set => prevPos_ = value; }

        private bool isRun_;
        public bool isRun { get => isRun_; set => isRun_ = value; }
        private bool isTeleport_;
        public bool isTeleport { get => isTeleport_; set => isTeleport_ = value; }

        /// <summary>
        /// Direction code from MoveManager.GetMoveDir; CheckReceiveAvatarPos resets it to 0 on
        /// every frame without a newly received position.
        /// </summary>
        private int moveDir_ = 0;
        public int moveDir { get => moveDir_; set => moveDir_ = value; }

        /// <summary>
        /// Animator parameter hashes, resolved once in Initialize.
        /// </summary>
        private int moveDirParamIndex, runParamIndex, fallParamIndex, jumpParamIndex;

        /// <summary>
        /// Fetched lazily in Update once the avatar's AnimationParamMgr exists; each one stays null
        /// until then.
        /// </summary>
        private AnimationParameter animationParameterMoveDir_, animationParameterRun_, animationParameterFall_, animationParameterJump_;
        public AnimationParameter animationParameterMoveDir => animationParameterMoveDir_;
        public AnimationParameter animationParameterRun => animationParameterRun_;
        public AnimationParameter animationParameterFall => animationParameterFall_;
        public AnimationParameter animationParameterJump => animationParameterJump_;

        /// <summary>
        /// Set by Update when a new target is at least the threshold away horizontally;
        /// CheckReceiveAvatarPos consumes it and clears it in the same frame.
        /// </summary>
        public bool isRecvedAvatarPos = false;
        public Vector3 recvAvatarPos;
        private bool isAvatarPosInterpolating_;
        private AppConfig.LRInputOperation lrInputMove_ = AppConfig.LRInputOperation.Roll;
        public bool isAvatarPosInterpolating { get => isAvatarPosInterpolating_; set => isAvatarPosInterpolating_ = value; }
        private bool isAvatarRotInterpolating_, isCameraRotInterpolating_;
        public bool isAvatarRotInterpolating { get => isAvatarRotInterpolating_; set => isAvatarRotInterpolating_ = value; }
        public bool isCameraRotInterpolating { get => isCameraRotInterpolating_; set => isCameraRotInterpolating_ = value; }
        public Quaternion recvAvatarRot;
        /// <summary>
        /// Copy of the received rotation; GetAimingRot uses it while seated and, for local moves,
        /// combines it with the attached object's rotation.
        /// </summary>
        public Quaternion recvAvatarRotSitChair;
        public AppConfig.LRInputOperation LRInputMove { get => lrInputMove_; set => lrInputMove_ = value; }
        /// <summary>
        /// Speed in units per second along recvAvatarPosDirection; MoveInterpolation only moves
        /// while it is positive and treats 0 as arrival.
        /// </summary>
        public float interpolateMoveSpeed = 0.0f;

        private float recvAvatarPosDistance_;
        private bool isMoveAvatar_;

        public Vector3 recvAvatarPosDirection;
        private Vector3 recvLastAvatarPoint_;
        public Vector3 recvLastAvatarPoint { get => recvLastAvatarPoint_; private set => recvLastAvatarPoint_ = value; }
        public IWPriorityFactor.MoveType recvMoveType;

        /// <summary>
        /// Distances at or below this count as already reached; for example, a target 0.05 away
        /// starts no walk.
        /// </summary>
        private const float AvatarPosInterpolationThreshold = 0.1f;
        /// <summary>
        /// Used as the rotation lerp speed per second and also as the cap on route length in
        /// CheckReceiveAvatarPos.
        /// </summary>
        private const float RotationLerpRate = 10f;

        public void Initialize(MunObjSync munObjSync)
        {
            this.munObjSync = munObjSync;
            transform = munObjSync.transform;
            moveDirParamIndex = AnimationManager.TypeToHash(AnimationManager.AnimationParameterType.MoveDir);
            runParamIndex = AnimationManager.TypeToHash(AnimationManager.AnimationParameterType.Run);
            fallParamIndex = AnimationManager.TypeToHash(AnimationManager.AnimationParameterType.Fall);
            jumpParamIndex = AnimationManager.TypeToHash(AnimationManager.AnimationParameterType.Jump);
        }

        public void Update()
        {
            // avatarParam or its AnimationManager can be missing, so every later use of
            // animationParamMgr first checks it for null.
            var animationParamMgr = munObjSync.avatarParam?.AnimationManager?.AnimationParamMgr;
            if (animationParamMgr != null)
            {
                if (animationParameterMoveDir_ == null)
                {
                    animationParameterMoveDir_ = animationParamMgr.GetParameterObject(moveDirParamIndex);
                }
                if (animationParameterRun_ == null)
                {
                    animationParameterRun_ = animationParamMgr.GetParameterObject(runParamIndex);
                }
                if (animationParameterFall_ == null)
                {
                    animationParameterFall_ = animationParamMgr.GetParameterObject(fallParamIndex);
                }
                if (animationParameterJump_ == null)
                {
                    animationParameterJump_ = animationParamMgr.GetParameterObject(jumpParamIndex);
                }
            }

            // A new waypoint is only taken once the previous target has been reached or dropped.
            if (targetRouteData == null)
            {
                RouteData routeData = GetRouteData();
                if (routeData != null)
                {
                    Vector3 pos = routeData.isLocal ? transform.localPosition : transform.position;
                    Vector3 posDistance = pos - routeData.pos;
                    // Height is ignored, so a purely vertical difference never starts a walk.
                    posDistance.y = 0f;
                    // Example: current (0,0,0) and target (0.05,3,0) give 0.05, which is under
                    // 0.1, so no position is flagged, although the rotation and run/teleport flags
                    // below still apply.
                    if (posDistance.magnitude >= AvatarPosInterpolationThreshold)
                    {
                        isRecvedAvatarPos = true;
                        recvAvatarPos = routeData.pos;
                        recvMoveType = routeData.moveType;
                    }
                    if (routeData.rot != transform.rotation)
                    {
                        isAvatarRotInterpolating = true;
                        recvAvatarRot = routeData.rot;
                        recvAvatarRotSitChair = routeData.rot;
                        if (routeData.isTeleport)
                        {
                            // A teleport snaps the rotation at once; interpolation is still
                            // flagged so the model rotation is synced later.
                            transform.rotation = routeData.rot;
                        }
                    }
                    isRun = routeData.isRun;
                    isTeleport = routeData.isTeleport;

                    if (isRecvedAvatarPos || isRecvedAvatarPos)
                    {
                        // prevPos is captured before any movement, so IsArrived measures progress
                        // from where this target began.
                        prevPos = routeData.isLocal ? transform.localPosition : transform.position;
                        targetRouteData = routeData;
                    }
                    // The point is removed whether or not it became the target, so a point within
                    // the threshold is consumed without any movement.
                    NextRouteData();
                }
            }

            // Idle fallback: with no target and the post-arrival delay over, a nonzero MoveDir
            // parameter is reset to 0 and the idle animation plays, unless the avatar is falling
            // or jumping.
            if (targetRouteData == null && animationChangeDelayTimer_ <= 0f)
            {
                if (!munObjSync.IsFalling && !munObjSync.IsJumping)
                {
                    // animationParamMgr can be null even when animationParameterMoveDir_ was cached
                    // in an earlier frame, because the manager can go away afterwards.
                    if (animationParamMgr != null && animationParameterMoveDir_ != null && (int)animationParamMgr.GetParameterValue(animationParameterMoveDir_) != 0)
                    {
                        animationParamMgr.SetAnimationParameter(moveDirParamIndex, 0);
                        var anim = munObjSync.avatarParam?.AnimationManager;
                        if (anim != null)
                        {
                            anim.PlayIdelAnimation();
                        }
                    }
                }
            }

            // 同一のローカルオブジェクトに接触中に相手がログアウトした場合、zeroPositionが更新されていないので、補正する
            if (targetRouteData_ != null)
            {
                // Only local targets depend on an attached object; dropping the target here
                // returns early, which also skips the timer countdown and transform updates for
                // this frame.
                if (IWPriorityFactor.IsLocal(recvMoveType))
                {
                    if (!munObjSync.IsAttachedObject || munObjSync.attachedObject == null)
                    {
                        targetRouteData = null;
                        interpolateMoveSpeed = 0f;
                        return;
                    }
                }
            }

            // Counts down the delay set on arrival; while it is positive, animator writes for idle
            // and rotation are held back.
            if (animationChangeDelayTimer_ > 0f)
            {
                animationChangeDelayTimer_ -= Time.deltaTime;
            }

            // Order matters: CheckReceiveAvatarPos sets the direction and speed that
            // MoveInterpolation applies in the same frame.
            CheckReceiveAvatarPos();
            UpdateAvatarTransform();
        }

        /// <summary>
        /// Yaw in degrees of the XZ direction from start to target, with 0 along +Z; for example, a
        /// difference of (1,0,0) gives 90.
        /// </summary>
        private float GetAngle(Vector3 start, Vector3 target)
        {
            Vector3 dt = target - start;
            return Mathf.Atan2(dt.x, dt.z) * Mathf.Rad2Deg;
        }

        private bool IsExistRouteData()
        {
            return (routeDatas_.Count > 0);
        }
        public void AddRouteData(Vector3 pos, Quaternion rot, IWPriorityFactor.MoveType moveType)
        {
            RouteData routeData = new RouteData(pos, rot, moveType);
            routeDatas_.Add(routeData);
        }

        private int GetRouteDataCount()
        {
            return routeDatas_.Count;
        }

        private RouteData GetRouteData()
        {
            if (routeDatas_.Count > 0)
            {
                return routeDatas_[0];
            }
            return null;
        }

        private void NextRouteData()
        {
            if (routeDatas_.Count > 0)
            {
                routeDatas_.RemoveAt(0);
            }
        }

        /// <summary>
        /// Horizontal path length: from the current position to the target, then from the target
        /// through each queued point in order. Example: at (0,0,0) with target (3,0,0) and queue
        /// [(3,0,4)], the total is 3 + 4 = 7. Without a target, lastRoute starts null, so the first
        /// queued point adds nothing.
        /// </summary>
        private float GetTotalRouteDistance()
        {
            float total = 0.0f;
            if (targetRouteData != null)
            {
                Vector3 pos = IWPriorityFactor.IsLocal(recvMoveType) ? transform.localPosition : transform.position;
                Vector3 route = targetRouteData.pos - pos;
                route.y = 0.0f;
                total += route.magnitude;
            }
            if (routeDatas_.Count > 0)
            {
                RouteData lastRoute = targetRouteData;
                foreach (RouteData routeData in routeDatas_)
                {
                    if (lastRoute != null)
                    {
                        Vector3 route = lastRoute.pos - routeData.pos;
                        route.y = 0.0f;
                        total += route.magnitude;
                    }
                    lastRoute = routeData;
                }
            }
            return total;
        }

        /// <summary>
        /// Passing test on the XZ plane: the avatar has arrived when its displacement from prevPos
        /// points away from the target (negative dot product), when it has not moved at all, or
        /// when there is no target. Example: prevPos (0,0,0), pos (1.1,0,0) and target (1,0,0) give
        /// displacement (1.1,0,0) and remainder (-0.1,0,0); the dot product is -1, so the avatar
        /// has arrived.
        /// </summary>
        private bool IsArrived(Vector3 pos)
        {
            bool isArrived = false;
            if (targetRouteData_ != null)
            {
                Vector3 vMove = pos - prevPos;
                Vector3 vRoute = targetRouteData_.pos - pos;
                vMove.y = 0.0f;
                vRoute.y = 0.0f;
                if (vMove.magnitude > 0f)
                {
                    if (Vector3.Dot(vMove.normalized, vRoute.normalized) < 0.0f)
                    {
                        isArrived = true;
                    }
                }
                else
                {
                    isArrived = true;
                }
            }
            else
            {
                isArrived = true;
            }
            return isArrived;
        }

        /// <summary>
        /// Turns a pending received position into movement state. Beyond the threshold it sets the
        /// normalized direction, moveDir, speed and animator parameters; otherwise it stops
        /// movement and goes idle.
        /// </summary>
        public void CheckReceiveAvatarPos()
        {
            if (isRecvedAvatarPos)
            {
                isAvatarPosInterpolating = true;
                if (IWPriorityFactor.IsLocal(recvMoveType))
                {
                    recvAvatarPosDirection = (recvAvatarPos - transform.localPosition);
                }
                else
                {
                    recvAvatarPosDirection = (recvAvatarPos - transform.position);
                }
                // While airborne the direction is flattened so the avatar only chases
                // horizontally; on the ground the vertical difference stays in the distance.
                if (!munObjSync.isGrounded)
                {
                    recvAvatarPosDirection.y = 0f;
                }
                recvAvatarPosDistance_ = recvAvatarPosDirection.magnitude;
                isMoveAvatar_ = !(recvAvatarPosDistance_ <= AvatarPosInterpolationThreshold);

                if (isMoveAvatar_)
                {
                    // moveDir is computed from the unnormalized direction, passed by ref, before
                    // Normalize runs.
                    moveDir = MoveManager.GetMoveDir(ref recvAvatarPosDirection, transform);
                    recvAvatarPosDirection.Normalize();
                    float routeDistance = GetTotalRouteDistance();
                    if (routeDistance > RotationLerpRate)
                    {
                        routeDistance = RotationLerpRate;
                    }
                    // Running speed grows with the remaining route length, capped at 10: intensity
                    // = 0.6 + d/10*0.4, so d = 0 gives 0.6, d = 5 gives 0.8 and d ≥ 10 gives 1.0.
                    // Walking speed is not scaled.
                    float intensity = 0.6f + routeDistance / RotationLerpRate * 0.4f;
                    interpolateMoveSpeed = isRun ? SingletonMonoBehaviour<MoveManager>.Instance.runSpeed * intensity : SingletonMonoBehaviour<MoveManager>.Instance.moveSpeed;

                    // The animator is left unchanged while the avatar is seated.
                    if (!munObjSync.isOnChair)
                    {
                        var animationParamMgr = munObjSync.avatarParam?.AnimationManager?.AnimationParamMgr;
                        if (animationParamMgr)
                        {
                            animationParamMgr.SetAnimationParameter(moveDirParamIndex, moveDir);
                            animationParamMgr.SetAnimationParameter(runParamIndex, isRun);
                        }
                    }
                }
                else
                {
                    isAvatarPosInterpolating = false;
                    interpolateMoveSpeed = 0.0f;
                    moveDir = 0;
                    if (!munObjSync.isOnChair && !munObjSync.IsFalling && !munObjSync.IsJumping)
                    {
                        var animationParamMgr = munObjSync.avatarParam?.AnimationManager?.AnimationParamMgr;
                        if (animationParamMgr)
                        {
                            animationParamMgr.SetAnimationParameter(moveDirParamIndex, 0);
                        }
                        munObjSync.avatarParam?.AnimationManager.PlayIdelAnimation();
                    }
                }
                // The flag is handled once, so only the frame on which Update set it triggers this
                // path.
                isRecvedAvatarPos = false;
            }
            else
            {
                moveDir = 0;
            }
        }
        /// <summary>
        /// Set to AnimationChangeDelayTime on arrival, giving 0.25 s before Update or
        /// RotationInterpolation may switch animation parameters again.
        /// </summary>
        private float animationChangeDelayTimer_ = 0f;
        private const float AnimationChangeDelayTime = 0.25f;
        /// <summary>
        /// Position work runs only once the avatar is initialized, but rotation interpolation runs
        /// on every call and handles the uninitialized case itself.
        /// </summary>
        private void UpdateAvatarTransform()
        {
            if (munObjSync.isInitializedAvatar)
            {
                var aimingPos = GetAimingPos();
                if (!munObjSync.isGrounded)
                {
                    // While airborne, the published aim point uses the current height plus the
                    // avatar height offsets instead of the target's height.
                    aimingPos.y = transform.position.y + munObjSync.avatarHeight + munObjSync.avatarObjHeightOffset.y;
                }

                if (munObjSync.isOnChair)
                {
                    aimingPos.y += munObjSync.chairDis;
                }

                // recvLastAvatarPoint is only published here; MoveInterpolation moves by
                // recvAvatarPosDirection, not by aimingPos.
                recvLastAvatarPoint = aimingPos;
                MoveInterpolation();    // 座標の補間

                if (munObjSync.avatarObj)
                {
                    // The visible model sits avatarHeight below the synced transform, plus the
                    // configured offset.
                    Vector3 avatarObjPos = transform.position - Vector3.up * munObjSync.avatarHeight + munObjSync.avatarObjHeightOffset;
                    munObjSync.avatarObj.transform.position = avatarObjPos;
                    munObjSync.avatarModelPos = avatarObjPos;
                }
            }
            RotationInterpolation();
        }

        /// <summary>
        /// Steps speed × deltaTime along the direction, then on arrival snaps X and Z to the target
        /// and clears it. Height is kept from the transform unless the move is seated or a
        /// teleport, which take the target's height.
        /// </summary>
        private void MoveInterpolation()
        {
            bool isPositionChanged = false;
            Vector3 nextPos = IWPriorityFactor.IsLocal(recvMoveType) ? transform.localPosition : transform.position;
            float transformY = nextPos.y;

            if (interpolateMoveSpeed > 0f)
            {
                Vector3 move = interpolateMoveSpeed * Time.deltaTime * recvAvatarPosDirection;
                nextPos = nextPos + move;
                isPositionChanged = true;
            }
            // Seated, or a pending sit request: such moves, like teleports, snap straight to the
            // target instead of walking.
            var isAsyncXZ = munObjSync.isOnChair || (munObjSync.requestSitChair && munObjSync.requestOnChair);

            if (targetRouteData != null)
            {
                // Any one of these ends the walk: passing the point, zero speed, a seated move or
                // a teleport.
                if ((IsArrived(nextPos) || interpolateMoveSpeed == 0f) || isAsyncXZ || isTeleport)
                {
                    if (isAsyncXZ || isTeleport)
                    {
                        if (munObjSync.avatarObj)
                        {
                            munObjSync.avatarObj.transform.rotation = transform.rotation;
                        }
                        isAvatarRotInterpolating = false;
                        nextPos.y = targetRouteData.pos.y;
                    }
                    nextPos.x = targetRouteData.pos.x;
                    nextPos.z = targetRouteData.pos.z;
                    targetRouteData = null;
                    interpolateMoveSpeed = 0;
                    isAvatarPosInterpolating = false;

                    // Starts the 0.25 s hold before idle or move animations may change.
                    animationChangeDelayTimer_ = AnimationChangeDelayTime;
                    isPositionChanged = true;
                }
            }

            if (isPositionChanged)
            {
                if (!isAsyncXZ && !isTeleport)
                {
                    // Walking never changes height; for example, at y = 2 heading to a target at y
                    // = 5 the avatar stays at 2.
                    nextPos.y = transformY;
                }

                if (IWPriorityFactor.IsLocal(recvMoveType))
                {
                    transform.localPosition = nextPos;
                }
                else
                {
                    transform.position = nextPos;
                }

                // Only a teleport that is also seated asks for a nearby-chair refresh.
                if (isAsyncXZ && isTeleport)
                {
                    munObjSync.requestUpdateNearbyChair = true;
                }
                if (isTeleport)
                {
                    // A teleport requests a single forced ground update, since the avatar may have
                    // jumped to new terrain.
                    munObjSync.onceForceaUpdateGround = true;
                }
            }
        }

        private void RotationInterpolation()
        {
            if (munObjSync.isInitializedAvatar)
            {
                // Per-frame lerp fraction capped at 1: at 60 fps it is 10 × 0.0167 ≈ 0.17, and at
                // 5 fps it would be 2, clamped to 1.
                float p = UnityEngine.Mathf.Min(RotationLerpRate * UnityEngine.Time.deltaTime, 1f);
                if (isAvatarRotInterpolating)
                {
                    var animationParamMgr = munObjSync.avatarParam?.AnimationManager?.AnimationParamMgr;
                    if (animationParamMgr && animationChangeDelayTimer_ <= 0f)
                    {
                        // The animator gets a 1/0 moving flag rather than the directional moveDir,
                        // and 0 while animStop is set.
                        var moveDir = interpolateMoveSpeed > 0 ? 1 : 0;
                        if (munObjSync.avatarParam.AnimationManager.animStop)
                        {
                            moveDir = 0;
                        }
                        animationParamMgr.SetAnimationParameter(moveDirParamIndex, moveDir, animationParameterMoveDir_);
                        animationParamMgr.SetAnimationParameter(runParamIndex, isRun, animationParameterRun_);
                    }

                    // In Pivot mode the avatar turns toward GetAimingRot while moving, or toward
                    // the received rotation when still. In Roll mode it only turns after position
                    // interpolation ends, keeping its heading while walking.
                    if (LRInputMove == AppConfig.LRInputOperation.Pivot)
                    {
                        if (isAvatarPosInterpolating)
                        {
                            var aimingRot = GetAimingRot();
                            // On completion the model takes the transform's rotation and the flag
                            // is cleared, so turning stops on later frames.
                            RotationLerp(transform, aimingRot, p, () =>
                            {
                                if (munObjSync.avatarObj)
                                {
                                    munObjSync.avatarObj.transform.rotation = transform.rotation;
                                }
                                isAvatarRotInterpolating = false;
                            });
                        }
                        else
                        {
                            RotationLerp(transform, recvAvatarRot, p, () =>
                            {
                                if (munObjSync.avatarObj)
                                {
                                    munObjSync.avatarObj.transform.rotation = transform.rotation;
                                }
                                isAvatarRotInterpolating = false;
                            });
                        }
                    }
                    else if (LRInputMove == AppConfig.LRInputOperation.Roll)
                    {
                        if (!isAvatarPosInterpolating)
                        {
                            RotationLerp(transform, recvAvatarRot, p, () =>
                            {
                                if (munObjSync.avatarObj)
                                {
                                    munObjSync.avatarObj.transform.rotation = transform.rotation;
                                }
                                isAvatarRotInterpolating = false;
                            });
                        }
                    }
                }

                if (isCameraRotInterpolating)
                {
                    Transform camTrans = munObjSync.avatarParam?.CameraTransform;
                    if (camTrans == null)
                    {
                        return;
                    }
                    // The camera target is relative to the model: the model rotation composed with
                    // the received camera rotation, snapped exactly once the lerp is close enough.
                    Quaternion toRot = munObjSync.avatarObj.transform.rotation * munObjSync.recvCameraRot;
                    if (camTrans.rotation != toRot)
                    {
                        RotationLerp(camTrans, toRot, p, () =>
                        {
                            camTrans.rotation = toRot;
                        });
                    }
                }
            }
            else
            {
                // Before initialization, position and camera interpolation are cancelled, while
                // isAvatarRotInterpolating keeps its value.
                isAvatarPosInterpolating = false;
                isCameraRotInterpolating = false;
            }
        }

        /// <summary>
        /// Moves a fixed fraction of the remaining rotation per call, so it approaches the target
        /// gradually; completion is detected by IsMatchRotation rather than by exact equality. A
        /// null transform does nothing and onFinished is not called.
        /// </summary>
        private void RotationLerp(Transform trans, Quaternion targetRot, float lerpRate, System.Action onFinished)
        {
            if (trans == null)
            {
                return;
            }
            trans.rotation = Quaternion.Lerp(trans.rotation, targetRot, lerpRate);
            var currentRot = trans.rotation;
            if (IsMatchRotation(ref currentRot, ref targetRot, 0.9999f))
            {
                onFinished?.Invoke();
            }
        }

        // 指定したクォータニオン間の内積が引数に指定した値以上かどうかで判断する
        private bool IsMatchRotation(ref Quaternion q0, ref Quaternion q1, float threshold = 0.9999f)
        {
            return Quaternion.Dot(q0, q1) >= threshold;
        }

        /// <summary>
        /// Without a target this returns the current world position. For local moves, recvAvatarPos
        /// is in the attached object's space and is mapped to world space at unit scale; for
        /// example, an object at (10,0,0) turned 90° about Y maps local (1,0,0) to (10,0,-1).
        /// </summary>
        public Vector3 GetAimingPos()
        {
            if (targetRouteData == null) return transform.position;
            Vector3 aimingPos = recvAvatarPos;
            if (IWPriorityFactor.IsLocal(recvMoveType))
            {
                if (munObjSync.IsAttachedObject && munObjSync.attachedObject != null)
                {
                    var localMatrix = Matrix4x4.identity;
                    localMatrix.SetTRS(munObjSync.attachedObject.transform.position, munObjSync.attachedObject.transform.rotation, Vector3.one);
                    aimingPos = localMatrix.MultiplyPoint(recvAvatarPos);
                }
                else
                {
                    // 同一のローカルオブジェクトに接触中に相手がログアウトした場合、zeroPositionが更新されていないので、補正する
                    return transform.position;
                }
            }
            return aimingPos;
        }

        /// <summary>
        /// For local moves the seated-chair copy is combined with the attached object's rotation,
        /// whether or not the avatar is seated; otherwise the seated copy is used only while on a
        /// chair.
        /// </summary>
        public Quaternion GetAimingRot()
        {
            if (targetRouteData == null) return transform.rotation;
            Quaternion aimingRot = recvAvatarRot;
            if (munObjSync.isOnChair)
            {
                aimingRot = recvAvatarRotSitChair;
            }
            if (IWPriorityFactor.IsLocal(recvMoveType))
            {
                if (munObjSync.IsAttachedObject && munObjSync.attachedObject != null)
                {
                    aimingRot = munObjSync.attachedObject.transform.rotation * recvAvatarRotSitChair;
                }
                else
                {
                    // 同一のローカルオブジェクトに接触中に相手がログアウトした場合、zeroPositionが更新されていないので、補正する
                    return transform.rotation;
                }
            }
            return aimingRot;
        }
    }
}
