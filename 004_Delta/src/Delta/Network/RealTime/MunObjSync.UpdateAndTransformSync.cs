/*
 * Keeps a networked avatar's per-frame presentation and its position and pose traffic in step, on
 * both the sending and the receiving side. The update methods adjust chair foot IK, ground height,
 * emote triggers, the floating name plate and the clickable profile box from the avatar's Animator
 * bones and the shared flags. The send methods compare each new transform, parent-object move or
 * IK sample with the copy last stored in avatarT or parentFactor. They raise that entry's priority
 * value on a big change, then nearcast or broadcast it. The receive methods unpack the same
 * layouts and feed them to avatarNavigator_ for interpolation, or set the transforms directly
 * until the avatar is initialized.
 */
using UnityEngine;
using UnityEngine.Animations;
using Delta.Avatar;
using Delta.Core.Utility;
using Delta.Device;
using Delta.VtClient.Gimmick.Chair;

namespace Delta.Network.RealTime
{
    public partial class MunObjSync : MonoBehaviour
    {
        /// <summary>
        /// Runs only for other players. While seated it suppresses foot IK for one evaluation.
        /// Otherwise it records in chairDis the vertical gap between the two feet.
        /// </summary>
        public void UpdateOnChair()
        {
            if (EntityType != ENTITY_TYPE.OtherPlayerCharacter)
                return;

            //IW-4778 直接/上から座った時のfoot ik補正抑止
            //コントローラー提出まで上から座った時extreamとtiptoeの数値がおかしいので、足首による補正を抑止する
            if (isOnChair)
            {
                // The null-conditional plus Unity's bool conversion skip both a missing
                // avatarParam and a destroyed IK controller.
                var ik = avatarParam?.IKController;
                if (ik)
                {
                    // This is a one-shot flag that the IK controller reads, so it must be set
                    // again each frame the avatar stays seated.
                    ik.onceDisableFootIK = true;
                }
            }

            //現地点でのチェアークッションのY軸高さを取得
            if (!isOnChair)
            {
                if (!avatarObj)
                    return;

                Animator animator = avatarObj.GetComponent<Animator>();

                if (!animator)
                    return;

                Transform t0 = animator.GetBoneTransform(HumanBodyBones.LeftFoot);
                Transform t1 = animator.GetBoneTransform(HumanBodyBones.RightFoot);
                // It is reset before the bone lookup, so a rig without humanoid foot bones leaves
                // chairDis at 0 rather than at a stale value.
                chairDis = 0;
                if (t0 != null && t1 != null)
                {
                    // The two branches together give the absolute difference. For example, a left
                    // foot at y 0.30 and a right foot at y 0.10 give 0.20 in the first branch, and
                    // swapping the feet gives 0.20 in the second.
                    if (t0.position.y - t1.position.y > t1.position.y - t0.position.y)
                    {
                        chairDis = t0.position.y - t1.position.y;
                    }
                    else
                    {
                        chairDis = t1.position.y - t0.position.y;
                    }
                }
            }
        }

        /// <summary>
        /// Updated only for objects riding on something or those picked by NetworkPlayerManager, so
        /// most avatars skip the capsule cast each frame.
        /// </summary>
        private void UpdateGroundHeight()
        {
            if (!isAttachedObject && !NetworkPlayerManager.Instance.IsGroundUpdateObject(this))
                return;

            // The cast starts avatarStepOffset above the avatar and goes down with an unlimited
            // distance. A miss stores negative infinity, so any later height comparison treats the
            // ground as absent.
            if (AvatarCupsuleCast(Vector3.down, out RaycastHit hit, Vector3.up * avatarStepOffset, -1) == false)
            {
                groundHeight = float.NegativeInfinity;
                return;
            }

            // 坂道はみぞおち同期が正しく機能しない為除外
            if (Vector3.Angle(Vector3.up, hit.normal) > avatarSlopeLimit)
                return;

            groundPos = hit.point;
            groundHeight = hit.point.y;
        }

