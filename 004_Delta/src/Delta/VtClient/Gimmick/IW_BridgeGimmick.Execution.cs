/*
 * Picks the gimmick each hand's ray is pointing at, outlines it, and runs its interact trigger
 * when asked. It also holds the permission and platform checks and the dispatch from action types
 * to their handlers. UpdateGimmickSelect stores each hand's pick in currentSelect_, and a later
 * UpdateGimmickExecute for the same hand fires the INTERACT trigger on that object and on its
 * children. Every ExecuteTrigger overload first passes CheckEnableExecuteGimmick, then hands off
 * to ExecuteTriggerInside. That method sends the actions either to CheckHolder (in a room, when an
 * action needs a holder) or straight to ExecuteActions. Select and Unselect add and remove the
 * Outline and IW_OutlineSuppression components, so every Select should later be paired with an
 * Unselect.
 */
using Delta.Avatar;
using Delta.Core.Utility;
using Delta.Device;
using Delta.VtClient;
using Delta.VtClient.Gimmick.Cast;
using Delta.VtClient.Gimmick.Chair;
using Delta.VtClient.VoidCommon;
using System;
using System.Collections.Generic;
using UnityEngine;
using IwSdk.Common.Constant;
using IwSdk.Component.Area;
using IwSdk.Component.Example.IwSdk;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Component.Gimmick.Gadget;
using IwSdk.Component.Utility;
using IwSdk.Constant;
using System.Linq;
using UnityEngine.AI;
using Delta.yPortal.Api;
using IwSdk.Component.Gimmick.Data;
using Delta.VtClient.Tools;
using UnityEngine.EventSystems;
using Delta.VtClient.Portal;

namespace Delta.VtClient.Gimmick
{
    public partial class IW_BridgeGimmick : MonoBehaviour
    {
        public bool UpdateGimmickSelect(Ray ray, bool isHitUI, out Vector3 hitPos, HandControllerBase.HandType handType, float rayLength, bool useParam, Vector3 mousePos, bool isDownMoment)
        {
            // hitPos must be assigned on every path because it is an out parameter; it stays zero
            // unless a gimmick is actually picked.
            hitPos = Vector3.zero;

            if (handType == HandControllerBase.HandType.None)
            {
                Debug.LogError("UpdateGimmickSelect : unknown device " + handType);
                return false;
            }

            // Once EnableInteractGimmick(true) has set this flag, selection returns at once,
            // without clearing currentSelect_ or removing an outline shown earlier.
            if (enableInteract_)
            {
                return false;
            }

            if (!MoveManager.HasInstance || MoveManager.Instance.AvatarPosTransform == null)
            {
                return false;
            }
            var avatarPos = MoveManager.Instance.AvatarPosTransform.position;

            // While any UI element holds EventSystem focus, no gimmick is picked, and the previous
            // selection is left untouched.
            if(EventSystem.current.currentSelectedGameObject!= null)
            {
                return false;
            }

            // Any hand other than L uses the R slot of the per-hand arrays. None was already
            // rejected above.
            int index = (handType == HandControllerBase.HandType.L) ? (int)HandControllerBase.HandType.L : (int)HandControllerBase.HandType.R;

            IW_GimmickBase select = null;
            GameObject selectObj = null;
            hitObj_ = null;

            // When the ray is over UI, or this hand's pushFocusOut_ is set, no raycast is done, so
            // select stays null and the code below clears any previous selection.
            if (!isHitUI && pushFocusOut_[index] == false)
            {
                int mask = ~LayerMask.GetMask("Ignore Raycast", "Player");

                // RaycastAll does not return hits in a guaranteed order, so they are sorted
                // nearest first; the loop relies on that to test only the closest solid hit.
                var raycastHitList = Physics.RaycastAll(ray, Mathf.Infinity, mask).OrderBy(rayhit => rayhit.distance);

                foreach (var hit in raycastHitList)
                {
                    // Area volumes are see-through for picking: the loop moves on to the next
                    // farther hit instead of stopping here.
                    if (hit.collider.gameObject.GetComponent<IW_AreaBase>())
                    {
                        continue;
                    }

                    IW_GimmickBase[] _gimmicks = hit.collider.gameObject.GetComponents<IW_GimmickBase>();
                    if (_gimmicks.Length == 0)
                    {
                        // When the collider's own object carries no gimmick, the result of
                        // FindParentGimmick is placed in the emptied one-slot array, so the check
                        // below runs on it the same way.
                        IW_GimmickBase parentGimmick = FindParentGimmick(hit.collider.gameObject, hit.collider);
                        if (parentGimmick != null)
                        {
                            Array.Resize(ref _gimmicks, _gimmicks.Length + 1);
                            _gimmicks[0] = parentGimmick;
                        }
                    }

                    // The range test uses the horizontal distance from the avatar to the hit
                    // object's pivot, not to the hit point. For example, an object at (3, 7, 4)
                    // with the avatar at the origin gives mag 5.
                    var dir = hit.collider.gameObject.transform.position - avatarPos;
                    dir.y = 0;
                    float mag = dir.magnitude;

                    foreach (var _g in _gimmicks)
                    {
                        if (_g == null || _g.IsOnInteractGimmick() == false)
                        {
                            continue;
                        }

                        // Distance below zero means no range limit. Zero falls back to
                        // DISTANCE_CLICK, and a positive value is its own limit. For example,
                        // Distance 3 with mag 5 skips the gimmick, while Distance -1 with mag 5
                        // keeps it.
                        if (!(_g.Distance < 0f) &&
                            ((_g.Distance == 0f && DISTANCE_CLICK < mag) || (_g.Distance > 0f && _g.Distance < mag)))
                        {
                            continue;
                        }

                        // The first gimmick on the object that passes the permission checks and
                        // the selectable-area test wins; the other gimmicks on the same object are
                        // not considered.
                        if (CheckEnableExecuteGimmick(_g) && _g.IsEnableSelectableArea())
                        {
                            select = _g;
                            selectObj = _g.gameObject;
                            hitPos = hit.point;
                            hitObj_ = _g.gameObject;
                            break;
                        }
                    }

                    // Only the nearest non-area hit is tested. If it offers no usable gimmick,
                    // nothing behind it can be picked.
                    break;
                }
            }

            // The old object loses its outline only when it differs from the new pick and is still
            // active; keeping the same object just calls Select again, which adds no second
            // Outline.
            if (selectObj != currentSelect_[index] && currentSelect_[index] != null && currentSelect_[index].activeSelf) { Unselect(currentSelect_[index]); }
            currentSelect_[index] = null;
            if (selectObj != null && select != null) { currentSelect_[index] = selectObj; Select(currentSelect_[index]); }
            checkSelect_[index] = true;
            // Whether this hand now has a pick is the result; IsHittingGimmick and
            // UpdateGimmickExecute read the same slot later.
            return currentSelect_[index] != null;
        }

