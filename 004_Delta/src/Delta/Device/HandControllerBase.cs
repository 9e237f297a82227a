/*
 * Base for pointer-style hand controllers. A ray from rayTarget, or from the controller's own
 * transform, finds 3D UI or selectable gimmicks, and the LineRenderer and cursor object show where
 * it points. Drag scrolling of UI scroll views shares state across calls: SetPrevDown records the
 * press position, and IsScroll starts a scroll once the hand moves past a threshold and finds the
 * view. Scroll then moves the view by each frame's hand movement, StateNon turns the last movement
 * into inertia, and ScrollInertia lets that velocity decay. Static members, such as the exit
 * action list, are shared by every controller instance.
 */
using System;
using System.Collections.Generic;
using Cinemachine;
using Delta.Core.Utility;
using Delta.Core.Test;
using Frontier.VtClient.Gimmick;
using Frontier.VtClient.Cinematography;
using Delta.Avatar;
using Delta.Ui.Common;
using Delta.Ui.GameMenu.Jukebox;
using Delta.VtClient;
using Delta.VtClient.Gimmick;
using Delta.VtClient.Teleporter;
using Delta.Device;
using I2.Loc;
using UnityEngine;
using Delta.Ui.GameMenu;

namespace Delta.Device
{
public class HandControllerBase : MonoBehaviour
{
    /// <summary>
    /// Duplicates are ignored, so an action appears in the shared list at most once.
    /// </summary>
    public static void AddExitProcess(System.Action a)
    {
        if (! OtherExitProcess.Contains(a))
        {
            OtherExitProcess.Add(a);
        }
    }

    /// <summary>
    /// Removing an action that isn't listed has no effect.
    /// </summary>
    public static void RemoveExitEvent(System.Action a)
    {
        if (OtherExitProcess.Contains(a))
        {
            OtherExitProcess.Remove(a);
        }
    }

    public virtual void HandAction(){}

    public delegate void ButtonCallBack();
    public ButtonCallBack UpCallback { get; set; }
    public ButtonCallBack DownCallback { get; set; }
    public ButtonCallBack LeftCallback { get; set; }
    public ButtonCallBack RightCallback { get; set; }

    public bool isEnableSelectGimmik { get; set; } = true;

    /// <summary>
    /// NONE and None are aliases of Non. Max is not a hand, and GetReverseHandType treats it like
    /// Non.
    /// </summary>
    public enum HandType
    {
        Non,
        L,
        R,
        Max,
        NONE = Non, None = Non,
    }

    protected static List<System.Action> OtherExitProcess = new List<System.Action>();

    // 自分を含む２つのコントローラ[0],[1]と、使用可否を時分する為だけの用途で配列３つ分[2]に固定(^^)v
    protected static HandControllerBase[] setControllHand = new HandControllerBase[3];

    public virtual void SetHousingMode() { }
    
    #region State
    /// <summary>
    /// Converts local hand movement into scroll-view units: 0.004 of movement becomes 10 units.
    /// </summary>
    const float scrollMagnification = 2500;
    protected const float ClickActionLength = 4.0f;
    protected bool clickActionEnabled_ = false;
    protected Vector3 clickActionStartPosition_ = Vector3.zero;

    protected enum State
    {
        Non,            // コントローラー操作を受けつけない
        Down,           // Down開始
        Up,             // Upした
        Teleport,       // テレポート
        Have,           // 掴んでいる
        WaitRelease,    // 掴んでいるけどUpを待ってリリースする
        Scroll,         // スクロールする
        PickupPanel,    // ピックアップしているPanel選択してる
        CameraZoomIn,   // カメラズームイン
        CameraZoomOut,  // カメラズームアウト
    }

    /// <summary>
    /// StateNon sets this back to Non; subclasses move it to other values such as Teleport.
    /// </summary>
    protected State state = State.Non;
    #endregion

    [SerializeField] protected Transform rayTarget = null; //レイを飛ばす場所のマニュアル手動指定
    [SerializeField] protected LineRenderer line = null;   //デバッグ用Laiコピーレンダラ

    protected UiColliderBase nowHitUi = null;
    protected VRUIParts.Key nowHitVRKey = null;
    protected GameObject refPickupObject_ = null;
    protected Transform scrollObj = null;

    /// <summary>
    /// PrevDownPos is the press position used by IsScroll's threshold, and PrevAccelerator is the
    /// last position used for per-frame scroll movement. Both are in rayTarget's local space, and
    /// ResetScroll zeroes them.
    /// </summary>
    protected Vector3 PrevDownPos = Vector3.zero;
    protected Vector3 inertiaVel = Vector3.zero;
    protected Vector3 PrevAccelerator = Vector3.zero;
    protected Vector2 ScrollVerticalHorizontal = Vector2.zero;
    /// <summary>
    /// Speed lost per second by scroll inertia: at 100, an inertia of 125 units per second stops
    /// after 1.25 seconds.
    /// </summary>
    protected float LinerDrag = 100f;
    protected UiColliderSlider scrollSlider = null;
    /// <summary>
    /// Defaults to Non; the helpers below that read it query the pickup held by that hand.
    /// </summary>
    protected HandType handReversType_ = HandType.Non;        //どっちの手が逆か（LとRは逆の意味だが[が判別は楽なように）

