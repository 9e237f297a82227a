/*
 * Turns PC keyboard and mouse input, plus an optional mouse-driven on-screen joystick, into the
 * movement, camera-drag, run, jump and zoom values that the base non-VR move controller consumes.
 * Each frame OnUpdate runs the base update, then the FPS or TPS camera update, then MoveUpdate.
 * InputUpdate rebuilds axisInput and dragInput from zero on every call. When
 * AppConfig.CloudJoystick is set and room info exists, TouchSplite decides on each press whether
 * the press takes the joystick, and JoystickUpdate then replaces axisInput with the stick
 * direction while runningJoystick_ stays set. ResetJoystickData puts the stick back at its saved
 * rest position.
 */
namespace Delta.Device
{
using System.Collections.Generic;
using UnityEngine;
using Delta.Core.Utility;
using Delta.Ui.Common;
using UnityStandardAssets.CrossPlatformInput;

public class MoveControllerPc : MoveControllerNonVR
{
    private SmartphoneTouchManager.CTouchData camRotTouch_;

    /// <summary>
    /// True while the left button is held for a drag; the first frame of a press sets
    /// prevInputPosition_ to the cursor, so a drag starts with zero delta.
    /// </summary>
    bool isInputDown_;
    /// <summary>
    /// Trailing point that closes a fraction leap of its gap to the cursor each frame; that gap,
    /// scaled, becomes dragInput.
    /// </summary>
    Vector2 prevInputPosition_ = Vector2.zero;
    /// <summary>
    /// Last cursor position seen while dragging; after release the trailing point keeps easing
    /// toward it.
    /// </summary>
    Vector2 stopInputPosition_ = Vector2.zero;

    /// <summary>
    /// True during a drag and until the easing after release settles.
    /// </summary>
    bool isMoving_;

	/// <summary>
	/// Public flags that act like holding W, A, S or D; each is ORed with its keys in InputUpdate.
	/// </summary>
	public bool wMove;
	public bool aMove;
	public bool sMove;
	public bool dMove;

	[SerializeField]
    GameObject joystickUIObject;
    [SerializeField]
    RectTransform joystick;
    [SerializeField]
    SmartphoneJoystick joystartpos;
	/// <summary>
	/// In CustomType mode a stick magnitude above this value means running; in the other mode a
	/// vertical value at or above it does.
	/// </summary>
	[SerializeField]
    private float joystickRunValue = 0.95f;
    /// <summary>
    /// Stick magnitudes at or below this value count as no joystick input.
    /// </summary>
    private float joystickDeadZone = 0.2f;

    /// <summary>
    /// Stick rest position. Initialize stores joystick.position, the first ResetControllerInfo call
    /// overwrites it with anchoredPosition, and ResetJoystickData writes it back to both the knob
    /// and the joystick image.
    /// </summary>
    private Vector3 saveInitJoyStickPos;
    Transform camtransform;
    /// <summary>
    /// Set while the stick is past the dead zone, so InputUpdate does not clear the IsRun that
    /// JoystickUpdate chose.
    /// </summary>
    bool onJoystickMoveInput;
    /// <summary>
    /// Last on-screen cursor position, used in place of the cursor once it leaves the screen.
    /// </summary>
    private Vector3 prevMousePos_ = Vector3.zero;

    /// <summary>
    /// False until the first ResetControllerInfo call has captured the rest position.
    /// </summary>
    bool isResetJoyStick;

    /// <summary>
    /// What the topmost UI raycast hit under a press: nothing, an object tagged GameController, or
    /// other UI.
    /// </summary>
    public enum RayInfo
    {
        None = 0,
        JoyStick = 1,
        Ui = 2,
    }
    private HandControllerPc handController_;
    /// <summary>
    /// Result of GetRayInfo for the current press; drags are forwarded to the stick only when it is
    /// None.
    /// </summary>
    private RayInfo tcgVirtualPadRayInfo_;

    /// <summary>
    /// Initialize sets this to 8.9% of screen width, for example 89 px on a 1000 px screen.
    /// </summary>
    private float leftUncontrolWidth; // 左半分の操作無効領域の幅
    /// <summary>
    /// Set when a press takes the joystick and cleared once the button is up. While it is set,
    /// mouse camera drag is skipped and JoystickUpdate drives movement.
    /// </summary>
    private bool runningJoystick_;

