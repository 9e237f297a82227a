/*
 * Handles what happens when a hand picks up or releases a gimmick, and applies one post-process
 * parameter override to a gimmick action. A grab stores the gimmick in pickupObject_ at the slot
 * for the current HandType, sets the IW_Pickup's GrabObject and runs the Grab trigger. A release
 * through Remove clears that slot, may throw the object with the controller's velocity, runs the
 * Release trigger and can release the networked holder. Holder sync is paused while a pickup that
 * does not sync its own transform is held, and is resumed on release. A chat pickup gets a log
 * menu that exists only while it is held. OverridePostProcessAction copies a PostProcessVolume's
 * settings into an action, overrides one chosen value and then executes the action.
 */
using System;
using UnityEngine;
using UnityEngine.XR;
using Delta.Device;
using Delta.Core.Utility;
using Delta.Ui.GameMenu;
using IwSdk;
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Utility;
using IwSdk.Function.Object.Instantiate;

namespace Delta.VtClient.Gimmick
{
    /// <summary>
    /// 　IWClient向けギミック管理クラス
    /// </summary>
    public partial class IW_BridgeGimmick : MonoBehaviour
    {
        /// <summary>
        /// ピックアップ位置の変更
        /// </summary>
        /// <param name="gimmick"></param>
        /// <param name="pickupAction"></param>
        private void SetPickup( IW_GimmickBase gimmick, Transform trans, IW_GimmickAction_Pickup pickupAction )
        {
            // Unity's bool conversion makes a null or destroyed gimmick skip everything, so the
            // slot and the pickup state stay unchanged.
            if( gimmick ) {
                // The slot index is the integer value of the current HandType. Remove clears slots
                // 1 and 2 for Left and Right. A new grab in the same hand overwrites the earlier
                // entry without releasing it.
                pickupObject_[ (int)HandType ] = gimmick;
                // 右もしくは左の送信先を変更する
                SetPickupState(gimmick, trans);
            }
        }