    /// <summary>
    /// 反転手の判別
    /// </summary>
    protected HandType GetReverseHandType(HandType isHand = HandType.Non)
    {
        var hand = HandType.Non;

        // With no argument, or with Non or Max, the controller's own hand from GetHandType is
        // used. The base returns Non, so the result is Non unless a subclass overrides it; L gives
        // R, and R gives L.
        switch (isHand)
        {
            case HandType.Non:
            case HandType.Max:
                hand = GetHandType();
                break;
            default:
                hand = isHand;
                break;
        }

        switch (hand)
        {
            case HandType.Non:
            case HandType.Max:
                return HandType.Non;

            default:
                if (HandType.L == hand)
                    return HandType.R;

                // 一応逆の意味だが
                else
                    return HandType.L;
        }
    }

    /// <summary>
    /// 反対の手の場合は、掴めないフラグ
    /// </summary>
    protected bool ReversHandSelectObject(GameObject hitObj)
    {
        // True only when the hand named by handReversType_ is holding this very object.
        var grabObj = IW_BridgeGimmick.instance.GetPickUpObject(handReversType_);
        if (grabObj == null)
            return false;

        if (grabObj == hitObj)
            return true;

        return false;
    }

    /// <summary>
    ///  Type がチャットパネルか
    /// </summary>
    protected bool IsHandChatPanelSelect(HandType type)
    {
        // IW_BridgeGimmickのpickupObject_を使う
        // これは　PickupObject()で挙げてたものだから　TargetShowする前から投げられてると無意味(^^;
        var grabObj = IW_BridgeGimmick.instance.GetPickUpObject(type);
        if (grabObj == null)
            return false;

        // A held object counts as a chat panel only if it has an IW_PickupableChat component.
        var chat = grabObj.GetComponent<IW_PickupableChat>();
        if (chat == null)
            return false;

        return true;
    }

    /// <summary>
    ///  反対の手がチャットパネルか
    /// </summary>
    protected bool IsHandChatPanelSelect()
    {
        return IsHandChatPanelSelect(handReversType_);
    }

    /// <summary>
    /// Hand Type を返す
    /// </summary>
    protected virtual HandType GetHandType()
    {
        // Subclasses override this; the base reports Non.
        return HandType.Non;
    }

    private bool IsRayCheckClient(Ray ray, out RaycastHit hit)
    {
        // Casts 30 units against the default layer mask, so any collider can be hit; hit is reset
        // first so that it is defined on a miss.
        hit = new RaycastHit();
        // Rayの長さを取得
        float rayLength = 30;

        // ブリッジギミックでピックアップ判定がとれない場合はUIの当たり判定チェックをする
        return Physics.Raycast(ray, out hit, rayLength);
    }

    protected virtual void UiSelect()
    {
        bool hitCheck = false;

        if (null == rayTarget)
        {
            // Falls back to the controller's own transform when no ray origin is assigned;
            // SetLinePos and the scroll methods depend on rayTarget being set.
            rayTarget = transform;
        }

        // ray作成
        Ray ray = new Ray(rayTarget.position, rayTarget.forward);

        // Line points are given in world space here, and SetLinePos converts them to rayTarget's
        // local space.
        SetLinePos(0, transform.position);

        RaycastHit hit;
        if (IsRayCheckClient(ray, out hit))
        {
            // Fills nowHitUi and nowHitVRKey from the hit; these persist after the call, and
            // IsScroll reads nowHitUi.
            UI3DColChecker.GetRayHit(hit, ref nowHitUi, ref nowHitVRKey);

            if (UI3DColChecker.CheckHitUI(nowHitUi, nowHitVRKey))
            {
                SetLinePos(1, hit.point);    //UI線、見えるようにする
                SetUiPointObjectPos(hit);
                SetLineActive(true);
                SetUiPointObjectActive(true);
                // A UI hit records the current local position as the baseline that Scroll measures
                // from.
                PrevAccelerator = rayTarget.localPosition;

                hitCheck = true;
            }
            else
            {
                // When the hit isn't UI, the references are cleared. Gimmick selection is then
                // tried with the same ray and this controller's hand type, but only if selection
                // is enabled and a bridge gimmick exists.
                UI3DColChecker.NullRay(ref nowHitUi, ref nowHitVRKey);

                if (isEnableSelectGimmik == true && IW_Bridge.Instance.BridgeGimmick != null)
                {
                    var hitPos = Vector3.zero;

                    hitCheck = IW_Bridge.Instance.BridgeGimmick.UpdateGimmickSelect(
                         ray, false, out hitPos, GetHandType(), 10);

                    if (hitCheck == true)
                    {
                        SetLinePos(1, hitPos);
                        SetUiPointObjectPos(hit);
                        SetLineActive(true);
                        SetUiPointObjectActive(true);
                    }
                }
            }
        }
        else
        {
            UI3DColChecker.NullRay(ref nowHitUi, ref nowHitVRKey);
        }

        // With nothing hit, the line shrinks to a stub ending 0.1 units ahead of the controller
        // when CameraRigScale is 1, and the cursor is hidden.
        if (!hitCheck)
        {
            //Controllerのレイを出す処理
            SetLinePos(1, transform.position + rayTarget.forward * 0.1f * MoveController.Instance.CameraRigScale);
            SetLineActive(true);
            SetUiPointObjectActive(false);
        }
    }

