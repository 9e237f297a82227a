/*
 * Drives the name plate shown over an avatar: the plate itself, its comment bubble, face picture,
 * web camera image, voice chat volume bar and a row of voice chat status icons. Other code pushes
 * voice chat state in through the SetVoiceChatInfo* setters, which fill a VoiceChatInfo shared
 * with VoiceChatInfoManager. Those setters also mark each piece of state as acquired.
 * SetVoiceChatIconActive then reads that state, plus the local user's mode from UserInfoManager,
 * to pick which icon pairs to show. Update redraws the volume bar every frame and rechecks face
 * picture visibility once per second, while SetNamePlateActive cascades visibility to the face
 * picture, web camera and comment plates.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Delta.Ui.GameMenu.VoiceChat;
using Delta.Avatar;
using Delta.Ui.GameMenu;
using Delta.Network.Container;
using Delta.Avatar.Default;
using Delta.Core.Utility;
using System.Collections.Generic;
using Delta.Network.WebRequest;

namespace Delta.Ui.World
{
    public class NamePlate : MonoBehaviour
    {
        [SerializeField]
        public UserBaseInfoDisplayController userBaseInfoDisplayController;

        [SerializeField]
        private Image namePlate;

        [SerializeField]
        private Image facePicture;

        [SerializeField]
        private Image webCamera;

        [SerializeField]
        private float textMargin = 70;

        [SerializeField]
        private GameObject commentPlate1;

        [SerializeField]
        private Text commentText1;

        [SerializeField]
        private GameObject commentPlate2;

        [SerializeField]
        private Text commentText2;

        /// <summary>
        /// True when the last SetCommentText call had a non-empty comment; SetNamePlateActive and
        /// SetCommentText both show a comment plate only while this is set.
        /// </summary>
        bool isComment = false;

        [SerializeField]
        private GameObject icon_mic_mute;

        [SerializeField]
        private GameObject space_mic_mute;

        [SerializeField]
        private GameObject icon_mic_mute2;

        [SerializeField]
        private GameObject space_mic_mute2;

        [SerializeField]
        private GameObject icon_mic_mute3;

        [SerializeField]
        private GameObject space_mic_mute3;

        [SerializeField]
        private GameObject icon_mic_same;

        [SerializeField]
        private GameObject space_mic_same;

        [SerializeField]
        private GameObject icon_mic_other;

        [SerializeField]
        private GameObject space_mic_other;

        [SerializeField]
        private GameObject icon_private;

        [SerializeField]
        private GameObject space_private;

        [SerializeField]
        private GameObject icon_loudspeaker;

        [SerializeField]
        private GameObject space_loudspeaker;

        [SerializeField]
        private GameObject icon_heaetTak;

        [SerializeField]
        private GameObject space_heaetTak;

        [SerializeField]
        private GameObject icon_AR;

        [SerializeField]
        private GameObject space_AR;

        [SerializeField]
        private GameObject nameFrame;

        [SerializeField]
        private GameObject voiceChatVolume;

        [SerializeField]
        private GameObject voiceChatVolumeFrame;

        /// <summary>
        /// Null for the local player's plate; the visibility methods use that null to skip
        /// display-range and distance checks.
        /// </summary>
        private OtherPlayer otherPlayer_;
        /// <summary>
        /// Created with the plate and handed to VoiceChatInfoManager by CreateVoiceChatInfo, so the
        /// manager and this plate read and write the same instance.
        /// </summary>
        private VoiceChatInfo voiceChatInfo_ = new VoiceChatInfo();
        /// <summary>
        /// Every icon and spacer object from the nine pairs, filled in Awake; anything in here that
        /// is not chosen for display gets hidden by the diffing SetVoiceChatIconActive overload.
        /// </summary>
        private List<GameObject> voiceChatObjs_ = new List<GameObject>();

        /// <summary>
        /// Each array pairs an icon with its spacer object so that both are shown or hidden
        /// together, keeping the icon row's layout consistent.
        /// </summary>
        private GameObject[] voiceChatObjs_mic_mute_;
        private GameObject[] voiceChatObjs_mic_mute2_;
        private GameObject[] voiceChatObjs_mic_mute3_;
        private GameObject[] voiceChatObjs_mic_same_;
        private GameObject[] voiceChatObjs_mic_other_;
        private GameObject[] voiceChatObjs_private_;
        private GameObject[] voiceChatObjs_loudspeaker_;
        private GameObject[] voiceChatObjs_heaetTak_;
        private GameObject[] voiceChatObjs_AR_;

        private bool isOnseThumbnailCheck = false;

        private const float ChannelParticipantCheckTime = 1f;
        private const float ExistRecvBufferCheckTime = 1f;

        private const string NamePlateToHide = "NamePlateToHide";

        private float existRecvBufferCheckTimer_ = 0f;

        private float facePictureValidDistanceCheckTimer_ = 0f;
        private const float FacePictureValidDistanceCheckTime = 1f;
        /// <summary>
        /// Face pictures are shown only for other players closer than this distance, in world
        /// units; the local plate has no distance limit.
        /// </summary>
        private const float FacePictureValidDistance = 3f;

        private float webCameraValidDistanceCheckTimer_ = 0f;
        private const float WebCameraValidDistanceCheckTime = 1f;
        /// <summary>
        /// Web camera images are shown only for other players closer than this distance, in world
        /// units.
        /// </summary>
        private const float WebCameraValidDistance = 6f;

        private float audioEnergyCheckTimer_ = 0f;
        private const float AudioEnergyCheckTime = 0.5f;
        private float audioEnergy_ = 0f;

        /// <summary>
        /// When true, suppresses the "NoChange" debug log in SetNamePlateActive; it has no other
        /// effect in this class.
        /// </summary>
        public bool isSecondTime = false;

        private bool arMode_ = false;

        /// <summary>
        /// Whether the voice chat mode and channel have arrived; together with infoMicMutedState_
        /// it gates whether status icons can be chosen.
        /// </summary>
        private InfoState infoState_ = InfoState.Unacquired;
        private InfoState infoMicMutedState_ = InfoState.Unacquired;
        private InfoState infoCamMutedState_ = InfoState.Unacquired;
        private InfoState infoCamFlipState_ = InfoState.Unacquired;
        private InfoState infoCamResolutionState_ = InfoState.Unacquired;

        /// <summary>
        /// Tracks whether a piece of voice chat state has been received; only Unacquired and
        /// Acquired are ever assigned here.
        /// </summary>
        private enum InfoState
        {
            Unacquired,
            Acquiring,
            Acquired
        }

        private string channelId_ = "";

        private bool voiceChatIconActive_ = false;

        /// <summary>
        /// Compared against HeartId.Talk when choosing icons; only a Talk value adds the heart-talk
        /// icon pair.
        /// </summary>
        private Avatar.Communicator.HeartId heartId_;

        public Image GetFacePicture()
        {
            return facePicture;
        }

        public Image GetWebCamera()
        {
            return webCamera;
        }

        public OtherPlayer otherPlayer
        {
            get
            {
                return otherPlayer_;
            }

            set
            {
                otherPlayer_ = value;
            }
        }

        /// <summary>
        /// Set to true only by SetPlayerNamePlateDataInfo; it picks the local-player branch of the
        /// icon decision and is separate from voiceChatInfo_.isSelfPlayer.
        /// </summary>
        public bool isSelfPlayer { get; private set; } = false;

        public VoiceChatInfo voiceChatInfo
        {
            get
            {
                return voiceChatInfo_;
            }
        }

        /// <summary>
        /// Builds the nine icon/spacer pairs, registers all eighteen objects in voiceChatObjs_ and
        /// hides them, so every icon starts hidden. Each serialized icon and space field must be
        /// assigned, because SetActive is called on every entry.
        /// </summary>
        void Awake()
        {
            voiceChatObjs_mic_mute_ = new GameObject[] { icon_mic_mute, space_mic_mute };
            voiceChatObjs_mic_mute2_ = new GameObject[] { icon_mic_mute2, space_mic_mute2 };
            voiceChatObjs_mic_mute3_ = new GameObject[] { icon_mic_mute3, space_mic_mute3 };
            voiceChatObjs_mic_same_ = new GameObject[] { icon_mic_same, space_mic_same };
            voiceChatObjs_mic_other_ = new GameObject[] { icon_mic_other, space_mic_other };
            voiceChatObjs_private_ = new GameObject[] { icon_private, space_private };
            voiceChatObjs_loudspeaker_ = new GameObject[] { icon_loudspeaker, space_loudspeaker };
            voiceChatObjs_heaetTak_ = new GameObject[] { icon_heaetTak, space_heaetTak };
            voiceChatObjs_AR_ = new GameObject[] { icon_AR, space_AR };

            foreach (GameObject obj in voiceChatObjs_mic_mute_)
            {
                voiceChatObjs_.Add(obj);
                obj.SetActive(false);
            }

            foreach (GameObject obj in voiceChatObjs_mic_mute2_)
            {
                voiceChatObjs_.Add(obj);
                obj.SetActive(false);
            }

            foreach (GameObject obj in voiceChatObjs_mic_mute3_)
            {
                voiceChatObjs_.Add(obj);
                obj.SetActive(false);
            }

            foreach (GameObject obj in voiceChatObjs_mic_same_)
            {
                voiceChatObjs_.Add(obj);
                obj.SetActive(false);
            }

            foreach (GameObject obj in voiceChatObjs_mic_other_)
            {
                voiceChatObjs_.Add(obj);
                obj.SetActive(false);
            }

            foreach (GameObject obj in voiceChatObjs_private_)
            {
                voiceChatObjs_.Add(obj);
                obj.SetActive(false);
            }

            foreach (GameObject obj in voiceChatObjs_loudspeaker_)
            {
                voiceChatObjs_.Add(obj);
                obj.SetActive(false);
            }

            foreach (GameObject obj in voiceChatObjs_heaetTak_)
            {
                voiceChatObjs_.Add(obj);
                obj.SetActive(false);
            }

            foreach (GameObject obj in voiceChatObjs_AR_)
            {
                voiceChatObjs_.Add(obj);
                obj.SetActive(false);
            }

            if (voiceChatVolume != null)
            {
                // An x-scale of zero collapses the volume bar to nothing until Update supplies an
                // energy value.
                voiceChatVolume.transform.localScale = new Vector3(0f, 1f, 1f);
            }


            voiceChatIconActive_ = false;
            infoState_ = InfoState.Unacquired;
            infoMicMutedState_ = InfoState.Unacquired;
            infoCamMutedState_ = InfoState.Unacquired;
            infoCamFlipState_ = InfoState.Unacquired;
            infoCamResolutionState_ = InfoState.Unacquired;

            // Gives the shared VoiceChatInfo the same display controller this plate uses, so code
            // holding only the info object can reach it.
            voiceChatInfo_.userBaseInfoDisplayController = this.userBaseInfoDisplayController;
        }

        void Start()
        {
            SetVoiceChatIconInactive();

        }
        /// <summary>
        /// Runs every frame to resize the volume bar, then every FacePictureValidDistanceCheckTime
        /// seconds rechecks the face picture against the plate's own visibility.
        /// </summary>
        void Update()
        {

            if ((voiceChatVolume != null) && (voiceChatInfo_ != null))
            {
                if (voiceChatInfo_.isMicMuted)
                {
                    // A muted player collapses the whole bar, so no level is shown even if an
                    // energy value is still reported.
                    voiceChatVolume.transform.localScale = Vector3.zero;
                }
                else
                {
                    // The bar's width is the audio energy clamped to 0..1: 0.35 gives a 35% wide
                    // bar, and 1.7 is capped at full width.
                    float val = Mathf.Clamp(voiceChatInfo_.audioEnergy, 0f, 1f);
                    voiceChatVolume.transform.localScale = new Vector3(val, 1f, 1f);
                }

                // The frame follows whether a receive buffer exists, and it is toggled only on
                // change. It assumes voiceChatVolumeFrame is set whenever voiceChatVolume is set.
                if (voiceChatInfo_.isExistRecvBuffer)
                {
                    if (!voiceChatVolumeFrame.activeSelf)
                    {
                        voiceChatVolumeFrame.SetActive(true);
                    }
                }
                else
                {
                    if (voiceChatVolumeFrame.activeSelf)
                    {
                        voiceChatVolumeFrame.SetActive(false);
                    }
                }
            }

            if (AppConfig.FacePictureEnabled)
            {
                // The timer starts at zero, so the first frame with face pictures enabled runs the
                // check at once, and after that it runs about once per second.
                facePictureValidDistanceCheckTimer_ -= Time.deltaTime;
                if (facePictureValidDistanceCheckTimer_ <= 0f)
                {
                    facePictureValidDistanceCheckTimer_ = FacePictureValidDistanceCheckTime;

                    bool isNamePlateActive = false;
                    if (namePlate)
                    {
                        isNamePlateActive = namePlate.gameObject.activeSelf;
                    }

                    // Passes the plate's own activeSelf, so the picture follows the plate while
                    // SetFacePictureActive applies the range, loaded-image and distance rules on
                    // top.
                    SetFacePictureActive(isNamePlateActive);
                }
            }
        }

        /// <summary>
        /// Marks the info as the local player's when the uuid equals the logged-in character's
        /// uuid, then registers it with VoiceChatInfoManager under that uuid.
        /// </summary>
        public void CreateVoiceChatInfo(string character_uuid, bool isParallelStaff)
        {
            voiceChatInfo_.isSelfPlayer = (character_uuid == SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid);
            voiceChatInfo_.isParallelStaff = isParallelStaff;

            SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.AddVoiceChatInfo(character_uuid, voiceChatInfo_);
        }

        /// <summary>
        /// Stores the voice chat mode, channel and connection types, then marks the base info as
        /// acquired; icons need this and the mic mute state before they can be chosen.
        /// </summary>
        public void SetVoiceChatInfo(UserInfoManager.VoiceChatMode voiceChatMode, string channelId, MMVVServiceManager.ConnectionType primary_connectionType = MMVVServiceManager.ConnectionType.None, MMVVServiceManager.ConnectionType secondary_connectionType = MMVVServiceManager.ConnectionType.None)
        {
            // Read before the mode is overwritten: true only when the stored mode was Loudspeaker
            // and the new one differs. Loudspeaker to Private gives true, Private to Private gives
            // false, and a true value makes the manager refresh its user list.
            bool lasterIsPrivate = voiceChatInfo_.voiceChatMode == UserInfoManager.VoiceChatMode.Loudspeaker && voiceChatInfo_.voiceChatMode != voiceChatMode;

            channelId_ = channelId;

            voiceChatInfo_.voiceChatMode = voiceChatMode;
            voiceChatInfo_.primary_connectionType = primary_connectionType;
            voiceChatInfo_.secondary_connectionType = secondary_connectionType;

            infoState_ = InfoState.Acquired;

            if (lasterIsPrivate)
            {
                SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.UpdateUserList(true);
            }
        }

        /// <summary>
        /// Accepts the first mute report unconditionally. After that it accepts a report only when
        /// force is true. For example, calling (true, false) and then (false, false) leaves the
        /// info muted, while (false, true) unmutes it.
        /// </summary>
        public void SetVoiceChatInfoMicMuted(bool muted, bool force)
        {
            if (force || (infoMicMutedState_ != InfoState.Acquired))
            {
                voiceChatInfo_.isMicMuted = muted;

                infoMicMutedState_ = InfoState.Acquired;
            }
        }

        /// <summary>
        /// Unlike the mic setter, the camera setters always overwrite and need no force flag.
        /// </summary>
        public void SetVoiceChatInfoCamMuted(bool muted)
        {
            voiceChatInfo_.isCamMuted = muted;

            infoCamMutedState_ = InfoState.Acquired;
        }

        public void SetVoiceChatInfoCamFlip(bool flipH, bool flipV)
        {
            voiceChatInfo_.isCamFlipH = flipH;
            voiceChatInfo_.isCamFlipV = flipV;

            infoCamFlipState_ = InfoState.Acquired;
        }

        public void SetVoiceChatInfoCamResolution(int w, int h)
        {
            voiceChatInfo_.camResolutionWidth = w;
            voiceChatInfo_.camResolutionHeight = h;

            infoCamResolutionState_ = InfoState.Acquired;
        }

        public void SetCommunicatorHeartId(Avatar.Communicator.HeartId heartId)
        {
            heartId_ = heartId;
        }

        public bool IsVoiceChatIconActive()
        {
            return this.voiceChatIconActive_;
        }

        /// <summary>
        /// Requests the status icons on or off for this plate. Nothing happens until the display
        /// controller has a uuid and a plate image is assigned. A plate that is hidden in the
        /// hierarchy always turns its icons off.
        /// </summary>
        public void SetVoiceChatIconActive(bool active)
        {
            if (string.IsNullOrEmpty(userBaseInfoDisplayController.uuid))
            {
                return;
            }

            if (namePlate == null)
            {
                return;
            }

            if (namePlate.gameObject.activeInHierarchy == false)
            {
                active = false;
            }

            if (active)
            {
                voiceChatIconActive_ = true;

                // The flag is set first, so a later parameterless SetVoiceChatIconActive call can
                // render once the state arrives. Until both states are acquired, the icons are
                // left as they are.
                if ((infoState_ == InfoState.Acquired) && (infoMicMutedState_ == InfoState.Acquired))
                {
                    SetVoiceChatIconActive();
                }
            }
            else
            {
                // Hiding happens only on the shown-to-hidden transition, so repeated false calls
                // do not touch the objects.
                if (voiceChatIconActive_)
                {
                    voiceChatIconActive_ = false;

                    SetVoiceChatIconInactive();
                }
            }
        }

        /// <summary>
        /// Makes exactly the given objects visible and hides every other registered icon. A null
        /// list becomes empty, which hides them all.
        /// </summary>
        void SetVoiceChatIconActive(List<GameObject> _activeObjects)
        {
            if (_activeObjects == null)
            {
                _activeObjects = new List<GameObject>();
            }

            // The HashSet drops duplicates and makes the membership test inside the lazy
            // inactiveObjects query cheap; that query is evaluated again for each use below.
            HashSet<GameObject> activeObjects = new HashSet<GameObject>(_activeObjects);

            IEnumerable<GameObject> inactiveObjects = voiceChatObjs_.Where(o => !activeObjects.Contains(o));

            // Objects are touched only when at least one is out of step, so an unchanged icon set
            // costs two scans and no SetActive calls.
            if (activeObjects.Any(o => !o.activeSelf) || inactiveObjects.Any(o => o.activeSelf))
            {
                foreach (GameObject obj in activeObjects)
                {
                    if (obj.activeSelf == false)
                    {
                        obj.SetActive(true);
                    }
                }

                foreach (GameObject obj in inactiveObjects)
                {
                    if (obj.activeSelf == true)
                    {
                        obj.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// Chooses the icon set from this plate's voice chat info and the local user's state, then
        /// applies it through the diffing overload. It does nothing while the icons have not been
        /// requested through SetVoiceChatIconActive(true).
        /// </summary>
        public void SetVoiceChatIconActive()
        {
            if (!voiceChatIconActive_)
            {
                return;
            }

            List<GameObject> activeObjects = new List<GameObject>();

            // The AR and heart-talk pairs do not depend on voice chat state, so they are added
            // before the acquired-state check and still show while that state is missing.
            if (arMode_)
            {
                activeObjects.AddRange(voiceChatObjs_AR_);
            }

            if (heartId_ == Avatar.Communicator.HeartId.Talk)
            {
                activeObjects.AddRange(voiceChatObjs_heaetTak_);
            }


            if ((infoState_ != InfoState.Acquired) || (infoMicMutedState_ != InfoState.Acquired))
            {
                SetVoiceChatIconActive(activeObjects);
                return;
            }

            // These three values describe the local user, not this plate's player; they are
            // compared against voiceChatInfo_, which holds this plate's player.
            UserInfoManager.VoiceChatMode voiceChatMode = SingletonMonoBehaviour<UserInfoManager>.Instance.GetVoiceChatMode();

            string voiceChatChannelName = SingletonMonoBehaviour<UserInfoManager>.Instance.GetVoiceChatChannelName();

            bool is3dVoiceDisabled = SingletonMonoBehaviour<MMVVServiceManager>.Instance.is3dVoiceDisabled;

            GameObject[] voiceChatObjs_mic_sig = null;

            // For the local plate, a non-empty channel name counts as being in a channel; other
            // players use isExistChannelParticipant for the same role. Either way the picks are:
            // muted Loudspeaker is mute3, muted otherwise is mute, unmuted Loudspeaker is
            // loudspeaker, unmuted otherwise is same.
            if (isSelfPlayer)
            {
                if (!string.IsNullOrEmpty(voiceChatChannelName))
                {
                    if (voiceChatInfo_.isMicMuted)
                    {
                        if (voiceChatInfo_.voiceChatMode == UserInfoManager.VoiceChatMode.Loudspeaker)
                        {
                            voiceChatObjs_mic_sig = voiceChatObjs_mic_mute3_;
                        }
                        else
                        {
                            voiceChatObjs_mic_sig = voiceChatObjs_mic_mute_;
                        }

                    }
                    else
                    {
                        if (voiceChatInfo_.voiceChatMode == UserInfoManager.VoiceChatMode.Loudspeaker)
                        {
                            voiceChatObjs_mic_sig = voiceChatObjs_loudspeaker_;
                        }
                        else
                        {
                            voiceChatObjs_mic_sig = voiceChatObjs_mic_same_;
                        }
                    }


                    // When the local user is in Private mode and 3D voice is disabled, the pick is
                    // replaced with the "other" pair (mute2 if muted), the same pair used when
                    // outside any channel.
                    if (voiceChatMode == UserInfoManager.VoiceChatMode.Private)
                    {
                        if (is3dVoiceDisabled)
                        {
                            if (voiceChatInfo_.isMicMuted)
                            {
                                voiceChatObjs_mic_sig = voiceChatObjs_mic_mute2_;
                            }
                            else
                            {
                                voiceChatObjs_mic_sig = voiceChatObjs_mic_other_;
                            }
                        }
                    }
                }
                else
                {
                    if (voiceChatInfo_.isMicMuted)
                    {
                        voiceChatObjs_mic_sig = voiceChatObjs_mic_mute2_;
                    }
                    else
                    {
                        voiceChatObjs_mic_sig = voiceChatObjs_mic_other_;
                    }
                }
            }
            else
            {
                // Example: a remote participant who is unmuted in Loudspeaker mode, seen while the
                // local user is not in Private mode, ends with the loudspeaker pair, plus the AR
                // pair if AR mode is on.
                if (voiceChatInfo_.isExistChannelParticipant)
                {
                    if (voiceChatInfo_.isMicMuted)
                    {
                        if (voiceChatInfo_.voiceChatMode == UserInfoManager.VoiceChatMode.Loudspeaker)
                        {
                            voiceChatObjs_mic_sig = voiceChatObjs_mic_mute3_;
                        }
                        else
                        {
                            voiceChatObjs_mic_sig = voiceChatObjs_mic_mute_;
                        }
                    }
                    else
                    {
                        if (voiceChatInfo_.voiceChatMode == UserInfoManager.VoiceChatMode.Loudspeaker)
                        {
                            voiceChatObjs_mic_sig = voiceChatObjs_loudspeaker_;
                        }
                        else
                        {
                            voiceChatObjs_mic_sig = voiceChatObjs_mic_same_;
                        }
                    }
                    if (voiceChatMode == UserInfoManager.VoiceChatMode.Private)
                    {
                        if (is3dVoiceDisabled)
                        {
                            if (voiceChatInfo_.isMicMuted)
                            {
                                voiceChatObjs_mic_sig = voiceChatObjs_mic_mute2_;
                            }
                            else
                            {
                                voiceChatObjs_mic_sig = voiceChatObjs_mic_other_;
                            }
                        }
                    }
                }
                else
                {
                    if (voiceChatInfo_.isMicMuted)
                    {
                        voiceChatObjs_mic_sig = voiceChatObjs_mic_mute2_;
                    }
                    else
                    {
                        voiceChatObjs_mic_sig = voiceChatObjs_mic_other_;
                    }
                }
            }
            // Each branch above assigns a pair, so exactly one mic-state pair is always added at
            // this point.
            activeObjects.AddRange(voiceChatObjs_mic_sig);


            // The private pair depends on this plate's player's mode, not the local user's, and it
            // can appear alongside any mic pair.
            if (voiceChatInfo_.voiceChatMode == UserInfoManager.VoiceChatMode.Private)
            {
                activeObjects.AddRange(voiceChatObjs_private_);
            }

            SetVoiceChatIconActive(activeObjects);
        }

        /// <summary>
        /// Hides every registered icon and spacer without checking state, unlike the diffing
        /// overload, and leaves voiceChatIconActive_ unchanged.
        /// </summary>
        public void SetVoiceChatIconInactive()
        {
            foreach (GameObject obj in voiceChatObjs_)
            {
                obj.SetActive(false);
            }
        }

        /// <summary>
        /// Reports only the first mute icon; the mute2 and mute3 variants are not consulted.
        /// </summary>
        public bool GetMicIconActive()
        {
            return icon_mic_mute.activeSelf;
        }

        public void SetNameFrameActive(bool active)
        {
            if (nameFrame)
            {
                nameFrame.gameObject.SetActive(active);
            }
        }

        /// <summary>
        /// Counts the plate as visible when its image is active. With face pictures enabled, it
        /// also counts as visible when the picture is loaded for this uuid and the face picture
        /// object is active, even if the plate is hidden.
        /// </summary>
        public bool IsNamePlateActive()
        {
            if (namePlate)
            {
                if (namePlate.gameObject.activeSelf)
                {
                    return true;
                }


                if (AppConfig.FacePictureEnabled &&
                    SingletonMonoBehaviour<FacePictureLoader>.Instance.IsLoaded(userBaseInfoDisplayController.uuid))
                {
                    if (facePicture)
                    {
                        if (facePicture.gameObject.activeSelf)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Sets the plate up for the logged-in player: it registers the voice chat info, fills in
        /// name and comment, and copies the current mode, channel and connection types. It finally
        /// forces the mic mute state, so the local mute setting always replaces any earlier report.
        /// </summary>
        public void SetPlayerNamePlateDataInfo()
        {
            isSelfPlayer = true;

            string uuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
            bool isParallelStaff = SingletonMonoBehaviour<RoomInfoManager>.Instance.IsParallelStaff(uuid);

            CreateVoiceChatInfo(uuid, isParallelStaff);

            // The local player's own participant and receive-buffer flags are cleared here rather
            // than taken from the network.
            voiceChatInfo_.isExistChannelParticipant = false;
            voiceChatInfo_.isExistRecvBuffer = false;

            SetName(SingletonMonoBehaviour<UserInfoManager>.Instance.myProfileData.accountName, SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid);
            SetCommentText(SingletonMonoBehaviour<UserInfoManager>.Instance.myProfileData.accountComment);

            // The primary type is the connection currently transmitting; the secondary is the
            // value peeked from the transmitting stack.
            MMVVServiceManager.ConnectionType primary_connectionType = SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetConnectionTypeOfTransmitting();
            MMVVServiceManager.ConnectionType secondary_connectionType = SingletonMonoBehaviour<MMVVServiceManager>.Instance.PeekStackTransmittingConnectionType();
            SetVoiceChatInfo(SingletonMonoBehaviour<UserInfoManager>.Instance.GetVoiceChatMode(),
                SingletonMonoBehaviour<UserInfoManager>.Instance.GetVoiceChatChannelId(),
                primary_connectionType,
                secondary_connectionType
                );

            SetVoiceChatInfoMicMuted(SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetMicIsMute(), true);
        }



        /// <summary>
        /// Shows or hides the plate and carries the result to the volume bar, face picture, web
        /// camera and comment plates. An other player outside display range is always hidden unless
        /// force is set.
        /// </summary>
        public void SetNamePlateActive(bool active, bool force = false)
        {
            if ((otherPlayer != null) && !otherPlayer.inDisplayRange && !force)
            {
                active = false;
            }

            if (namePlate)
            {
                if (namePlate.gameObject.activeSelf != active)
                {
                    namePlate.gameObject.SetActive(active);
                    // These debug messages are written only when OtherAvatarManager's debug option
                    // is on and the plate is being hidden.
                    if (SingletonMonoBehaviour<OtherAvatarManager>.Instance.DebugOptionChange && !active)
                    {
                        Debug.Log(NamePlateToHide + "：Sucsess");
                        ActionLogger.Message(NamePlateToHide + "：Sucsess");
                    }
                }
                else
                {
                    if (!isSecondTime && namePlate.gameObject.activeSelf == active && SingletonMonoBehaviour<OtherAvatarManager>.Instance.DebugOptionChange && !active)
                    {
                        Debug.Log(NamePlateToHide + "：NoChange");
                        ActionLogger.Message(NamePlateToHide + "：NoChange");
                    }
                }
                if (voiceChatVolume)
                {
                    // Toggles the volume bar's parent, so the bar and its frame are hidden
                    // together with the plate.
                    voiceChatVolume.transform.parent.gameObject.SetActive(active);
                }

                // These two calls receive the plate's final state but apply their own range check
                // without force, so a forced plate still hides an out-of-range player's face
                // picture and camera.
                SetFacePictureActive(active);
                SetWebCameraActive(active);

                // While the web camera image is showing, the comment goes in the second plate and
                // the first is hidden; otherwise the roles are swapped. Either comment plate
                // appears only if there is a comment and the plate is active.
                if (webCamera != null && webCamera.gameObject.activeSelf == true)
                {
                    if (commentPlate1 != null && commentPlate1.gameObject.activeSelf == true)
                    {
                        commentPlate1.gameObject.SetActive(false);
                    }

                    if (commentPlate2 != null && commentPlate2.gameObject.activeSelf != (isComment && active))
                    {
                        commentPlate2.gameObject.SetActive(isComment && active);
                    }
                }
                else
                {
                    if (commentPlate1 != null && commentPlate1.gameObject.activeSelf != (isComment && active))
                    {
                        commentPlate1.gameObject.SetActive(isComment && active);
                    }

                    if (commentPlate2 != null && commentPlate2.gameObject.activeSelf)
                    {
                        commentPlate2.gameObject.SetActive(false);
                    }
                }

            }
            else
            {
                if (SingletonMonoBehaviour<OtherAvatarManager>.Instance.DebugOptionChange && !active)
                {
                    Debug.Log(NamePlateToHide + "_Error：namePlate is not exist");
                    ActionLogger.Message(NamePlateToHide + "_Error：namePlate is not exist");
                }
            }
        }

        /// <summary>
        /// A face picture shows only when face pictures are enabled, the player is in display
        /// range, the image has been loaded for this uuid, and any other player is within
        /// FacePictureValidDistance. At a distance of 2.5 it follows active, and at 3.0 it is
        /// hidden.
        /// </summary>
        public void SetFacePictureActive(bool active)
        {
            if ((otherPlayer != null) && !otherPlayer.inDisplayRange)
            {
                active = false;
            }

            if (!AppConfig.FacePictureEnabled)
            {
                active = false;
            }

            if (namePlate && facePicture)
            {
                bool isActive = false;

                // An image that has not finished loading keeps isActive false, so the picture
                // stays hidden until a later call finds it loaded.
                if (SingletonMonoBehaviour<FacePictureLoader>.Instance.IsLoaded(userBaseInfoDisplayController.uuid))
                {
                    if (otherPlayer != null)
                    {
                        isActive = (otherPlayer.distance < FacePictureValidDistance) ? active : false;
                    }
                    else
                    {
                        isActive = active;
                    }
                }

                if (facePicture.gameObject.activeSelf != isActive)
                {
                    facePicture.gameObject.SetActive(isActive);
                }
            }
        }

        /// <summary>
        /// After active is forced to false, isActive is false on every path, so this method only
        /// ever hides the web camera image.
        /// </summary>
        public void SetWebCameraActive(bool active)
        {
            if ((otherPlayer != null) && !otherPlayer.inDisplayRange)
            {
                active = false;
            }

            active = false;// 20230315 v11.35時点では常に非表示にするように修正

            if (namePlate && webCamera)
            {
                bool isActive = active;

                if (otherPlayer != null)
                {
                    isActive = (otherPlayer.distance < WebCameraValidDistance) ? active : false;
                }

                // The chat web camera setting of the image distribution service can hide the image
                // regardless of distance.
                if (!SingletonMonoBehaviour<ImageDistribution.ImageDistributionServiceManager>.Instance.IsChatWebCamEnabled())
                {
                    isActive = false;
                }

                if (webCamera.gameObject.activeSelf != isActive)
                {
                    webCamera.gameObject.SetActive(isActive);
                }
            }
        }

        /// <summary>
        /// Stores the comment in both text fields and shows it in whichever plate matches the web
        /// camera state. isAvatarObj set to false hides both plates. An empty comment leaves the
        /// old text in place but hides the plates, and a null comment is not equal to "" so it
        /// counts as present.
        /// </summary>
        public void SetCommentText(string comment, bool isAvatarObj = true)
        {
            isComment = comment != "";
            if (isComment)
            {
                if (commentText1 != null)
                {
                    commentText1.text = comment;
                }

                if (commentText2 != null)
                {
                    commentText2.text = comment;
                }
            }

            if (webCamera != null && webCamera.gameObject.activeSelf == true)
            {
                if (commentPlate1 != null && commentPlate1.activeSelf == true)
                {
                    commentPlate1.SetActive(false);
                }

                if (commentPlate2 != null && commentPlate2.activeSelf != (isComment && isAvatarObj))
                {
                    commentPlate2.SetActive(isComment && isAvatarObj);
                }
            }
            else
            {
                if (commentPlate1 != null && commentPlate1.activeSelf != (isComment && isAvatarObj))
                {
                    commentPlate1.SetActive(isComment && isAvatarObj);
                }

                if (commentPlate2 != null && commentPlate2.activeSelf)
                {
                    commentPlate2.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Forwards to the display controller, which also receives the uuid used for face picture
        /// lookups and icon guards.
        /// </summary>
        public void SetName(string name, string uuid)
        {
            userBaseInfoDisplayController.Setup(name, uuid);
        }

        public string GetName()
        {
            return userBaseInfoDisplayController.name;
        }

        /// <summary>
        /// Waits two seconds, then requests the room's user list for the joined room and logs
        /// whether the result was "OK". The return in the failure branch leaves only the callback.
        /// </summary>
        private IEnumerator GetPlateName()
        {
            yield return new WaitForSeconds(2f);
            var requestData = RoomUserListContainer.GetRequestData(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.JoinRoomInfo.roomName);
            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("room/user_list", WebRequestManager.ReceiveType.Json, requestData, () =>
            {
                var responseData = RoomUserListContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                if (responseData.__bas.result == "OK")
                {
                    Debug.Log("web api room/user_list success." + " character_uuid:" + SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid + " room_name:" + SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.JoinRoomInfo.roomName);
                }
                else
                {
                    Debug.Log("ルームプレイヤー情報取得に失敗:" + SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.JoinRoomInfo.roomName);
                    return;
                }
            });
        }
        /// <summary>
        /// Only stores the flag; the AR icon pair changes on the next parameterless
        /// SetVoiceChatIconActive call.
        /// </summary>
        public void SetARMode(bool mode)
        {
            arMode_ = mode;
        }
    }
}
