/*
 * Synchronizes gimmick effects across clients as paired send and receive routines on the partial
 * IW_BridgeGimmick component. A send method finds the object's IW_GimmickSynchronize, packs its
 * arguments into a byte array at fixed offsets with MrsGen, and passes the array to
 * SendSynchronize under an IW_GimmickActionType. The matching receive method reads the same
 * offsets back and hands the values to a shared Set helper that changes the object. Most packets
 * start with a bool "has data" byte, while the position and rotation packets start with the
 * sending player's entity ID so a client can skip its own. The fade color region also has an
 * initialize step and a per-update polling step that move colors between renderer materials and
 * IW_UpdateFadeColor.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Delta.Definition;
using Delta.Device;
using Delta.Network.Behaviour;
using Delta.Network;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;
using Delta.Utility;
using Delta.VtClient.Content;
using Delta.VtClient.Gimmick.PDF;
using Delta.VtClient.Gimmick.Thumbnail;
using DLCDownload.Thumbnail;
using Frontier.Content;
using Frontier.Entity;
using Frontier.Gimmick;
using Frontier.Gimmick.Action;
using Frontier.Gimmick.Calculate;
using Frontier.VtClient.Definition;
using Frontier.VtClient.Gimmick.Action;
using Frontier.VtClient.SceneTransition;
using Frontier.VtClient.Ui;
using Frontier.VtClient;
using IwSdk.Client;
using IwSdk.Common;
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Component.Gimmick.Gadget;
using IwSdk.Component.Gimmick.Trigger.ValueCheck;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Mark;
using IwSdk.Component.Update;
using IwSdk.Component;
using IWActor;
using static IWPriorityFactor;
using Ookii.Dialogs;
using SteamVR_Standalone_IW;
using UniRx.Async;
using UnityEngine.Networking;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using UnityEngine;
using VRStandardAssets.Menu;
using VRStandardAssets.Utils;
using VRStandardAssets.Windows;
using ZXing;
using static IwSdk.Component.Gimmick.Action.IW_GimmickAction_ParabolaMove;
using Valve.VR;
using Firebase.Storage;
using static IwSdk.Component.Gimmick.Action.IW_GimmickAction_UpDownMove;
using Newtonsoft.Json;

namespace Delta.VtClient.Gimmick
{

    //ギミックシステム
    public partial class IW_BridgeGimmick : MonoBehaviour
    {
        private PopupBase imageFullView;
        private List<IW_GimmickAction_InquiryServer> inquiryServerActions_;
        private uint nft_waitId_;
        private System.Action callbackOpenWebviewAction_;
        private GameObject preGimmickObj;
        private byte[] createObjectBuffer_;
        public UiLogPopup selectChatUI_;
        public REQUESTRIST_ lastRequest_;
        private byte[] destroyObjectBuffer_;
        private const float IGNORE_PARTICLE_DIFF_TIME = 5f;
        public const int SIZE_CHECK_WIDTH_PC = 2048;
        public const int SIZE_CHECK_HEIGHT_PC = 2048;
        public const int SIZE_CHECK_WIDTH_SMARTPHONE = 512;
        public const int SIZE_CHECK_HEIGHT_SMARTPHONE = 512;
        private GameObject progressObj;
        private const int PDF_MEDIALOAD_MAX = 2;
        private const int PDFDOWNLOAD_MAX = 2;
        private const string PDF_FOLDER = "PDF";
        private const string PDFCHACHE_TXT = "DLPDFCHACHE.txt";
        private const int THUMBNAILDOWNLOAD_MAX = 2;
        private const int THUMBNAIL_MEDIALOAD_MAX = 4;
        private MissionUpdatorQueue currentMissionUpdate_;
        private byte[] selfieCameraBuff_;
        private Coroutine selfieCheckCoroutine_;
        private byte[] angularVelocityBuff_;
        private bool onChairGimmick_;
        private IW_Chair onChairObject_;
        private byte[] setComponentActive_;
        private byte[] setForceBuff_;
        private byte[] setLightBuffer_;
        private byte[] setMatBuffer_;
        private byte[] setParticlePlayBuffer_;
        private List<IW_GimmickAction_AudioChange> audioChangeActionList_;
        private double recieveSoundGimmickTime;
        private byte[] buffSetURL;
        private byte[] addVelosityBuff_ = null;
        private bool worldRequested_;
        private bool isSetWorldAction_;
        private Delta.Network.Container.ParallelWarpGimmics[] worldChangesInfo_;
        private IW_GimmickAction_WorldChange getWorldChangeInfo;
        private Delta.Network.Container.RoomInfo nextRoomInfo;
        private Delta.Network.Container.EventAreaInfo nextEventAreaInfo;
        private Delta.Network.Container.EventTicketInfo nextEventTiketInfo;
        private IWPriorityFactor.Transform holderTransform;
        private IWPriorityFactor.TransformVelocity holderVelocity;
        private PairWebView lastClick_;
        private int ViewLayer;
        private bool ViewMode;
        private int lastCullingMask;
        private Delta.Device.CameraMode lastCameraMode;
        private GameObject tmp_canvas;
        private GameObject canvas;
        private Delta.Device.HandControllerBase.HandType HandType;
        private const float CAMERA_FRAME = 0.25f;
        private const float TOUCH_LENGTH = 20f;
        private const float DISTANCE_CLICK = 10f;
        private const int SERVER_ADD_BYTE = 24;
        private bool enableInteract_;
        public GameObject avatarHitObj_;
        private GameObject[] allRootObject_;
        private GameObject cameraBank_;
        private IW_BoothTeleport boothTeleport_;
        private IW_GeneralTag[] allTag_;
        private IW_ObjectContainer[] allContainer_;
        private IW_ARObject[] arObject_;
        private GameObject staticInWorld_;
        private GameObject pickupChatObject_;
        private GameObject gameBoardObject_;
        public IW_WorldParameter worldParamter_;
        public long worldBuildUnixTime_;
        private static GameObject hitObj_;
        private bool isGimmickTimeSet;
        private double serverTimeInRoomInit_;
        private UnityEngine.Rendering.AmbientMode originAmbientMode;
        private float registedSliceTime_;
        private double registedCurrentTime_;
        private float registedBuiltinSliceTime_;
        private double registedBuiltinCurrentTime_;
        private PDFCacheIDManager thumbnailCacheIdManager_;
        private ThumbnailOnOffManager thumbnailOnOffManager_;
        private ThumbnailTextureManager thumbnailTextureManager_;
        private Dictionary<IW_Thumbnail, ThumbnailScale> thumbnailLossyScales_;
        private const float defaultOperatingDistance_ = 20f;
        private const string THUMBNAIL_FOLDER = "Thumbnail";
        private const string THUMBNAILCHACHE_BIN = "THUMBNAILCHACHE.bin";
        private const int NEWTHUMBNAIL_MEDIALOAD_MAX = 4;
        private const int NEWTHUMBNAILDOWNLOAD_MAX = 2;

        #region ギミック

        /// <summary>
        /// Allocated lazily once, sized from the AddPos synchro data size, and reused by every
        /// SendAddPos call, so each call overwrites bytes 0 to 19 in place instead of allocating a
        /// new array.
        /// </summary>
        byte[] addPosBuffer_ = null;

        /// <summary>
        /// When NeedCast(gmk) is true the position is only packed and sent, and this method does
        /// not move the object itself; otherwise movePos_ is assigned straight to
        /// transform.position with no network traffic. In both branches the vector becomes the
        /// absolute position and is not added to the current one. Layout: player entity ID as u64
        /// at byte 0, then x, y and z as f32 at bytes 8, 12 and 16.
        /// </summary>
        void SendAddPos(GameObject obj, Vector3 movePos_, IW_GimmickBase gmk, bool isBroadCast)
        {
            if (obj == null)
            {
                return;
            }

            if (NeedCast(gmk))
            {
                IW_GimmickSynchronize sync = GetGimmickSynchronize(obj);

                // Without a synchronize component nothing is sent, and the object stays where it
                // is.
                if (sync == null)
                {
                    return;
                }

                if (addPosBuffer_ == null)
                {
                    addPosBuffer_ = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.AddPos)];
                }

                MrsGen.set_u64(addPosBuffer_, 0, IWClient.Instance.PlayerEntityID);
                MrsGen.set_f32(addPosBuffer_, 8, movePos_.x);
                MrsGen.set_f32(addPosBuffer_, 12, movePos_.y);
                MrsGen.set_f32(addPosBuffer_, 16, movePos_.z);

                SendSynchronize(sync, IW_GimmickActionType.AddPos, addPosBuffer_, isBroadCast);
            }
            else
            {
                obj.transform.position = movePos_;
            }
        }

        /// <summary>
        /// Reads the layout written by SendAddPos. Packets whose ID is 0 or equals this client's
        /// own PlayerEntityID are ignored, so a client does not reapply a position it sent itself.
        /// A vector from any other sender replaces the object's position outright.
        /// </summary>
        private void ReceiveAddPosData(IW_GimmickSynchronize obj, byte[] data)
        {
            ulong id = MrsGen.get_u64(data, 0);

            if (id > 0 && id != IWClient.Instance.PlayerEntityID)
            {
                Vector3 add = Vector3.zero;
                add.x = MrsGen.get_f32(data, 8);
                add.y = MrsGen.get_f32(data, 12);
                add.z = MrsGen.get_f32(data, 16);

                obj.gameObject.transform.position = add;
            }
        }

        /// <summary>
        /// Shared, lazily created send buffer for SendAddRotation, sized from the AddRotation
        /// synchro data size and overwritten on each call.
        /// </summary>
        byte[] addRotateBuffer_ = null;

        /// <summary>
        /// Unlike SendAddPos, the networked branch applies the rotation locally before sending, so
        /// the sender sees the change at once. The vector is Euler angles in degrees as taken by
        /// Quaternion.Euler. It is packed with the same layout as the position packet: entity ID at
        /// 0, then x, y and z at 8, 12 and 16. Example: (0, 90, 0) sets the object's rotation to a
        /// quarter turn about the y axis.
        /// </summary>
        void SendAddRotation(GameObject obj, Vector3 rotation, IW_GimmickBase gmk, bool isBroadCast)
        {
            if (obj == null)
            {
                return;
            }

            if (NeedCast(gmk))
            {
                obj.gameObject.transform.rotation = Quaternion.Euler(rotation);

                IW_GimmickSynchronize sync = GetGimmickSynchronize(obj);

                if (sync == null)
                {
                    Debug.LogWarning("Cannot find IW_GimmickSynchronize when IW_GimmickAction_AddPosr : " + obj);
                }

                if (addRotateBuffer_ == null)
                {
                    addRotateBuffer_ = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.AddRotation)];
                }

                MrsGen.set_u64(addRotateBuffer_, 0, IWClient.Instance.PlayerEntityID);
                MrsGen.set_f32(addRotateBuffer_, 8, rotation.x);
                MrsGen.set_f32(addRotateBuffer_, 12, rotation.y);
                MrsGen.set_f32(addRotateBuffer_, 16, rotation.z);

                SendSynchronize(sync, IW_GimmickActionType.AddRotation, addRotateBuffer_, isBroadCast);
            }
            else
            {
                obj.gameObject.transform.rotation = Quaternion.Euler(rotation);
            }
        }

        /// <summary>
        /// Uses the same sender filter as ReceiveAddPosData: ID 0 and the local player's own ID are
        /// skipped. The three floats are converted with Quaternion.Euler and assigned as the
        /// absolute rotation.
        /// </summary>
        private void ReceiveAddRotationData(IW_GimmickSynchronize obj, byte[] data)
        {
            ulong id = MrsGen.get_u64(data, 0);

            if (id > 0 && id != IWClient.Instance.PlayerEntityID)
            {
                Vector3 add = Vector3.zero;
                add.x = MrsGen.get_f32(data, 8);
                add.y = MrsGen.get_f32(data, 12);
                add.z = MrsGen.get_f32(data, 16);

                obj.gameObject.transform.rotation = Quaternion.Euler(add);
            }
        }

        /// <summary>
        /// Applies one byte per target to the bundle's ActiveTarget GameObjects, with nonzero
        /// meaning active. The whole buffer is ignored when its length differs from
        /// GetActiveTargetNum, and null targets are skipped one by one. Example: buffer {1, 0, 2}
        /// activates target 0, deactivates target 1 and activates target 2.
        /// </summary>
        void SetActivateObjectBundle(GameObject obj, byte[] buffer)
        {
            IW_ActivateObjectBundleList bundleList;

            if (buffer != null && obj != null && obj.TryGetComponent(out bundleList))
            {
                if (buffer.Length == bundleList.GetActiveTargetNum())
                {
                    for (int i = 0; i < buffer.Length; ++i)
                    {
                        if (bundleList.ActiveTarget[i] != null)
                        {
                            bundleList.ActiveTarget[i].SetActive(((buffer[i] == 0) ? 0 : 1) != 0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Updates the bundle's StateList first and sends only when that succeeds; it does not
        /// toggle the target GameObjects itself. In the packet, byte 0 is the has-data flag and the
        /// bytes from offset 1 hold one 0 or 1 per target. They are copied into a buffer sized by
        /// GetEachSize, so the target count must fit within that size minus one. A missing bundle
        /// list or an out-of-range assign ends in the parameter error log.
        /// </summary>
        void SendActivateObjectBundle(GameObject obj, int assign, bool isEnable, bool isRepeat, bool isBroadCast)
        {
            IW_ActivateObjectBundleList bundleList;

            if (obj != null && obj.TryGetComponent(out bundleList) && _SetActivateObjectBundleStateList(bundleList, assign, isEnable, isRepeat))
            {
                IW_GimmickSynchronize sync = GetGimmickSynchronize(obj);

                if (sync)
                {
                    ushort size = sync.GetEachSize(IW_GimmickActionType.ActivateObjectBundle);
                    byte[] bundle = ActiveBundleStateToByte(bundleList);
                    byte[] buffer = new byte[size];
                    // The state bytes go in at offset 1 so that byte 0 stays free for the flag
                    // written next; any buffer bytes past the bundle stay 0.
                    System.Buffer.BlockCopy(bundle, 0, buffer, 1, bundle.Length);
                    MrsGen.set_bool(buffer, 0, true);
                    SendSynchronize(sync, IW_GimmickActionType.ActivateObjectBundle, buffer, isBroadCast);
                }
                else
                {
                    Debug.LogError("Cannot find IW_GimmickSynchronize when SendActivateObjectBundle : " + obj);
                }
            }
            else
            {
                Debug.LogError("IW_GimmickAction_ActivateObjectBundle パラメータ不備");
            }
        }

        /// <summary>
        /// Returns false without changes when the list or its StateList is null, or when assign is
        /// at or past the end. A negative assign applies to every entry; otherwise only index
        /// assign changes. With isRepeat the new value is the inverse of the current one and
        /// isEnable is ignored. Example: StateList {true, false} with assign -1 and isRepeat true
        /// gives {false, true}; assign 1 with isEnable true and isRepeat false gives {true, true}.
        /// </summary>
        private bool _SetActivateObjectBundleStateList(IW_ActivateObjectBundleList list, int assign, bool isEnable, bool isRepeat)
        {
            if (list == null || list.StateList == null || list.StateList.Length <= assign)
            {
                return false;
            }

            if (assign < 0)
            {
                for (int i = 0; i < list.StateList.Length; i++)
                {
                    bool enable_ = isEnable;

                    if (isRepeat)
                    {
                        enable_ = list.StateList[i] == false;
                    }

                    list.SetState(i, enable_);
                }
            }
            else
            {
                bool newEnable_ = isEnable;

                if (isRepeat)
                {
                    newEnable_ = list.StateList[assign] == false;
                }

                list.SetState(assign, newEnable_);
            }

            return true;
        }

        /// <summary>
        /// Handles the packet built by SendActivateObjectBundle. It copies exactly
        /// GetActiveTargetNum bytes starting at offset 1, stores them as the state list and then
        /// applies them to the GameObjects. Because the copied array's length is the target count,
        /// the length check in SetActivateObjectBundle passes here. A packet whose flag byte is
        /// false changes nothing.
        /// </summary>
        private void ReceiveActivateObjectBundle(IW_GimmickSynchronize obj, byte[] data)
        {
            IW_ActivateObjectBundleList bundleList;

            if (MrsGen.get_bool(data, 0) && obj != null && obj.TryGetComponent(out bundleList))
            {
                byte[] newBundleState = new byte[bundleList.GetActiveTargetNum()];
                System.Buffer.BlockCopy(data, 1, newBundleState, 0, newBundleState.Length);

                bundleList.SetStateList(newBundleState);

                SetActivateObjectBundle(obj.gameObject, newBundleState);
            }
        }

        /// <summary>
        /// Encodes each StateList entry as 1 for true or 0 for false, in an array sized by
        /// GetActiveTargetNum. A null list gives an empty array, which copies nothing into the send
        /// buffer.
        /// </summary>
        private byte[] ActiveBundleStateToByte(IW_ActivateObjectBundleList list)
        {
            if (list == null)
            {
                return new byte[0];
            }

            byte[] bundle = new byte[list.GetActiveTargetNum()];

            for (int I = 0; I < list.StateList.Length; ++I)
            {
                bundle[I] = (byte)(list.StateList[I] ? 1 : 0);
            }

            return bundle;
        }

        public const float CHAT_SCALE_MIN = 0.5f;
        public const float CHAT_SCALE_MAX = 1.5f;

        /// <summary>
        /// Only objects with an IW_PickupableChat component are changed. The scale rate is applied
        /// to x and y while z is fixed at 1, so 0.5 gives (0.5, 0.5, 1). isR is passed on to
        /// SetHand.
        /// </summary>
        private void SetChatPickupParameter(GameObject obj, int chatAssign, float scaleRate, bool isR)
        {
            if (obj != null)
            {
                Frontier.VtClient.Gimmick.IW_PickupableChat pickupableChat = obj.GetComponent<Frontier.VtClient.Gimmick.IW_PickupableChat>();
                if (pickupableChat != null)
                {
                    obj.transform.localScale = new Vector3(scaleRate, scaleRate, 1f);
                    pickupableChat.SetHand(isR);
                }
            }
        }

        /// <summary>
        /// Applies the scale locally with the hand flag false, then sends. Layout: flag at byte 0,
        /// assign as i32 at 1, scale as f32 at 5 and the hand flag at 9, which is always written
        /// false to match the local call. With no synchronize component the local change still
        /// stands and only a warning is logged.
        /// </summary>
        void SendPickupChatInfo(GameObject obj, int assign, float scaleRate, bool isBroadCast)
        {
            if (obj != null)
            {
                SetChatPickupParameter(obj.gameObject, assign, scaleRate, false);

                IW_GimmickSynchronize sync = GetGimmickSynchronize(obj);

                if (sync)
                {
                    byte[] buff = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.PickupChatInfo)];
                    MrsGen.set_bool(buff, 0, true);
                    MrsGen.set_i32(buff, 1, assign);
                    MrsGen.set_f32(buff, 5, scaleRate);
                    MrsGen.set_bool(buff, 9, false);

                    SendSynchronize(sync, IW_GimmickActionType.PickupChatInfo, buff, isBroadCast);
                }
                else
                {
                    Debug.LogWarning("Cannot find IW_GimmickSynchronize when IW_GimmickAction_PickupChatInfo : " + obj);
                }
            }
        }

        /// <summary>
        /// Reads the PickupChatInfo layout back and applies scale and hand through the same helper
        /// the sender uses. A false flag byte leaves the object untouched.
        /// </summary>
        private void RecievePickupChatInfo(IW_GimmickSynchronize obj, byte[] data)
        {
            if (MrsGen.get_bool(data, 0))
            {
                int assign = MrsGen.get_i32(data, 1);
                float scaleRate = MrsGen.get_f32(data, 5);
                bool isR = MrsGen.get_bool(data, 9);

                SetChatPickupParameter(obj.gameObject, assign, scaleRate, isR);
            }
        }

        /// <summary>
        /// Acts only on a Light component of Directional type; anything else just logs a warning.
        /// Color and intensity are applied independently, each only when its own flag is set, so
        /// useColor false with useIntensity true changes the brightness alone.
        /// </summary>
        private void SetDirectionalLightData(GameObject obj, bool use, bool useColor, Color color, bool useIntensity, float intensity)
        {
            if (obj != null)
            {
                Light light = obj.GetComponent<Light>();

                if (light != null && light.type == LightType.Directional)
                {
                    if (useColor)
                    {
                        light.color = color;
                    }

                    if (useIntensity)
                    {
                        light.intensity = intensity;

                    }
                }
                else
                {
                    Debug.LogWarning("ライトがNull または Directionalではない " + obj);
                }
            }

        }

        /// <summary>
        /// Only packs and sends; the local light is not changed here. Layout: flag 0, use 1,
        /// useColor 2, r, g and b as f32 at 3, 7 and 11, useIntensity 15 and intensity at 16, 20
        /// bytes in all. Alpha is not sent. Any exception while packing or sending is caught and
        /// logged instead of propagating.
        /// </summary>
        private void SendDirectionalLightData(GameObject obj, bool use, bool useColor, Color color, bool useIntensity, float intensity, bool isBroadCast)
        {
            if (obj != null)
            {
                IW_GimmickSynchronize gs = GetGimmickSynchronize(obj);
                if (gs)
                {
                    byte[] buff = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.SetDirectionalLight)];

                    try
                    {
                        MrsGen.set_bool(buff, 0, true);
                        MrsGen.set_bool(buff, 1, use);
                        MrsGen.set_bool(buff, 2, useColor);
                        MrsGen.set_f32(buff, 3, color.r);
                        MrsGen.set_f32(buff, 7, color.g);
                        MrsGen.set_f32(buff, 11, color.b);
                        MrsGen.set_bool(buff, 15, useIntensity);
                        MrsGen.set_f32(buff, 16, intensity);

                        SendSynchronize(gs, IW_GimmickActionType.SetDirectionalLight, buff, isBroadCast);
                    }
                    catch
                    {
                        Debug.LogWarning("NG : " + obj);
                    }
                }
                else
                {
                    Debug.LogWarning("Cannot find IW_GimmickSynchronize when IW_GimmickAction_DirectionalLight : " + obj);
                }
            }
        }

        /// <summary>
        /// The color starts as Color.white and only r, g and b are overwritten, so the applied
        /// color has alpha 1 whatever alpha the sender had.
        /// </summary>
        private void RecieveDirectionalLight(IW_GimmickSynchronize obj, byte[] data)
        {
            if (MrsGen.get_bool(data, 0))
            {
                bool use = MrsGen.get_bool(data, 1);
                bool useColor = MrsGen.get_bool(data, 2);
                Color color = Color.white;
                color.r = MrsGen.get_f32(data, 3);
                color.g = MrsGen.get_f32(data, 7);
                color.b = MrsGen.get_f32(data, 11);
                bool useIntensity = MrsGen.get_bool(data, 15);
                float intensity = MrsGen.get_f32(data, 16);
                SetDirectionalLightData(obj.gameObject, use, useColor, color, useIntensity, intensity);
            }
        }

        /// <summary>
        /// obj is only checked for null and is not otherwise used, so the effect is scene-wide.
        /// true switches the ambient mode to Flat with the given color through SetAmbient, and
        /// false calls ResetAmbient.
        /// </summary>
        private void SetAmbientLightData(GameObject obj, bool useAmbient, Color ambientColor)
        {
            if (obj != null)
            {
                if (useAmbient)
                {
                    SetAmbient(UnityEngine.Rendering.AmbientMode.Flat, ambientColor);
                }
                else
                {
                    ResetAmbient();
                }
            }

        }

        /// <summary>
        /// Layout: flag 0, useAmbient 1, then r, g and b as f32 at 2, 6 and 10. Nothing is applied
        /// locally here, and exceptions during packing or sending are caught and logged.
        /// </summary>
        private void SendAmbientLightData(GameObject obj, bool useAmbient, Color ambientColor, bool isBroadCast)
        {
            if (obj != null)
            {
                IW_GimmickSynchronize gs = GetGimmickSynchronize(obj);
                if (gs)
                {
                    byte[] buff = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.SetAmbientLightAction)];

                    try
                    {
                        MrsGen.set_bool(buff, 0, true);
                        MrsGen.set_bool(buff, 1, useAmbient);
                        MrsGen.set_f32(buff, 2, ambientColor.r);
                        MrsGen.set_f32(buff, 6, ambientColor.g);
                        MrsGen.set_f32(buff, 10, ambientColor.b);
                        SendSynchronize(gs, IW_GimmickActionType.SetAmbientLightAction, buff, isBroadCast);
                    }
                    catch
                    {
                        Debug.LogWarning("SendHousingLighData NG : " + obj);
                    }
                }
                else
                {
                    Debug.LogWarning("Cannot find IW_GimmickSynchronize when IW_SetAmbientLightAction : " + obj);
                }
            }
        }

        /// <summary>
        /// As with the directional light, alpha comes from Color.white and is therefore 1.
        /// </summary>
        private void RecieveAmbientLight(IW_GimmickSynchronize obj, byte[] data)
        {
            if (MrsGen.get_bool(data, 0))
            {
                bool use = MrsGen.get_bool(data, 1);
                Color color = Color.white;
                color.r = MrsGen.get_f32(data, 2);
                color.g = MrsGen.get_f32(data, 6);
                color.b = MrsGen.get_f32(data, 10);
                SetAmbientLightData(obj.gameObject, use, color);
            }
        }

        #region フェードカラー
        /// <summary>
        /// The fade duration is endTime minus startTime, and the elapsed part is IWTime.CurrentTime
        /// minus startTime; both are narrowed to float. FromNow passes only the target color, so
        /// the fade begins from the component's current color, while any other type fades
        /// explicitly from from to to. Manipulate then receives the elapsed time. Example: start
        /// 100, end 103 and current time 101.5 give length 3 and delta 1.5.
        /// </summary>
        private void SetFadeColor(GameObject obj, IW_GimmickAction_FadeColor.FadeType type, Color from, Color to, double startTime, double endTime)
        {
            IW_UpdateFadeColor fadeColor_;

            if (obj != null && obj.TryGetComponent(out fadeColor_))
            {
                float length = (float)(endTime - startTime);
                // If startTime is still ahead of the current time, delta is negative.
                float delta = (float)(IWTime.CurrentTime - startTime);

                if (type == IW_GimmickAction_FadeColor.FadeType.FromNow)
                {
                    fadeColor_.StartFadeColor(to, length);
                }
                else
                {
                    fadeColor_.StartFadeColor(from, to, length);
                }

                fadeColor_.Manipulate(delta);
            }
        }

        /// <summary>
        /// Sends absolute start and end times rather than a duration, so each receiver computes the
        /// elapsed time against its own IWTime.CurrentTime in SetFadeColor. Layout: flag 0, type as
        /// u8 at 1, from RGBA as f32 at 2 to 14, to RGBA at 18 to 30, startTime as f64 at 34 and
        /// endTime as f64 at 42, 50 bytes in all. The local object is not faded here.
        /// </summary>
        private void SendFadeColor(GameObject obj, IW_GimmickAction_FadeColor.FadeType type, Color from, Color to, double startTime, double endTime, bool isBroadCast)
        {
            if (obj != null)
            {
                IW_GimmickSynchronize gs = GetGimmickSynchronize(obj);

                if (gs)
                {
                    byte[] buff = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.FadeColorAction)];

                    MrsGen.set_bool(buff, 0, true);
                    MrsGen.set_u8(buff, 1, (byte)type);
                    MrsGen.set_f32(buff, 2, from.r);
                    MrsGen.set_f32(buff, 6, from.g);
                    MrsGen.set_f32(buff, 10, from.b);
                    MrsGen.set_f32(buff, 14, from.a);
                    MrsGen.set_f32(buff, 18, to.r);
                    MrsGen.set_f32(buff, 22, to.g);
                    MrsGen.set_f32(buff, 26, to.b);
                    MrsGen.set_f32(buff, 30, to.a);
                    MrsGen.set_f64(buff, 34, startTime);
                    MrsGen.set_f64(buff, 42, endTime);

                    SendSynchronize(gs, IW_GimmickActionType.FadeColorAction, buff, isBroadCast);
                }
                else
                {
                    Debug.LogWarning("Cannot find IW_GimmickSynchronize when IW_GimmickAction_SetColor : " + obj);
                }
            }
        }

        /// <summary>
        /// Unpacks the FadeColor layout in the same order, including both alpha values, and replays
        /// it through SetFadeColor.
        /// </summary>
        private void RecieveFadeColor(IW_GimmickSynchronize obj, byte[] data)
        {
            if (MrsGen.get_bool(data, 0))
            {
                IW_GimmickAction_FadeColor.FadeType type = (IW_GimmickAction_FadeColor.FadeType)MrsGen.get_u8(data, 1);
                Color from = Color.white;
                from.r = MrsGen.get_f32(data, 2);
                from.g = MrsGen.get_f32(data, 6);
                from.b = MrsGen.get_f32(data, 10);
                from.a = MrsGen.get_f32(data, 14);

                Color to = Color.white;
                to.r = MrsGen.get_f32(data, 18);
                to.g = MrsGen.get_f32(data, 22);
                to.b = MrsGen.get_f32(data, 26);
                to.a = MrsGen.get_f32(data, 30);

                double startTime = MrsGen.get_f64(data, 34);
                double endTime = MrsGen.get_f64(data, 42);

                SetFadeColor(obj.gameObject, type, from, to, startTime, endTime);
            }
        }

        /// <summary>
        /// Pairs IW_UpdateFadeColor components with Renderer components on the same GameObject by
        /// index and finds the index holding this action. It then seeds InitColor from that
        /// renderer's material, using the main color, or the named property when ColorParameterName
        /// is set. Example: with two fade components and two renderers, the second component reads
        /// renderers[1]. A component whose index has no renderer is never initialized. In Unity,
        /// reading Renderer.material gives a per-renderer material instance.
        /// </summary>
        private void InitializeFadeColor(IW_UpdateBase action)
        {
            IW_UpdateFadeColor fadeColor_ = (IW_UpdateFadeColor)action;
            Renderer[] renderers = fadeColor_.gameObject.GetComponents<Renderer>();
            IW_UpdateFadeColor[] colorUpdate = fadeColor_.gameObject.GetComponents<IW_UpdateFadeColor>();
            for (int i = 0; i < colorUpdate.Length && i < renderers.Length; i++)
            {
                if (renderers[i] != null && colorUpdate[i] != null && colorUpdate[i] == fadeColor_)
                {
                    if (String.IsNullOrEmpty(colorUpdate[i].ColorParameterName))
                    {
                        fadeColor_.InitColor(renderers[i].material.color);
                    }
                    else
                    {
                        fadeColor_.InitColor(renderers[i].material.GetColor(colorUpdate[i].ColorParameterName));
                    }

                    return;
                }
            }
        }

        /// <summary>
        /// Writes the current fade color to every renderer on the object, not just the
        /// index-matched one used at initialization; the delta parameter is not read.
        /// </summary>
        private void ExecutePollingFadeColor(float delta, IW_UpdateBase action)
        {
            IW_UpdateFadeColor fadeColor_ = (IW_UpdateFadeColor)action;
            Renderer[] renderers = fadeColor_.gameObject.GetComponents<Renderer>();
            foreach (Renderer renderer_ in renderers)
            {
                if (renderer_ != null)
                {
                    if (String.IsNullOrEmpty(fadeColor_.ColorParameterName))
                    {
                        renderer_.material.color = fadeColor_.GetColor();
                    }
                    else
                    {
                        renderer_.material.SetColor(fadeColor_.ColorParameterName, fadeColor_.GetColor());
                    }
                }
            }
        }
        #endregion フェードカラー

        #region データストア

        /// <summary>
        /// Hands the raw bytes to the object's IW_ValueCheckFlagStore; objects without one are left
        /// unchanged.
        /// </summary>
        private void SetFlagStore(GameObject obj, byte[] data)
        {
            IW_ValueCheckFlagStore check_;
            if (obj != null && obj.TryGetComponent(out check_))
            {
                check_.StoreValue(data);
            }
        }

        /// <summary>
        /// Sends only; the local IW_ValueCheckFlagStore is not written by this method.
        /// </summary>
        private void SendFlagStore(GameObject obj, byte[] send, bool isBroadCast)
        {
            if (obj != null)
            {
                IW_GimmickSynchronize sync = GetGimmickSynchronize(obj);

                if (sync)
                {
                    // The buffer is sized from the FlagStore entry and sent under that action
                    // type. Byte 0 is the "has data" flag and the stored bytes start at offset 1,
                    // so send.Length must be at most the size minus one or Array.Copy throws.
                    byte[] buff = new byte[sync.GetEachSize(IW_GimmickActionType.FlagStore)];
                    MrsGen.set_bool(buff, 0, true);
                    System.Array.Copy(send, 0, buff, 1, send.Length);
                    SendSynchronize(sync, IW_GimmickActionType.FlagStore, buff, isBroadCast);
                }
                else
                {
                    Debug.LogWarning("Cannot find IW_GimmickSynchronize when IW_GimmickAction_FlagStore : " + obj);
                }
            }
        }

        /// <summary>
        /// With the flag set, copies at most 128 bytes following byte 0; a shorter packet gives its
        /// length minus one. Example: a 50-byte packet yields 49 bytes and a 200-byte packet yields
        /// 128. With the flag clear the store is not written, and FirstDirty is called on the
        /// component instead.
        /// </summary>
        private void RecieveFlagStore(IW_GimmickSynchronize obj, byte[] data)
        {
            if (MrsGen.get_bool(data, 0))
            {
                // The cap matches the threshold 129 below: one flag byte plus 128 data bytes.
                int size = 128;
                if (data.Length < 129)
                {
                    size = data.Length - 1;
                }

                byte[] send = new byte[size];
                Array.Copy(data, 1, send, 0, size);

                SetFlagStore(obj.gameObject, send);
            }
            else
            {
                IW_ValueCheckFlagStore check_;

                if (obj != null && obj.TryGetComponent(out check_))
                {
                    check_.FirstDirty();
                }
            }
        }
        #endregion データストア

        #endregion ギミック
    }
}
#pragma warning restore 1591