    /// <summary>
    ///    Line Object SetActive
    /// </summary>
    public void SetLineActive(bool f)
    {
        // Check
        if (line == null)
        {
            return;
        }

        // global change check
        if (line.enabled == f)
        {
            return;
        }

        // global change set
        line.enabled = f;
    }

    /// <summary>
    ///    Line Object に Pos を設定
    /// </summary>
    public void SetLinePos(int n, Vector3 pos)
    {
        // Check
        if (line == null)
        {
            return;
        }

        // Requires rayTarget to be non-null; the callers in this class assign it first.
        Vector3 p = rayTarget.transform.InverseTransformPoint(pos);

        // global change set
        line.SetPosition(n, p);
    }

    /// <summary>
    ///    Ui Point Object SetActive
    /// </summary>
    public void SetUiPointObjectActive(bool f)
    {
        // Check
        if (uiPointObject == null)
        {
            return;
        }

        // global change set
        uiPointObject.SetActive(f);
    }

    [SerializeField] protected GameObject uiPointObject = null;     //カーソル用画像
    /// <summary>
    ///    Ui Point Object に Pos を設定
    /// </summary>
    /// <param name="hitData"> RaycastHit data </param>
    public void SetUiPointObjectPos(RaycastHit hitData)
    {
        // Check
        if (uiPointObject == null)
        {
            return;
        }

        // global change set
        uiPointObject.transform.position =hitData.point;
        // Turns the cursor so that its forward axis lies along the surface normal at the hit.
        uiPointObject.transform.rotation = Quaternion.FromToRotation(Vector3.forward, hitData.normal);
    }



    /// <summary>
    /// 初期化
    /// </summary>
    protected void ResetScroll()
    {
        PrevDownPos = Vector3.zero;
        PrevAccelerator = Vector3.zero;
    }

    /// <summary>
    ///  掴んだ状態
    /// </summary>
    protected virtual void SetPrevDown()
    {
        if (null == rayTarget)
        {
            rayTarget = transform;
        }

        // Also clears any remaining inertia, so a new press stops a coasting scroll.
        PrevDownPos = rayTarget.localPosition;
        inertiaVel = Vector3.zero;
    }

    /// <summary>
    /// スクロールできるかどうかの検査(前回の位置をチェックし移動してきたら)
    /// </summary>
    protected virtual bool IsScroll()
    {
        if (null == rayTarget)
        {
            rayTarget = transform;
        }


        // The factor 1000 and limit 20 mean more than 0.02 local units of travel since the press;
        // for example, 0.03 gives 30 and passes. A UI hit must also be current.
        if (((rayTarget.localPosition - PrevDownPos).magnitude * 1000
            > 20f) && nowHitUi)
        {
            //-----------------------------------
            // Scroll Supportコード
            //-----------------------------------

            UiColliderScrollView sv = null;

            // 基底から10レベルgetcomponentしていく（気持ち早く）
            var t = nowHitUi.transform.parent;

            // Checks up to ten ancestors, starting from the hit UI's parent. It stops at the first
            // ScrollView found, or before a transform that has no parent.
            for (int i = 0; i < 10; ++i)
            {
                if (!t.transform.parent)
                    break;

                sv = t.GetComponent<UiColliderScrollView>();
                if (sv)
                    break;

                t = t.transform.parent;
            }

            if (!sv)
                return false;

            // Vertical keeps only y movement, while horizontal keeps only x and flips its sign
            // through Vector2.left. Any other state keeps the mask from an earlier scroll.
            if (sv.ScrollState == UiColliderScrollView.State.ScrollViewVertical)
            {
                ScrollVerticalHorizontal = Vector2.up;
            }
            else if (sv.ScrollState == UiColliderScrollView.State.ScrollViewHorizontal)
            {
                ScrollVerticalHorizontal = Vector2.left;
            }

            if (sv) scrollObj = sv.transform;

            // UI hit state
            SetLineActive(true);
            SetUiPointObjectActive(true);
            return true;
        }
        else
        {
            return false;
        }
    }