        /// <summary>
        /// Reports the pick stored by the last UpdateGimmickSelect for this hand without raycasting
        /// again.
        /// </summary>
        public bool IsHittingGimmick(HandControllerBase.HandType handType)
        {
            if (handType == HandControllerBase.HandType.None)
            {
                return false;
            }

            int index = (handType == HandControllerBase.HandType.L) ? (int)HandControllerBase.HandType.L : (int)HandControllerBase.HandType.R;
            return currentSelect_[index] != null;
        }

        public bool UpdateGimmickExecute(HandControllerBase.HandType handType)
        {
            bool isexec = false;

            if (handType == HandControllerBase.HandType.None)
            {
                return isexec;
            }

            // HandType is set before the trigger runs, so any code reading it during execution
            // sees the hand that triggered it.
            HandType = handType;

            int index = (handType == HandControllerBase.HandType.L) ? (int)HandControllerBase.HandType.L : (int)HandControllerBase.HandType.R;
            if (currentSelect_[index] != null)
            {
                // Execution starts from the selected object, not from hitObj_, and goes down
                // through its children as InteractGimmickExecRecursive allows.
                InteractGimmickExecRecursive(currentSelect_[index], ref isexec);
            }

            return isexec;

        }

        // 子階層も実行する
        // 親実行時に子が実行するギミック持ちで何も実行しない場合 → 見えてないだけのはずなの子にも実行する
        // 親実行時に子が実行しないギミック持ち → 割り込まれてるはずなので子に実行しない
        private void InteractGimmickExecRecursive(GameObject execTarget, ref bool isexec)
        {
            // isexec turns true whenever any gimmick here passes CheckEnableExecuteGimmick, even
            // if it has no actions under INTERACT_TRG, because ExecuteTrigger returns true in that
            // case too.
            bool isInteractable = true;
            var gimmicks = execTarget.GetComponents<IW_GimmickBase>();
            foreach (var g in gimmicks)
            {
                if (g != null)
                {
                    // トリガー
                    if (ExecuteTrigger(g, IW_GimmickTriggerType.INTERACT_TRG))
                        isexec = true;       // ギミックの実行が一度でもあったらtrue
                    if (g.InteractChild == false)
                        isInteractable = false;
                }
            }
            // Children are visited depth first, in child index order. An object with no gimmicks
            // always passes execution through to its children.
            if (isInteractable || gimmicks.Length == 0)
            {
                for (int child = 0; child < execTarget.transform.childCount; child++)
                {
                    InteractGimmickExecRecursive(execTarget.transform.GetChild(child).gameObject, ref isexec);
                }
            }
        }