    /// <summary>
    /// Stick axes from the last frame the cursor was on screen.
    /// </summary>
    private Vector2 prevAxisRaw_;

    /// <summary>
    /// Each counter tallies one branch of TouchSplite; the only reader is the debug log in
    /// InputUpdate.
    /// </summary>
    private int touchSpliteCounter0_;
    private int touchSpliteCounter1_;
    private int touchSpliteCounter2_;
    private int touchSpliteCounter3_;
    private int touchSpliteCounter4_;
    private int touchSpliteCounter5_;
    private int touchSpliteCounter6_;
    private int touchSpliteCounter7_;
    private int touchSpliteCounter8_;
    private int touchSpliteCounter9_;

    public override void Start()
    {
        base.Start();

        // If head is null, the null-conditional leaves camtransform null.
        this.camtransform = this.head?.transform;

        Debug.Log("スクリーン幅：" + Screen.width.ToString());
    }

    public override void Initialize()
    {
        base.Initialize();

        saveInitJoyStickPos = joystick.position;

        handController_ = this.gameObject.GetComponent<HandControllerPc>();

        // Turning on raycastTarget lets the start-position image receive UI raycasts.
        var image = joystartpos.gameObject.GetComponent<UnityEngine.UI.Image>();
        if (image)
        {
            image.raycastTarget = true;
        }

        SetActiveObject(false);

        // Presses left of this x value never spawn the joystick.
        this.leftUncontrolWidth = (float)Screen.width * 0.089f;
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        if (this.controllType == ControllType.Fps)
        {
            this.FpsTypeUpdate();
        }
        else
        {
            this.TpsTypeUpdate();
        }

        this.MoveUpdate();
    }

    protected override void InputUpdate()
    {
        // Opposite keys cancel each other: W with S gives y = 0, yet OnMoveInput stays true.
        this.OnMoveInput = false;
        this.dragInput = this.axisInput = Vector2.zero;

		if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow) || this.wMove)
		{
			this.OnMoveInput = true;
			this.axisInput.y++;
		}