    /// <summary>
    /// スクロール動作
    /// </summary>
    protected virtual void Scroll()
    {
        if (null == rayTarget)
        {
            rayTarget = transform;
        }

        Ray ray = new Ray(rayTarget.position, rayTarget.forward);
        RaycastHit hit;
        int rayLength = 30;
        int mask = LayerMask.GetMask("UI");

        SetLinePos(0, transform.position);

        // Takes the per-frame delta since PrevAccelerator, removes depth and masks it to the
        // scroll axis. For example, vertical with 0.004 of upward travel moves scrollObj up 10
        // units, and horizontal with 0.004 to the right moves it 10 units left.
        var scrollDist = rayTarget.localPosition - PrevAccelerator;
        scrollDist.z = 0;
        scrollDist.x *= ScrollVerticalHorizontal.x;
        scrollDist.y *= ScrollVerticalHorizontal.y;
        if(scrollObj)
        {
            scrollObj.localPosition += scrollDist * scrollMagnification;
        }
        PrevAccelerator = rayTarget.localPosition;

        // The cursor ray only tests the UI layer; on a miss, the line runs the full 30 units
        // forward.
        if (Physics.Raycast(ray, out hit, rayLength, mask))
        {
            SetLinePos(1, hit.point);    //UI線、見えるようにする
            SetUiPointObjectPos(hit);
            SetUiPointObjectActive(true);
        }
        else
        {
            Vector3 nonHit = rayTarget.position + rayTarget.forward * rayLength;
            SetLinePos(1, nonHit);
            SetUiPointObjectActive(false);
        }
    }

    protected virtual void StateNon()
    {
        if (null == rayTarget)
        {
            rayTarget = transform;
        }

        // Inertia is the last frame's scaled movement per second: 0.001 of travel in 0.02 s gives
        // 0.001*2500/0.02 = 125 units/s. It must be computed before ResetScroll zeroes
        // PrevAccelerator.
        inertiaVel = (rayTarget.localPosition - PrevAccelerator) * scrollMagnification / Time.deltaTime;
        inertiaVel.z = 0;
        inertiaVel.x *= ScrollVerticalHorizontal.x;
        inertiaVel.y *= ScrollVerticalHorizontal.y;
        ResetScroll();
        SetLineActive(false);
        SetUiPointObjectActive(false);
        state = State.Non;
    }

    protected virtual void ScrollInertia()
    {
        if (inertiaVel == Vector3.zero ||
            scrollObj == null)
        {
            return;
        }
        // Moves by velocity times frame time, then cuts the speed linearly by LinerDrag per second
        // while keeping direction, stopping at zero instead of reversing.
        scrollObj.localPosition += inertiaVel * Time.deltaTime;
        var v = inertiaVel.magnitude -LinerDrag * Time.deltaTime;
        if (v <= 0)
        {
            inertiaVel = Vector3.zero;
        }
        else
        {
            inertiaVel = inertiaVel.normalized * v;
        }
    }

    public void ChangeCameraDispLayer(bool isDisplay){
        // Does nothing without a main camera.
        if (!DeviceTypeManager.Instance.Camera_)
        {
            return;
        }

        //表示切り替えレイヤ
        string Layer1 = "Delta_Player";

        if(isDisplay){
            // Sets or clears only the Delta_Player layer bit and leaves other layers as they are;
            // for example, layer 9 is bit 512.
            DeviceTypeManager.Instance.Camera_.cullingMask |= 1 << LayerMask.NameToLayer(Layer1);
        }
        else{
            DeviceTypeManager.Instance.Camera_.cullingMask &= ~(1 << LayerMask.NameToLayer(Layer1));
        }
    }

    public void GrabRelease()
    {
        // ハンド以外の時は、リリースをシャーログから送る。
        if ((int)DeviceTypeManager.Instance.device < (int)DeviceTypeManager.Device.Pc)
        {
            return;
        }

        // Removes index 1 of the bridge gimmick's pickup slots.
        IW_Bridge.Instance.BridgeGimmick.Remove(IW_Bridge.Instance.BridgeGimmick.pickupObject_[1]);

        // The avatar is told of the release only when avatar parameters exist and isWorldCheck is
        // false; the grab icon is cleared either way.
        if (UserInfoManager.Instance.IsAvatarParam() == true && IWClient.isWorldCheck == false)
        {
            UserInfoManager.Instance.AvatarInfo.AvatarParameter.NonVRHandRelease();
        }
        MainMenu.Instance.Middle.SetGrabIcon(false);
    }



}
}