        /// <summary>
        /// Returns the depth of the shallowest object in this subtree, counting from now, that
        /// carries a gimmick, or int.MaxValue if none does. For example, if the root has none and a
        /// grandchild has one, the result is now + 2. A childless object without gimmicks yields
        /// int.MaxValue.
        /// </summary>
        private int ChildShallowGimmickRecursive(int now, Transform parent)
        {
            if (parent.gameObject.GetComponents<IW_GimmickBase>().Length > 0)
            {
                return now;
            }

            int min = int.MaxValue;
            for (int p = 0; p < parent.childCount; p++)
            {
                int result = ChildShallowGimmickRecursive(now + 1, parent.transform.GetChild(p));
                if (result < min)
                {
                    min = result;
                }
            }
            return min;
        }

        /// <summary>
        /// Collects into collection the gimmicks found exactly count levels below parent, such as
        /// the depth ChildShallowGimmickRecursive returns. Once an object at that depth has
        /// gimmicks, its subtree is not searched further.
        /// </summary>
        private void ExecShallowGimmick(int count, Transform parent, ref List<IW_GimmickBase> collection)
        {
            if (count == 0)
            {
                var gimmicks = parent.gameObject.GetComponents<IW_GimmickBase>();
                if (gimmicks.Length > 0)
                {
                    collection.AddRange(gimmicks);
                    return;
                }
            }

            // An object reached at count 0 with no gimmicks still recurses with negative counts;
            // these never reach 0 again, so that subtree is walked but adds nothing.
            for (int p = 0; p < parent.childCount; p++)
            {
                ExecShallowGimmick(count - 1, parent.transform.GetChild(p), ref collection);
            }
        }

        // IW_GimmickTriggerClusterからトリガーごと実行できるように
        public bool ExecuteTriggerEntry(IW_GimmickBase gimmick, IW_GimmickTriggerType type)
        {
            return ExecuteTrigger(gimmick, type);
        }

        // IW_GimmickActionClusterから任意のアクションを実行できるように
        public bool ExecuteTriggerEntry(IW_GimmickBase gimmick, IW_GimmickActionCluster[] clusters)
        {
            // The array argument binds to the array overload of ExecuteTrigger, which refuses a
            // null or empty array before any check.
            return ExecuteTrigger(gimmick, clusters);
        }

        private bool CheckRoomInfo(IW_AuthorityType authType)
        {
            // NONE means there is no authority restriction, so the room data below is not read at
            // all.
            if (authType == IW_AuthorityType.NONE)
            {
                return true;
            }

            var characterId = Delta.Avatar.UserInfoManager.Instance.UserInfo.JoinRoomInfo.characterId;
            var auth = UserInfoManager.getInstance.userRoomAuthority;

            // authType is a bit set, and the first flag matching the user's authority grants
            // access. For example, PLAYER|OWNER with an OWNER user fails the PLAYER test but
            // passes the OWNER one, while OWNER alone with a STAFF user reaches false.
            try
            {
                // 部屋にいる全プレイヤーが対象
                // ロビーでも使われる
                if ((authType & IW_AuthorityType.PLAYER) > 0 && auth != IW_AuthorityType.OWNER)
                {
                    // The PLAYER flag admits any authority except OWNER; an owner is admitted only
                    // through the OWNER flag.
                    return true;
                }

                // 夏フェスオーナー以上の権限を持つプレイヤーが対象
                if ((authType & IW_AuthorityType.SUMMERFES_ADMIN) > 0 && auth == IW_AuthorityType.SUMMERFES_ADMIN)
                {
                    return true;
                }

                // 共同/スタッフ以上の権限を持つプレイヤーが対象
                if ((authType & IW_AuthorityType.STAFF) > 0 && auth == IW_AuthorityType.STAFF)
                {
                    return true;
                }

                // オーナー以上の権限を持つプレイヤーが対象
                if ((authType & IW_AuthorityType.OWNER) > 0 && auth == IW_AuthorityType.OWNER)
                {
                    return true;
                }
            }
            catch (Exception _)
            {
            }

            // Reached when no flag matches, or when an exception in the block above was caught.
            return false;
        }

        private bool CheckPlatform(PlatformGimmickId platform)
        {
            // None places no platform limit on the gimmick.
            if (platform == PlatformGimmickId.None)
            {
                return true;
            }

            // The PC device needs the Desktop bit; every other device type is treated as VR and
            // needs the Vr bit.
            if (DeviceTypeManager.Instance.device == DeviceTypeManager.Device.Pc)
            {
                if ((platform & (PlatformGimmickId.Desktop)) > 0)
                {
                    return true;
                }
            }
            else
            {
                if ((platform & (PlatformGimmickId.Vr)) > 0)
                {
                    return true;
                }
            }

            return false;
        }