        /// <summary>
        /// Handles emote interplay with jumping, moving and chairs. The cancel part runs for every
        /// entity, but the chair trigger handling below runs only for other players.
        /// </summary>
        public void UpdateEmote()
        {
            if (avatarParam == null)
                return;

            //アバジャン or アバがその場でジャンプしたらエモート終了
            if (avatarJumpProcess.IsJumping ||
                avatarNavigator_.moveDir != 0)
            {
                // Any jump or nonzero move direction cancels a looping applause emote and removes
                // the other-player effects, and this is checked again each frame the movement
                // lasts.
                avatarParam.AnimationManager.CheckSetApplauseEmoteLoopCancelRequest();
                DestroyOtherEffect();
            }

            if (EntityType == ENTITY_TYPE.MyPlayerCharacter)
                return;

            AnimationManager animManager = avatarParam?.AnimationManager;
            if (animManager == null)
                return;

            // While a seat is requested, any pending StandChair trigger is cleared so the avatar
            // does not stand up again right away. If it is already in one of the four emote
            // states, isChairEmote remembers that an emote was playing on the chair.
            if (requestOnChair_)
            {
                if (avatarParam.EmoteManager != null)
                    avatarParam.EmoteManager.animationManager.AvatarAnimator.ResetTrigger("StandChair");
                if (animManager.IsCurrentState(AnimationManager.AnimationType.Emote) ||
                    animManager.IsCurrentState(AnimationManager.AnimationType.LoopEmote) ||
                    animManager.IsCurrentState(AnimationManager.AnimationType.VoiceEmote) ||
                    animManager.IsCurrentState(AnimationManager.AnimationType.EmoteWait))
                    isChairEmote = true;
                avatarParam.AnimationManager.CheckSetApplauseEmoteLoopCancelRequest();
            }
            else
            {
                // Runs once on leaving the chair after a chair emote. StandChair is fired while
                // the three emote triggers are cleared, so a queued emote cannot override the
                // stand-up transition, and the flag is then cleared so this runs only once.
                if (isChairEmote)
                {
                    var emoteMgr = avatarParam.EmoteManager;
                    // Returning here leaves isChairEmote set, so the stand-up sequence is tried
                    // again next frame once an emote manager exists.
                    if (emoteMgr == null)
                        return;

                    emoteMgr.particleManager.ResetOtherEffect();
                    emoteMgr.animationManager.AvatarAnimator.SetTrigger("StandChair");
                    emoteMgr.animationManager.AvatarAnimator.ResetTrigger("Emote");
                    emoteMgr.animationManager.AvatarAnimator.ResetTrigger("LoopEmote");
                    emoteMgr.animationManager.AvatarAnimator.ResetTrigger("VoiceEmote");
                    isChairEmote = false;
                }
            }
        }

        /// <summary>
        /// Nothing is refreshed while the UI is hidden. Other players are refreshed only when their
        /// otherPlayer reports isUpdate, and entities of any other type are never refreshed here.
        /// </summary>
        private void UpdateBillboard(Camera cam)
        {
            if (SingletonMonoBehaviour<Delta.Ui.GameMenu.UIViewAndHideManager>.Instance.IsHide == false)
            {
                if (EntityType == ENTITY_TYPE.MyPlayerCharacter)
                {
                    UpdateBillboard();
                    SetScalingOfBillboard();
                }
                else if (EntityType == ENTITY_TYPE.OtherPlayerCharacter && otherPlayer != null)
                {
                    if (otherPlayer.isUpdate)
                    {
                        UpdateBillboard();
                        SetScalingOfBillboard();
                    }
                }
            }
        }

        /// <summary>
        /// Sets the name plate's visibility and position from avatar state, seating and the device
        /// type. For the own character it also rescales the plate.
        /// </summary>
        public void UpdateBillboard()
        {
            if (EntityType == ENTITY_TYPE.MyPlayerCharacter)
            {
                // Toggling only when the active state equals InvisibleAvatar keeps the plate
                // active exactly when the avatar is visible, and avoids calling SetActive every
                // frame.
                if (SingletonMonoBehaviour<Delta.Avatar.UserInfoManager>.Instance.UserInfo.InvisibleAvatar == billboard.gameObject.activeSelf)
                    billboard.gameObject.SetActive(!billboard.gameObject.activeSelf);
            }
            else if (EntityType == ENTITY_TYPE.OtherPlayerCharacter)
            {
                // Without a loaded avatar object the name plate is switched off. Otherwise the
                // plate is hidden for the one fixed avatar code checked here and shown for every
                // other code.
                if (avatarObj == null)
                {
                    SetNamePlateActive(false, true);
                }
                else if ((avatarCode == "avt_99999999-9999-9999-9999-999999999999" && billboard.gameObject.activeSelf)
                        || (avatarCode != "avt_99999999-9999-9999-9999-999999999999" && !billboard.gameObject.activeSelf))
                    billboard.gameObject.SetActive(!billboard.gameObject.activeSelf);
            }

            if (EntityType == ENTITY_TYPE.OtherPlayerCharacter)
            {
                if (textChatText && textChatText.showFlag)
                {
                    // Text chat bubbles that are flagged to show are displayed only while an
                    // avatar object exists, and the display is changed only when it differs.
                    if (textChatText.GetDisplay() != (avatarObj != null))
                        textChatText.SetDisplay(avatarObj != null);
                }
            }

            // Both references are fetched lazily and only once for other players in this project.
            // chairMgr must be set before the seated branch below can place an other player's
            // plate.
            if (AppConfig.projectId == AppConfig.ProjectId.Delta)//国内版
            {
                //キャラクター変更を従来通りIW_AvatarCustomで行うため取得
                if (!avatarCustom && avatarObj && EntityType == ENTITY_TYPE.OtherPlayerCharacter)
                    avatarCustom = avatarObj.GetComponent<IwSdk.Component.Gimmick.Avatar.IW_AvatarCustom>();
                if (!chairMgr && avatarObj && EntityType == ENTITY_TYPE.OtherPlayerCharacter)
                    chairMgr = SingletonMonoBehaviour<LocalChairManager>.Instance;
            }

            // The base plate height is the entity's root y plus NamePlatePos. The seated branches
            // below replace it or do not use it.
            float height = transform.position.y + NamePlatePos;
            if (isOnChair)
            {
                if (EntityType == ENTITY_TYPE.MyPlayerCharacter)
                {
                    // Seated, the own plate is placed halfway between the base height and the head
                    // object. For example, a base of 1.8 and a head at 1.2 give 1.8 + (1.2 − 1.8)
                    // / 2 = 1.5.
                    float height_temp = height + (SingletonMonoBehaviour<MoveManager>.Instance.HeadObj.transform.position.y - height) / 2;
                    if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device == DeviceTypeManager.Device.Oculus)
                    {
                        // Rotating Vector3.up by 180 degrees about y leaves it unchanged, so this
                        // is the camera's up vector at half length. Its horizontal part is zero
                        // for a level camera and grows toward 0.5 as the headset tilts, which
                        // shifts the plate opposite to the tilt.
                        Vector3 cameraForward = SingletonMonoBehaviour<DeviceTypeManager>.Instance.TargetCamera.transform.rotation * Quaternion.Euler(0, 180, 0) * Vector3.up * 0.5f;
                        billboard.transform.position = new Vector3(SingletonMonoBehaviour<MoveManager>.Instance.MovePos.transform.position.x - cameraForward.x, height_temp, SingletonMonoBehaviour<MoveManager>.Instance.MovePos.transform.position.z - cameraForward.z);
                    }
                    else
                    {
                        billboard.transform.position = new Vector3(SingletonMonoBehaviour<MoveManager>.Instance.MovePos.transform.position.x, height_temp, SingletonMonoBehaviour<MoveManager>.Instance.MovePos.transform.position.z - 0);
                    }
                }
                else
                {
                    // An other player's plate is moved only when chairMgr exists and a nearby
                    // chair was found. Otherwise it keeps its last position while seated.
                    if (chairMgr)
                    {
                        // The nearby-chair lookup is done only when requested, not every frame,
                        // and the request flag is cleared first so the lookup is not repeated.
                        if (requestUpdateNearbyChair)
                        {
                            requestUpdateNearbyChair = false;
                            nearbyChair = chairMgr?.GetNearbyChair(this);
                        }

                        if (nearbyChair != null)
                        {
                            float billboard_pos_z = 0.25f;
                            // The plate sits 0.25 units behind the avatar root along its facing
                            // direction at the root's own height, and the base height is not used
                            // for it.
                            billboard.transform.position = transform.position - billboard_pos_z * transform.forward;
                        }
                    }
                }
            }
            else
            {
                // Standing plates use the entity's own x and z with the same headset tilt offset
                // as the seated own-player case.
                if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device == DeviceTypeManager.Device.Oculus)
                {
                    Vector3 cameraForward = SingletonMonoBehaviour<DeviceTypeManager>.Instance.TargetCamera.transform.rotation * Quaternion.Euler(0, 180, 0) * Vector3.up * 0.5f;
                    billboard.transform.position = new Vector3(transform.position.x - cameraForward.x, height, transform.position.z - cameraForward.z);
                }
                else
                {
                    billboard.transform.position = new Vector3(transform.position.x, height, transform.position.z - 0);
                }
            }