        /// <summary>
        /// ピックアップ状態の変更
        /// </summary>
        /// <param name="gimmick"></param>
        /// <param name="grabObject"></param>
        private void SetPickupState( IW_GimmickBase gimmick, Transform grabObject)
        {
            // Only IW_Pickup gimmicks carry a GrabObject. Any other gimmick type just logs a
            // warning, and no trigger runs.
            IW_Pickup pickup = gimmick as IW_Pickup;
            if (pickup) 
            {
                pickup.GrabObject = grabObject;
                // The grab object also acts as the held/released switch: a transform means grabbed
                // and null means released. Remove ends a pickup by calling this with null.
                if(grabObject != null)
                {
                    OnPickupGrabExecute(pickup);
                }
                else
                {
                    OnPickupReleaseExecute(pickup);
                }
            }
            else {
                Debug.LogWarning("Gimmick not Pickup.");
            }
        }
        /// <summary>
        ///　ピックアップアクション(Grab)実行用の行動
        /// </summary>
        /// <param name="pickup"></param>
        private void OnPickupGrabExecute(IW_Pickup pickup)
        {
            // The Grab trigger runs first, before the sync flag and the chat menu are touched.
            ExecuteTrigger(pickup, IW_GimmickTriggerType.Grab);

            IW_HolderSynchronize holderSynchro;
            // When the pickup does not sync its own transform, holder sync is switched off for as
            // long as it is held. OnPickupReleaseExecute sets it back to true under the same
            // condition, so these two blocks must stay paired.
            if (pickup.gameObject.TryGetComponent(out holderSynchro) &&
                pickup.IsSyncTransform == false) {
                holderSynchro.SyncFlag = false;
            }

            // Only pickups that carry IW_PickupableChat open a log menu. The menu is created for
            // each grab and destroyed on release.
            if(pickup.gameObject.GetComponent<Frontier.VtClient.Gimmick.IW_PickupableChat>() != null)
            {
                GameObject logMenu = null;
                // The menu is created at the world origin. If creation fails, logMenu and chatUi
                // stay null and no callbacks are wired. The null is still stored on the chat
                // component further down.
                logMenu = UiRTLog.CreateUILogMenu(Vector3.zero);
                UiLogMenu chatUi = logMenu != null ? logMenu.GetComponent<UiLogMenu>() : null;

                if(chatUi)
                {
                    // The reduce and expand callbacks scale the pickup in the hand holding the
                    // chat item by a step of 0.1.
                    HandControllerBase.HandType chatHand = HandType;
                    // chatHand is copied at grab time, so the scale callbacks keep targeting the
                    // hand that grabbed the chat item even if HandType changes later. The
                    // callbacks reach this class through the IW_Bridge singleton's BridgeGimmick,
                    // not through this instance.
                    chatUi.reduceCallback = () =>
                    {
                        Debug.Log("UiLogMenu.reduceCallback !");
                        SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.CallPickableChatScale(-0.1f, chatHand);
                    };
                    chatUi.expandCallback = () =>
                    {
                        Debug.Log("UiLogMenu.expandCallback !");
                        SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.CallPickableChatScale(0.1f, chatHand);
                    };
                    // Releasing from the menu drops whatever both hands hold via
                    // RemovePickupObject. That release path also destroys the stored menu, and the
                    // callback then destroys the captured menu object.
                    chatUi.releaseCallback = () =>
                    {
                        Debug.Log("UiLogMenu.releaseCallback !");
                        SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.RemovePickupObject();
                        Destroy(logMenu);
                    };
                    // Deleting differs from releasing only in that it also calls ResetTimer(0f) on
                    // the chat component after dropping the pickups.
                    chatUi.deleteCallback = () =>
                    {
                        Debug.Log("UiLogMenu.deleteCallback !");
                        SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.RemovePickupObject();
                        pickup.gameObject.GetComponent<Frontier.VtClient.Gimmick.IW_PickupableChat>().ResetTimer(0f);
                        Destroy(logMenu);
                    };

                    // Open is called only after all four callbacks are assigned, so the menu never
                    // appears without its handlers.
                    chatUi.Open();
                }

                // Storing the menu on the chat component lets OnPickupReleaseExecute find and
                // destroy it, whichever path ends the grab.
                pickup.gameObject.GetComponent<Frontier.VtClient.Gimmick.IW_PickupableChat>().Menu = logMenu;
            }
        }
        /// <summary>
        ///　ピックアップアクション(Release)実行用の行動
        /// </summary>
        /// <param name="pickup"></param>
        private void OnPickupReleaseExecute(IW_Pickup pickup)
        {
            // Follows the same order as OnPickupGrabExecute: Release trigger first, then holder
            // sync is restored, then the chat menu is torn down.
            ExecuteTrigger(pickup, IW_GimmickTriggerType.Release);

            IW_HolderSynchronize holderSynchro;
            // Holder sync is restored only under the same condition that switched it off on grab.
            // Pickups that sync their own transform never have SyncFlag touched here.
            if (pickup.gameObject.TryGetComponent(out holderSynchro) &&
                pickup.IsSyncTransform == false) {
                holderSynchro.SyncFlag = true;
            }

            // Uses the same chat component test as on grab, so only chat pickups have a Menu to
            // destroy.
            if(pickup.gameObject.GetComponent<Frontier.VtClient.Gimmick.IW_PickupableChat>() != null)
            {
                // Clearing Menu after destroying it keeps a later release from acting on the old
                // reference.
                Destroy(pickup.gameObject.GetComponent<Frontier.VtClient.Gimmick.IW_PickupableChat>().Menu);
                pickup.gameObject.GetComponent<Frontier.VtClient.Gimmick.IW_PickupableChat>().Menu = null;
            }
        }

        public bool isPickedUp(HandControllerBase.HandType handType)
        {
            // Unlike GetPickUpObject, there is no range check here. A handType value outside the
            // array bounds throws IndexOutOfRangeException.
            return pickupObject_[(int)handType] != null;
        }