        // メールアドレス認証のチェック
        private bool CheckAdditionalAuth(List<string> auths)
        {
            // An empty list passes. The list must not be null, since foreach on null throws.
            bool isAuthOk = true;
            foreach (string a in auths)
            {
                // Only the "MailAddressLink" entry triggers a real check; any other string counts
                // as passed. The loop stops at the first failure, so a later entry cannot reset it
                // to true.
                if (a == "MailAddressLink")
                {
                    isAuthOk = CheckMailAddress();
                }
                else
                {
                    isAuthOk = true;
                }
                if (!isAuthOk)
                {
                    break;
                }
            }

            return isAuthOk;
        }

        private bool CheckMailAddress()
        {
            // 自動ログインがtrueかどうかを確認する
            if (Delta.Core.Utility.AppConfig.AutoLoginEnabled == false)
            {
                // The check passes only while automatic login is turned off in AppConfig.
                return true;
            }
            return false;
        }

        private bool ExecuteTrigger(IW_GimmickBase gimmick, IW_GimmickTriggerType trigger)
        {
            IW_GimmickActionCluster[] action = null;
            if (!gimmick) return false;
            if (!CheckEnableExecuteGimmick(gimmick))
            {
                return false;
            }

            // A trigger with no actions still reaches ExecuteTriggerInside, so the gimmick's local
            // execute components run and the call counts as executed.
            action = gimmick.GetUnderTriggerAction(trigger);
            ExecuteTriggerInside(gimmick, action);

            return true;
        }

        private bool ExecuteTrigger(IW_GimmickBase gimmick, IW_GimmickTriggerCluster cluster)
        {
            if (!gimmick || !cluster) return false;
            if (!CheckEnableExecuteGimmick(gimmick))
            {
                return false;
            }

            List<IW_GimmickActionCluster> actions = new List<IW_GimmickActionCluster>();
            foreach (var a in cluster.GetActionList())
            {
                // A listed action object without an IW_GimmickActionCluster adds a null entry;
                // ExecuteTriggerInside and ExecuteActions both skip nulls.
                actions.Add(a.GetComponent<IW_GimmickActionCluster>());
            }

            ExecuteTriggerInside(gimmick, actions.ToArray());

            return true;
        }

        private bool ExecuteTrigger(IW_GimmickBase gimmick, IW_GimmickActionCluster cluster)
        {
            if (!gimmick || !cluster) return false;
            if (!CheckEnableExecuteGimmick(gimmick))
            {
                return false;
            }

            // The single cluster is wrapped in a one-element array so that it takes the same path
            // as the batch overloads.
            var actions = new IW_GimmickActionCluster[1] { cluster };

            ExecuteTriggerInside(gimmick, actions);

            return true;
        }

        private bool ExecuteTrigger(IW_GimmickBase gimmick, IW_GimmickActionCluster[] clusters)
        {
            if (!gimmick || clusters == null || clusters.Length == 0) return false;
            if (!CheckEnableExecuteGimmick(gimmick))
            {
                return false;
            }

            ExecuteTriggerInside(gimmick, clusters);

            return true;
        }

        private void ExecuteTriggerInside(IW_GimmickBase gimmick, IW_GimmickActionCluster[] actions)
        {
            if (actions != null && actions.Length > 0)
            {
                if (IWClient.Instance.inRoom)
                {
                    // Inside a room, a single action that needs a holder sends the whole batch to
                    // CheckHolder instead of running it here. Outside a room, holders are never
                    // consulted.
                    if (actions.Any(a => a != null && a.NeedHolder))
                    {
                        CheckHolder(gimmick, actions);
                    }
                    else
                    {
                        ExecuteActions(gimmick, actions);
                    }
                }
                else
                {
                    ExecuteActions(gimmick, actions);
                }
            }

            // Local execute components run after the actions on every call, even when actions is
            // null or empty.
            var localExecComponents = gimmick.GetComponents<IW_LocalExecuteComponentBase>();
            foreach (var component in localExecComponents)
            {
                component.Execute();
            }
        }

        /// <summary>
        /// All four gates must pass, in this order: room authority, additional auths, platform, and
        /// the external-factor ban. The first failure stops the remaining checks.
        /// </summary>
        private bool CheckEnableExecuteGimmick(IW_GimmickBase gimmick)
        {
            if (gimmick == null)
            {
                return false;
            }

            if (!CheckRoomInfo(gimmick.GetAuthority()))
            {
                return false;
            }

            if (!CheckAdditionalAuth(gimmick.AdditionalAuths))
            {
                return false;
            }

            if (!CheckPlatform(gimmick.GetPlatformId()))
            {
                return false;
            }

            if (gimmick.IsExternalFactorForbidden())
            {
                return false;
            }

            return true;
        }