            // For the own character this scaling runs a second time when reached through
            // UpdateBillboard(Camera), which also calls it.
            if (EntityType == ENTITY_TYPE.MyPlayerCharacter) //ネームプレートの大きさを変えます
            {
                SetScalingOfBillboard();
            }
        }

        /// <summary>
        /// Builds the clickable profile box for another player once per loaded avatar and turns it
        /// every frame to match this object.
        /// </summary>
        private void UpdateOtherSmallProfile()
        {
            if (EntityType != ENTITY_TYPE.OtherPlayerCharacter) //自分には作らない
                return;

            // The profile is parented under the avatar, so destroying the avatar makes
            // TargetOtherSmallProfile compare equal to null. Clearing the flag here lets the box
            // be rebuilt for the next avatar.
            if (avatarObj == null)
                isColliderSet = false;

            if (TargetOtherSmallProfile == null)
            {
                if (isColliderSet)
                    return;

                if (!avatarObj)
                    return;

                Animator animator = avatarObj.GetComponent<Animator>();

                if (!animator)
                    return;
                // The instance's local scale is set to the inverse of the parent's lossy scale so
                // it keeps roughly unit world scale. A parent at lossy scale 2 gives a local scale
                // of 0.5, and a zero scale axis falls back to 1 to avoid dividing by zero.
                Vector3 parent_scale = Vector3.one;
                Transform t = animator.GetBoneTransform(HumanBodyBones.Spine);

                if (t)
                {
                    // The box is attached to the Spine bone when the rig has one, so it follows
                    // the body, and to the avatar root otherwise.
                    TargetOtherSmallProfile = Instantiate(OtherSmallProfile, t.transform);
                    parent_scale.x = (t.transform.lossyScale.x != 0f ? 1f / t.transform.lossyScale.x : 1f);
                    parent_scale.y = (t.transform.lossyScale.y != 0f ? 1f / t.transform.lossyScale.y : 1f);
                    parent_scale.z = (t.transform.lossyScale.z != 0f ? 1f / t.transform.lossyScale.z : 1f);
                }
                else
                {
                    TargetOtherSmallProfile = Instantiate(OtherSmallProfile, avatarObj.transform);
                    parent_scale.x = (avatarObj.transform.lossyScale.x != 0f ? 1f / avatarObj.transform.lossyScale.x : 1f);
                    parent_scale.y = (avatarObj.transform.lossyScale.y != 0f ? 1f / avatarObj.transform.lossyScale.y : 1f);
                    parent_scale.z = (avatarObj.transform.lossyScale.z != 0f ? 1f / avatarObj.transform.lossyScale.z : 1f);
                }
                TargetOtherSmallProfile.transform.localScale = parent_scale;
                TargetOtherSmallProfile.SetActive(true);

                boxcollider = TargetOtherSmallProfile.GetComponent<BoxCollider>();
                // Without a BoxCollider the box is left unsized and isColliderSet stays false. The
                // instance now exists, though, so this block is not entered again for this avatar.
                if (boxcollider == null)
                    return;

                boundbox = MoveManager.Instance.LocalObjBounds(avatarObj);

                float bounds_max = 0f;
                if (boundbox.size.y < boundbox.size.x)
                {
                    bounds_max = boundbox.size.x;
                }
                if (boundbox.size.y < boundbox.size.z)
                {
                    bounds_max = boundbox.size.z;
                }
                else
                {
                    bounds_max = boundbox.size.y;
                }
                // The collider's height is 90% of bounds_max, while its x and z sizes come from
                // the two ProfileCollider fields.
                boxcollider.size = new Vector3(ProfileColliderXsize, bounds_max * 0.9f, ProfileColliderZsize);
                if (t)
                {
                    float height_distance = Vector3.Distance(t.position, avatarObj.transform.position);
                    // Under the spine, the center is moved down by the spine's distance from the
                    // root less half of bounds_max. For example, a distance of 1.0 and a
                    // bounds_max of 1.6 give a center y of −0.2.
                    boxcollider.center = new Vector3(0, -(height_distance - bounds_max / 2), 0);
                }
                else
                {
                    // Under the root, the center is raised by half of bounds_max so the box rests
                    // on the avatar's origin.
                    boxcollider.center = new Vector3(0, bounds_max / 2, 0);
                }
                isColliderSet = true;
            }
            // This runs every frame once the instance exists, so the box always takes this
            // object's rotation rather than the bone's.
            TargetOtherSmallProfile.transform.rotation = this.transform.rotation;
        }

        public void UpdateFootPos()
        {
            var ik = avatarParam?.IKController;
            if (ik != null)
            {
                // This only raises a flag on the IK controller, so the foot positions are
                // refreshed during the controller's own update.
                ik.updateFootPos = true;
            }
        }

        public void SetOtherPlayerPos(Vector3 pos)
        {
            // SetOtherPlayer runs first so otherPlayer can be resolved before the position is
            // assigned.
            SetOtherPlayer();

            if (otherPlayer)
                otherPlayer.Position = pos;
        }

        public void ResetSyncObject()
        {
            // Clearing avatarParam makes UpdateEmote return early and makes the chair IK paths do
            // nothing until SetAvatarParam supplies a new one.
            avatarParam = null;
        }

        public void RpcSend_ObjectVelocitySync(ulong syncEntityId, Vector3 moveValue, bool enable, Transform cameraTrans, Transform leftHand, Transform rightHand, Transform leftFoot, Transform rightFoot, bool ikSync)
        {
            // The layout is three floats for movement at offsets 0, 4 and 8, the entity id as u64
            // at 12, and the enable flag at 20. RpcRecv_ObjectVelocitySync reads the same offsets.
            byte[] bytes = new byte[VELOCITY_LEN];
            MrsGen.set_f32(bytes, 0, moveValue.x);
            MrsGen.set_f32(bytes, 4, moveValue.y);
            MrsGen.set_f32(bytes, 8, moveValue.z);
            MrsGen.set_u64(bytes, 12, syncEntityId);
            MrsGen.set_bool(bytes, 20, enable);
            EntityNearcast(NearcastType.VELOCITY_INFO, bytes, 0f);
        }

        public void RpcRecv_ObjectVelocitySync(byte[] data)
        {
            Vector3 dir = new Vector3(MrsGen.get_f32(data, 0), MrsGen.get_f32(data, 4), MrsGen.get_f32(data, 8));
            syncObjectEntityId = MrsGen.get_u64(data, 12);
            isMoveObjectOn = MrsGen.get_bool(data, 20);
            // When the enable flag is false, both the direction and the entity id are cleared, so
            // a stale target is not kept after leaving an object.
            if (isMoveObjectOn == true)
            {
                syncObjectDir = dir;
            }
            else
            {
                syncObjectDir = Vector3.zero;
                syncObjectEntityId = 0;
            }
        }

        /// <summary>
        /// Sends this entity's move relative to a parent object. An enabled attachment maps to the
        /// Local run or walk types, and otherwise to the Global ones. Priority is raised for an
        /// immediate send when the move type's locality changes or the direction turns sharply.
        /// </summary>
        public void RpcSend_ParentInfoSync(ulong syncEntityId, Vector3 moveValue, Quaternion rotValue, bool isRun, bool enable, bool broadcast)
        {
            // sendInfo
            int move_type;
            if (enable == true)
                move_type = (isRun == true) ? (int)IWPriorityFactor.MoveType.LocalRun : (int)IWPriorityFactor.MoveType.LocalWalk;
            else
                move_type = (isRun == true) ? (int)IWPriorityFactor.MoveType.GlobalRun : (int)IWPriorityFactor.MoveType.GlobalWalk;
            Vector3 pos = moveValue;
            Vector3 rot = rotValue.eulerAngles;

            // Local and Global positions are in different frames, so a position difference is
            // taken only when both the stored and the new type have the same locality. Otherwise
            // route_dir is zero.
            bool is_mType_notchange = IWPriorityFactor.IsLocal((IWPriorityFactor.MoveType)move_type) == IWPriorityFactor.IsLocal((IWPriorityFactor.MoveType)parentFactor.moveType);
            Vector3 route_dir = is_mType_notchange ? pos - parentFactor.Pos : Vector3.zero;

            // parentFactor is overwritten before the comparisons below, so every send carries the
            // new pose while the direction check still uses the route_dir computed from the old
            // one.
            parentFactor.Pos = pos;
            parentFactor.Rot = rot;
            parentFactor.SyncObjId = syncEntityId;
            parentFactor.isAttach = enable;

            bool send_once = false;
            if (broadcast == false)
            {
                float destx2 = 12f;
                // 移動タイプ比較
                if (is_mType_notchange == false)
                {
                    parentFactor.moveType = move_type;
                    priorityFactor.UpdateValue(PFType.PARENT_INFO, parentFactor);
                    priorityFactor.AddValueFactor(PFType.PARENT_INFO, destx2);
                    EntityNearcastwithPF(NearcastType.PARENT_INFO, true);
                    send_once = true;
                }
                else if (route_dir.sqrMagnitude > 0)
                {
                    // 移動ベクトル比較
                    // 角度の差分が一定以上だったらPRa2送る
                    if (Mathf.Abs(Vector3.SignedAngle(parentInfoSyncVector_, route_dir, Vector3.up)) > 40)
                    {
                        priorityFactor.UpdateValue(PFType.PARENT_INFO, parentFactor);
                        priorityFactor.AddValueFactor(PFType.PARENT_INFO, destx2);
                        EntityNearcastwithPF(NearcastType.PARENT_INFO, true);
                        send_once = true;
                    }
                    // 前回vectorと方向が一緒のとき、移動タイプ比較
                    else if (move_type != parentFactor.moveType)
                    {
                        priorityFactor.UpdateValue(PFType.PARENT_INFO, parentFactor);
                        priorityFactor.AddValueFactor(PFType.PARENT_INFO, destx2);
                        EntityNearcastwithPF(NearcastType.PARENT_INFO, true);
                        send_once = true;
                    }

                    // The heading and the 2-second top-up timer are refreshed on every frame with
                    // movement, so the timer only counts down once the object stops.
                    parentInfoSyncVector_ = route_dir;
                    parentInfoSyncAddValueTimer_ = 2f;
                }

                // IW-3843 💣
                // 停止した時に嵩増しします、第二送信と組み合わせて確実に発動するより大きい値を投げます
                // 嵩増しタイマーが回ってる間は移動値差分０を継続送信させます
                if (parentInfoSyncAddValueTimer_ > 0 && route_dir.sqrMagnitude == 0)
                {
                    // This adds 6 per second of stop time. At 60 fps that is about 0.1 per frame,
                    // or about 12 over the full 2-second window.
                    priorityFactor.AddValueFactor(PFType.PARENT_INFO, destx2 / 2 * Time.deltaTime);
                    parentInfoSyncAddValueTimer_ -= Time.deltaTime;
                }
            }

            if (send_once == false)
            {
                priorityFactor.UpdateValue(PFType.PARENT_INFO, parentFactor);
                // 第二送信で必ず拾われないよう嵩増しします
                if (broadcast == false)
                {
                    // Without an immediate send, the nearcast happens only when the accumulated
                    // priority value is positive.
                    if (priorityFactor.GetValueFactor(PFType.PARENT_INFO) > 0)
                        EntityNearcastwithPF(NearcastType.PARENT_INFO, false);
                }
                else //for broascast
                {
                    // The 37-byte broadcast layout is position floats at 0 to 11, euler angle
                    // floats at 12 to 23, the move type as i32 at 24, the parent entity id as u64
                    // at 28 and the attach flag at 36.
                    byte[] byte_datas = new byte[12 + 12 + 4 + 8 + 1];
                    MrsGen.set_f32(byte_datas, 0, pos.x);
                    MrsGen.set_f32(byte_datas, 4, pos.y);
                    MrsGen.set_f32(byte_datas, 8, pos.z);
                    MrsGen.set_f32(byte_datas, 12, rot.x);
                    MrsGen.set_f32(byte_datas, 16, rot.y);
                    MrsGen.set_f32(byte_datas, 20, rot.z);
                    MrsGen.set_i32(byte_datas, 24, move_type);
                    MrsGen.set_u64(byte_datas, 28, syncEntityId);
                    MrsGen.set_bool(byte_datas, 36, enable);
                    EntityBroadcast(NearcastType.PARENT_INFO, byte_datas, 0.0f);
                }
            }

            // The stored move type changes only when locality flips or the entity moved, so a walk
            // or run change while standing still is not recorded.
            if (is_mType_notchange == false || route_dir.sqrMagnitude > 0)
                parentFactor.moveType = move_type;
        }

        /// <summary>
        /// Applies a received parent-object move. It is ignored for the local player's own entity
        /// and when no parent id is given.
        /// </summary>
        public void RpcRecv_ParentInfoSync(byte[] data)
        {
            IWPriorityFactor.Unpack(ref parentFactor, data);
            Vector3 pos = parentFactor.Pos;
            Vector3 rot = parentFactor.Rot;
            int move_type = parentFactor.moveType;
            syncObjectEntityId = parentFactor.SyncObjId;
            bool enable = parentFactor.isAttach;

            if (EntityID != IWClient.Instance.PlayerEntityID && syncObjectEntityId != 0)
            {
                if (enable)
                {
                    // In the enabled branch, syncObjectDir receives the unpacked position rather
                    // than a direction.
                    syncObjectDir = pos;
                    // ChangeMoveObjectOn is called only on the transition into or out of an
                    // attachment, not on every packet.
                    if (isAttachedObject == false)
                        ChangeMoveObjectOn(true, (uint)syncObjectEntityId);
                    // The received local position is raised by the avatar height, skin width and
                    // object offset, the same vertical lift RpcRecv_TransformSync applies to world
                    // positions.
                    recvAvatarLocalPos = pos + new Vector3(0, avatarHeight + avatarSkinWidth + avatarObjHeightOffset.y, 0);
                    recvAvatarLocalRot = Quaternion.Euler(rot);
                    avatarNavigator_.AddRouteData(recvAvatarLocalPos, recvAvatarLocalRot, (IWPriorityFactor.MoveType)move_type);
                }
                else
                {
                    if (isAttachedObject == true)
                        ChangeMoveObjectOn(false, (uint)syncObjectEntityId);
                    syncObjectDir = Vector3.zero;
                    syncObjectEntityId = 0;
                }
                isAttachedObject = enable;

                if (avatarParam?.AnimationManager != null)
                {
                    // While attached, the animator updates with physics so the avatar moves in
                    // step with the physics-driven object. It returns to Normal on detach.
                    var updatemode = isAttachedObject ?
                        AnimatorUpdateMode.AnimatePhysics :
                        AnimatorUpdateMode.Normal;
                    avatarParam.AnimationManager.SetAnimatorUpdateMode(updatemode, true);
                }
            }
        }

        /// <summary>
        /// Sends the avatar transform with the same priority scheme as RpcSend_ParentInfoSync. It
        /// also scores rotation change, sends the height only when it changes, and handles teleport
        /// move types.
        /// </summary>
        public void RpcSend_TransformSync(Transform t, float height, MoveType mt, bool isRideOn = false, bool broadcast = false)
        {
            // sendInfo
            int move_type;
            if (mt == MoveType.Teleport)
            {
                if (isRideOn == true)
                    move_type = (int)IWPriorityFactor.MoveType.LocalTeleport;
                else
                    move_type = (int)IWPriorityFactor.MoveType.GlobalTeleport;
            }
            else
            {
                if (isRideOn == true)
                    move_type = (mt == MoveType.Run) ? (int)IWPriorityFactor.MoveType.LocalRun : (int)IWPriorityFactor.MoveType.LocalWalk;
                else
                    move_type = (mt == MoveType.Run) ? (int)IWPriorityFactor.MoveType.GlobalRun : (int)IWPriorityFactor.MoveType.GlobalWalk;
            }

            // The position is passed through AdjustAreaDist with true before use, and
            // RpcRecv_TransformSync calls it with false on the received value.
            Vector3 pos = AdjustAreaDist(t.position, true);
            Vector3 rot = t.eulerAngles;

            bool is_mType_notchange = IWPriorityFactor.IsLocal((IWPriorityFactor.MoveType)move_type) == IWPriorityFactor.IsLocal((IWPriorityFactor.MoveType)avatarT.moveType);
            Vector3 route_dir = is_mType_notchange ? pos - avatarT.Pos : Vector3.zero;
            // Only horizontal movement counts toward the heading check and the top-up timer, so
            // rising or falling in place counts as standing still.
            route_dir.y = 0;
            // Rotation change is a raw difference of euler angles, taken only when locality is
            // unchanged, like the position difference.
            Vector3 rot_dir = is_mType_notchange ? rot - avatarT.Rot : Vector3.zero;

            avatarT.Pos = pos;
            avatarT.Rot = rot;

            bool send_once = false;
            if (broadcast == false)
            {
                float destx2 = 12f;
                // 移動タイプ比較
                if (is_mType_notchange == false)
                {
                    avatarT.moveType = move_type;
                    priorityFactor.UpdateValue(PFType.AVATAR_TRANSFORM, avatarT);
                    priorityFactor.AddValueFactor(PFType.AVATAR_TRANSFORM, destx2);
                    EntityNearcastwithPF(NearcastType.AVATAR_TRANSFORM, true);
                    send_once = true;
                }
                else
                {
                    if (route_dir.sqrMagnitude > 0)
                    {
                        // 移動ベクトル比較
                        // 角度の差分が一定以上だったらPRa2送る
                        if (Mathf.Abs(Vector3.SignedAngle(transformSyncVector_, route_dir, Vector3.up)) > 40)
                        {
                            priorityFactor.UpdateValue(PFType.AVATAR_TRANSFORM, avatarT);
                            priorityFactor.AddValueFactor(PFType.AVATAR_TRANSFORM, destx2);
                            EntityNearcastwithPF(NearcastType.AVATAR_TRANSFORM, true);
                            send_once = true;
                        }
                        // 前回vectorと方向が一緒のとき、移動タイプ比較
                        else if (move_type != avatarT.moveType)
                        {
                            priorityFactor.UpdateValue(PFType.AVATAR_TRANSFORM, avatarT);
                            priorityFactor.AddValueFactor(PFType.AVATAR_TRANSFORM, destx2);
                            EntityNearcastwithPF(NearcastType.AVATAR_TRANSFORM, true);
                            send_once = true;
                        }

                        transformSyncVector_ = route_dir;
                        transformSyncAddValueTimer_ = 2f;
                    }

                    if (rot_dir.sqrMagnitude > 0)
                    {
                        // The squared euler difference is added to the priority value. For
                        // example, a 10-degree turn about y adds 100.
                        priorityFactor.AddValueFactor(PFType.AVATAR_TRANSFORM, rot_dir.sqrMagnitude);
                    }
                }

                // IW-3843 💣
                // 停止した時に嵩増しします、第二送信と組み合わせて確実に発動するより大きい値を投げます
                // 嵩増しタイマーが回ってる間は移動値差分０を継続送信させます
                if (transformSyncAddValueTimer_ > 0 && route_dir.sqrMagnitude == 0)
                {
                    priorityFactor.AddValueFactor(PFType.AVATAR_TRANSFORM, destx2 / 2 * Time.deltaTime);
                    transformSyncAddValueTimer_ -= Time.deltaTime;
                }
            }
            else
            {
                // Broadcast skips all scoring but still stores the new move type before the packet
                // is built, so the broadcast carries it.
                avatarT.moveType = move_type;
            }

            if (send_once == false)
            {
                priorityFactor.UpdateValue(PFType.AVATAR_TRANSFORM, avatarT);
                // 第二送信で必ず拾われないよう嵩増しします
                if (broadcast == false)
                {
                    if (priorityFactor.GetValueFactor(PFType.AVATAR_TRANSFORM) > 0)
                        EntityNearcastwithPF(NearcastType.AVATAR_TRANSFORM, false);
                }
                else //for broascast
                {
                    // The 28-byte broadcast layout is position at 0 to 11, euler angles at 12 to
                    // 23 and the move type as i32 at 24, with no entity id or flag.
                    byte[] byte_datas = new byte[12 + 12 + 4];
                    MrsGen.set_f32(byte_datas, 0, avatarT.Pos.x);
                    MrsGen.set_f32(byte_datas, 4, avatarT.Pos.y);
                    MrsGen.set_f32(byte_datas, 8, avatarT.Pos.z);
                    MrsGen.set_f32(byte_datas, 12, avatarT.Rot.x);
                    MrsGen.set_f32(byte_datas, 16, avatarT.Rot.y);
                    MrsGen.set_f32(byte_datas, 20, avatarT.Rot.z);
                    MrsGen.set_i32(byte_datas, 24, avatarT.moveType);
                    EntityBroadcast(NearcastType.AVATAR_TRANSFORM, byte_datas, 0f);
                }
            }

            // Height goes out as its own 4-byte nearcast only when it differs from the last sent
            // value, which is then stored.
            if (avatarHeight != height)
            {
                byte[] bytes = new byte[4];
                MrsGen.set_f32(bytes, 0, height);
                EntityNearcast(NearcastType.AVATAR_HEIGHT, bytes, 0.0f);
                avatarHeight = height;
            }

            // テレポート後の移動の時は、テレポートの情報を保持します
            if (IWPriorityFactor.IsTeleport((IWPriorityFactor.MoveType)move_type) == false && IWPriorityFactor.IsTeleport((IWPriorityFactor.MoveType)avatarT.moveType) == true)
                avatarT.moveType = move_type;
            else
            {
                if (is_mType_notchange == false || route_dir.sqrMagnitude > 0)
                    avatarT.moveType = move_type;
            }
        }

        /// <summary>
        /// Receives another avatar's world transform. The nearcast-range flag is set before the
        /// zero checks, so even a dropped packet can mark the avatar as in range.
        /// </summary>
        public void RpcRecv_TransformSync(Vector3 pos, Quaternion angle, int moveType, float height)
        {
            pos = AdjustAreaDist(pos, false);
            if (otherPlayer && IWClient.InsideNearcastRange(NetworkPlayerManager.Instance.SelfAvatar.transform.position, pos))
                updateInsideNearcastFlag_ = true;

            Vector3 rec_netpos = pos;
            rec_netpos.y += height + avatarSkinWidth + avatarObjHeightOffset.y;

            // A zero position or a zero height is treated as not yet valid and is dropped without
            // touching the avatar.
            if (pos == Vector3.zero)
                return;

            if (height == 0)
                return;

            // Before initialization the transform and avatar are placed directly with no
            // interpolation. groundHeight is seeded from the received foot height so ground logic
            // has a starting value.
            if (isInitializedAvatar == false)
            {
                transform.position = rec_netpos;
                transform.rotation = angle;

                groundHeight = pos.y;
                if (avatarObj == null)
                    return;

                avatarObj.transform.position = pos + avatarObjHeightOffset;
                avatarObj.transform.rotation = angle;
                return;
            }

            // Local move types are not routed here, because RpcRecv_ParentInfoSync supplies those
            // positions relative to the parent object.
            if (IWPriorityFactor.IsGlobal((IWPriorityFactor.MoveType)moveType)) //移動同期のみアバジャンで補完する
            {
                avatarNavigator_.AddRouteData(rec_netpos, angle, (IWPriorityFactor.MoveType)moveType);
            }
        }

        /// <summary>
        /// All camera, hand and foot values are sent relative to the last sent avatar transform.
        /// Positions subtract avatarT.Pos and rotations subtract avatarT.Rot, so
        /// RpcSend_TransformSync should run first in a frame.
        /// </summary>
        public void RpcSend_IKSync(Transform cameraTrans, Transform leftHand, Transform rightHand, Transform leftFoot, Transform rightFoot, bool ikSync = false, bool forceSendCamera = false)
        {
            if (cameraTrans == null)
                return;

            if (sendCameraPosEnabled_)
            {
                Vector3 cameraVec = (cameraTrans.position - avatarT.Pos);
                priorityFactor.UpdateValue(PFType.CAMERA_POS, cameraVec);
                // The camera is nearcast only when its priority value is positive, or when
                // forceSendCamera is set, which also passes true as the send flag.
                if ((priorityFactor.GetValueFactor(PFType.CAMERA_POS) > 0) || forceSendCamera)
                    EntityNearcastwithPF(NearcastType.CAMERA_POS, forceSendCamera);
            }

            if (sendCameraRotEnabled_)
            {
                Vector3 cameraVec = (cameraTrans.eulerAngles - avatarT.Rot);
                priorityFactor.UpdateValue(PFType.CAMERA_ROT, cameraVec);
                if ((priorityFactor.GetValueFactor(PFType.CAMERA_ROT) > 0) || forceSendCamera)
                    EntityNearcastwithPF(NearcastType.CAMERA_ROT, forceSendCamera);
            }

            // Each tracked limb that is present is nearcast every call with the send flag false,
            // so its priority entry decides whether data goes out.
            if (leftHand)
            {
                priorityFactor.UpdateValue(PFType.LEFT_HAND_POS, (leftHand.position - avatarT.Pos));
                EntityNearcastwithPF(NearcastType.LEFT_HAND_POS, false);
                priorityFactor.UpdateValue(PFType.LEFT_HAND_ROT, (leftHand.eulerAngles - avatarT.Rot));
                EntityNearcastwithPF(NearcastType.LEFT_HAND_ROT, false);
            }
            if (rightHand)
            {
                priorityFactor.UpdateValue(PFType.RIGHT_HAND_POS, (rightHand.position - avatarT.Pos));
                EntityNearcastwithPF(NearcastType.RIGHT_HAND_POS, false);
                priorityFactor.UpdateValue(PFType.RIGHT_HAND_ROT, (rightHand.eulerAngles - avatarT.Rot));
                EntityNearcastwithPF(NearcastType.RIGHT_HAND_ROT, false);
            }
            if (leftFoot)
            {
                priorityFactor.UpdateValue(PFType.LEFT_FOOT_POS, leftFoot.position - avatarT.Pos);
                EntityNearcastwithPF(NearcastType.LEFT_FOOT_POS, false);
                priorityFactor.UpdateValue(PFType.LEFT_FOOT_ROT, (leftFoot.eulerAngles - avatarT.Rot));
                EntityNearcastwithPF(NearcastType.LEFT_FOOT_ROT, false);
            }
            if (rightFoot)
            {
                priorityFactor.UpdateValue(PFType.RIGHT_FOOT_POS, (rightFoot.position - avatarT.Pos));
                EntityNearcastwithPF(NearcastType.RIGHT_FOOT_POS, false);
                priorityFactor.UpdateValue(PFType.RIGHT_FOOT_ROT, (rightFoot.eulerAngles - avatarT.Rot));
                EntityNearcastwithPF(NearcastType.RIGHT_FOOT_ROT, false);
            }

            // The IK-enabled flag is a 1-byte nearcast sent only when it changes from the last
            // sent value.
            if (ikSync != last_ik_sync)
            {
                byte[] bytes = new byte[1];
                MrsGen.set_bool(bytes, 0, ikSync);
                EntityNearcast(NearcastType.IK_SYNC, bytes, 0.0f);
                last_ik_sync = ikSync;
            }
        }

        public void RpcRecv_CameraSync(GameObject gObj, Vector3 pos, Quaternion angle)
        {
            SetAvatarParam(gObj);
            // Camera sync is ignored while the avatar rides a moving object or is attached, so
            // attachment movement is not overridden.
            if (avatarParam && avatarParam.CameraTransform && !isMoveObjectOn && !isAttachedObject)
            {
                // This adds back the avatarT.Pos offset that the sender subtracted in
                // RpcSend_IKSync.
                avatarParam.CameraTransform.position = pos + avatarT.Pos;

                // After initialization the rotation is stored for the navigator to interpolate,
                // and before it the rotation is applied directly.
                if (isInitializedAvatar)
                {
                    avatarNavigator_.isCameraRotInterpolating = true;
                    recvCameraRot = angle;
                }
                else
                {
                    avatarParam.CameraTransform.rotation = angle;
                }
            }
        }

    }
}