		if (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow) || this.sMove)
		{
			this.OnMoveInput = true;
			this.axisInput.y--;
		}

		if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow) || this.aMove)
		{
			this.OnMoveInput = true;
			this.axisInput.x--;
		}

		if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow) || this.dMove)
		{
			this.OnMoveInput = true;
			this.axisInput.x++;
		}

        // ドラッグ入力.
        float leap = 0f;
        float speed = 0f;
        if (controllType == ControllType.Fps)
        {
            leap = fpsLeap;
            speed = fpsSpeed;
        }
        else if (controllType == ControllType.Tps)
        {
            leap = tpsLeap;
            speed = tpsSpeed;
        }

        // This scales leap by frame time. At 60 fps, a leap of 0.3 becomes 0.3 × 100 × 0.0167 ≈
        // 0.5. The cap at 1 keeps the trailing point from passing the cursor.
        leap *= 100f * Time.deltaTime;
        if (leap > 1f) { leap = 1f; }

        // Camera drag is skipped while the pointer is over GUI or the joystick holds the mouse.
        if (Input.GetMouseButton(0) && !onGUI && !this.runningJoystick_)
        {
            Vector2 mousePos = Input.mousePosition;
            // With deep-link parameter "mobile" equal to "2" in cloud gaming, only presses on the
            // right half of the screen drag the camera; the left half is where TouchSplite places
            // the joystick.
            if (UniversalDeepLinkManager.GetParameter("mobile") == "2" && Core.Utility.AppConfig.IsCloudGaming)
            {
                if ((float)Screen.width * 0.5f < mousePos.x)
                {
                    if (!isInputDown_)
                    {
                        prevInputPosition_ = mousePos;
                        isInputDown_ = true;
                    }

                    // Example: if the cursor is 100 px right of the trailing point and leap is
                    // 0.5, dragDiff is 50 and dragInput is 50 × speed. The point moves 50 px, so
                    // next frame's gap is 50.
                    var dragDiff = (mousePos - prevInputPosition_) * leap;

                    this.dragInput = dragDiff * speed;
                    this.stopInputPosition_ = mousePos;
                    this.prevInputPosition_ += dragDiff;

                    isMoving_ = true;
                }
            }
            else
            {
                if (!isInputDown_)
                {
                    prevInputPosition_ = mousePos;
                    isInputDown_ = true;
                }

                var dragDiff = (mousePos - prevInputPosition_) * leap;

                this.dragInput = dragDiff * speed;
                this.stopInputPosition_ = mousePos;
                this.prevInputPosition_ += dragDiff;

                isMoving_ = true;
            }
        }
        else
        {
            // After release, the trailing point keeps easing toward the last cursor position,
            // which gives the camera some inertia.
            isInputDown_ = false;

            if (isMoving_)
            {
                var dragDiff = (stopInputPosition_ - prevInputPosition_) * leap;
                this.dragInput = dragDiff * speed;

                // 移動減速処理.
                float magnitude = dragDiff.magnitude;
                // Easing stops when a step would reach the target (only when leap is at least 1)
                // or the gap is under 0.01 px. The last dragInput is then the raw gap, not
                // multiplied by speed.
                if ((this.stopInputPosition_ - prevInputPosition_).magnitude <= magnitude)
                {
                    this.dragInput = this.stopInputPosition_ - prevInputPosition_;
                    isMoving_ = false;
                } else if (Vector2.Distance(this.stopInputPosition_, this.prevInputPosition_) < 0.01f)
                {
                    this.dragInput = this.stopInputPosition_ - prevInputPosition_;
                    isMoving_ = false;
                }
                else
                {
                    prevInputPosition_ += dragDiff;
                }
            }
        }

        // The joystick UI is shown or hidden to match AppConfig.CloudJoystick. It is handled only
        // once room info exists.
        if (Core.Utility.SingletonMonoBehaviour<RoomInfoManager>.Instance.roomInfo != null )
        {
            if (joystickUIObject.activeSelf != AppConfig.CloudJoystick)
            {
                joystickUIObject.SetActive(AppConfig.CloudJoystick);
            }
            if (AppConfig.CloudJoystick)
            {
                TouchSplite();

                if (Core.Utility.SingletonMonoBehaviour<Core.Utility.DebugInformationCG>.HasInstance)
                {
                    Core.Utility.DebugInformationCG.Log($"runningJoystick={this.runningJoystick_}\n");
                    Core.Utility.DebugInformationCG.Log($"tcgVirtualPadRayInfo={this.tcgVirtualPadRayInfo_}\n");
                    Core.Utility.DebugInformationCG.Log($"TSCounter: 0={this.touchSpliteCounter0_} : 1={this.touchSpliteCounter1_} : 2={this.touchSpliteCounter2_} : 3={this.touchSpliteCounter3_} : 4={this.touchSpliteCounter4_}\n");
                    Core.Utility.DebugInformationCG.Log($"TSCounter: 5={this.touchSpliteCounter5_} : 6={this.touchSpliteCounter6_} : 7={this.touchSpliteCounter7_} : 8={this.touchSpliteCounter8_} : 9={this.touchSpliteCounter9_}\n");
                }

                // Runs after TouchSplite, so a press in this frame already counts.
                if (this.runningJoystick_)
                {
                    this.JoystickUpdate();
                }
            }
        }

		if (Input.GetKeyDown(KeyCode.Space))
        {
			moveMgr.Jump();
		}

		if (OnMoveInput)
        {
			// Shift forces running. Without Shift, IsRun is cleared unless the joystick has
			// claimed it.
			if (Input.GetKey(KeyCode.LeftShift))
            {
				moveMgr.IsRun = true;
			}
			else if (!this.onJoystickMoveInput)
            {
				moveMgr.IsRun = false;
			}
		}
		else
        {
			moveMgr.IsRun = false;
		}
	}

	/// <summary>
	/// FPS mode turns scroll into ZoomInput. TPS mode only sets the camera mode's zoom flags; this
	/// method never clears them.
	/// </summary>
	protected override void ZoomUpdate()
	{
        CameraModeBase cameraMode = cameraModeMgr.CurrentCameraModeInstance;
        if (cameraMode == null)
        {
            return;
        }

        float scrollInput = Input.GetAxis("Mouse ScrollWheel");

        // UI上でスクロールしていた場合はカメラをズームさせない.
        if (UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
        {
            scrollInput = 0f;
        }

        // 画面外の場合もカメラをズームさせない.
        Vector3 mousePos = Input.mousePosition;
        if (mousePos.x < 0 || mousePos.y < 0 || mousePos.x > Screen.width || mousePos.y > Screen.height)
        {
            scrollInput = 0f;
        }

        if (controllType == ControllType.Fps)
        {
            ZoomInput = scrollInput * zoomSensitivity;
        }
        else
        {
            if (Input.GetKey(KeyCode.I) || scrollInput > 0f)
            {
                cameraMode.zoomIn = true;
            }
            if (Input.GetKey(KeyCode.O) || scrollInput < 0f)
            {
                cameraMode.zoomOut = true;
            }
        }
    }

    /// <summary>
    /// ジョイスティックでのキャラクター移動更新
    /// </summary>
    private void JoystickUpdate()
    {
        // ジョイスティックの方向を反映.
        float horizontal = CrossPlatformInputManager.GetAxisRaw("Horizontal");
        float vertical = CrossPlatformInputManager.GetAxisRaw("Vertical");

        // TouchSplite clears insideJoystick when the cursor leaves the screen; the stick then
        // keeps its last direction instead of the axes that were just read.
        if (this.joystartpos.insideJoystick)
        {
            prevAxisRaw_ = new Vector2(horizontal, vertical);
        }
        else
        {
            horizontal = this.prevAxisRaw_.x;
            vertical = this.prevAxisRaw_.y;
        }

        Vector2 joystickDirection = new Vector2(horizontal, vertical);
        Core.Utility.DebugInformationCG.Log($"direction={joystickDirection}\n");

        float joystickForce = joystickDirection.magnitude;
        // Inside the dead zone, axisInput keeps its keyboard value.
        if (joystickForce <= this.joystickDeadZone)
        {
            this.onJoystickMoveInput = false;
            return;
        }

        this.OnMoveInput = true;
        this.onJoystickMoveInput = true;

        // When not standing, OnMoveInput is set but axisInput is left unchanged.
        if (this.moveMgr.IsStanding == false)
        {
            return;
        }

        float joystickPower = joystickDirection.magnitude;
        this.moveMgr.IsRun = false;
        // In CustomType mode, below the run value the direction is divided by it and each axis is
        // shaped by a sine. Example: x = 0.475 with run value 0.95 gives 0.5, then sin(π/4) ≈
        // 0.707. Above the run value, IsRun is set and the raw direction is kept.
        if (AppConfig.Instance.lrInputOperation == AppConfig.LRInputOperation.CustomType)
		{
            if (joystickPower <= joystickRunValue)
            {
                joystickDirection = joystickDirection / joystickRunValue;
                joystickDirection.x = Mathf.Sin(joystickDirection.x * (float)Mathf.PI / 2f);
                joystickDirection.y = Mathf.Sin(joystickDirection.y * (float)Mathf.PI / 2f);
            }
            else
            {
                this.moveMgr.IsRun = true;
            }
        }
        else
        {
            // In other modes, only pushing forward at or above the run value makes the character
            // run; sideways input never does.
            if (vertical >= joystickRunValue)
            {
                this.moveMgr.IsRun = true;
            }
        }

        this.axisInput = joystickDirection;
    }


    /// <summary>
    /// ジョイスティックの状態デバック
    /// </summary>
    private void TouchSplite()
    {
        this.touchSpliteCounter0_++;

        Vector3 mousePos = Input.mousePosition;
        int screenHeight = Screen.height;
        int screenWidth = Screen.width;
        // Off-screen positions are replaced by the last valid one and mark the cursor as outside.
        if (mousePos.x < 0 || mousePos.y < 0 || mousePos.x > screenWidth || mousePos.y > screenHeight)
        {
            mousePos = this.prevMousePos_;
            this.joystartpos.insideJoystick = false;
        }
        else
        {
            this.prevMousePos_ = mousePos;
            this.joystartpos.insideJoystick = true;
        }

        if (Core.Utility.SingletonMonoBehaviour<Core.Utility.DebugInformationCG>.HasInstance)
        {
            Core.Utility.DebugInformationCG.Log($"screenWidth={screenWidth} : screenHeight={screenHeight}\n");
            Core.Utility.DebugInformationCG.Log($"touchSupported={Input.touchSupported} : touchCount={Input.touchCount}\n");
            Core.Utility.DebugInformationCG.Log($"onGUI={this.onGUI} : MouseButton={Input.GetMouseButton(0)} : insideJoystick={this.joystartpos.insideJoystick}\n");
            Core.Utility.DebugInformationCG.Log($"mousePos={mousePos}\n");
            RectTransform joystickBg = this.joystick.transform.parent.GetComponent<RectTransform>();
            Core.Utility.DebugInformationCG.Log($"joystick.prent.rect={joystickBg.rect}\n");
            Core.Utility.DebugInformationCG.Log($"saveInitJoyStickPos={this.saveInitJoyStickPos}\n");
            Core.Utility.DebugInformationCG.Log($"joystick.anchoredPosition={this.joystick.anchoredPosition}\n");
            var joystickUIImage = this.joystickUIObject.GetComponentInChildren<UnityEngine.UI.Image>();
            Core.Utility.DebugInformationCG.Log($"joystickUIImage.anchoredPosition={joystickUIImage.rectTransform.anchoredPosition}\n");
            Core.Utility.DebugInformationCG.Log($"joystartpos.startPos={joystartpos.startPos}\n");
        }

        // タッチ判定.
        if (Input.GetMouseButtonDown(0))
        {
            this.touchSpliteCounter1_++;

            // Only the first frame of a press is classified; the result holds until the next
            // press.
            this.tcgVirtualPadRayInfo_ = this.GetRayInfo(mousePos);
            if (this.tcgVirtualPadRayInfo_ == RayInfo.JoyStick)
            {
                this.touchSpliteCounter2_++;

                // A press on GameController-tagged UI starts the joystick, but OnDrag below is not
                // called for it.
                this.runningJoystick_ = true;
            }
            else if (this.tcgVirtualPadRayInfo_ == RayInfo.None)
            {
                this.touchSpliteCounter3_++;

                // 左半分に操作無効領域を設定
                if ((float)Screen.width * 0.5f > mousePos.x && this.leftUncontrolWidth < mousePos.x)
                {
                    this.touchSpliteCounter4_++;

                    // On a 1000 px screen, x must fall between 89 and 500. A press that selects a
                    // gimmick does not spawn the stick.
                    if (!PushGimmickCheck(mousePos))
                    {
                        // The stick, its image and its start point all jump to the press position.
                        joystartpos.startPos = mousePos;
                        joystick.position = mousePos;
                        joystickUIObject.GetComponentInChildren<UnityEngine.UI.Image>().transform.position = mousePos;
                        this.joystartpos.OnPointerDown();

                        this.runningJoystick_ = true;

                        this.touchSpliteCounter5_++;
                    }
                }
            }

            this.touchSpliteCounter6_++;
        }

        // ドラッグ中.
        if (Input.GetMouseButton(0))
        {
            // Only a stick spawned by a free press gets the cursor position as drag input each
            // frame.
            if (this.runningJoystick_ && this.tcgVirtualPadRayInfo_ == RayInfo.None)
            {
                this.joystartpos.OnDrag(mousePos);

                this.touchSpliteCounter7_++;
            }
        }

        // タッチ終了判定.
        if (Input.GetMouseButtonUp(0))
        {
            // On release the stick returns to its rest position and running stops.
            ResetJoystickData();

            this.touchSpliteCounter8_++;
        }

        // ジョイスティックの移動終了判定.
        if (this.runningJoystick_)
        {
            // Also ends a joystick that was started without a matching release frame.
            if (!Input.GetMouseButton(0) || Input.GetMouseButtonUp(0))
            {
                this.runningJoystick_ = false;

                this.touchSpliteCounter9_++;
            }
        }
    }

    /// <summary>
    /// Sorts hits by ascending sortingOrder and judges only the last one, which has the highest
    /// order; among equal orders, which one is last is not fixed, since List.Sort is unstable. No
    /// hit gives None.
    /// </summary>
    private RayInfo GetRayInfo(Vector3 scrPos)
    {
        RayInfo retVal = RayInfo.None;

        // UGUI取得
        List<UnityEngine.EventSystems.RaycastResult> tcgUgui;
        bool isHitUgui = IsUGUIHit(scrPos, out tcgUgui);

        if (isHitUgui)
        {
            // sortingOrder順に並び替え
            tcgUgui.Sort(
                (ui1, ui2) =>
                {
                    return ui1.sortingOrder.CompareTo(ui2.sortingOrder);
                });

            retVal =
                tcgUgui[tcgUgui.Count - 1].gameObject.tag == "GameController"
                ? RayInfo.JoyStick
                : RayInfo.Ui;
        }

        return retVal;
    }

    /// <summary>
    /// Returns true only if gimmick selection is enabled on the hand controller, UiButtonManager's
    /// disableTimer has run out, and a camera ray through pos selects a gimmick. The returned hit
    /// position is not used.
    /// </summary>
    private bool PushGimmickCheck( Vector2 pos)
    {
        var isHitUgui = IsGimmickUGUIHit(pos);
        if (this.handController_.isEnableSelectGimmik)
        {
            const float footOffset = 10f;

            if (Core.Utility.SingletonMonoBehaviour<Ui.Common.UiButtonManager>.Instance.disableTimer <= 0)
            {
                var ray = Core.Utility.SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_.ScreenPointToRay(pos);
                var rayPosition = Vector3.zero;
                if (true == Core.Utility.SingletonMonoBehaviour<VtClient.IW_Bridge>.Instance.BridgeGimmick.UpdateGimmickSelect(ray, isHitUgui, out rayPosition, HandControllerBase.HandType.L, footOffset))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// ギミックUGUIが当たってるかどうか判定
    /// </summary>
    public static bool IsGimmickUGUIHit(Vector3 scrPos)
    {
        // With no EventSystem there is nothing to raycast, so the result is false.
        if (null == UnityEngine.EventSystems.EventSystem.current)
        {
            return false;
        }

        UnityEngine.EventSystems.PointerEventData pointerData = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current);
        pointerData.position = scrPos;
        List<UnityEngine.EventSystems.RaycastResult> graphicResults = new List<UnityEngine.EventSystems.RaycastResult>();

        UnityEngine.EventSystems.EventSystem.current.RaycastAll(pointerData, graphicResults);

        // Deltaのシステムが強制で邪魔しているため、削除
        for (int i = 0; i < graphicResults.Count; i++)
        {
            // Hits on the Delta_System1 layer are dropped. The i-- keeps the element that shifts
            // into slot i from being skipped.
            if (graphicResults[i].gameObject.layer == LayerMask.NameToLayer("Delta_System1"))
            {
                graphicResults.RemoveAt(i);
                i--;
            }
        }

        // 0個以上ならヒットしている
        return (graphicResults.Count > 0);
    }

    /// <summary>
    /// ジョイスティックのデータをリセットします
    /// </summary>
    private void ResetJoystickData()
    {
        // Besides moving the UI, this tells the stick the pointer is up and clears IsRun.
        this.joystartpos.OnPointerUp();

        // ジョイスティック初期設定.
        var joystickImage = this.joystickUIObject.GetComponentInChildren<UnityEngine.UI.Image>();
        this.joystick.anchoredPosition = this.saveInitJoyStickPos;
        joystickImage.rectTransform.anchoredPosition = this.saveInitJoyStickPos;
        joystartpos.startPos = joystartpos.initPos;

        this.moveMgr.IsRun = false;
    }

    public void ResetControllerInfo()
    {
        // The first call only captures the current anchored position as the rest position; later
        // calls restore it.
        if (this.isResetJoyStick == false)
        {
            this.saveInitJoyStickPos = this.joystick.anchoredPosition;
            this.isResetJoyStick = true;
        }
        else
        {
            this.ResetJoystickData();
        }

        if (this.controllType == ControllType.Fps)
        {
            // In FPS mode the camera is turned to match the avatar's rotation.
            this.fpsCameraPos.rotation = Core.Utility.SingletonMonoBehaviour<MoveManager>.Instance.AvatarPosTransform.rotation;
        }
    }

    /// <summary>
    /// デバイスカメラ設定
    /// </summary>
    public override void DeviceCameraSetting()
    {
        base.DeviceCameraSetting();

        // The joystick state is set up or reset only when cloud joystick mode is on.
        if(AppConfig.CloudJoystick)
        {
            this.ResetControllerInfo();
        }
    }
}
}