        private void ExecuteActions(
            IW_GimmickBase gimmick, IW_GimmickActionCluster[] actions)
        {
            // Actions holding action-control steps run as a flow on the frame loop instead.
            if (StartActionControl(gimmick, actions)) return;
            // The local notify hook sees the full batch before any single action is dispatched.
            gimmick.ExecuteLocalNotifyOnExecute(actions);
            // Actions run one by one in array order. Types with an empty case, and any type not
            // listed, do nothing.
            for (int m = 0; m < actions.Length; m++)
            {
                if (actions[m] == null)
                {
                    continue;
                }

                switch (actions[m].GetActionType())
                {
                    case IW_GimmickActionType.SET_COLOR_ACT: SetColorAction(gimmick, actions[m]); break;
                    case IW_GimmickActionType.SET_ROTATE_ACT: SetRotateAction(gimmick, actions[m]); break;
                    case IW_GimmickActionType.SET_POS_ACT: SetPosAction(gimmick, actions[m]); break;
                    case IW_GimmickActionType.SET_SLIDE_ACT: SetSlideAction(gimmick, actions[m]); break;
                    case IW_GimmickActionType.SET_SOUND_ACT: SetSoundAction(gimmick, actions[m]); break;
                    case IW_GimmickActionType.CHAIR_ACT: SetChairAction(gimmick, actions[m]); break;
                    case IW_GimmickActionType.SET_WORLD_ACT: SetWorldAction(gimmick, actions[m]); break;
                    case IW_GimmickActionType.PICKUP_ACT: PickupAction(gimmick, actions[m]); break;
                    case IW_GimmickActionType.TRYON_ACT: TryOnAvatarAction(gimmick, actions[m]); break;
                    case IW_GimmickActionType.CREATE_OBJECT_ACT: CreateObjectAction(gimmick, actions[m]); break;
                    case IW_GimmickActionType.DESTROY_OBJECT_ACT: DestoryObjectAction(gimmick, actions[m]); break;
                    case IW_GimmickActionType.ADD_POS_ACT: AddPos(gimmick, actions[m]); break;
                    case IW_GimmickActionType.ADD_ROTATION_ACT: AddRotation(gimmick, actions[m]); break;
                    case IW_GimmickActionType.TELEPORT_ACT: TeleportPlayerAction(gimmick, actions[m]); break;
                    case IW_GimmickActionType.SET_ACTIVE_ACT: SetActiveAction(gimmick, actions[m]); break;
                    case IW_GimmickActionType.SE_CONTROL_ACT: break; // アクセスIDが不明のため
                    case IW_GimmickActionType.VIDEO_CONTROL_ACT: VideoPlayerControlAction(gimmick, actions[m]); break;
                    case IW_GimmickActionType.SET_ANIMATOR_SPEED_SET_ACT: SetAnimatorSpeedSetAction(gimmick, actions[m]); break;
                    case IW_GimmickActionType.SET_ANIMATOR_PARAM_INT: SetAnimatorParamInt(gimmick, actions[m]); break;
                    case IW_GimmickActionType.SET_ANIMATOR_PARAM_FLOAT: SetAnimatorParamFloat(gimmick, actions[m]); break;
                    case IW_GimmickActionType.SET_ANIMATOR_PARAM_BOOL: SetAnimatorParamBool(gimmick, actions[m]); break;
                    case IW_GimmickActionType.SET_ANIMATOR_PARAM_TRIGGER: SetAnimatorParamTrigger(gimmick, actions[m]); break;
                    case IW_GimmickActionType.SE_INTERRUPTION_ACT: break; // FMODを使わないため
                    case IW_GimmickActionType.SE_STOP: break; // FMODを使わないため
                    case IW_GimmickActionType.AUDIO_MIXER_SNAP_SHOT: break; // FMODを使わないため
                    case IW_GimmickActionType.AUDIO_MIXER_VALUE_RESET: break; // FMODを使わないため
                    case IW_GimmickActionType.SET_PARTICLE_PLAY: SetParticlePlayAction(gimmick, actions[m]); break;
                    case IW_GimmickActionType.SET_COMPONENT_ACTIVE: SetComponentActiveAction(gimmick, actions[m]); break;
                    case IW_GimmickActionType.SET_VELOCITY: SetVelocity(gimmick, actions[m]); break;
                    case IW_GimmickActionType.SET_FORCE: SetForce(gimmick, actions[m]); break;
                    case IW_GimmickActionType.SE_PLATEAU: break; // FMODを使わないため
                    case IW_GimmickActionType.SE_SPECIAL_MIX: break; // FMODを使わないため
                    case IW_GimmickActionType.SET_PROCEDURE_CALL: SetProcedureCallAction(gimmick, actions[m]); break;
                    case IW_GimmickActionType.SET_TEXT: SetTextAction(gimmick, actions[m]); break;
                    case IW_GimmickActionType.SET_ANGULARVELOCITY: SetAngularVelocity(gimmick, actions[m]); break;
                    case IW_GimmickActionType.SET_LIGHT: SetLightAction(gimmick, actions[m]); break;
                    case IW_GimmickActionType.TIMELINE: TimelineAction(gimmick, actions[m]); break;
                    case IW_GimmickActionType.SET_MATERIAL: SetMaterialAction(gimmick, actions[m]); break;
                    case IW_GimmickActionType.POST_PROCESS: PostProcessAction(gimmick, actions[m]); break;
                    case IW_GimmickActionType.SWITCH_CAMERA: SwitchCameraAction(gimmick, actions[m]); break;
                    case IW_GimmickActionType.TARGET_TEXTURE_CAMERA: TargetTextureCameraActiveAction(gimmick, actions[m]); break;
                    case IW_GimmickActionType.SET_CHAT_PICKUP_INFO: SetChatPickupInfo(gimmick, actions[m]); break;
                    case IW_GimmickActionType.SET_URL: SetURLAction(gimmick, actions[m]); break;
                    case IW_GimmickActionType.SELFIE_CAMERA: SelfieCamera(gimmick, actions[m]); break;
                    case IW_GimmickActionType.SET_TOUCHPLAYER: SetTouchPlayer(gimmick, actions[m]); break;
                    case IW_GimmickActionType.SET_TIMER: OnTimerAction(gimmick, actions[m]); break;
                    case IW_GimmickActionType.SET_AMBIENTLIGHT: SetAmbientLightAction(gimmick, actions[m]); break;
                    case IW_GimmickActionType.SET_DIRECTIONALLIGHT: SetDirectionalLightAction(gimmick, actions[m]); break;
                    case IW_GimmickActionType.SET_ROOM_DOOR: SetRoomDoor(gimmick, actions[m]); break;
                    case IW_GimmickActionType.SET_ROOM_PRESENT: SetRoomPresent(gimmick, actions[m]); break;
                    case IW_GimmickActionType.LOCAL_NOTIFY_PERMISSION: LocalNotifyPermissionCheck(gimmick, actions[m]); break;
                    case IW_GimmickActionType.SCHEDULE_OFFSET_ACT: ScheduleOffsetAction(gimmick, actions[m]); break;
                    case IW_GimmickActionType.PDF_DISPLAY: PDFDisplayAction(gimmick, actions[m]); break;
                    case IW_GimmickActionType.VALUE_STORAGE_ACT: ValueStoretAction(gimmick, actions[m]); break;
                    case IW_GimmickActionType.FADE_COLOR_ACT: FadeColorAction(gimmick, actions[m]); break;
                    case IW_GimmickActionType.SET_TEXTURE_ACT: SetTextureAction(gimmick, actions[m]); break;
                    case IW_GimmickActionType.FLAG_STORAGE_ACT: FlagStoretAction(gimmick, actions[m]); break;
                    case IW_GimmickActionType.WEB_PAGE_DISPLAY: WebPageDisplayAction(gimmick, actions[m]); break;
                    case IW_GimmickActionType.SET_RENDERER_VISIBILITY: SetRendererVisibilityAction(gimmick, actions[m]); break;
                    case IW_GimmickActionType.SET_WEB_VIDEO_PLAYER: SetWebVideoPlayerAction(gimmick, actions[m]); break;
                    case IW_GimmickActionType.SET_LIVE_VIDEO_PLAYER: SetLiveVideoPlayerAction(gimmick, actions[m]); break;
                    case IW_GimmickActionType.SEND_LOG_KEY: SendLogKeyAction(gimmick, actions[m]); break;
                    case IW_GimmickActionType.SET_IMAGE_FULLSCREEN: SetImageFullScreenAction(gimmick, actions[m]); break;
                    case IW_GimmickActionType.SET_PDF_FULLSCREEN: SetPDFFullScreenAction(gimmick, actions[m]); break;
                    case IW_GimmickActionType.SET_PAYMENT_ACTION: SetPaymentAction(gimmick, actions[m]); break;
                    case IW_GimmickActionType.SET_SAVE_DATA_UPDATE: SetSaveDataUpdateAction(gimmick, actions[m]); break;
                    case IW_GimmickActionType.SET_SAVE_DATA_RANKING: SetSaveDataRankingAction(gimmick, actions[m]); break;
                    case IW_GimmickActionType.INQUIRY_SERVER_ACTION: InquiryServerAction(gimmick, actions[m]); break;
                    case IW_GimmickActionType.SET_ACTIVATE_OBJECT_BUNDLE: SetActivateObjectBundleAction(gimmick, actions[m]); break;
                    case IW_GimmickActionType.SET_PLAYER: SetPlayerAction(gimmick, actions[m]); break;
                    case IW_GimmickActionType.OPERATE_PARTICLE: OperateParticleAction(gimmick, actions[m]); break;
                    case IW_GimmickActionType.WEB_REQUEST: WebRequestAction(gimmick, actions[m]); break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Returns true only when the gimmick's CastType is not OTHER and the client is in a room.
        /// </summary>
        private bool NeedCast(IW_GimmickBase gimmick)
        {
            // 部屋に入っている人にアクションを実行する
            if (gimmick.CastType == IW_CastType.OTHER)
            {
                return false;
            }

            // 他人にアクション実行
            if (!IWClient.Instance.inRoom)
            {
                return false;
            }

            return true;
        }

        public void EnableInteractGimmick(bool enable)
        {
            // While this is true, UpdateGimmickSelect picks nothing and leaves the current pick as
            // it is.
            enableInteract_ = enable;
        }

        private void Select(GameObject selObj)
        {
            // Chairs get no outline at all while the avatar is moving, another player is on the
            // chair, or jumping is not allowed in the area.
            var chair = selObj.GetComponent<IW_Chair>();
            if (chair != null)
            {
                // 動いたらアウトライン消す
                if (MoveManager.Instance.GetMoveDir() != 0)
                {
                    return;
                }

                // 他プレイヤーが座ってたらアウトライン消す
                if (LocalChairManager.Instance.GetOtherPlayerSitCheck(chair))
                {
                    return;
                }

                // ジャンプ禁止ならアウトライン消す
                var isCanJumpFlg = Delta.Avatar.UserInfoManager.Instance.AvatarInfo.AreaAvatarInfo?.isCanJump;
                // When AreaAvatarInfo is null, the flag is null and defaults to true, so the chair
                // outline is not blocked.
                if (!isCanJumpFlg.GetValueOrDefault(true))
                {
                    return;
                }
            }

            // Suppressors left in this subtree by an earlier Select are removed first, so the
            // suppression below is rebuilt from the current hierarchy.
            var suppressors = selObj.GetComponentsInChildren<IW_OutlineSuppression>();
            foreach (var l in suppressors)
            {
                Destroy(l);
            }

            // If any gimmick on the selected object does not let interaction reach its children,
            // nested gimmick objects below it are kept out of the outline.
            bool cutOutline = false;
            var gimmicks = selObj.GetComponents<IW_GimmickBase>();
            foreach (var g in gimmicks)
            {
                if (g != null)
                {
                    if (g.InteractChild == false)
                        cutOutline = true;
                }
            }

            for (int child = 0; child < selObj.transform.childCount; child++)
            {
                // Children start with cutOutline false, so plain child objects between the
                // selection and nested gimmicks stay inside the outline.
                SuppresOutlineRecursive(selObj.transform.GetChild(child).gameObject, false, cutOutline);
            }

            try
            {
                // An Outline already on the object is kept as it is, so calling Select again on
                // the same object changes nothing.
                if (!selObj.GetComponent<Outline>())
                {
                    var outline = selObj.AddComponent<Outline>();
                    outline.OutlineMode = Outline.Mode.OutlineAll;
                    outline.OutlineColor = Color.yellow;
                    outline.OutlineWidth = 5f;
                }
            }
            catch (Exception err)
            {
                // A failure while adding the Outline is only logged, so selection still counts as
                // done.
                Debug.LogWarning("Gimmick select outline warning : " + err);
            }
        }

        private void SuppresOutlineRecursive(GameObject execTarget, bool cutOutline, bool nextCut)
        {
            if (execTarget == null)
            {
                return;
            }

            // Once cutting has started, this object and all of its descendants get an
            // IW_OutlineSuppression, added at most once per object.
            if (cutOutline)
            {
                if (execTarget.GetComponent<IW_OutlineSuppression>() == null)
                {
                    execTarget.AddComponent<IW_OutlineSuppression>();
                }
                for (int child = 0; child < execTarget.transform.childCount; child++)
                {
                    SuppresOutlineRecursive(execTarget.transform.GetChild(child).gameObject, true, nextCut);
                }
            }
            else
            {
                var gimmicks = execTarget.GetComponents<IW_GimmickBase>();
                // An object without gimmicks is transparent here: its children receive the same
                // flags.
                if (gimmicks.Length == 0)
                {
                    for (int child = 0; child < execTarget.transform.childCount; child++)
                    {
                        SuppresOutlineRecursive(execTarget.transform.GetChild(child).gameObject, cutOutline, nextCut);
                    }
                }
                else if (nextCut)
                {
                    if (execTarget.GetComponent<IW_OutlineSuppression>() == null)
                    {
                        execTarget.AddComponent<IW_OutlineSuppression>();
                    }
                    for (int child = 0; child < execTarget.transform.childCount; child++)
                    {
                        SuppresOutlineRecursive(execTarget.transform.GetChild(child).gameObject, true, nextCut);
                    }
                }
                else
                {
                    bool isInteractable = true;
                    foreach (var g in gimmicks)
                    {
                        if (g != null)
                        {
                            if (g.InteractChild == false)
                                isInteractable = true;
                        }
                    }
                    for (int child = 0; child < execTarget.transform.childCount; child++)
                    {
                        // Children of a gimmick object that is not itself cut are visited with
                        // nextCut taken from isInteractable.
                        SuppresOutlineRecursive(execTarget.transform.GetChild(child).gameObject, false, isInteractable);
                    }
                }
            }
        }

        private void Unselect(GameObject selObj)
        {
            // Unselect does no work of its own; ObjectDeactive also accepts a null object.
            ObjectDeactive(selObj);
        }

        public static void ObjectDeactive(GameObject selObj)
        {
            if (selObj == null)
            {
                return;
            }

            // The Outline is removed only when its IsDestroy is true; otherwise it stays on the
            // object, while the suppressors are still cleared below.
            if (selObj.GetComponent<Outline>() != null)
            {
                if (selObj.GetComponent<Outline>().IsDestroy != false)
                {
                    Destroy(selObj.GetComponent<Outline>());
                }
            }

            // Suppressors are searched through the whole subtree, so every one that Select added
            // under this object is removed.
            var suppressors = selObj.GetComponentsInChildren<IW_OutlineSuppression>();
            foreach (var l in suppressors)
            {
                Destroy(l);
            }
        }

        private IW_GimmickActionCluster[] FindAction(IW_GimmickBase gimmick, IW_GimmickActionType actType)
        {
            if (gimmick == null)
            {
                // A null gimmick yields an empty array, not null, so callers can loop over the
                // result without a check.
                return new IW_GimmickActionCluster[0];
            }

            return gimmick.GetGimmickAction(actType);
        }

        // ギミック名からシェアカメラのギミックを参照する
        public GameObject GetTargetShareCameraGimmick(string gimmickName)
        {
            GameObject result = null;
            // No break here: when several cameras share the name, the last one in shareCameraList_
            // is returned, and null if none match.
            foreach (var cameraGimmick in shareCameraList_)
            {
                if (cameraGimmick.GimmickName == gimmickName)
                {
                    result = cameraGimmick.gameObject;
                }
            }
            return result;
        }

        public IW_Thumbnail GetTargetThumbnail(string gimmickName)
        {
            IW_Thumbnail result = null;
            // Unlike the share camera lookup, the first thumbnail with a matching name is
            // returned.
            foreach (var worldThumbnail in worldThumnails_)
            {
                if (worldThumbnail.GimmickName == gimmickName)
                {
                    result = worldThumbnail;
                    break;
                }
            }
            return result;
        }

        public IW_GimmickAction_LocalNotify GetTargetThumbnailLocalNotify(string gimmickName)
        {
            IW_GimmickAction_LocalNotify output = null;
            var thm = GetTargetThumbnail(gimmickName);
            if (thm)
            {
                // Only the first trigger that carries an IW_GimmickTriggerCluster is searched. The
                // loop stops there even when that cluster has no LOCAL_NOTIFY_PERMISSION action,
                // so the result is null in that case.
                foreach (var t in thm.GetTriggerList())
                {
                    IW_GimmickTriggerCluster ic;
                    if (t.TryGetComponent(out ic))
                    {
                        // The explicit cast leaves a null result as null, but throws
                        // InvalidCastException if the found action is not an
                        // IW_GimmickAction_LocalNotify.
                        output = (IW_GimmickAction_LocalNotify)ic.FindActionFirst(IW_GimmickActionType.LOCAL_NOTIFY_PERMISSION);
                        break;
                    }
                }
            }
            return output;
        }

        // プレイエリアに入ったShareカメラを限定しているかどうか
        public bool IsEnterShareCameraPlayArea(string gimmickName)
        {
            // True only when the name is in shareCameraPlayAreaIntoCheckedList; the comparison is
            // an exact string match.
            if (shareCameraPlayAreaIntoCheckedList.Contains(gimmickName))
            {
                return true;
            }
            return false;
        }
    }
}
