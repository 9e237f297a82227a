/*
 * Drives one VR hand controller each frame as a state machine. HandAction polls XR input for this
 * hand's role and moves the state between idle pointing, pressing a UI element, scrolling, holding
 * a picked-up UI, teleporting, holding a chat panel and camera zoom. In the idle state a trigger
 * press is routed by priority: first a grabbable UI handle, then a 3D UI element, then a bridge
 * gimmick. The stick meanwhile drives quick moves, snap turns, jumps or directional callbacks. The
 * state, the hit UI and the scroll targets live in the base class, and the setControllHand table
 * lets one hand read the other's position. Each frame is bracketed by the bridge gimmick's pre-hit
 * and post-hit calls.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR;
using UnityEngine.UI;
using UnityEngine.Events;
using Delta.Core;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;
using Delta.VtClient;
using Delta.VtClient.Gimmick;
using Delta.Webview;
using Frontier.VtClient;
using Frontier.VtClient.Gimmick;

namespace Delta.Device
{
    public class HandControllerVr : HandControllerBase
    {
        /// <summary>
        /// Multiplier from ray-origin movement (a local position delta) to scroll offset. A 0.002
        /// shift between frames becomes 0.002 × 2500 = 5 units of scroll.
        /// </summary>
        private const float scrollMagnification = 2500.0f;

        /// <summary>
        /// Looked up lazily in HandAction. Until XRInputManager.Instance is available, the whole
        /// frame's handling is skipped.
        /// </summary>
        protected XRInputManager xrInput = null;
        /// <summary>
        /// Required: HandAction returns before doing anything while this is null.
        /// </summary>
        [SerializeField]
        protected MoveControllerVr moveCtl = null;

        /// <summary>
        /// 選択したUI
        /// </summary>
        private UnityEngine.GameObject selectUI;
        /// <summary>
        /// Seconds that quickMoveFlag stays false after a quick move or snap turn, used by
        /// QuickMoveDelay.
        /// </summary>
        private float quickMoveDelay = 0.5f;
        /// <summary>
        /// Gate for stick movement. While false, quick moves, snap turns and the left hand's jump
        /// are skipped.
        /// </summary>
        protected bool quickMoveFlag = true;
        /// <summary>
        /// スクロールWebView
        /// </summary>
        protected UiColliderWebviewVR scrollWebView = null;

        /// <summary>
        /// Which physical hand this component reads. Every lookup here treats any value other than
        /// R as the left hand.
        /// </summary>
        [SerializeField]
        protected HandType handType = HandType.L;

        /// <summary>
        /// Result of PickupObjectCheck. The idle trigger handler only looks for a chat panel when
        /// the result is None, meaning nothing was held or pointed at.
        /// </summary>
        public enum eGimmickPickupCheck
        {
            None,       // 何もない
            Select,     // 選択された
            Remove    // 外された
        }

        /// <summary>
        /// Result of PickupUICheck; it picks which branch of the idle state runs.
        /// </summary>
        public enum eUIPickupCheck
        {
            None,
            HaveUI,
            HaveCameraUI,
        }

        /// <summary>
        /// Besides returning the hand, each call registers this controller with DeviceTypeManager
        /// under that hand. Registration is therefore repeated on every call, several times per
        /// frame.
        /// </summary>
        protected override HandType GetHandType()
        {
            if (handType == HandType.R)
            {
                SingletonMonoBehaviour<DeviceTypeManager>.Instance.SetHandControoller(HandType.R, this);
                return HandType.R;
            }
            SingletonMonoBehaviour<DeviceTypeManager>.Instance.SetHandControoller(HandType.L, this);
            return HandType.L;
        }

        /// <summary>
        /// Maps the hand to the XR device role used for every input query here: R gives
        /// RightHanded, everything else LeftHanded.
        /// </summary>
        protected InputDeviceRole GetDeviceRoleByHandType(HandType type)
        {
            if (type == HandType.R)
                return InputDeviceRole.RightHanded;

            return InputDeviceRole.LeftHanded;
        }

        /// <summary>
        /// Stores this controller in the shared setControllHand table at its hand's index, so
        /// SetPickupPlateSize can read both hands' positions. Max is skipped because it is not a
        /// usable index.
        /// </summary>
        void Start()
        {
            handReversType_ = GetReverseHandType(HandType.Non);
            HandType type = GetHandType();
            if (type != HandType.Max)
            {
                setControllHand[(int)type] = this;
            }
        }

        void Update()
        {
            HandAction();
        }

        /// <summary>
        /// Per-frame entry point, called from Update. ScrollInertia runs every frame whatever the
        /// state. The current state's case then runs and may set a different state for the next
        /// frame.
        /// </summary>
        public override void HandAction()
        {
            if (null == xrInput)
            {
                xrInput = XRInputManager.Instance;
                if (null == xrInput)
                {
                    return;
                }
            }
            if (null == moveCtl)
            {
                return;
            }

            // PreGimmickHit here and PostGimmickHit at the end wrap all state handling, so this
            // hand's gimmick checks happen between them.
            if (SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick != null)
                SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.PreGimmickHit(GetHandType());

            ScrollInertia();

            switch (state)
            {
                case State.Non:
                    {
                        // Camera UI and normal UI held by this hand both report HaveUI.
                        var uiPickupResult = PickupUICheck();

                        switch (uiPickupResult)
                        {
                            case eUIPickupCheck.None:
                                //トリガーを押された状態で判定する
                                UiSelect();
                                if (xrInput.GetTriggerDown(GetDeviceRoleByHandType(handType)))
                                {
                                    // Runs before any branch, so the press is recorded even when
                                    // nothing is hit.
                                    SetPrevDown();
                                    //UIを掴む
                                    if (PickUpUIManagerVR.CheckHitUIHandle(nowHitUi, nowHitVRKey))
                                    {
                                        // The grab consumes this press. WaitRelease stops the same
                                        // trigger hold from starting another action until it is
                                        // released.
                                        PickUpUIManagerVR.Instance.PickedUpUI(nowHitUi, nowHitVRKey, handType);
                                        state = State.WaitRelease;
                                    }
                                    //な行UIを掴む
                                    else if (UI3DColChecker.CheckHitUI(nowHitUi, nowHitVRKey))
                                    {
                                        if (nowHitUi)
                                        {
                                            // Pointer-down fires right away. The matching ActionUp
                                            // in the Up state only runs if the trigger is released
                                            // while still pointing at the object stored in
                                            // selectUI.
                                            nowHitUi.ButtonAction_pointerdown();
                                        }
                                        if (nowHitUi)
                                        {
                                            selectUI = nowHitUi.gameObject;
                                        }
                                        else
                                        if (nowHitVRKey)
                                        {
                                            selectUI = nowHitVRKey.gameObject;
                                        }
                                        state = State.Down;
                                    }
                                    // ギミックを掴む
                                    else if (SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick != null &&
                                             moveCtl.EnableBridgeGimmick)
                                    {
                                        // If this hand already holds a gimmick, the press drops
                                        // it; if it is pointing at one, the press executes it.
                                        // Only when neither applies is the hit object checked for
                                        // a chat panel.
                                        eGimmickPickupCheck check = PickupObjectCheck();
                                        if (check == eGimmickPickupCheck.None)
                                        {
                                            if (IW_BridgeGimmick.HitObject != null)
                                            {
                                                if (IW_BridgeGimmick.HitObject.GetComponent<IW_PickupableChat>() != null)
                                                {
                                                    // Enters PickupPanel only when the object has
                                                    // IW_PickupableChat and ReversHandSelectObject
                                                    // accepts it.
                                                    if (ReversHandSelectObject(IW_BridgeGimmick.HitObject))
                                                    {
                                                        SetPickupPlateSize();
                                                        state = State.PickupPanel;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                // Movement input is read after the trigger handling in the same
                                // frame. With control disabled, the stick fires the directional
                                // callbacks instead.
                                if (moveCtl.EnableControl)
                                {
                                    //移動パッド的な判定処理
                                    if (handType == HandType.L)
                                    {
                                        HandActionLeft();
                                    }
                                    else
                                    {
                                        HandActionRight();
                                    }
                                }
                                else
                                {
                                    EnableControlPadStick();
                                }

                                //メニューボタン押したら消す
                                if (xrInput.GetDeviceMenuDown(GetDeviceRoleByHandType(handType)))
                                {
                                    MenuAction();
                                }
                                break;
                            case eUIPickupCheck.HaveUI:
                                // @ UI持っている間は判定を表示しない
                                {
                                    SetLineActive(false);
                                    SetUiPointObjectActive(false);
                                }

                                // A trigger press while holding a UI releases it, and the state
                                // then waits for the trigger to come up.
                                if (xrInput.GetTriggerDown(GetDeviceRoleByHandType(handType)))
                                {
                                    PickUpUIManagerVR.Instance.RemoveUI(nowHitUi, nowHitVRKey, handType);
                                    state = State.WaitRelease;

                                }
                                if (moveCtl.EnableControl)
                                {
                                    //移動パッド的な判定処理
                                    if (handType == HandType.L)
                                    {
                                        HandActionLeft();
                                    }
                                    else
                                    {
                                        HandActionRight();
                                    }
                                }
                                else
                                {
                                    EnableControlPadStick();
                                }

                                //メニューボタン押したら消す
                                if (xrInput.GetDeviceMenuDown(GetDeviceRoleByHandType(handType)))
                                {
                                    MenuAction();
                                }
                                break;
                            case eUIPickupCheck.HaveCameraUI:
                                // @ UI持っている間は判定を表示しない
                                {
                                    SetLineActive(false);
                                    SetUiPointObjectActive(false);
                                }

                                //更新をやめる
                                if (xrInput.GetTriggerDown(GetDeviceRoleByHandType(handType)))
                                {
                                    PickUpUIManagerVR.Instance.RemoveUI(nowHitUi, nowHitVRKey, handType);
                                    state = State.WaitRelease;

                                }
                                if (moveCtl.EnableControl)
                                {
                                    //移動パッド的な判定処理
                                    if (handType == HandType.L)
                                    {
                                        HandActionLeft();
                                    }
                                    else
                                    {
                                        HandActionRight();
                                    }
                                }
                                else
                                {
                                    EnableControlPadStick();
                                }

                                //メニューボタン押したら消す
                                if (xrInput.GetDeviceMenuDown(GetDeviceRoleByHandType(handType)))
                                {
                                    MenuAction();
                                }
                                break;
                        }


                    }
                    break;
                case State.Down:
                    {
                        UiSelect();
                        // Release is checked before scrolling, so if both hold in one frame the
                        // state ends at Scroll. The || short-circuits: the slider check runs only
                        // if IsScroll returns false, and the web view check only if both return
                        // false.
                        if (xrInput.GetTriggerUp(GetDeviceRoleByHandType(handType)))
                        {
                            state = State.Up;
                        }
                        if (IsScroll() ||
                            IsScrollSlider() ||
                            IsScrollWebView())
                        {
                            state = State.Scroll;
                        }
                    }
                    break;
                case State.Up:
                    {   // 点を止めた時の一回更新
                        // selectUI is cleared afterward either way, so the next press starts
                        // fresh.
                        if (nowHitUi)
                        {
                            if (selectUI == nowHitUi.gameObject)
                            {
                                UI3DColChecker.ActionUp(ref nowHitUi, ref nowHitVRKey);
                            }
                        }
                        else
                        if (nowHitVRKey)
                        {
                            if (selectUI == nowHitVRKey.gameObject)
                            {
                                UI3DColChecker.ActionUp(ref nowHitUi, ref nowHitVRKey);
                            }
                        }
                        selectUI = null;

                        state = State.Non;
                    }
                    break;
                case State.WaitRelease:
                    {
                        // @ UI持っている間は判定を表示しない
                        {
                            SetLineActive(false);
                            SetUiPointObjectActive(false);
                        }

                        //トリガーを離したら処理できるようにする
                        if (xrInput.GetTriggerUp(GetDeviceRoleByHandType(handType)))
                        {
                            state = State.Non;
                        }

                    }
                    break;
                case State.Teleport:
                    {
                        //ワープ
                        moveCtl.OnMoveInput = true;
                        SetLineActive(false);
                        SetUiPointObjectActive(false);
                        // While standing, the navigation target is updated every frame the trigger
                        // is held. OnMoveInput stays true until the release below.
                        if (SingletonMonoBehaviour<MoveManager>.Instance.IsStanding)
                        {
                            SingletonMonoBehaviour<MoveManager>.Instance.IsTeleport = true;
                            moveCtl.MoveNav();
                        }

                        // TeleportRelease is virtual and by default ends the teleport when the
                        // trigger comes up. On release it reparents to the VR move controller,
                        // restores the camera layer and calls MoveTarget(false), then returns to
                        // Non.
                        if (TeleportRelease())
                        {
                            SingletonMonoBehaviour<MoveManager>.Instance.IsTeleport = false;
                            SingletonMonoBehaviour<MoveManager>.Instance.SetParentObjectVRMoveController();
                            ChangeCameraDispLayer(false);
                            moveCtl.MoveTarget(false);

                            state = State.Non;
                            moveCtl.OnMoveInput = false;
                        }
                    }

                    break;
                case State.Scroll:
                    {
                        // On trigger up both scroll targets are dropped before StateNon. Otherwise
                        // the drag keeps scrolling every frame.
                        if (xrInput.GetTriggerUp(GetDeviceRoleByHandType(handType)))
                        {
                            scrollSlider = null;
                            scrollWebView = null;
                            StateNon();
                        }
                        else
                        {
                            Scroll();
                        }
                    }
                    break;
                case State.PickupPanel:
                    {
                        // Runs HandActionRight whichever hand this is. It keeps resizing the panel
                        // between both hands until IsHandChatPanelSelect reports false.
                        UiSelect();
                        // @ ギミックを掴む
                        if (SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick != null)
                        {
                            PickupObjectCheck();
                        }

                        HandActionRight();

                        if (IsHandChatPanelSelect() == false)
                        {
                            state = State.Non;
                        }
                        else
                        {
                            SetPickupPlateSize();
                        }
                    }
                    break;
                case State.CameraZoomIn:
                    {
                        SetLineActive(false);
                        SetUiPointObjectActive(false);

                        //スティックを離したら
                        if (xrInput.GetPadStickUp(GetDeviceRoleByHandType(handType)))
                        {
                            state = State.Non;
                        }
                    }
                    break;
                case State.CameraZoomOut:
                    {
                        SetLineActive(false);
                        SetUiPointObjectActive(false);

                        //スティックを離したら
                        if (xrInput.GetPadStickUp(GetDeviceRoleByHandType(handType)))
                        {
                            state = State.Non;
                        }
                    }
                    break;
            }

            if (SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick != null)
                SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.PostGimmickHit(GetHandType());

        }

        protected virtual void HandActionLeft()
        {
            // During the delay after a move, both the quick move and the jump are skipped.
            if (!quickMoveFlag)
            {
                return;
            }

            Vector2 keypos = xrInput.GetPadStickValue(GetDeviceRoleByHandType(handType));
            QuickMoveByPos(keypos);

            //ジャンプするとき
            if (xrInput.GetPrimaryDown(GetDeviceRoleByHandType(handType)))
            {
                moveCtl.Jump();
            }


        }

        protected virtual void HandActionRight()
        {
            Vector2 keypos = xrInput.GetPadStickValue(GetDeviceRoleByHandType(handType));

            //ジャンプするとき
            if (xrInput.GetPrimaryDown(GetDeviceRoleByHandType(handType)))
            {
                moveCtl.Jump();
            }

            // Teleport is blocked while either hand holds a camera UI; the jump above still runs.
            if (PickUpUIManagerVR.Instance.isCameraUIPickedUp(HandType.L) ||
                PickUpUIManagerVR.Instance.isCameraUIPickedUp(HandType.R)
                )
            {
                // @ カメラUIを持っている間はテレポートしない
            }
            //トリガーを押したらテレポートする
            else
            if (xrInput.GetTriggerDown(GetDeviceRoleByHandType(handType)))
            {
                // The teleport starts from this controller's transform and switches the camera
                // display layer. HandAction's Teleport case takes over from the next frame.
                moveCtl.SetMoveNavTransform(transform);
                ChangeCameraDispLayer(true);
                state = State.Teleport;
            }

            // Teleport is checked before this gate, so it still works during the quick move delay.
            if (!quickMoveFlag)
            {
                return;
            }

            //右にスティックが押され
            if (keypos.x > 0.7f)
            {
                moveCtl.TurnHeadCenter(30);
                StartCoroutine(QuickMoveDelay());
            }
            //左にスティックが押された
            if (keypos.x < -0.7f)
            {
                moveCtl.TurnHeadCenter(-30);
                StartCoroutine(QuickMoveDelay());
            }
        }

        /// <summary>
        /// テレポートしているときの 解除判定
        /// </summary>
        /// <returns></returns>
        protected virtual bool TeleportRelease()
        {
            return xrInput.GetTriggerUp(GetDeviceRoleByHandType(handType));
        }

        //スティックで押した方向に移動する関数
        protected void QuickMoveByPos(Vector2 keypos)
        {

            //前にスティックを押したら前移動する
            if (keypos.y > keypos.x &&
               keypos.y > -keypos.x)
            {
                // The diagonals y = x and y = -x split the stick into four quarters, one per
                // direction. For example, (0.2, 0.9) has y > x and y > -x, so it moves forward.
                // The four tests exclude each other, so at most one move and one delay start per
                // call. A centred stick (0, 0), or a point exactly on a diagonal, matches none of
                // them.
                moveCtl.QuickMove(MoveControllerVr.QuickMoveType.Forward);
                StartCoroutine(QuickMoveDelay());
            }

            //後ろにスティックを押したら後ろに移動する
            if (keypos.y < keypos.x &&
                keypos.y < -keypos.x)
            {
                moveCtl.QuickMove(MoveControllerVr.QuickMoveType.Backward);
                StartCoroutine(QuickMoveDelay());
            }

            //左にスティックが押されたら
            if (keypos.y > keypos.x &&
                keypos.y < -keypos.x)
            {
                moveCtl.QuickMove(MoveControllerVr.QuickMoveType.Left);
                StartCoroutine(QuickMoveDelay());
            }

            //右にスティックが押されたら
            if (keypos.y < keypos.x &&
                keypos.y > -keypos.x)
            {
                moveCtl.QuickMove(MoveControllerVr.QuickMoveType.Right);
                StartCoroutine(QuickMoveDelay());
            }

        }

        /// <summary>
        /// メニュー設定にアクセス
        /// </summary>
        private void MenuAction()
        {
            // Acts only in the Normerel_Main scene. It forwards the menu button to CommonMenu and
            // PopupManager when they exist, and brings the web view to the front when its display
            // area object is set.
            if (SceneManager.Instance.CurrentScene == SceneManager.SceneName.Normerel_Main)
            {
                if (MenuSingleton<CommonMenu>.Instance)
                {
                    MenuSingleton<CommonMenu>.Instance.MenuButton();
                }
            }

            if (SceneManager.Instance.CurrentScene == SceneManager.SceneName.Normerel_Main)
            {
                if (PopupManager.Instance)
                {
                    PopupManager.Instance.MenuButton();
                }
            }

            if (SceneManager.Instance.CurrentScene == SceneManager.SceneName.Normerel_Main)
            {
                if (WebviewControl.Instance.IndicateAreaObj)
                {
                    WebviewControl.Instance.SetWebviewFront();
                }
            }
        }

        /// <summary>
        /// 移動の合間にDelayを入れるコルーチン。
        /// </summary>
        /// <returns></returns>
        protected IEnumerator QuickMoveDelay()
        {
            // Callers start this only after finding quickMoveFlag true. The toggles therefore turn
            // the gate off for quickMoveDelay seconds and then back on.
            quickMoveFlag = !quickMoveFlag;
            yield return new WaitForSeconds(quickMoveDelay);
            quickMoveFlag = !quickMoveFlag;
        }

        /// <summary>
        /// Works as a toggle for the bridge gimmick. An object this hand holds (pickupObject_ at
        /// this hand's index) is removed first; otherwise a gimmick under the pointer is executed.
        /// </summary>
        eGimmickPickupCheck PickupObjectCheck()
        {
            // @ 持っている
            if (SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.isPickedUp(GetHandType()) == true)
            {
                SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.Remove(SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.pickupObject_[(int)GetHandType()]);
                return eGimmickPickupCheck.Remove;
            }
            else
            // @ 選択している
            if (SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.IsHittingGimmick(GetHandType()) == true)
            {
                SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.UpdateGimmickExecute(GetHandType());
                return eGimmickPickupCheck.Select;
            }

            return eGimmickPickupCheck.None;
        }

        /// <summary>
        /// Places the object IW_BridgeGimmick returns for handReversType_ midway between the left
        /// and right controllers, and sets its scale to the vector between them. Example: L at
        /// (0,1,0) and R at (0.4,1.2,0) give v = (0.4,0.2,0), position (0.2,1.1,0) and scale
        /// (0.4,0.2,0). It changes nothing and returns false in the Non state, when there is no
        /// object, or when either hand is not registered.
        /// </summary>
        bool SetPickupPlateSize()
        {
            if (state == State.Non)
            {
                return false;
            }

            GameObject obj = IW_BridgeGimmick.instance.GetPickUpObject(handReversType_);
            if (obj == null)
            {
                return false;
            }

            HandControllerBase hand0 = setControllHand[(int)HandType.L];
            HandControllerBase hand1 = setControllHand[(int)HandType.R];
            if (hand0 == null || hand1 == null)
            {
                return false;
            }
            Vector3 v = hand1.transform.position - hand0.transform.position;
            Vector3 pos = hand0.transform.position + v * 0.5f;
            obj.transform.position = pos;
            obj.transform.localScale = v;

            return true;
        }

        /// <summary>
        /// UIのピックアップチェック
        /// </summary>
        /// <returns></returns>
        eUIPickupCheck PickupUICheck()
        {
            //カメラモードのUIのピックアップチェック
            if (PickUpUIManagerVR.Instance.isCameraUIPickedUp(GetHandType()))
            {
                return eUIPickupCheck.HaveUI;
            }

            //UIのピックアップチェック
            if (PickUpUIManagerVR.Instance.isUIPickedUp(GetHandType()))
            {
                return eUIPickupCheck.HaveUI;
            }

            return eUIPickupCheck.None;
        }


        /// <summary>
        /// コントローラーベースの
        /// </summary>
        public void EnableControlPadStick()    // @ for VR
        {
            // Fires a directional callback when one axis passes ±0.7 while the other stays inside
            // ±0.3. For example, (0.8, 0.1) invokes RightCallback and (0.8, 0.5) invokes none.
            // There is no edge detection, so a held stick invokes its callback every frame.
            Vector2 keypos = xrInput.GetPadStickValue(GetDeviceRoleByHandType(handType));
            if (keypos.y > 0.7f && keypos.x < 0.3f && keypos.x > -0.3f)
            {
                UpCallback?.Invoke();
            }
            if (keypos.y < -0.7f && keypos.x < 0.3f && keypos.x > -0.3f)
            {
                DownCallback?.Invoke();
            }
            if (keypos.x < -0.7f && keypos.y < 0.3f && keypos.y > -0.3f)
            {
                LeftCallback?.Invoke();
            }
            if (keypos.x > 0.7f && keypos.y < 0.3f && keypos.y > -0.3f)
            {
                RightCallback?.Invoke();
            }
        }

        /// <summary>
        /// スクロールの設定をするための判定
        /// </summary>
        /// <returns></returns>
        protected bool IsScrollSlider()
        {
            //RayTargetチェック
            if (null == rayTarget)
            {
                rayTarget = transform;
            }

            // A slider scroll starts only after the ray origin has moved more than 0.005 from
            // PrevDownPos (5 after the ×1000) and the pointed UI has a UiColliderSlider.
            if ((rayTarget.localPosition - PrevDownPos).magnitude * 1000f > 5.0f)
            {
                if (nowHitUi)
                {
                    //スクロールスライダーを持っているか
                    UiColliderSlider webview = ((Component)nowHitUi.transform).GetComponent<UiColliderSlider>();
                    //Scrollのチェック
                    if (!webview)
                    {
                        return false;
                    }
                    scrollSlider = webview;

                    SetLineActive(true);
                    SetUiPointObjectActive(true);
                    return true;
                }
            }

            return false;
        }

        protected bool IsScrollWebView()
        {
            //RayTargetチェック
            if (null == rayTarget)
            {
                rayTarget = transform;
            }

            // Works like IsScrollSlider but looks for UiColliderWebviewVR and uses a larger
            // threshold of 0.02.
            if ((rayTarget.localPosition - PrevDownPos).magnitude * 1000f > 20.0f)
            {
                if (nowHitUi)
                {
                    //スクロールWebviewを持っているか
                    UiColliderWebviewVR webview = ((Component)nowHitUi.transform).GetComponent<UiColliderWebviewVR>();
                    //Scrollのチェック
                    if (!webview)
                    {
                        return false;
                    }
                    scrollWebView = webview;

                    SetLineActive(true);
                    SetUiPointObjectActive(true);
                    return true;
                }
            }

            return false;
        }

        protected override void Scroll()
        {
            if (null == rayTarget)
            {
                rayTarget = transform;
            }
            Ray ray = new Ray(rayTarget.position, rayTarget.forward);
            // Rayの当たったものの情報を入れるための箱
            RaycastHit hit;

            // "UI"レイヤーのみ検出するようにする
            int layerMask = LayerMask.GetMask("UI");

            //線の描画
            SetLinePos(0, transform.position);

            // The per-frame movement of the ray origin. z is dropped, so only x and y move
            // content. PrevAccelerator is updated after use, so each frame applies only that
            // frame's movement.
            Vector3 addVal = rayTarget.localPosition - PrevAccelerator;

            addVal.z = 0f;

            //スクロールをする
            if (scrollObj && !scrollSlider)
            {
                addVal.x *= ScrollVerticalHorizontal.x;
                addVal.y *= ScrollVerticalHorizontal.y;
                scrollObj.localPosition += addVal * scrollMagnification;
            }

            //Wscrollの上にいる時は、Wscollにも反映
            if (scrollSlider)
            {
                scrollSlider.Scroll(addVal * scrollMagnification);
            }
            //Wscrollの上にいる時は、Wscollにも反映
            if (scrollWebView)
            {
                scrollWebView.Scroll(addVal * scrollMagnification);
            }
            PrevAccelerator = rayTarget.localPosition;

            //Layerマスク付きでレイを打つ
            if (Physics.Raycast(ray, out hit, 30f, layerMask))
            {
                //線の変形
                SetLinePos(1, hit.point);
                SetUiPointObjectPos(hit);
                SetUiPointObjectActive(true);
            }
            else
            {
                //レイの先に仮の点をおく
                Vector3 straightTransform = rayTarget.position + rayTarget.forward * 30f;
                SetLinePos(1, straightTransform);

                SetUiPointObjectActive(false);
            }
        }
    }
}