        public bool isPickedUp(IW_GimmickBase gimmick)
        {
            bool isPickedUp = false;

            // Scans every slot, not just Left and Right, and keeps looping after a match. The
            // result is true if any slot holds the gimmick. Comparison uses Unity's equality, so a
            // null argument matches any empty or destroyed slot.
            foreach (IW_GimmickBase pickedupGimmick in pickupObject_)
            {
                if (pickedupGimmick == gimmick)
                {
                    isPickedUp = true;
                }
            }

            return isPickedUp;
        }
        public GameObject GetPickUpObject(HandControllerBase.HandType handType)
        {
            // Non and Max map to null before the array is indexed, so those two values never reach
            // it. For example, GetPickUpObject(Non) returns null.
            IW_GimmickBase gimmick = (handType == HandControllerBase.HandType.Non ||
                handType == HandControllerBase.HandType.Max) ?
            null : pickupObject_[(int)handType];

            // Returns the held gimmick's GameObject, or null when that hand holds nothing.
            return gimmick != null ? gimmick.gameObject : null;
        }
        /// <summary>
        /// アクションの削除
        /// </summary>
        /// <param name="gimmick"></param>
        public void Remove( IW_GimmickBase gimmick )
        {
            // Only IW_Pickup gimmicks that allow release are handled. A null gimmick, or one with
            // IsCannotRelease set, returns with its slot and state untouched. Because null is
            // tolerated, RemovePickupObject can pass empty slots.
            if( gimmick && gimmick is IW_Pickup && !( gimmick as IW_Pickup ).IsCannotRelease ) {
                // ギミックに登録されているグラプコンポーネントを取得する
                IW_GimmickAction_Pickup pickup = gimmick.GetComponentInChildren<IW_GimmickAction_Pickup>();
                // The slot comes from the pickup action's own HandType, not from this class's
                // HandType. Left clears slot 1 and Right clears slot 2. Any other value, including
                // the reset value set below, clears nothing.
                switch ( pickup.HandType ) {
                    case IwSdk.Common.Constant.HandType.Left:
                        pickupObject_[ 1 ] = null;
                        break;
                    case IwSdk.Common.Constant.HandType.Right:
                        pickupObject_[ 2 ] = null;
                        break;
                    default:
                        break;
                }
                // Only objects with a Rigidbody are thrown. Others are released where they are.
                Rigidbody rigidbody = gimmick.gameObject.GetComponent<Rigidbody>();
                if (rigidbody != null)
                {
                    // This call must come before HandType is reset below, because ThrowPickupObj
                    // reads pickup.HandType to choose the right or left controller.
                    ThrowPickupObj(gimmick, pickup, rigidbody);
                }
                // 内部の情報をリセットする
                pickup.HandType = unchecked((IwSdk.Common.Constant.HandType)(-1));
                // Passing null as the grab object routes through OnPickupReleaseExecute: the
                // Release trigger runs, holder sync is restored and the chat menu is destroyed.
                SetPickupState(gimmick, null);
                // The networked holder is released last. This happens only for gimmicks that
                // NeedCast accepts, and only when a synchronize component with a positive EntityID
                // exists. An EntityID of zero or less skips ReleaseHolder.
                if (NeedCast(gimmick))
                {
                    IW_GimmickSynchronize sync = GetGimmickSynchronize(gimmick.gameObject);
                    if (sync && sync.EntityID > 0)
                    {
                        IWClient.Instance.ReleaseHolder(sync.EntityID);
                    };
                }
            }
        }

        /// <summary>
        /// 掴んでいるオブジェクトの削除
        /// </summary>
        public void RemovePickupObject()
        {
            // Clears both hands. Remove ignores null entries and pickups that cannot be released,
            // so either slot may be empty here.
            Remove(pickupObject_[1]);
            Remove(pickupObject_[2]);
        }

        /// <summary>
        ///　ピックアップしているオブジェクトを放出する
        /// </summary>
        /// <param name="gimmick">Gameobjectに入っているIW_GimmickBase</param>
        /// <param name="pickup">Gameobjectに入っているIW_GimmickAction_Pickup</param>
        /// <param name="rigidbody">IW_GimmickBase.gameobject.GetComponent​<Rigidbody>()</param>
        private void ThrowPickupObj(IW_GimmickBase gimmick, IW_GimmickAction_Pickup pickup, Rigidbody rigidbody)
        {
            // Without an XRInputManager instance, the rigidbody keeps whatever velocity it already
            // has.
            if (XRInputManager.Instance)
            {
                // Left is the default. Only a Right pickup switches to the right controller, so
                // any other HandType value throws with the left controller's motion.
                InputDeviceRole controller = InputDeviceRole.LeftHanded;
                Transform player = SingletonMonoBehaviour<MoveController>.Instance.transform;

                if(pickup.HandType == IwSdk.Common.Constant.HandType.Right)
                {
                    controller = InputDeviceRole.RightHanded;
                }

                // TransformVector applies the player's rotation and scale, but not its position,
                // to the controller velocity. For example, with the player turned 90° about Y, a
                // velocity of (0,0,1) becomes (1,0,0) in world space.
                rigidbody.velocity = player.TransformVector(XRInputManager.Instance.GetVelocity(controller, 0));
                // Angular velocity goes through the same transform, so the spin axis turns with
                // the player.
                rigidbody.angularVelocity = player.TransformVector(XRInputManager.Instance.GetAngularVelocity(controller, 0));
            }
        }

