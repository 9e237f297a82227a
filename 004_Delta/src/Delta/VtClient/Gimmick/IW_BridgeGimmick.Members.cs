/*
 * Keeps simple gimmick effects in step across clients and holds the bridge's registries of
 * gimmicks, triggers, areas, media and save data. Each effect comes as a set of methods: a Set
 * method changes the object on this client, and a Send method writes the same values at fixed
 * offsets into a byte buffer sized by GetSynchroDataSize and passes it to SendSynchronize with the
 * object's IW_GimmickSynchronize. On the other side, a Receive method checks the flag at offset 0
 * and reads the same offsets back into the Set method, so the offsets in each Send and Receive
 * pair must be changed together. Several Send methods reuse one buffer created on first use, so
 * each call overwrites what the previous call wrote. The per-hand arrays are all sized by
 * HandType.Max and share the hand as their index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Delta.Device;
using Delta.Ui.World;
using Delta.VtClient.Gimmick.VideoPlayerAction;
using IwSdk.Common;
using IwSdk.Common.Constant;
using IwSdk.Component;
using IwSdk.Component.Area;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Component.Gimmick.Gadget;
using IwSdk.Component.Gimmick.Trigger;
using IwSdk.Component.Mark;
using IwSdk.Component.RideOn;
using IwSdk.Component.SaveData;
using IwSdk.Component.Update;
using UnityEngine;
using UnityEngine.Playables;

namespace Delta.VtClient.Gimmick
{
    // The bridge's lists and the handlers of the plain actions (colour, position, rotation, slide,
    // light, force, particles, components, materials, timers, chair). Each handler sends its state
    // when the gimmick casts, and the receiver reads it back at the same offsets.
    public partial class IW_BridgeGimmick : MonoBehaviour
    {
        public static IW_BridgeGimmick instance;
        /// <summary>
        /// Static, so every bridge instance shares this step; it starts at Join.
        /// </summary>
        private static ServerTimerCheckStep serverTimeStep_ = ServerTimerCheckStep.Join;
        /// <summary>
        /// Static list shared by all bridge instances.
        /// </summary>
        private static List<GimmickHolderCheck> holderChecks = new List<GimmickHolderCheck>();

        // Per hand (HandType L and R index these).
        public IW_GimmickBase[] pickupObject_ = new IW_GimmickBase[(int)HandControllerBase.HandType.Max];
        private GameObject[] currentSelect_ = new GameObject[(int)HandControllerBase.HandType.Max];
        private bool[] checkSelect_ = new bool[(int)HandControllerBase.HandType.Max];
        private bool[] pushFocusOut_ = new bool[(int)HandControllerBase.HandType.Max];
        /// <summary>
        /// The push position and push time for a hand share the same index, so the two arrays must
        /// be read together.
        /// </summary>
        private Vector3[] pushPos_ = new Vector3[(int)HandControllerBase.HandType.Max];
        private float[] pushTime_ = new float[(int)HandControllerBase.HandType.Max];

        private List<GameObject> gimmicks_ = new List<GameObject>();
        private List<IW_UpdateBase> pollings_ = new List<IW_UpdateBase>();
        private List<IW_Pickup> pickupList_ = new List<IW_Pickup>();
        private List<IW_GimmickTrigger_OnAuto> autoTriggerList_ = new List<IW_GimmickTrigger_OnAuto>();
        public List<IW_GimmickTrigger_OnSchedule> scheduleTriggers_ = new List<IW_GimmickTrigger_OnSchedule>();
        public List<IW_GimmickTrigger_OnValue> valueTriggers_ = new List<IW_GimmickTrigger_OnValue>();
        /// <summary>
        /// Maps each key to the gimmicks listed for its key-up event; a key can have several
        /// gimmicks.
        /// </summary>
        public Dictionary<KeyCode, List<IW_GimmickBase>> keyupDic_ = new Dictionary<KeyCode, List<IW_GimmickBase>>();
        /// <summary>
        /// Same as keyupDic_, but for the key-down event.
        /// </summary>
        public Dictionary<KeyCode, List<IW_GimmickBase>> keyDownDic_ = new Dictionary<KeyCode, List<IW_GimmickBase>>();
        /// <summary>
        /// Holds one double value per playable director, keyed by the director.
        /// </summary>
        private Dictionary<PlayableDirector, double> playables_ = new Dictionary<PlayableDirector, double>();
        private List<IW_GimmickAction_WorldChange> worldChanges_ = new List<IW_GimmickAction_WorldChange>();
        private List<IW_RideOnTarget> rideOnTargetList_ = new List<IW_RideOnTarget>();
        private List<IW_Present> roomPresentGimmick_ = new List<IW_Present>();
        private List<GameObject> targetObjects_ = new List<GameObject>();
        private Color originAmbientColor;
        /// <summary>
        /// Both this field and gameBoardAssign_ start at -1, a value that no array index takes.
        /// </summary>
        private int pickupChatAssign_ = -1;
        private int gameBoardAssign_ = -1;
        private float chatScaleRate_ = 1f;
        private string dumpPickString = "";

        // Object creation.
        private Dictionary<ulong, List<RecieveCreateData>> recieveCache = new Dictionary<ulong, List<RecieveCreateData>>();
        private List<GameObject> waitChatComplete_ = new List<GameObject>();
        private List<GameObject> dynamicCreate_ = new List<GameObject>();
        private List<IW_DynamicCreateObjectBase.DynamicObjectBuffer> dynamicCreateBuffer_ = new List<IW_DynamicCreateObjectBase.DynamicObjectBuffer>();
        private List<REQUESTRIST_> entityRequestList_ = new List<REQUESTRIST_>();
        private Dictionary<IW_GimmickSynchronize, IWPriorityFactor> holderPFs = new Dictionary<IW_GimmickSynchronize, IWPriorityFactor>();

        // Areas.
        private List<IW_AreaBase> areaList_ = new List<IW_AreaBase>();
        private List<IW_AuthorityChatArea> chatAreaList_ = new List<IW_AuthorityChatArea>();
        private List<IW_AuthorityChatArea> chatAreaListEntering_ = new List<IW_AuthorityChatArea>();
        private List<IW_WebVideoPlayerArea> webVideoAreaList_ = new List<IW_WebVideoPlayerArea>();
        private List<IW_WebVideoPlayerArea> webVideoAreaListEntering_ = new List<IW_WebVideoPlayerArea>();
        private List<IW_NotSpeakerArea> notSpeakerAreaList_ = new List<IW_NotSpeakerArea>();
        private List<IW_NotSpeakerArea> notSpeakerAreaListEntering_ = new List<IW_NotSpeakerArea>();
        private List<IW_LoudSpeakerArea> loudSpeakerAreaList_ = new List<IW_LoudSpeakerArea>();
        private List<IW_LoudSpeakerArea> loudSpeakerAreaListEntering_ = new List<IW_LoudSpeakerArea>();
        private List<IW_PrivateSpeakerArea> privateSpeakerAreaList_ = new List<IW_PrivateSpeakerArea>();
        private List<IW_PrivateSpeakerArea> privateSpeakerAreaListEntering_ = new List<IW_PrivateSpeakerArea>();
        private List<IW_FixedCameraArea> fixedCameraAreaList_ = new List<IW_FixedCameraArea>();
        private List<IW_FixedCameraArea> fixedCameraAreaListEntering_ = new List<IW_FixedCameraArea>();
        private List<IW_EntryAuthorityArea> userAuthorityAreaList_;
        private List<IW_VideoController> userVideoPlayerList_ = new List<IW_VideoController>();

        // Media.
        private Dictionary<MeshRenderer, PairWebView> webViewDictionary_ = new Dictionary<MeshRenderer, PairWebView>();
        private List<IW_WebVideoPlayer> webVideoPlayerList_ = new List<IW_WebVideoPlayer>();
        private List<WebVideoPlayerMenu> webVideoPlayerMenuInsList = new List<WebVideoPlayerMenu>();
        private List<WebVideoScreen> webVideoScreenInsList = new List<WebVideoScreen>();
        private List<IW_Thumbnail> shareCameraList_ = new List<IW_Thumbnail>();
        private List<ShareCameraPlayerMenu> shareCameraPlayerMenuInsList = new List<ShareCameraPlayerMenu>();
        private List<string> shareCameraPlayAreaIntoCheckedList = new List<string>();
        public Dictionary<string, string> shareCameraPlayAreaIntoUserUuidDict = new Dictionary<string, string>();
        private List<IW_Thumbnail> worldThumnails_ = new List<IW_Thumbnail>();
        public PDFFullScreenState pdfFull_current = new PDFFullScreenState();
        private List<PDFWebDownloadReserve> currentDownloadingList_ = new List<PDFWebDownloadReserve>();
        private List<PDFWebDownloadReserve> currentThumbnailDownloadingList_ = new List<PDFWebDownloadReserve>();
        private List<LoadingCachedPDF> nowLoadingThumbnail_ = new List<LoadingCachedPDF>();
        private List<LoadingCachedThumbnail> loadReserveNewThumbnail_ = new List<LoadingCachedThumbnail>();
        private List<LoadingCachedThumbnail> nowLoadingNewThumbnail_ = new List<LoadingCachedThumbnail>();
        private List<ThumbnailWebDownloadReserve> downloadNewThumbnailReserveList_ = new List<ThumbnailWebDownloadReserve>();
        private List<ThumbnailWebDownloadReserve> currentNewThumbnailDownloadingList_ = new List<ThumbnailWebDownloadReserve>();
        private List<SelfieAvatarSearchData> selfieSearchData_ = new List<SelfieAvatarSearchData>();

        // Save data and inquiries.
        private List<IW_SaveData> saveDataList_ = new List<IW_SaveData>();
        private List<IW_SaveRanking> saveRankingList_ = new List<IW_SaveRanking>();
        private List<IW_RankingBoard> saveRankingBoardList_ = new List<IW_RankingBoard>();
        private Dictionary<IW_RankingBoard, GameObject> rankingBoardUI_ = new Dictionary<IW_RankingBoard, GameObject>();
        private List<IW_PointPanel> pointPalenList_ = new List<IW_PointPanel>();
        private List<MissionUpdatorQueue> missionUpdatorQueues_ = new List<MissionUpdatorQueue>();
        private List<WaitingInquiry> waitingInquiryList_ = new List<WaitingInquiry>();
        private uint inquiryWaitingCounter_ = 1;

        #region Color

        /// <summary>
        /// Only the renderers on obj itself are changed, not those on its children. Reading
        /// renderer.material gives each renderer its own copy of the material, so other objects
        /// that share the asset keep their colour.
        /// </summary>
        private void SetColor(GameObject obj, Color color)
        {
            if (obj == null)
            {
                return;
            }
            foreach (var renderer in obj.GetComponents<Renderer>())
            {
                renderer.material.color = color;
            }
        }

        /// <summary>
        /// Only sends; the colour is not applied on this client here. If obj has no synchronizer,
        /// it logs a warning and nothing is sent.
        /// </summary>
        private void SendColor(GameObject obj, Color color, bool isBroadCast)
        {
            IW_GimmickSynchronize sync = GetGimmickSynchronize(obj);
            if (sync == null)
            {
                Debug.LogWarning("Cannot find IW_GimmickSynchronize when IW_GimmickAction_SetColor : " + obj);
                return;
            }
            // Layout: flag at 0, RGB as f32 at 1, 5 and 9 (13 bytes); alpha is not sent.
            byte[] buff = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.Color)];
            // The receiver applies the data only when this flag reads true.
            MrsGen.set_bool(buff, 0, true);
            MrsGen.set_f32(buff, 1, color.r);
            MrsGen.set_f32(buff, 5, color.g);
            MrsGen.set_f32(buff, 9, color.b);
            SendSynchronize(sync, IW_GimmickActionType.Color, buff, isBroadCast);
        }

        /// <summary>
        /// The Color is built from three channels, so alpha is always 1 on the receiver; for
        /// example, (1, 0, 0, 0.5) sent arrives as (1, 0, 0, 1).
        /// </summary>
        private void RecieveColorData(IW_GimmickSynchronize obj, byte[] data)
        {
            if (MrsGen.get_bool(data, 0))
            {
                SetColor(obj.gameObject, new Color(MrsGen.get_f32(data, 1), MrsGen.get_f32(data, 5), MrsGen.get_f32(data, 9)));
            }
        }

        #endregion

        #region Position / Rotation

        /// <summary>
        /// With isLocal the position is relative to the parent; otherwise it is in world space. A
        /// null obj is ignored.
        /// </summary>
        private void SetPosition(GameObject obj, Vector3 pos, bool isLocal)
        {
            if (obj == null)
            {
                return;
            }
            if (isLocal)
            {
                obj.transform.localPosition = pos;
            }
            else
            {
                obj.transform.position = pos;
            }
        }

        /// <summary>
        /// Sends only, like SendColor; the sender applies the position itself if it needs to.
        /// </summary>
        private void SendPosition(GameObject obj, Vector3 pos, bool isLocal, bool isBroadCast)
        {
            IW_GimmickSynchronize sync = GetGimmickSynchronize(obj);
            if (sync == null)
            {
                Debug.LogWarning("Cannot find IW_GimmickSynchronize when IW_GimmickAction_Pos : " + obj);
                return;
            }
            // Layout: flag at 0, local flag at 1, xyz as f32 at 2, 6 and 10 (14 bytes).
            byte[] buff = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.Position)];
            MrsGen.set_bool(buff, 0, true);
            MrsGen.set_bool(buff, 1, isLocal);
            MrsGen.set_f32(buff, 2, pos.x);
            MrsGen.set_f32(buff, 6, pos.y);
            MrsGen.set_f32(buff, 10, pos.z);
            SendSynchronize(sync, IW_GimmickActionType.Position, buff, isBroadCast);
        }

        private void RecievePosData(IW_GimmickSynchronize obj, byte[] data)
        {
            if (MrsGen.get_bool(data, 0))
            {
                // The local flag at offset 1 is passed last, so the receiver uses the same space
                // the sender picked.
                SetPosition(obj.gameObject, new Vector3(MrsGen.get_f32(data, 2), MrsGen.get_f32(data, 6), MrsGen.get_f32(data, 10)), MrsGen.get_bool(data, 1));
            }
        }

        /// <summary>
        /// ワールドギミック Rotate: the target object's rotation, or the set angles in world or local space.
        /// </summary>
        private void SetRotateAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            // The cast throws if the cluster is not a Rotate action.
            IW_GimmickAction_Rotate rotateAction = (IW_GimmickAction_Rotate)action;
            bool isLocal = false;
            Quaternion rot;
            // With no target object, the set Euler angles are used, and they are local when
            // isWorldRot_ is false. For example, setAngular_ (0, 90, 0) with isWorldRot_ false
            // turns each receiver 90 degrees about its parent's Y axis. With a target object, its
            // world rotation is copied and isLocal stays false.
            if (rotateAction.targetObject_ == null)
            {
                isLocal = !rotateAction.isWorldRot_;
                rot = Quaternion.Euler(rotateAction.setAngular_);
            }
            else
            {
                rot = rotateAction.targetObject_.transform.rotation;
            }

            // Each receiver is turned on this client first and then sent if the gimmick casts. The
            // broadcast argument is true exactly when CastType is LOCAL.
            foreach (GameObject target in rotateAction.GetReceiver())
            {
                SetRotation(target, rot, isLocal);
                if (NeedCast(gimmick))
                {
                    SendRotation(target, rot, isLocal, gimmick.CastType == IW_CastType.LOCAL);
                }
            }
        }

        /// <summary>
        /// A null obj is ignored; isLocal chooses the rotation relative to the parent or the world
        /// rotation.
        /// </summary>
        private void SetRotation(GameObject obj, Quaternion rot, bool isLocal)
        {
            if (obj == null)
            {
                return;
            }
            if (isLocal)
            {
                obj.transform.localRotation = rot;
            }
            else
            {
                obj.transform.rotation = rot;
            }
        }

        /// <summary>
        /// Writes the quaternion's four raw components, so the receiver gets the same value without
        /// an Euler round trip.
        /// </summary>
        private void SendRotation(GameObject obj, Quaternion rot, bool isLocal, bool isBroadCast)
        {
            IW_GimmickSynchronize sync = GetGimmickSynchronize(obj);
            if (sync == null)
            {
                Debug.LogWarning("Cannot find IW_GimmickSynchronize when IW_GimmickAction_Rotate : " + obj);
                return;
            }
            // Layout: flag at 0, local flag at 1, quaternion xyzw as f32 at 2 to 14 (18 bytes).
            byte[] buff = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.Rotation)];
            MrsGen.set_bool(buff, 0, true);
            MrsGen.set_bool(buff, 1, isLocal);
            MrsGen.set_f32(buff, 2, rot.x);
            MrsGen.set_f32(buff, 6, rot.y);
            MrsGen.set_f32(buff, 10, rot.z);
            MrsGen.set_f32(buff, 14, rot.w);
            SendSynchronize(sync, IW_GimmickActionType.Rotation, buff, isBroadCast);
        }

        private void RecieveRotate(IW_GimmickSynchronize obj, byte[] data)
        {
            if (MrsGen.get_bool(data, 0))
            {
                // The Quaternion constructor takes x, y, z, w in that order, which matches the
                // send offsets 2, 6, 10 and 14.
                var rot = new Quaternion(MrsGen.get_f32(data, 2), MrsGen.get_f32(data, 6), MrsGen.get_f32(data, 10), MrsGen.get_f32(data, 14));
                SetRotation(obj.gameObject, rot, MrsGen.get_bool(data, 1));
            }
        }

        #endregion

        #region Slide

        /// <summary>
        /// slide must not be null, because its gameObject is read before any check.
        /// </summary>
        private void SendSlideSyncData(IW_Slide slide, IW_Slide.eSLIDE_TYPE type, bool isBroadCast)
        {
            IW_GimmickSynchronize sync = GetGimmickSynchronize(slide.gameObject);
            if (sync == null)
            {
                Debug.LogWarning("Cannot find IW_GimmickSynchronize when IW_GimmickAction_Slide : " + slide);
                return;
            }
            // Layout: flag at 0, slide command as i32 at 1, the sender's slide index as i32 at 5 (9 bytes).
            byte[] buff = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.Slide)];
            MrsGen.set_bool(buff, 0, true);
            MrsGen.set_i32(buff, 1, (int)type);
            MrsGen.set_i32(buff, 5, slide.SlideIdx);
            SendSynchronize(sync, IW_GimmickActionType.Slide, buff, isBroadCast);
        }

        private void RecieveSlideData(IW_GimmickSynchronize obj, byte[] data)
        {
            // The data is used only if the synchronizer's object carries an IW_Slide; otherwise it
            // is dropped.
            if (MrsGen.get_bool(data, 0) && obj.TryGetComponent(out IW_Slide slide))
            {
                // The command and the sender's slide index are passed separately, so the receiver
                // can move to the sender's index and not only apply the command.
                SetSlideData((IW_Slide.eSLIDE_TYPE)MrsGen.get_i32(data, 1), slide, MrsGen.get_i32(data, 5));
            }
        }

        #endregion

        #region Light

        /// <summary>
        /// Each property changes only when its flag is set, so one call can change any subset. The
        /// call does nothing when obj is null or has no Light.
        /// </summary>
        private void SetLight(GameObject obj, bool changeRange, float range, bool changeSpotAngle, float spotAngle, bool changeIntensity, float intensity, bool changeColor, Color color)
        {
            Light light = obj == null ? null : obj.GetComponent<Light>();
            if (light == null)
            {
                return;
            }
            if (changeRange) { light.range = range; }
            if (changeSpotAngle) { light.spotAngle = spotAngle; }
            if (changeIntensity) { light.intensity = intensity; }
            if (changeColor) { light.color = color; }
        }

        /// <summary>
        /// Values for properties whose flag is false are still written, and the receiver ignores
        /// them.
        /// </summary>
        private void SendSetLight(GameObject obj, bool changeRange, float range, bool changeSpotAngle, float spotAngle, bool changeIntensity, float intensity, bool changeColor, Color color, bool isBroadCast)
        {
            IW_GimmickSynchronize sync = GetGimmickSynchronize(obj);
            if (sync == null)
            {
                Debug.LogWarning("Cannot find IW_GimmickSynchronize when IW_GimmickAction_SetLight : " + obj);
                return;
            }
            // Layout: flag at 0, then (change flag, f32) for range at 1, spot angle at 6 and
            // intensity at 11, colour flag at 16 and RGB at 17, 21 and 25 (29 bytes).
            if (setLightBuffer_ == null)
            {
                setLightBuffer_ = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.SetLight)];
            }
            MrsGen.set_bool(setLightBuffer_, 0, true);
            MrsGen.set_bool(setLightBuffer_, 1, changeRange);
            MrsGen.set_f32(setLightBuffer_, 2, range);
            MrsGen.set_bool(setLightBuffer_, 6, changeSpotAngle);
            MrsGen.set_f32(setLightBuffer_, 7, spotAngle);
            MrsGen.set_bool(setLightBuffer_, 11, changeIntensity);
            MrsGen.set_f32(setLightBuffer_, 12, intensity);
            MrsGen.set_bool(setLightBuffer_, 16, changeColor);
            MrsGen.set_f32(setLightBuffer_, 17, color.r);
            MrsGen.set_f32(setLightBuffer_, 21, color.g);
            MrsGen.set_f32(setLightBuffer_, 25, color.b);
            SendSynchronize(sync, IW_GimmickActionType.SetLight, setLightBuffer_, isBroadCast);
        }

        private void ReceiveSetLight(IW_GimmickSynchronize obj, byte[] data)
        {
            if (MrsGen.get_bool(data, 0))
            {
                // The received colour has no alpha channel, so alpha is 1 if the colour flag is
                // set.
                SetLight(obj.gameObject,
                    MrsGen.get_bool(data, 1), MrsGen.get_f32(data, 2),
                    MrsGen.get_bool(data, 6), MrsGen.get_f32(data, 7),
                    MrsGen.get_bool(data, 11), MrsGen.get_f32(data, 12),
                    MrsGen.get_bool(data, 16), new Color(MrsGen.get_f32(data, 17), MrsGen.get_f32(data, 21), MrsGen.get_f32(data, 25)));
            }
        }

        #endregion

        #region Force

        /// <summary>
        /// Kinematic bodies ignore forces in Unity, so the body is made non-kinematic before the
        /// impulse is applied. AddForce acts at the centre of mass. The call does nothing when
        /// there is no Rigidbody.
        /// </summary>
        private void SetForceData(GameObject obj, Vector3 force, Vector3 pos, ulong playerId)
        {
            Rigidbody rigidbody = obj == null ? null : obj.GetComponent<Rigidbody>();
            if (rigidbody != null)
            {
                rigidbody.isKinematic = false;
                rigidbody.AddForce(force, ForceMode.Impulse);
            }
        }

        /// <summary>
        /// Unlike the colour, position and light senders, a missing synchronizer returns without a
        /// warning.
        /// </summary>
        private void SendSetForce(GameObject obj, Vector3 force, Vector3 pos, ulong playerId, bool isBroadCast)
        {
            IW_GimmickSynchronize sync = GetGimmickSynchronize(obj);
            if (sync == null)
            {
                return;
            }
            // Layout: flag at 0, force xyz at 1, position xyz at 13, the sender's id (low 32 bits) at 25 (29 bytes).
            if (setForceBuff_ == null)
            {
                setForceBuff_ = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.ForceData)];
            }
            MrsGen.set_bool(setForceBuff_, 0, true);
            MrsGen.set_f32(setForceBuff_, 1, force.x);
            MrsGen.set_f32(setForceBuff_, 5, force.y);
            MrsGen.set_f32(setForceBuff_, 9, force.z);
            MrsGen.set_f32(setForceBuff_, 13, pos.x);
            MrsGen.set_f32(setForceBuff_, 17, pos.y);
            MrsGen.set_f32(setForceBuff_, 21, pos.z);
            // The cast keeps only the low 32 bits, so an id of 0x1_0000_0005 is sent as 5.
            MrsGen.set_u32(setForceBuff_, 25, (uint)playerId);
            SendSynchronize(sync, IW_GimmickActionType.ForceData, setForceBuff_, isBroadCast);
        }

        private void ReceiveForceData(IW_GimmickSynchronize obj, byte[] data)
        {
            if (MrsGen.get_bool(data, 0))
            {
                var force = new Vector3(MrsGen.get_f32(data, 1), MrsGen.get_f32(data, 5), MrsGen.get_f32(data, 9));
                var pos = new Vector3(MrsGen.get_f32(data, 13), MrsGen.get_f32(data, 17), MrsGen.get_f32(data, 21));
                // The u32 widens back to a ulong with the high bits zero, so the id the receiver
                // sees can differ from the sender's id.
                SetForceData(obj.gameObject, force, pos, MrsGen.get_u32(data, 25));
            }
        }

        #endregion

        #region Particle / Component / Material

        /// <summary>Plays or stops the particle systems under obj; a late receiver skips ahead by the transit time.</summary>
        private void SetParticlePlay(bool play, GameObject obj, double receiveTime, double launchTime)
        {
            // A null obj is ignored.
            if (obj == null)
            {
                return;
            }
            // Covers obj and its children; by default, GetComponentsInChildren skips inactive
            // children.
            foreach (var particle in obj.GetComponentsInChildren<ParticleSystem>())
            {
                if (play)
                {
                    particle.Play(true);
                    // Seconds between launch and receipt. For example, launch 10.0 and receipt
                    // 12.0 give 2.0, so the particles start two seconds in if that is at least
                    // IGNORE_PARTICLE_DIFF_TIME. Smaller gaps start the particles from 0.
                    float passed = (float)(receiveTime - launchTime);
                    particle.time = passed >= IGNORE_PARTICLE_DIFF_TIME ? passed : 0f;
                }
                else
                {
                    particle.Stop(true);
                }
            }
        }

        /// <summary>
        /// Sends only, and a missing synchronizer returns silently.
        /// </summary>
        private void SendSetParticlePlay(GameObject obj, bool play, IW_GimmickBase gmk, bool isBroadCast)
        {
            IW_GimmickSynchronize sync = GetGimmickSynchronize(obj);
            if (sync == null)
            {
                return;
            }
            // Layout: flag at 0, play at 1 (2 bytes).
            if (setParticlePlayBuffer_ == null)
            {
                setParticlePlayBuffer_ = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.SetParticlePlay)];
            }
            MrsGen.set_bool(setParticlePlayBuffer_, 0, true);
            MrsGen.set_bool(setParticlePlayBuffer_, 1, play);
            SendSynchronize(sync, IW_GimmickActionType.SetParticlePlay, setParticlePlayBuffer_, isBroadCast);
        }

        private void ReceiveSetParticlePlay(IW_GimmickSynchronize obj, byte[] data)
        {
            if (MrsGen.get_bool(data, 0))
            {
                // Both times are 0, so passed is 0, and either branch of the threshold check sets
                // particle.time to 0.
                SetParticlePlay(MrsGen.get_bool(data, 1), obj.gameObject, 0, 0);
            }
        }

        /// <summary>Turns the action's component on the receiver on or off, sending its index among the receiver's components when cast.</summary>
        private void SendComponentActive(GameObject obj, IW_GimmickAction_SetComponentActive action, IW_GimmickBase gmk, bool isBroadCast)
        {
            // Does nothing when the action has no target component.
            if (action.targetComponent_ == null)
            {
                return;
            }
            // The index is the position of the target among obj's own components. It is -1 when
            // the component sits on another object, and nothing happens then.
            int index = Array.IndexOf(obj.GetComponents<UnityEngine.Component>(), action.targetComponent_);
            if (index < 0)
            {
                return;
            }
            // When the gimmick does not cast, or obj has no synchronizer, the change is applied
            // here only. When it casts, nothing is applied here, and the change comes only through
            // the sent data.
            IW_GimmickSynchronize sync = NeedCast(gmk) ? GetGimmickSynchronize(obj) : null;
            if (sync == null)
            {
                SetComponentActive(obj, index, action.setActive_);
                return;
            }
            // Layout: flag at 0, active at 1, component index as i16 at 2.
            if (setComponentActive_ == null)
            {
                setComponentActive_ = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.ComponentActive)];
            }
            MrsGen.set_bool(setComponentActive_, 0, true);
            MrsGen.set_bool(setComponentActive_, 1, action.setActive_);
            // The receiver looks up this index in its own GetComponents order, so the component
            // lists must match across clients.
            MrsGen.set_i16(setComponentActive_, 2, (short)index);
            SendSynchronize(sync, IW_GimmickActionType.ComponentActive, setComponentActive_, isBroadCast);
        }

        /// <summary>
        /// Out-of-range indexes are ignored.
        /// </summary>
        private void SetComponentActive(GameObject obj, int index, bool active)
        {
            var components = obj.GetComponents<UnityEngine.Component>();
            if (index < 0 || components.Length <= index)
            {
                return;
            }
            // In Unity, Renderer and Collider do not derive from Behaviour, so they need their own
            // cases. Any other component type, such as Transform, is left unchanged.
            switch (components[index])
            {
                case Behaviour behaviour: behaviour.enabled = active; break;
                case Renderer renderer: renderer.enabled = active; break;
                case Collider collider: collider.enabled = active; break;
            }
        }

        private void ReceiveComponentActive(IW_GimmickSynchronize obj, byte[] data)
        {
            if (MrsGen.get_bool(data, 0))
            {
                SetComponentActive(obj.gameObject, MrsGen.get_i16(data, 2), MrsGen.get_bool(data, 1));
            }
        }

        /// <summary>
        /// Only the first Renderer on obj is changed. A null material leaves the renderer
        /// unchanged.
        /// </summary>
        private void SetRenderMaterial(GameObject obj, Material material)
        {
            Renderer renderer = obj == null ? null : obj.GetComponent<Renderer>();
            if (renderer != null && material != null)
            {
                renderer.material = material;
            }
        }

        /// <summary>
        /// Sends the bank index, not the material, so each client picks the material at the same
        /// index in its own world material bank.
        /// </summary>
        private void SendSetMaterial(IW_GimmickAction_SetMaterial action, GameObject obj, bool isBroadCast)
        {
            IW_GimmickSynchronize sync = GetGimmickSynchronize(obj);
            if (sync == null)
            {
                return;
            }
            // Layout: flag at 0, the world material bank index as i32 at 1 (5 bytes).
            if (setMatBuffer_ == null)
            {
                setMatBuffer_ = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.SetMat)];
            }
            MrsGen.set_bool(setMatBuffer_, 0, true);
            MrsGen.set_i32(setMatBuffer_, 1, action.bankIndex_);
            SendSynchronize(sync, IW_GimmickActionType.SetMat, setMatBuffer_, isBroadCast);
        }

        private void ReceiveSetMatData(IW_GimmickSynchronize obj, byte[] data)
        {
            // If the world object or its IW_MaterialBank is missing, the data is dropped.
            GameObject world = GetStaticInWorld();
            if (MrsGen.get_bool(data, 0) && world != null && world.TryGetComponent(out IwSdk.Component.Gimmick.World.IW_MaterialBank bank))
            {
                // A null material from the bank is ignored by SetRenderMaterial.
                SetRenderMaterial(obj.gameObject, bank.GetMaterial(MrsGen.get_i32(data, 1)));
            }
        }

        #endregion

        /// <summary>The force the action gives a receiver: along an axis of the direction object, or the set direction, times the force.</summary>
        private Vector3 GetVelocity(IW_GimmickAction_SetForce act, GameObject target)
        {
            // Returns zero when either argument is null.
            if (act == null || target == null)
            {
                return Vector3.zero;
            }
            // Without isTransformDir_, the set direction is used as it is, without normalisation,
            // so its length scales the result.
            Vector3 dir = act.setForceDir_;
            if (act.isTransformDir_)
            {
                // The direction object's axes are used when isAnyTargetDir_ is set and that object
                // exists; otherwise the receiver's own axes are used.
                Transform t = (act.isAnyTargetDir_ && act.setDirTargetObject != null ? act.setDirTargetObject : target).transform;
                switch (act.forceDirType_)
                {
                    case IW_GimmickAction_SetForce.eTransFormDir.Front: dir = t.forward; break;
                    case IW_GimmickAction_SetForce.eTransFormDir.Back: dir = -t.forward; break;
                    case IW_GimmickAction_SetForce.eTransFormDir.Right: dir = t.right; break;
                    case IW_GimmickAction_SetForce.eTransFormDir.Left: dir = -t.right; break;
                    case IW_GimmickAction_SetForce.eTransFormDir.Up: dir = t.up; break;
                    case IW_GimmickAction_SetForce.eTransFormDir.Down: dir = -t.up; break;
                }
            }
            // Transform axes have length 1, so the result's length equals setForce_. For example,
            // Back with setForce_ 5 on a receiver facing +Z gives (0, 0, -5).
            return dir * act.setForce_;
        }

        #region Timer / Live video / Chair

        /// <summary>
        /// The action an OnTimer trigger fires: records when its timer went off, on every client when cast.
        /// </summary>
        private void OnTimerAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            // The cast throws if the cluster is not an OnTimer action.
            var onTimer = (IW_GimmickAction_OnTimer)action;
            // Uses the action's own OnTimer trigger when it has one, and otherwise the trigger it
            // belongs to.
            IW_GimmickTriggerCluster timer = onTimer.IsOnTimerTrigger ? onTimer.TriggerOnTimer : action.GetBelongTrigger();
            // The position of that trigger among the gimmick's INTERVAL triggers. It is -1 when
            // the trigger is not found, and it is cut to a short either way.
            short assign = (short)Array.IndexOf(gimmick.GetGimmickTriggers(IW_GimmickTriggerType.INTERVAL), timer);
            // Read once, so every receiver gets the same timestamp.
            double now = IWTime.CurrentTime;
            foreach (GameObject receiver in action.GetReceiver())
            {
                // Either sends or applies, not both; when cast, the local change arrives only
                // through the sent data.
                if (NeedCast(gimmick))
                {
                    SendOnTimerAction(receiver, now, assign);
                }
                else
                {
                    SetOnTimerAction(receiver, now, assign);
                }
            }
        }

        /// <summary>
        /// Same pattern as OnTimerAction, with one timestamp for all receivers; the broadcast
        /// argument is true when CastType is LOCAL.
        /// </summary>
        private void SetLiveVideoPlayerAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            double now = IWTime.CurrentTime;
            foreach (GameObject receiver in action.GetReceiver())
            {
                if (NeedCast(gimmick))
                {
                    SendLiveVideoPlayer(receiver, now, gimmick.CastType == IW_CastType.LOCAL);
                }
                else
                {
                    SetLiveVideoPlayer(receiver, now);
                }
            }
        }

        /// <summary>Whether the avatar is in the monitor's play area.</summary>
        private bool GetPlayerEntered(UMP_EX player)
        {
            // A null player counts as not entered.
            return player != null && player.Enter;
        }

        /// <summary>Waits while the avatar sits on the chair; standing up (or another seat) frees it.</summary>
        private System.Collections.IEnumerator SitChairEndedCheck(IW_Chair chair)
        {
            // Waits one frame, so the first check runs on the frame after the coroutine starts.
            yield return null;
            // Keeps waiting while the seated flag is set, this chair is still the current one, it
            // still exists and an avatar still sits on it.
            while (onChairGimmick_ && onChairObject_ == chair && chair != null && chair.SitAvatarObject != null)
            {
                // Any move input or a jump ends the sitting.
                if (MoveManager.Instance.GetMoveDir() != 0 || MoveManager.Instance.IsJumping)
                {
                    break;
                }
                yield return null;
            }
            // Clears the state only if this chair is still the current one. If the avatar moved to
            // another chair, that newer seat is left alone.
            if (onChairObject_ == chair)
            {
                SendGimmick_ChairHolderCancel(chair);
                onChairGimmick_ = false;
                onChairObject_ = null;
            }
        }

        /// <summary>Frees the chair: the avatar no longer sits on it and its holder is given up.</summary>
        private void SendGimmick_ChairHolderCancel(IW_Chair chair)
        {
            if (chair == null)
            {
                return;
            }
            // The seat is cleared before any synchronizer check, so it happens even outside a
            // room.
            chair.SitAvatarObject = null;
            IW_GimmickSynchronize sync = GetGimmickSynchronize(chair.gameObject);
            // The holder is released only inside a room and for a positive entity id.
            if (sync != null && IWClient.Instance.inRoom && sync.EntityID > 0)
            {
                IWClient.Instance.ReleaseHolder(sync.EntityID);
            }
        }

        #endregion

        #region Thumbnail display

        private void ApplyThumbnailRenderer(Texture2D texture, IW_Thumbnail thumbnail, bool isNative)
        {
            // Needs both the texture and the thumbnail; otherwise nothing changes.
            if (texture == null || thumbnail == null)
            {
                return;
            }
            ApplyTexture(texture, thumbnail, isNative);
            if (thumbnail.DisplayMesh != null)
            {
                // The mesh is shown only after the texture is applied.
                thumbnail.DisplayMesh.GetComponent<MeshRenderer>().enabled = true;
            }
        }

        /// <summary>Hides the thumbnail's picture and gives its texture back to the texture manager.</summary>
        private void HideThumbnailMesh(IW_Thumbnail thumbnail)
        {
            if (thumbnail == null)
            {
                return;
            }
            if (thumbnail.DisplayMesh != null)
            {
                thumbnail.DisplayMesh.GetComponent<MeshRenderer>().enabled = false;
            }
            if (thumbnail.DisplaySprite != null)
            {
                thumbnail.DisplaySprite.sprite = null;
            }
            // Unregisters only when the thumbnail has a file name. HideThumbnailMesh undoes the
            // mesh display that ApplyThumbnailRenderer turned on.
            if (!string.IsNullOrEmpty(thumbnail.ThumbnailFileName))
            {
                thumbnailTextureManager_.Unregist(thumbnail.ThumbnailFileName, false);
            }
        }

        #endregion
    }
}
