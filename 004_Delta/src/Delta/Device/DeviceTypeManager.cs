/*
 * Keeps one persistent manager for the running device. On Start it reads AppStarter.device,
 * derives RequestDevice from it and instantiates the matching controller prefab as a child,
 * returning that prefab's MoveController. It holds the main camera used by the hand controllers,
 * which register themselves here by hand side. It also offers a push/pop swap of that camera's
 * culling mask. ChangeControllerObj replaces the child prefab over several frames. Each frame it
 * polls keyboard shortcuts for mic mute and debug actions, then updates TouchUtility.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Delta.Core.Utility;
using Delta.Avatar;
using Delta.Ui.Common;
using UnityEngine.EventSystems;
using Delta.Core.Test;
using Frontier.VtClient.Gimmick;
using Delta.VtClient;
using Delta.Ui.GameMenu;
using Delta.Ui.GameMenu.VoiceChat;
using Frontier;
using cyvevik;

namespace Delta.Device
{
    public class DeviceTypeManager : SingletonMonoBehaviour<DeviceTypeManager>
    {
        // ========================================================
        // Define

        public enum AccountRegistrationMode
        {
            Manual,
            Auto
        }

        /// <summary>
        /// Names must match the suffix of the prefab files under Prefab/Device/, since
        /// CreateDevicePrefab builds the resource path from the first name of a value.
        /// </summary>
        public enum Device
        {
            Vive,
            Daydream,
            OculusGo,
            OculusQuest,
            Pc,
            Smartphone,
            OculusRift, //Mirror用

            /// <summary>
            /// None takes the next value (7) after OculusRift (6). The aliases below reuse the
            /// values of the first seven names, so the numeric order here matters to comparisons
            /// such as GrabRelease's check against Pc.
            /// </summary>
            None,
            /// <summary>
            /// Each alias carries the value of a device above and adds no new value, so switch
            /// cases and numeric comparisons treat it as that device. For example, Cardboard and
            /// AppMobile_Landscape both act as Daydream, and PSVR acts as OculusRift.
            /// </summary>
            PC = Pc, DESKTOP = Pc, TPS = Pc, Desktop_Standard = Pc, WebBrowser = Pc, iOS = Smartphone, AppMobile_Portrait = Smartphone, AppMobile_Landscape = Daydream, Cardboard = Daydream, PRI_HTC = Vive, RIFT = OculusRift, PSVR = OculusRift,
            VR = OculusQuest, Vr = OculusQuest, VRHeadset = OculusQuest, VR_MODE = OculusQuest, VR_CONTROLLER = OculusQuest, Oculus = OculusQuest, QUEST = OculusQuest, MIDDLE = OculusQuest,
            VIVE = Vive, IW_VIVE_KURBS = Vive, OCULUSQUEST = OculusQuest, OCULUSQUEST2 = OculusQuest, DESKTOP3 = Pc, ArFoundation = Pc,
            VR_OCULUS = OculusQuest, HMDType_PC = Pc, LEARN = Pc, VrEdit = Pc, ONESTOREvr = Pc, type6DoF = Pc, MOVIE = Pc,
        }

        /// <summary>
        /// Only Win and Android are ever assigned in this class, through
        /// SetRequestDeviceTypeByDevice; the initial value is Win.
        /// </summary>
        public enum RequestDeviceType
        {
            Unknown,  //不明   
            Win,      //Windows     
            Mac,      //Mac 
            Android,  //android
            Ios,      //iPhone             
            Vive,     //HTC VIVE 
            OculusQuest,  //Quest
            OculusGo,     //oculus go
            DayDream,     //daydream
            OculusRift    //rift Mirror用
        };

        /// <summary>
        /// The single value Main becomes the prefix of the controller prefab name, as in Main_Pc.
        /// </summary>
        public enum ControllerType
        {
            Main,
        }
        // Define
        // ========================================================

        public AccountRegistrationMode accountRegistrationMode = AccountRegistrationMode.Auto;

        /// <summary>
        /// Set from AppStarter.device in Start. CreateDevicePrefab reads it through
        /// ChangeControllerObj, so a later assignment only affects prefabs created afterwards.
        /// </summary>
        public Device device { get; set; } = Device.Pc;
        public RequestDeviceType RequestDevice { get; private set; } = RequestDeviceType.Win;

        private const string ControllerPrefabPath = "Prefab/Device/";

        /// <summary>
        /// Records which prefab family is under this object; ChangeControllerObj compares against
        /// it and does nothing when asked for the current type.
        /// </summary>
        private ControllerType controllerType = ControllerType.Main;

        public bool ui3D { get; private set; } = false;

        public bool tutorialWorld { get; private set; } = false;

        //mirrorOculus検査フラグ
        public bool debugMirror = false;        

        //通常使われるメインのCamera
        [SerializeField] Camera targetCamera;

        /// <summary>
        /// Camera_ and TargetCamera read and write the same serialized field, so either setter
        /// changes the camera that both return.
        /// </summary>
        public Camera Camera_
        {
            get
            {
                return targetCamera;
            }
            set
            {
                targetCamera = value;
            }
        }

        //外部入力すると、外部で入力したCameraが返される
        public Camera CurrentCamera
        {
            get
            {
                // Returns the AR real-world camera only when an ARServiceManager exists, its
                // cameraMode is Real and its serialize object is set; every other case falls back
                // to targetCamera.
                if (ARServiceManager.HasInstance)
                {
                    var sm = ARServiceManager.Instance;
                    if (sm.cameraMode == ARServiceManager.CameraMode.Real)
                    {
                        if (sm.serialize != null)
                        {
                            return sm.serialize.realWorldCamera;
                        }
                    }
                }
                return targetCamera;
            }
        }

        //外部入力は適用されず、unity内で使用しているCameraを返す（ARで外入力で影響されてはいけないところに使用）
        public Camera TargetCamera
        {
            get
            {
                return targetCamera;
            }
            set
            {
                targetCamera = value;
            }
        }

        /// <summary>
        /// While true, CheckShortcutKey returns before the debug shortcuts, though the mic-mute
        /// shortcut checked earlier still works.
        /// </summary>
        public bool isCameraCange { get; set; } = false;

        /// <summary>
        /// Holds the culling mask saved by CameraMaskReserve; zero means nothing is stored, so the
        /// value doubles as the pushed/not-pushed flag.
        /// </summary>
        private int prevCurringMask;
        /// <summary>
        /// Filled by SetHandControoller; both stay null until a controller registers.
        /// </summary>
        private HandControllerBase handL;
        private HandControllerBase handR;

        public int PrevCurringMask
        {
            get
            {
                return prevCurringMask;
            }
        }

        /// <summary>
        /// 手のControllerを登録する
        /// </summary>
        public void SetHandControoller(HandControllerBase.HandType type, HandControllerBase hand)
        {
            // Only L and R are stored; Non and Max fall through with no effect, and registering
            // the same side again replaces the earlier controller.
            switch (type)
            {
                case HandControllerBase.HandType.L:
                    handL = hand;
                    break;
                case HandControllerBase.HandType.R:
                    handR = hand;
                    break;
            }
        }

        /// <summary>
        /// 登録されている手のControllerを返す
        /// </summary>
        public HandControllerBase GetHand(HandControllerBase.HandType type)
        {
            HandControllerBase hand = null;
            // For Non or Max, or for a side not yet registered, the result stays null.
            switch (type)
            {
                case HandControllerBase.HandType.L:
                    hand = handL;
                    break;
                case HandControllerBase.HandType.R:
                    hand = handR;
                    break;
            }
            return hand;
        }

        void Start()
        {
            // Passing the component keeps its whole GameObject, together with the device prefab
            // children, alive across scene loads.
            DontDestroyOnLoad(this);
            // Screen dimming stays disabled for the app's lifetime and is set back to the system
            // setting in OnApplicationQuit.
            Screen.sleepTimeout = SleepTimeout.NeverSleep;

            device = AppStarter.device;

            // RequestDevice is derived before the prefab is built; for Daydream, OculusGo or
            // Smartphone it keeps its default Win.
            SetRequestDeviceTypeByDevice(AppStarter.device);
            controllerType = ControllerType.Main;
            // The returned MoveController is not used here; a missing prefab only logs an error.
            CreateDevicePrefab(controllerType, device);

            DebugOutText.Instance.SetText("setdevide[ " + AppStarter.device.ToString() + " ]", 400); 
        }

        /// <summary>
        /// Update
        /// </summary>
        void Update()
        {
            //ショートカットキー検出
            CheckShortcutKey();

            //領域外タッチ回避
            TouchUtility.Update();
        }

        void OnApplicationQuit()
        {
            Screen.sleepTimeout = SleepTimeout.SystemSetting;
        }

        /// <summary>
        /// type に応じて子Objで存在するController のPrefabを切り替える。子Objはコルーチンが終わるのを待たずにすぐに削除する
        /// </summary>
        /// <param name="type">ControllerType 切り替えるタイプ</param>
        /// <returns>null</returns>
        public IEnumerator ChangeControllerObj(ControllerType type)
        {
            // Being an iterator, this must be run with StartCoroutine; asking for the current type
            // ends it at once without touching the children.
            if (controllerType == type)
            {
                yield break;
            }

            // Every child is destroyed, not only the earlier controller prefab.
            foreach (Transform child in transform)
            {
                GameObject.Destroy(child.gameObject);
            }

            // Destroy takes effect at the end of the frame, so waiting one frame lets the old
            // children go before the new prefab is parented here.
            yield return null;

            controllerType = type;
            // The type is recorded before creation, so it changes even when no prefab is found.
            MoveController moveController = CreateDevicePrefab(type, device);

            if (!moveController)
            {
                yield break;
            }

            //Start() がコールされるのを待つ
            yield return null;

            // Initialize runs one frame after instantiation, after the new object's Start. A
            // further frame then passes before RestoreEnvSetting, and AppConfigPropertySetting is
            // called only after the settings are restored.
            moveController.Initialize();

            yield return null;

            AppConfig.Instance.RestoreEnvSetting();
            moveController.AppConfigPropertySetting();
        }

        /// <param name="deviceType">シリーズ名。VIVE, VIVET, Rift, Questの名で存在する</param>
        /// <returns>生成したControllerオブジェクトの参照</returns>
        MoveController CreateDevicePrefab(ControllerType controllerType, Device deviceType)
        {
            // The later names of Device alias these values, so ToString() may give an alias; the
            // prefab files carry the first declared name.
            string deviceName = System.Array.Find(typeof(Device).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static), f => (Device)f.GetValue(null) == deviceType).Name;
            // Path example: controllerType Main with Device.Pc, also reached through DESKTOP or
            // WebBrowser, loads Resources path Prefab/Device/Main_Pc.
            GameObject obj = Resources.Load(ControllerPrefabPath + controllerType.ToString() + "_" + deviceName) as GameObject;
            GameObject controllerSystem = null;
            MoveController moveController = null;
            // A missing resource leaves controllerSystem null, which falls to the error branch and
            // returns null.
            if (obj != null)
            {
                controllerSystem = Instantiate(obj);
            }
 
            //生成されているか確認
            if (controllerSystem != null)
            {
                controllerSystem.transform.position = Vector3.zero;
                // Parenting under this manager lets ChangeControllerObj find and destroy the
                // prefab later; the name is set to the same Main_Pc style string as the path.
                controllerSystem.transform.parent = transform;
                controllerSystem.name = controllerType.ToString() + "_" + deviceName;

                // GetComponentInChildren also searches the root. If no MoveController is found,
                // the error is logged and null is returned, while the instance stays in place.
                moveController = controllerSystem.GetComponentInChildren<MoveController>();
                if (! moveController)
                {
                    Debug.LogError("class DeviceTypeManager ["
                                      + controllerType.ToString() + "_" + deviceName
                                      + "] にMoveController が含まれていません");
                }
            }
            else
            {
                Debug.LogError("class DeviceTypeManager ["
                                  + controllerType.ToString() + "_" + deviceName
                                  + "]が存在しません");
            }
            return moveController;
        }

        
        /// <summary>
        /// Deviceから適したDeviceTypeに変換してメンバを書き換える
        /// </summary>
        /// <param name="setDevice"> 変換したいDevice</param>
        private void SetRequestDeviceTypeByDevice(Device setDevice)
        {
            // Pc and Vive map to Win, and OculusQuest maps to Android. Daydream, OculusGo and
            // Smartphone leave RequestDevice as it was, as do OculusRift and None, which no case
            // lists.
            switch (setDevice)
            {
                case Device.Pc:
                    this.RequestDevice = RequestDeviceType.Win;
                    break;
                case Device.Vive:
                    this.RequestDevice = RequestDeviceType.Win;
                    break;
                case Device.OculusQuest:
                    this.RequestDevice = RequestDeviceType.Android;
                    break;
                case Device.Daydream:
                case Device.OculusGo:
                case Device.Smartphone:
                    break;

            }

            return;
        }

        /// <summary>
        /// PhysicsRaycaster の ON OFF 切り替え
        /// </summary>
        /// <param name="isActive"> ON OFF </param>
        public void ActiveRayCaster(bool isActive)
        {
            // Does nothing when no camera is set or when the camera has no PhysicsRaycaster
            // component.
            if (this.Camera_ == null)
            {
                return;
            }

            PhysicsRaycaster pr;
            if (this.Camera_.TryGetComponent(out pr) == false)
            {
                return;
            }

            pr.enabled = isActive;
        }

        /// <summary>
        /// 一時的な Cameraの Mask切り替え
        /// </summary>
        /// <param name="isPush"> プッシュする時は true </param>
        /// <param name="mask"> プッシュする値 </param>
        public void CameraMaskReserve(bool isPush, int mask)
        {
            // Works as a one-level stack: a push while a mask is already saved is ignored, and so
            // is a pop with nothing saved. Example: a camera mask of 0b1011 pushed with 0b0001
            // shows only layer 0 until the pop restores 0b1011.
            if (isPush == true)
            {
                // Push
                if (this.prevCurringMask == 0)
                {
                    this.prevCurringMask = DeviceTypeManager.Instance.Camera_.cullingMask;
                    DeviceTypeManager.Instance.Camera_.cullingMask = mask;
                }
            }
            else
            {
                // Pop
                if (this.prevCurringMask != 0)
                {
                    DeviceTypeManager.Instance.Camera_.cullingMask = this.prevCurringMask;
                    this.prevCurringMask = 0;
                }
            }
        }

        /// <summary>
        /// ショートカットキー検出
        /// </summary>
        private void CheckShortcutKey()
        {
            // ctrl becomes true only when a Control key and a Command key are held at the same
            // time; every shortcut below needs it.
            var ctrl = false;

            // Ctrlキー同時押し
            if (Input.GetKey(KeyCode.LeftControl) == true ||
                Input.GetKey(KeyCode.RightControl) == true)
            {
                if (Input.GetKey(KeyCode.LeftCommand) == true ||
                    Input.GetKey(KeyCode.RightCommand) == true)
                {
                    ctrl = true;
                }
            }

            // No shortcut works while the game menu is open or while the client is not in a room.
            if (MainMenu.HasInstance && MainMenu.Instance.GameMenu != null)
            {
                if (MainMenu.Instance.GameMenu.IsMenuActive() == true)
                {
                    return;
                }
            }

            if (IWClient.Instance.inRoom == false)
            {
                return;
            }

            // ショートカットキー追加
            // ゲストが使えない処理、権限がある時のみ使用可能機能
            if (ctrl == true && Input.GetKeyDown(KeyCode.V) == true)
            {
                // Guests may mute only when IsUseAllAbility grants them full abilities; otherwise
                // this returns, which also skips the debug shortcuts below.
                if (AppConfig.IsJoinGuest == true && AppConfig.IsUseAllAbility == false)
                {
                    return;
                }

                // ChatMute
                if (MainMenu.IsExist == true)
                {
                    VoiceChatInfoManager.Instance.OnClickMicMute();
                }
            }

            // Debug shortcuts follow, only for users with the debug function enabled.
            if (UserInfoManager.IsUseDebugFunction() == false)
            {
                return;
            }

            if (this.isCameraCange == true)
            {
                return;
            }

            // デバッグ用のショートカットキー
            if (ctrl == true)
            {
                // With ctrl held, each press of U flips the hide-all-UI state.
                if (Input.GetKeyDown(KeyCode.U) == true)
                {
                    // GameMenuの非表示
                    if (MainMenu.IsHidingUI == true)
                    {
                        MainMenu.HideAllUI(false);
                    }
                    else
                    {
                        MainMenu.HideAllUI(true);
                    }
                }

                // IDを画面表示する
                if (Input.GetKey(KeyCode.I) == true && Input.GetKeyDown(KeyCode.C) == true)
                {
                    if (ToastMessageManager.HasInstance == true)
                    {
                        var info = MMVVEngineManager.Instance;
                        if (info != null)
                        {
                            string text = "";

                            text += string.Format("user_name : {0}\n", info.user_name);
                            text += string.Format("user_uuid : {0}\n", info.user_uuid);
                            text += string.Format("room_uuid : {0}\n", info.room_uuid);
                            text += "\n";

                            text += "MMVV RoomId :\n";
                            // Adds one line per MMVV engine appRoomId, in the dictionary's
                            // enumeration order.
                            foreach (var engine in info.mmvvEngines.Values)
                            {
                                text += string.Format("{0}\n", engine.appRoomId);
                            }

                            // The whole text replaces the system clipboard before the toast is
                            // shown.
                            GUIUtility.systemCopyBuffer = text;

                            ToastMessageManager.Instance.Show("I copied the user information to the clipboard.", 10);
                        }
                    }
                }
            }
        }
    }
}