        /// <summary>
        /// ポストプロセスアクションの上書き
        /// </summary>
        /// <param name="gimmick"></param>
        /// <param name="postObj"></param>
        /// <param name="action"></param>
        /// <param name="target"></param>
        /// <param name="selectParam"></param>
        /// <param name="bParam"></param>
        /// <param name="iParam"></param>
        /// <param name="uiParam"></param>
        /// <param name="fParam"></param>
        /// <param name="v2Param"></param>
        /// <param name="v3Param"></param>
        /// <param name="v4Param"></param>
        /// <param name="colorParam"></param>
        public void OverridePostProcessAction(IW_GimmickBase gimmick,
                                              GameObject postObj,
                                              IW_GimmickAction_PostProcess action,
                                              IW_GimmickAction_PostProcess.PostProcessTargetFlag target,
                                              uint selectParam,
                                              bool bParam,
                                              int iParam,
                                              uint uiParam,
                                              float fParam,
                                              Vector2 v2Param,
                                              Vector3 v3Param,
                                              Vector4 v4Param,
                                              Color colorParam)
        {
            // オブジェクトからポストプロセスコンポーネントを取得してIW_ActionのStructに値をコピー
            var component = postObj.GetComponent<UnityEngine.Rendering.PostProcessing.PostProcessVolume>();
            // The object must carry both a PostProcessVolume and an IW_GimmickSynchronize. If
            // either is missing, the method logs a warning and returns without executing the
            // action.
            var genteit = postObj.GetComponent<IW_GimmickSynchronize>();

            if (component == null || genteit == null)
            {
                Debug.LogWarning("PostProcessVolume is null");
                return;
            }
            // Copying first fills the action with the volume's current settings. Only the one
            // value chosen below can differ from the volume when the action runs.
            CopyFromPostProcessVolume(component, action);

            // target is matched by exact value. A value that combines several flags matches no
            // case, and the action then runs with only the copied settings.
            switch (target)
            {
                // Ambient Occlusion
                case IW_GimmickAction_PostProcess.PostProcessTargetFlag.AmbientOcclusion:
                    // Setting the flag with OR keeps any target bits already on the action. The
                    // bit is set even when selectParam matches no parameter case.
                    action.postProcessTarget |= IW_GimmickAction_PostProcess.PostProcessTargetFlag.AmbientOcclusion;
                    // selectParam is reinterpreted as the chosen effect's own parameter enum, so
                    // the same number selects different parameters under different targets.
                    switch ((IW_GimmickAction_PostProcess.AmbientOcclusion_Param)selectParam)
                    {
                        // Enable writes its value without an override flag; every other parameter
                        // sets its override flag together with the value. Example: target
                        // AmbientOcclusion, selectParam Intensity and fParam 0.5 give
                        // ambientOcculusion_intensity_override true and a value of 0.5. bParam,
                        // uiParam and colorParam are ignored in that case.
                        case IW_GimmickAction_PostProcess.AmbientOcclusion_Param.Enable:
                            // Enable / Disable
                            action.ambientOcculusion_enable = bParam;
                            break;
                        // Mode values are passed as uiParam. Color takes colorParam, and
                        // AmbientOnly takes bParam.
                        case IW_GimmickAction_PostProcess.AmbientOcclusion_Param.Mode:
                            // Mode
                            action.ambientOcculusion_Mode_override = true;
                            action.ambientOcculusion_Mode_value = uiParam;
                            break;
                        case IW_GimmickAction_PostProcess.AmbientOcclusion_Param.Intensity:
                            // Intensity
                            action.ambientOcculusion_intensity_override = true;
                            action.ambientOcculusion_intensity_value = fParam;
                            break;
                        case IW_GimmickAction_PostProcess.AmbientOcclusion_Param.ThicknessModifier:
                            // ThicknessModifier
                            action.ambientOcculusion_thicknessModifier_override = true;
                            action.ambientOcculusion_thicknessModifier_value = fParam;
                            break;
                        case IW_GimmickAction_PostProcess.AmbientOcclusion_Param.Color:
                            // Color
                            action.ambientOcculusion_Color_override = true;
                            action.ambientOcculusion_Color_value = colorParam;
                            break;
                        case IW_GimmickAction_PostProcess.AmbientOcclusion_Param.AmbientOnly:
                            // AmbientOnly
                            action.ambientOcculusion_AmbientOnly_override = true;
                            action.ambientOcculusion_AmbientOnly_value = bParam;
                            break;
                        default:
                            break;
                    }
                    break;
                // Auto Exposure
                case IW_GimmickAction_PostProcess.PostProcessTargetFlag.AutoExposure:
                    action.postProcessTarget |= IW_GimmickAction_PostProcess.PostProcessTargetFlag.AutoExposure;
                    // Auto exposure: Filtering takes the two-component v2Param and Type takes
                    // uiParam. Minimum, Maximum, ExposureCompensation and both speeds take fParam.
                    switch ((IW_GimmickAction_PostProcess.AutoExposure_Param)selectParam)
                    {
                        case IW_GimmickAction_PostProcess.AutoExposure_Param.Enable:
                            // Enable / Disable
                            action.autoExposure_enable = bParam;
                            break;
                        case IW_GimmickAction_PostProcess.AutoExposure_Param.Filtering:
                            // Filtering
                            action.autoExposure_filtering_override = true;
                            action.autoExposure_filtering_value = v2Param;
                            break;
                        case IW_GimmickAction_PostProcess.AutoExposure_Param.Minimum:
                            // Minimum
                            action.autoExposure_Minimum_override = true;
                            action.autoExposure_Minimum_value = fParam;
                            break;
                        case IW_GimmickAction_PostProcess.AutoExposure_Param.Maximum:
                            // Maximum
                            action.autoExposure_Maximum_override = true;
                            action.autoExposure_Maximum_value = fParam;
                            break;
                        case IW_GimmickAction_PostProcess.AutoExposure_Param.ExposureCompensation:
                            // ExposureCompensation
                            action.autoExposure_ExposureCompensation_override = true;
                            action.autoExposure_ExposureCompensation_value = fParam;
                            break;
                        case IW_GimmickAction_PostProcess.AutoExposure_Param.Type:
                            // Type
                            action.autoExposure_Type_override = true;
                            action.autoExposure_Type_value = uiParam;
                            break;
                        case IW_GimmickAction_PostProcess.AutoExposure_Param.SpeedUp:
                            // SpeedUp
                            action.autoExposure_SpeedUp_override = true;
                            action.autoExposure_SpeedUp_value = fParam;
                            break;
                        case IW_GimmickAction_PostProcess.AutoExposure_Param.SpeedDown:
                            // SpeedDown
                            action.autoExposure_SpeedDown_override = true;
                            action.autoExposure_SpeedDown_value = fParam;
                            break;
                        default:
                            break;
                    }
                    break;
                // Bloom
                case IW_GimmickAction_PostProcess.PostProcessTargetFlag.Bloom:
                    action.postProcessTarget |= IW_GimmickAction_PostProcess.PostProcessTargetFlag.Bloom;
                    // Bloom: Color takes colorParam and FastMode takes bParam. Intensity,
                    // threshold, knee, clamp, diffusion and anamorphic ratio take fParam.
                    switch ((IW_GimmickAction_PostProcess.Bloom_Param)selectParam)
                    {
                        case IW_GimmickAction_PostProcess.Bloom_Param.Enable:
                            // Enable / Disable
                            action.bloom_enable = bParam;
                            break;
                        case IW_GimmickAction_PostProcess.Bloom_Param.Intensity:
                            // Intensity
                            action.bloom_intensity_override = true;
                            action.bloom_intensity_value = fParam;
                            break;
                        case IW_GimmickAction_PostProcess.Bloom_Param.Threshold:
                            // Threshold
                            action.bloom_threshold_override = true;
                            action.bloom_threshold_value = fParam;
                            break;
                        case IW_GimmickAction_PostProcess.Bloom_Param.SoftKnee:
                            // SoftKnee
                            action.bloom_softKnee_override = true;
                            action.bloom_softKnee_value = fParam;
                            break;
                        case IW_GimmickAction_PostProcess.Bloom_Param.Clamp:
                            // Clamp
                            action.bloom_clamp_override = true;
                            action.bloom_clamp_value = fParam;
                            break;
                        case IW_GimmickAction_PostProcess.Bloom_Param.Diffusion:
                            // Diffusion
                            action.bloom_diffusion_override = true;
                            action.bloom_diffusion_value = fParam;
                            break;
                        case IW_GimmickAction_PostProcess.Bloom_Param.AnamorphicRatio:
                            // AnamorphicRatio
                            action.bloom_anamorphicRatio_override = true;
                            action.bloom_anamorphicRatio_value = fParam;
                            break;
                        case IW_GimmickAction_PostProcess.Bloom_Param.Color:
                            // Color
                            action.bloom_color_override = true;
                            action.bloom_color_value = colorParam;
                            break;
                        case IW_GimmickAction_PostProcess.Bloom_Param.FastMode:
                            // FastMode
                            action.bloom_fastMode_override = true;
                            action.bloom_fastMode_value = bParam;
                            break;
                        default:
                            break;
                    }
                    break;
                // Chromatic Aberration
                case IW_GimmickAction_PostProcess.PostProcessTargetFlag.ChromaticAberration:
                    action.postProcessTarget |= IW_GimmickAction_PostProcess.PostProcessTargetFlag.ChromaticAberration;
                    // Chromatic aberration handles only Enable, Intensity and FastMode. Other
                    // selectParam values set the target bit but change no value.
                    switch ((IW_GimmickAction_PostProcess.ChromaticAberration_Param)selectParam)
                    {
                        case IW_GimmickAction_PostProcess.ChromaticAberration_Param.Enable:
                            // Enable / Disable
                            action.chromaticAberration_enable = bParam;
                            break;
                        case IW_GimmickAction_PostProcess.ChromaticAberration_Param.Intensity:
                            // Intensity
                            action.chromaticAberration_intensity_override = true;
                            action.chromaticAberration_intensity_value = fParam;
                            break;
                        case IW_GimmickAction_PostProcess.ChromaticAberration_Param.FastMode:
                            // FastMode
                            action.chromaticAberration_fastMode_override = true;
                            action.chromaticAberration_fastMode_value = bParam;
                            break;
                        default:
                            break;
                    }
                    break;
                // Depth Of Field
                case IW_GimmickAction_PostProcess.PostProcessTargetFlag.DepthOfField:
                    action.postProcessTarget |= IW_GimmickAction_PostProcess.PostProcessTargetFlag.DepthOfField;
                    // Depth of field: MaxBlurSize takes uiParam, while focus distance, aperture
                    // and focal length take fParam.
                    switch ((IW_GimmickAction_PostProcess.DepthOfField_Param)selectParam)
                    {
                        case IW_GimmickAction_PostProcess.DepthOfField_Param.Enable:
                            // Enable / Disable
                            action.depthOfField_enable = bParam;
                            break;
                        case IW_GimmickAction_PostProcess.DepthOfField_Param.FocusDistance:
                            // FocusDistance
                            action.depthOfField_FocusDistance_override = true;
                            action.depthOfField_FocusDistance_value = fParam;
                            break;
                        case IW_GimmickAction_PostProcess.DepthOfField_Param.Aperture:
                            // Aperture
                            action.depthOfField_Aperture_override = true;
                            action.depthOfField_Aperture_value = fParam;
                            break;
                        case IW_GimmickAction_PostProcess.DepthOfField_Param.FocalLength:
                            // FocalLength
                            action.depthOfField_FocalLength_override = true;
                            action.depthOfField_FocalLength_value = fParam;
                            break;
                        case IW_GimmickAction_PostProcess.DepthOfField_Param.MaxBlurSize:
                            // MaxBlurSize
                            action.depthOfField_MaxBlurSize_override = true;
                            action.depthOfField_MaxBlurSize_value = uiParam;
                            break;
                        default:
                            break;
                    }
                    break;
                // Grain
                case IW_GimmickAction_PostProcess.PostProcessTargetFlag.Grain:
                    action.postProcessTarget |= IW_GimmickAction_PostProcess.PostProcessTargetFlag.Grain;
                    // Grain: Colored takes bParam, while Intensity, Size and Luminance
                    // Contribution take fParam.
                    switch ((IW_GimmickAction_PostProcess.Grain_Param)selectParam)
                    {
                        case IW_GimmickAction_PostProcess.Grain_Param.Enable:
                            // Enable / Disable
                            action.grain_enable = bParam;
                            break;

                        case IW_GimmickAction_PostProcess.Grain_Param.Colored:
                            // Colored
                            action.grain_Colored_override = true;
                            action.grain_Colored_value = bParam;
                            break;
                        case IW_GimmickAction_PostProcess.Grain_Param.Intensity:
                            // Intensity
                            action.grain_Intensity_override = true;
                            action.grain_Intensity_value = fParam;
                            break;
                        case IW_GimmickAction_PostProcess.Grain_Param.Size:
                            // Size
                            action.grain_Size_override = true;
                            action.grain_Size_value = fParam;
                            break;
                        case IW_GimmickAction_PostProcess.Grain_Param.LuminanceContribution:
                            // Luminance Contribution
                            action.grain_LuminanceContribution_override = true;
                            action.grain_LuminanceContribution_value = fParam;
                            break;
                        default:
                            break;
                    }
                    break;
                // LensDistortion
                case IW_GimmickAction_PostProcess.PostProcessTargetFlag.LensDistortion:
                    action.postProcessTarget |= IW_GimmickAction_PostProcess.PostProcessTargetFlag.LensDistortion;
                    // Lens distortion: every value except Enable takes fParam, including the
                    // multipliers, the center coordinates and the scale.
                    switch ((IW_GimmickAction_PostProcess.LensDistortion_Param)selectParam)
                    {
                        case IW_GimmickAction_PostProcess.LensDistortion_Param.Enable:
                            // Enable / Disable
                            action.lensDistortion_enable = bParam;
                            break;
                        case IW_GimmickAction_PostProcess.LensDistortion_Param.Intensity:
                            // Intensity
                            action.lensDistortion_Intensity_override = true;
                            action.lensDistortion_Intensity_value = fParam;
                            break;
                        case IW_GimmickAction_PostProcess.LensDistortion_Param.X_Multiplier:
                            // X_Multiplier
                            action.lensDistortion_X_Multiplier_override = true;
                            action.lensDistortion_X_Multiplier_value = fParam;
                            break;
                        case IW_GimmickAction_PostProcess.LensDistortion_Param.Y_Multiplier:
                            // Y_Multiplier
                            action.lensDistortion_Y_Multiplier_override = true;
                            action.lensDistortion_Y_Multiplier_value = fParam;
                            break;
                        case IW_GimmickAction_PostProcess.LensDistortion_Param.Center_X:
                            // Center_X
                            action.lensDistortion_Center_X_override = true;
                            action.lensDistortion_Center_X_value = fParam;
                            break;
                        case IW_GimmickAction_PostProcess.LensDistortion_Param.Center_Y:
                            // Center_Y
                            action.lensDistortion_Center_Y_override = true;
                            action.lensDistortion_Center_Y_value = fParam;
                            break;
                        case IW_GimmickAction_PostProcess.LensDistortion_Param.Scale:
                            // Scale
                            action.lensDistortion_Scale_override = true;
                            action.lensDistortion_Scale_value = fParam;
                            break;
                        default:
                            break;
                    }
                    break;
                // Motionblur
                case IW_GimmickAction_PostProcess.PostProcessTargetFlag.Motionblur:
                    action.postProcessTarget |= IW_GimmickAction_PostProcess.PostProcessTargetFlag.Motionblur;
                    // Motion blur: SampleCount takes the signed iParam, and ShutterAngle takes
                    // fParam.
                    switch ((IW_GimmickAction_PostProcess.Motionblur_Param)selectParam)
                    {
                        case IW_GimmickAction_PostProcess.Motionblur_Param.Enable:
                            // Enable / Disable
                            action.motionblur_enable = bParam;
                            break;
                        case IW_GimmickAction_PostProcess.Motionblur_Param.ShutterAngle:
                            // ShutterAngle
                            action.motionblur_ShutterAngle_override = true;
                            action.motionblur_ShutterAngle_value = fParam;
                            break;
                        case IW_GimmickAction_PostProcess.Motionblur_Param.SampleCount:
                            // SampleCount
                            action.motionblur_SampleCount_override = true;
                            action.motionblur_SampleCount_value = iParam;
                            break;
                        default:
                            break;
                    }
                    break;
                // ScreenSpaceReflections
                case IW_GimmickAction_PostProcess.PostProcessTargetFlag.ScreenSpaceReflections:
                    action.postProcessTarget |= IW_GimmickAction_PostProcess.PostProcessTargetFlag.ScreenSpaceReflections;
                    // Screen-space reflections: Preset takes uiParam. The maximum march distance,
                    // distance fade and vignette all take iParam here.
                    switch ((IW_GimmickAction_PostProcess.ScreenSpaceReflections_Param)selectParam)
                    {
                        case IW_GimmickAction_PostProcess.ScreenSpaceReflections_Param.Enable:
                            // Enable / Disable
                            action.screenSpaceReflections_enable = bParam;
                            break;
                        case IW_GimmickAction_PostProcess.ScreenSpaceReflections_Param.Preset:
                            // Preset
                            action.screenSpaceReflections_Preset_override = true;
                            action.screenSpaceReflections_Preset_value = uiParam;
                            break;
                        case IW_GimmickAction_PostProcess.ScreenSpaceReflections_Param.MaximumMarchDistance:
                            // MaximumMarchDistance
                            action.screenSpaceReflections_MaximumMarchDistance_override = true;
                            action.screenSpaceReflections_MaximumMarchDistance_value = iParam;
                            break;
                        case IW_GimmickAction_PostProcess.ScreenSpaceReflections_Param.DistanceFade:
                            // DistanceFade
                            action.screenSpaceReflections_DistanceFade_override = true;
                            action.screenSpaceReflections_DistanceFade_value = iParam;
                            break;
                        case IW_GimmickAction_PostProcess.ScreenSpaceReflections_Param.Vignette:
                            // Vignette
                            action.screenSpaceReflections_Vignette_override = true;
                            action.screenSpaceReflections_Vignette_value = iParam;
                            break;
                        default:
                            break;
                    }
                    break;
                // Vignette
                case IW_GimmickAction_PostProcess.PostProcessTargetFlag.Vignette:
                    action.postProcessTarget |= IW_GimmickAction_PostProcess.PostProcessTargetFlag.Vignette;
                    // Vignette: Mode takes uiParam, Color takes colorParam, Center takes v2Param
                    // and Rounded takes bParam. Intensity, Smoothness and Roundness take fParam.
                    switch ((IW_GimmickAction_PostProcess.Vignette_Param)selectParam)
                    {
                        case IW_GimmickAction_PostProcess.Vignette_Param.Enable:
                            // Enable / Disable
                            action.vignette_enable = bParam;
                            break;
                        case IW_GimmickAction_PostProcess.Vignette_Param.Mode:
                            // Mode
                            action.vignette_Mode_override = true;
                            action.vignette_Mode_value = uiParam;
                            break;
                        case IW_GimmickAction_PostProcess.Vignette_Param.Color:
                            // Color
                            action.vignette_color_override = true;
                            action.vignette_color_value = colorParam;
                            break;
                        case IW_GimmickAction_PostProcess.Vignette_Param.Center:
                            // Center
                            action.vignette_Center_override = true;
                            action.vignette_Center_value = v2Param;
                            break;
                        case IW_GimmickAction_PostProcess.Vignette_Param.Intensity:
                            // Intensity
                            action.vignette_Intensity_override = true;
                            action.vignette_Intensity_value = fParam;
                            break;
                        case IW_GimmickAction_PostProcess.Vignette_Param.Smoothness:
                            // Smoothness
                            action.vignette_Smoothness_override = true;
                            action.vignette_Smoothness_value = fParam;
                            break;
                        case IW_GimmickAction_PostProcess.Vignette_Param.Roundness:
                            // Roundness
                            action.vignette_Roundness_override = true;
                            action.vignette_Roundness_value = fParam;
                            break;
                        case IW_GimmickAction_PostProcess.Vignette_Param.Rounded:
                            // Rounded
                            action.vignette_Rounded_override = true;
                            action.vignette_Rounded_value = bParam;
                            break;
                        default:
                            break;
                    }
                    break;
                // Targets that match no case leave postProcessTarget unchanged, but the action is
                // still executed below.
                default:
                    break;
            }
            // The trigger runs once, at the end, with the action holding the copied volume
            // settings plus at most one overridden value.
            ExecuteTrigger(gimmick, action);
        }
    }
}
