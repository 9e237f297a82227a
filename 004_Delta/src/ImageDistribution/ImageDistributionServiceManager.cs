/*
 * Coordinates three kinds of video over MMVV connections: the local user's voice-chat webcam,
 * webcams shared on world objects, and shared monitor screens. Chat video goes through
 * connectionInfos_, which maps each voice connection type to its own video connection. Shared
 * streams go through sendAndReceiveInfos_, keyed by sender id. A sender share starts only after
 * the server accepts a play request, and then also subscribes as a receiver of its own stream.
 * Update pairs the cast controller with the right engines on every frame, and about every three
 * seconds it restarts enabled streams whose engine has gone away. Network frame callbacks reach
 * ViewingControllers under ImageDistributionManager.locker; when a controller is missing, creating
 * it is posted to the SynchronizationContext captured in Initialize.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR;

using UnityEngine.UI;

using Delta.Core.Utility;
using Delta.Ui.GameMenu;
using Delta.Ui.GameMenu.ShareContent;
using Delta.Ui.GameMenu.VoiceChat;
using Delta.Ui.World;
using Delta.VtClient.Gimmick;
using Delta.Avatar;
using Delta.Device;
using Delta.Ui.Common;
using Delta.Network.WebRequest;
using Delta.Network.Container;
using Delta.Network.RealTime;
using Delta.Core.Language;
using UnityEngine.Events;
using cyvevik;
using IwSdk.Component.Gimmick.Gadget;

namespace ImageDistribution
{
    /// <summary>
    /// Singleton that owns the bookkeeping for chat and share video. The stream work itself is
    /// handed to ImageDistributionManager, MMVVServiceManager and the UI singletons it calls.
    /// Callers should run Initialize (done by Start) before anything else, and use WorldJoinSetUp
    /// and WorldLeave to bracket each world visit.
    /// </summary>
    public class ImageDistributionServiceManager : SingletonMonoBehaviour<ImageDistributionServiceManager>
    {
        /// <summary>
        /// One chat-video link. It pairs the voice connection a user talks on with the separate
        /// WebCameraForChat connection that carries that voice room's video. ConnectForChat fills
        /// it in and adds it to connectionInfos_, and the participant-removed handlers look it up
        /// by roomId.
        /// </summary>
        public class ConnectionInfo
        {
            public MMVVServiceManager.ConnectionType voiceConnectionType = MMVVServiceManager.ConnectionType.None;
            public MMVVServiceManager.ConnectionType videoConnectionType = MMVVServiceManager.ConnectionType.None;
            /// <summary>
            /// Alias of the video connection; together with videoConnectionType it selects the
            /// engine in GetMMVVEngine, Connect and Disconnect.
            /// </summary>
            public string videoConnectionAlias = null;
            /// <summary>
            /// Room name passed to Connect. GetViewingControllerForChat compares it with an
            /// engine's appRoomId to decide whether a sender belongs to this chat.
            /// </summary>
            public string roomId = "";

            public void Reset()
            {
                voiceConnectionType = MMVVServiceManager.ConnectionType.None;
                videoConnectionType = MMVVServiceManager.ConnectionType.None;
                videoConnectionAlias = null;
                roomId = "";
            }
        }

        /// <summary>
        /// GetViewingControllerForChat stops creating new chat viewers once 20 exist. Frames from
        /// further senders are then dropped until the count falls.
        /// </summary>
        private const int ForChatViewingControllerMax = 20;
        /// <summary>
        /// Cap on share viewers. With 4 already present, a fifth sender's frames find no controller
        /// and are discarded.
        /// </summary>
        private const int ForShareViewingControllerMax = 4;
        /// <summary>
        /// Interval for the reconnect pass in UpdateControl. Only that pass is throttled; engine
        /// binding and viewer pruning run on every frame.
        /// </summary>
        private const float UpdateTimeSec = 3f;

        /// <summary>
        /// Timer for the reconnect pass; it is reset each time the pass runs.
        /// </summary>
        private TimeMeasurer updateTimeMeasurer_ = new TimeMeasurer(false);

        /// <summary>
        /// Guards Initialize and Destroy so that event handlers are added or removed only once.
        /// UpdateControl does nothing while this is false.
        /// </summary>
        private bool initialized_ = false;
        /// <summary>
        /// Set in WorldJoinSetUp and cleared in WorldLeave outside area moves. While it is null,
        /// chat frames are neither shown nor used to create viewers.
        /// </summary>
        private VoiceChatInfoManager voiceChatInfoManager_ = null;
        /// <summary>
        /// Cached in Initialize; nearly every method dereferences it, so Initialize must run before
        /// any setup, finish or update path.
        /// </summary>
        private ImageDistributionManager imageDistributionManager_ = null;
        /// <summary>
        /// Chat-video links that are currently active. Several entries may exist, one per voice
        /// connection type, but the lookups below return only the first match.
        /// </summary>
        private List<ConnectionInfo> connectionInfos_ = new List<ConnectionInfo>();

        /// <summary>
        /// Root handed to SetupWebCameraForChatSender. It is stored here but not read elsewhere in
        /// this class.
        /// </summary>
        private Transform setupWebCameraRoot_ = null;
        /// <summary>
        /// Chat camera selection recorded at setup. The setup methods clear it whenever a share
        /// sender starts.
        /// </summary>
        private WebCameraController.SelectedWebCameraInfo setupSelectedWebCameraInfoForChat_ = null;
        /// <summary>
        /// Share-webcam selection kept so that UpdateControl can reopen the same device after the
        /// engine drops. SetupMonitorScreenSender, the chat sender setup and WorldJoinSetUp clear
        /// it.
        /// </summary>
        private WebCameraController.SelectedWebCameraInfo setupSelectedWebCameraInfoForShare_ = null;

        /// <summary>
        /// Forgets the links without disconnecting them; FinishWebCameraForChat and
        /// DisconnectForChat are the paths that also call Disconnect.
        /// </summary>
        public void ClearConnectionInfos()
        {
            if (connectionInfos_ != null)
            {
                connectionInfos_.Clear();
            }
        }
        /// <summary>
        /// Returns the first link whose voice connection type matches, or null if none does.
        /// </summary>
        public ConnectionInfo GetConnectionInfoFromConnectionType(MMVVServiceManager.ConnectionType voiceConnectionType)
        {
            return connectionInfos_.Find(s => s.voiceConnectionType == voiceConnectionType);
        }
        /// <summary>
        /// Matches on the video room name built in ConnectForChat. A null or unknown roomId returns
        /// null.
        /// </summary>
        public ConnectionInfo GetConnectionInfoFromRoomId(string roomId)
        {
            return connectionInfos_.Find(s => s.roomId == roomId);
        }
        #region InfoWebCameraForShare
        /// <summary>
        /// State of one video source. For shares there is one per sender id in
        /// sendAndReceiveInfos_; for chat there is the single infoWebCameraForChat_. The sender and
        /// receiver flags record which side this client plays. The connection fields and
        /// shareWebCameraInfo are what the finish paths need to disconnect and clean up.
        /// </summary>
        public class SendAndReceiveInfo
        {
            public enum ImageSourceType
            {
                None = 0,
                WebCameraForChat = 1,
                WebCameraForShare = 2,
                MonitorScreen = 3,
            }

            /// <summary>
            /// The backing field is public, so it can be written directly even though the property
            /// setter is private. Reset leaves it unchanged, so the source type of an entry stays
            /// fixed for its lifetime.
            /// </summary>
            public ImageSourceType imageSourceType_ = ImageSourceType.None;
            public ImageSourceType imageSourceType
            {
                get { return imageSourceType_; }
                private set { imageSourceType_ = value; }
            }

            /// <summary>
            /// True when either flag is set. UpdateControl uses it to pick entries to reconnect,
            /// and the Is...Enabled queries use it too.
            /// </summary>
            public bool enabled //送信も受信もOFFのときにOFFになる．
            {
                get { return (senderEnabled || receiverEnabled); }
            }

            private bool senderEnabled_ = false;    //送信側．
            public bool senderEnabled
            {
                get { return senderEnabled_; }
                set { senderEnabled_ = value; }
            }

            private bool receiverEnabled_ = false;    //受信側．
            public bool receiverEnabled
            {
                get { return receiverEnabled_; }
                set { receiverEnabled_ = value; }
            }

            /// <summary>
            /// Stays None until a receiver is set up. UpdateControl skips engine binding for
            /// senders whose type is still None.
            /// </summary>
            public MMVVServiceManager.ConnectionType connectionType = MMVVServiceManager.ConnectionType.None;
            public string connectionAlias = null;
            public string roomId = "";

            /// <summary>
            /// A copy of the share description made by the receiver setup. The finish paths read
            /// its sender id and viewingObject, so they must not be given an entry whose copy is
            /// null.
            /// </summary>
            public ImageDistributionManager.ShareWebCameraInfo shareWebCameraInfo = null;
            /// <summary>
            /// The source type is fixed here. CreateSendAndReceiveInfo passes the kind the caller
            /// is setting up.
            /// </summary>
            public SendAndReceiveInfo(ImageSourceType imageSourceType)
            {
                this.imageSourceType = imageSourceType;
            }
            /// <summary>
            /// Clears the flags, connection and share data but keeps imageSourceType. The finish
            /// paths call it only after they are done reading these fields.
            /// </summary>
            public void Reset()
            {
                senderEnabled = false;
                receiverEnabled = false;
                connectionType = MMVVServiceManager.ConnectionType.None;
                connectionAlias = null;
                roomId = "";
                shareWebCameraInfo = null;
            }
        }

        /// <summary>
        /// Chat state for the local user. Only senderEnabled is changed in this class;
        /// FinishWebCameraForChat resets the rest outside area moves.
        /// </summary>
        private SendAndReceiveInfo infoWebCameraForChat_ = new SendAndReceiveInfo(SendAndReceiveInfo.ImageSourceType.WebCameraForChat);

        /// <summary>
        /// Always replaces any existing entry for the id, even one of a different source type. As a
        /// result, a sender holds at most one share entry, webcam or screen, at any time.
        /// </summary>
        private SendAndReceiveInfo CreateSendAndReceiveInfo(uint senderAppUserIntId, SendAndReceiveInfo.ImageSourceType imageSourceType)
        {
            SendAndReceiveInfo sendAndReceiveInfo = null;
            if (sendAndReceiveInfos_ != null)
            {
                if (sendAndReceiveInfos_.ContainsKey(senderAppUserIntId))
                {
                    sendAndReceiveInfos_.Remove(senderAppUserIntId);
                }
                sendAndReceiveInfo = new SendAndReceiveInfo(imageSourceType);
                sendAndReceiveInfos_.Add(senderAppUserIntId, sendAndReceiveInfo);
            }
            return sendAndReceiveInfo;
        }
        /// <summary>
        /// Keys by the string's hash cast to uint. In an unchecked context the cast keeps the bits,
        /// so a hash of -1 becomes 4294967295. The uuid and the numeric overloads therefore reach
        /// the same entry only when the numeric id equals this cast.
        /// </summary>
        private SendAndReceiveInfo CreateSendAndReceiveInfo(String senderCharacterUUID, SendAndReceiveInfo.ImageSourceType imageSourceType)
        {
            return CreateSendAndReceiveInfo((uint)senderCharacterUUID.GetHashCode(), imageSourceType);
        }
        /// <summary>
        /// Returns null both when no entry exists and when the stored entry is of a different
        /// source type. The setup methods then treat it as missing and replace it.
        /// </summary>
        private SendAndReceiveInfo GetSendAndReceiveInfo(uint senderAppUserIntId, SendAndReceiveInfo.ImageSourceType imageSourceType)
        {
            SendAndReceiveInfo result = null;
            if (sendAndReceiveInfos_ != null && sendAndReceiveInfos_.ContainsKey(senderAppUserIntId) == true)
            {
                SendAndReceiveInfo sendAndReceiveInfo = sendAndReceiveInfos_[senderAppUserIntId];
                if (sendAndReceiveInfo != null && sendAndReceiveInfo.imageSourceType == imageSourceType)
                {
                    result = sendAndReceiveInfo;
                }
            }
            return result;
        }

        private SendAndReceiveInfo GetSendAndReceiveInfo(String senderCharacterUUID, SendAndReceiveInfo.ImageSourceType imageSourceType)
        {
            return GetSendAndReceiveInfo((uint)senderCharacterUUID.GetHashCode(), imageSourceType);
        }
        /// <summary>
        /// Finds the entry by comparing GameObject names, not references, and returns the first
        /// match in dictionary order. Two viewing objects with the same name cannot be told apart
        /// here.
        /// </summary>
        private SendAndReceiveInfo GetSendAndReceiveInfo(GameObject viewingObject, SendAndReceiveInfo.ImageSourceType imageSourceType)
        {
            if (viewingObject != null && sendAndReceiveInfos_ != null)
            {
                foreach (var sendAndReceiveInfo in sendAndReceiveInfos_.Values)
                {
                    if (sendAndReceiveInfo.shareWebCameraInfo != null && sendAndReceiveInfo.imageSourceType == imageSourceType)
                    {
                        if (sendAndReceiveInfo.shareWebCameraInfo.viewingObject.name == viewingObject.name)
                        {
                            return sendAndReceiveInfo;
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Same name-based search as the private overload, but without the source-type filter.
        /// StopShareCommon uses it to find out which kind of share an object is showing.
        /// </summary>
        public SendAndReceiveInfo GetSendAndReceiveInfo(GameObject viewingObject)
        {
            if (viewingObject != null && sendAndReceiveInfos_ != null)
            {
                foreach (var sendAndReceiveInfo in sendAndReceiveInfos_.Values)
                {
                    if (sendAndReceiveInfo.shareWebCameraInfo != null)
                    {
                        if (sendAndReceiveInfo.shareWebCameraInfo.viewingObject.name == viewingObject.name)
                        {
                            return sendAndReceiveInfo;
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Type-agnostic lookup by id; it returns whatever entry is stored, webcam or screen.
        /// </summary>
        private SendAndReceiveInfo GetSendAndReceiveInfo(uint senderAppUserIntId)
        {
            SendAndReceiveInfo result = null;
            if (sendAndReceiveInfos_ != null && sendAndReceiveInfos_.ContainsKey(senderAppUserIntId) == true)
            {
                SendAndReceiveInfo sendAndReceiveInfo = sendAndReceiveInfos_[senderAppUserIntId];
                if (sendAndReceiveInfo != null)
                {
                    result = sendAndReceiveInfo;
                }
            }
            return result;
        }
        private SendAndReceiveInfo GetSendAndReceiveInfo(String senderCharacterUUID)
        {
            return GetSendAndReceiveInfo((uint)senderCharacterUUID.GetHashCode());
        }
        /// <summary>
        /// Removes the entry whatever its source type. The finish paths call it after
        /// disconnecting.
        /// </summary>
        private void RemoveInfoWebCameraForShare(uint senderAppUserIntId)
        {
            if (sendAndReceiveInfos_ != null && sendAndReceiveInfos_.ContainsKey(senderAppUserIntId) == true)
            {
                sendAndReceiveInfos_.Remove(senderAppUserIntId);
            }
        }
        private void RemoveInfoWebCameraForShare(String senderCharacterUUID)
        {
            RemoveInfoWebCameraForShare((uint)senderCharacterUUID.GetHashCode());
        }

        /// <summary>
        /// Share state keyed by sender id. Many loops iterate its values, and the methods that
        /// remove entries are called only after copying the values or just before breaking out.
        /// </summary>
        private Dictionary<uint, SendAndReceiveInfo> sendAndReceiveInfos_ = new Dictionary<uint, SendAndReceiveInfo>();

        // MonitorScreen
        private MonitorScreenController.ScreenCaptureInfo setupSelectedScreenCaptureInfo_ = null;

        #endregion				// InfoWebCameraForShare
        #region WebCamImage
        /// <summary>
        /// Parent for webcam image objects. Initialize hides it, so images kept here stay out of
        /// view until another component moves them.
        /// </summary>
        [SerializeField]
        private GameObject stack;

        /// <summary>
        /// Cloned once per chat participant and once for the local sender. It must carry a
        /// WebCamImage component, because GetComponent is not null-checked.
        /// </summary>
        [SerializeField]
        public GameObject webCamImagePrefab;

        [SerializeField]
        private ScrollRect scrollView;

        /// <summary>
        /// Initialize hides this button and wires it to toggle scrollView's active state.
        /// </summary>
        [SerializeField]
        private Button webCameraViewButton;

        /// <summary>
        /// Hidden in Initialize and again each time a share receiver is set up.
        /// </summary>
        [SerializeField]
        GameObject shareFrame;
        [SerializeField]
        GameObject shareFrameSrcScreen;
        [SerializeField]
        GameObject shareFrameDesScreen;

        [SerializeField]
        GameObject functionFrame;
        /// <summary>
        /// Buttons indexed by FunctionId (F1 at 0 through F12 at 11); this class only hides their
        /// frame.
        /// </summary>
        [SerializeField, EnumNamedArray(typeof(FunctionId))]
        Button[] functionButtons;
        public enum FunctionId
        {
            F1 = 0,
            F2 = 1,
            F3 = 2,
            F4 = 3,
            F5 = 4,
            F6 = 5,
            F7 = 6,
            F8 = 7,
            F9 = 8,
            F10 = 9,
            F11 = 10,
            F12 = 11,
        }

        /// <summary>
        /// Webcam images keyed by app user id, or by uuid hash for the local sender. Entries own
        /// their GameObjects, which RemoveWebCamImage destroys.
        /// </summary>
        private Dictionary<uint, WebCamImage> webCamImages_ = new Dictionary<uint, WebCamImage>();
        public Dictionary<uint, WebCamImage> webCamImages
        {
            get { return webCamImages_; }
        }
        /// <summary>
        /// Returns null for unknown ids instead of throwing.
        /// </summary>
        public WebCamImage GetWebCamImage(uint appUserIntId)
        {
            WebCamImage result = null;
            if (webCamImages_ != null && webCamImages_.ContainsKey(appUserIntId) == true)
            {
                result = webCamImages_[appUserIntId];
            }
            return result;
        }
        /// <summary>
        /// An empty or null uuid returns null rather than hashing "".
        /// </summary>
        public WebCamImage GetWebCamImage(string uuid)
        {
            if (string.IsNullOrEmpty(uuid) == false)
            {
                return GetWebCamImage((uint)uuid.GetHashCode());
            }
            return null;
        }
        /// <summary>
        /// Any existing image under the id is destroyed first, so adding twice never throws a
        /// duplicate-key error and never leaks the old object.
        /// </summary>
        public void AddWebCamImage(uint appUserIntId, WebCamImage webCamImage)
        {
            if (webCamImages_ != null)
            {
                RemoveWebCamImage(appUserIntId);
                webCamImages_.Add(appUserIntId, webCamImage);
            }
        }
        /// <summary>
        /// These Destroy calls take an argument, so they resolve to Unity's static Object.Destroy
        /// and not to this class's parameterless Destroy.
        /// </summary>
        public void RemoveWebCamImage(uint appUserIntId)
        {
            if (webCamImages_ != null && webCamImages_.ContainsKey(appUserIntId) == true)
            {
                WebCamImage webCamImage = webCamImages_[appUserIntId];
                if (webCamImage != null)
                {
                    Destroy(webCamImage.gameObject);
                }
                webCamImages_.Remove(appUserIntId);
            }
        }
        /// <summary>
        /// Ignores empty uuids; otherwise it behaves like the numeric overload with the uuid's hash
        /// as key.
        /// </summary>
        public void RemoveWebCamImage(string uuid)
        {
            if (string.IsNullOrEmpty(uuid) == false)
            {
                RemoveWebCamImage((uint)uuid.GetHashCode());
            }
        }
        /// <summary>
        /// Keys are gathered first and removed after the loop, because removing from a Dictionary
        /// while enumerating it throws. The id taken is each image's voiceChatInfo.appUserIntId,
        /// and ids in ignoreAppUserIntIds survive. FinishWebCameraForChat uses that list to keep
        /// private-chat participants during area moves.
        /// </summary>
        public void RemoveWebCamImages(List<uint> ignoreAppUserIntIds = null)
        {
            if (webCamImages_ != null)
            {
                List<uint> removedKeys = new List<uint>();
                foreach (var webCamImage in webCamImages_.Values)
                {
                    var appUserIntId = webCamImage.voiceChatInfo.appUserIntId;
                    if (ignoreAppUserIntIds == null || (ignoreAppUserIntIds.Contains(appUserIntId) == false))
                    {
                        if (webCamImage != null)
                        {
                            Destroy(webCamImage.gameObject);
                        }
                        removedKeys.Add(appUserIntId);
                    }
                }
                foreach (var removedKey in removedKeys)
                {
                    webCamImages_.Remove(removedKey);
                }
            }
        }
        /// <summary>
        /// Re-parents one image under stack with worldPositionStays false, keeping its local layout
        /// values.
        /// </summary>
        public void MoveStackWebCamImage(uint appUserIntId)
        {
            if (stack != null && webCamImages_ != null && webCamImages_.ContainsKey(appUserIntId) == true)
            {
                WebCamImage webCamImage = webCamImages_[appUserIntId];
                if (webCamImage != null)
                {
                    webCamImage.transform.SetParent(stack.transform, false);
                }
            }
        }
        /// <summary>
        /// Moves every image back under stack; null entries are skipped.
        /// </summary>
        public void MoveStackWebCamImages()
        {
            if (stack != null && webCamImages_ != null)
            {
                foreach (var webCamImage in webCamImages_.Values)
                {
                    if (webCamImage != null)
                    {
                        webCamImage.transform.SetParent(stack.transform, false);
                    }
                }
            }
        }
        #endregion              // WebCamImage

        /// <summary>
        /// Initialize runs here, so handlers and the SynchronizationContext are set up before any
        /// world join.
        /// </summary>
        private void Start()
        {
            Initialize();

            //中継サーバー接続を強制切断した後の再接続でコンポーネントが廃棄される問題回避
            //WorldSceneResidentのOnDestroy()を経由せずMovingSceneのUnload()から破棄される
            //WorldScene移動中に実行するとWorldSceneでアクセスする前に姿を消す
            DontDestroyOnLoad(this);
        }

        /// <summary>
        /// Prepares per-world state. During an area move it only prunes links and share selections,
        /// then returns. On a reconnect it clears the links and returns. On a normal join it also
        /// clears every saved selection and registers the sequence-number hook and the voice chat
        /// manager.
        /// </summary>
        public void WorldJoinSetUp(bool reconnect = false)
        {
            // Only PrivateWorld links survive an area move. Their video connection is left
            // untouched so private chat video keeps running across the move.
            if (RoomManager.isMoveBetweenAreas == true)
            {
                //エリア5で再接続後WorldScene交互読み込みし，エリア5にシーン移動で
                //リスナ再追加する．エリア5にもどったらビデオ通信OFFで再起動するまで
                //ハブエリアで作ったリスナは使われず，エリア移動後にリスナ再構築のため消去．
                for (int i = connectionInfos_.Count - 1; i >= 0; i--)
                {
                    // Iterating backwards keeps the remaining indices valid while RemoveAt shifts
                    // later elements.
                    if (connectionInfos_[i].voiceConnectionType != MMVVServiceManager.ConnectionType.PrivateWorld)
                    {
                        connectionInfos_.RemoveAt(i);
                    }
                }
                // Dropping both share selections stops UpdateControl from reopening a share sender
                // that belonged to the previous area.
                setupSelectedWebCameraInfoForShare_ = null;
                setupSelectedScreenCaptureInfo_ = null;
                return;
            }
            // Clears the links without disconnecting them; disconnecting is done by WorldLeave
            // through FinishWebCameraForChat.
            ClearConnectionInfos();

            // A reconnect keeps the earlier selections, the hook and voiceChatInfoManager_, so
            // streams that were enabled can be restored by the reconnect pass.
            if (reconnect == true)
            {
                return;
            }

            // WorldSceneResidentでシーンを追加した時, シーンが遅延取得のため初期化が遅れる問題回避
            setupWebCameraRoot_ = null;
            // Fresh selections mean the reconnect pass in UpdateControl has nothing to restart
            // until a new sender is set up.
            setupSelectedWebCameraInfoForChat_ = null;
            setupSelectedWebCameraInfoForShare_ = null;
            setupSelectedScreenCaptureInfo_ = null;

            //ビデオリスナ外部再接続要求登録
            MMVVEngineManager.Instance.SetSeqNumOvertaking = SetSeqNumOvertaking;
            // Setting this enables chat frame handling: RecvDataWebCameraForChat ignores data
            // while it is null.
            voiceChatInfoManager_ = SingletonMonoBehaviour<VoiceChatInfoManager>.Instance;
        }

        /// <summary>
        /// Tears down per-world video. Share entries are finished by kind and role. Chat is
        /// finished in area-move mode or fully. Outside area moves the hook is also removed and
        /// frame handling is switched off.
        /// </summary>
        public void WorldLeave()
        {
            if (sendAndReceiveInfos_ != null && sendAndReceiveInfos_.Count > 0)
            {
                // Iterates a copy, because each finish call removes its entry from
                // sendAndReceiveInfos_.
                var sendAndReceiveInfos = new List<SendAndReceiveInfo>(sendAndReceiveInfos_.Values);
                foreach (var sendAndReceiveInfo in sendAndReceiveInfos)
                {
                    // Any entry that is not a webcam share is treated as a monitor screen here.
                    if (sendAndReceiveInfo.imageSourceType == SendAndReceiveInfo.ImageSourceType.WebCameraForShare)
                    {
                        if (sendAndReceiveInfo.senderEnabled == true)
                        {
                            // The parameterless form looks up the local character's webcam entry,
                            // not necessarily the entry being iterated.
                            FinishWebCameraForShareSender();
                        }
                        else if (sendAndReceiveInfo.receiverEnabled == true)
                        {
                            FinishWebCameraForShareReceiver(sendAndReceiveInfo);
                        }
                    }
                    else
                    {
                        if (sendAndReceiveInfo.senderEnabled == true)
                        {
                            FinishMonitorScreenSender();
                        }
                        else if (sendAndReceiveInfo.receiverEnabled == true)
                        {
                            FinishMonitorScreenReceiver(sendAndReceiveInfo);
                        }
                    }
                }
            }

            // FinishWebCameraForChatSender and FinishWebCameraForChat themselves branch on
            // isMoveBetweenAreas. The split here only decides whether the hook and
            // voiceChatInfoManager_ are released.
            if (RoomManager.isMoveBetweenAreas == true)
            {
                FinishWebCameraForChatSender();
                FinishWebCameraForChat();
            }
            else
            {
                FinishWebCameraForChatSender();
                FinishWebCameraForChat();

                //ビデオリスナ外部再接続要求解除
                MMVVEngineManager.Instance.SetSeqNumOvertaking = null;
                // Nulling this makes later chat frames be dropped, even if an engine is still
                // delivering them.
                voiceChatInfoManager_ = null;
            }
        }
        #region Control
        /// <summary>
        /// Runs once; repeated calls are no-ops until Destroy clears initialized_. Handlers are
        /// added only if an MMVVServiceManager instance already exists, so a manager created later
        /// is not subscribed.
        /// </summary>
        public void Initialize()
        {
            if (initialized_ == false)
            {
                imageDistributionManager_ = ImageDistributionManager.Instance;
                if (MMVVServiceManager.HasInstance == true)
                {
                    var mmvvServiceManager = MMVVServiceManager.Instance;
                    if (mmvvServiceManager != null)
                    {
                        mmvvServiceManager.OnParticipantAddedEvent += OnParticipantAdded;
                        mmvvServiceManager.OnParticipantRemovedEvent += OnParticipantRemoved;
                    }
                }

                if (scrollView != null)
                {
                    scrollView.gameObject.SetActive(false);
                }
                if (webCameraViewButton != null)
                {
                    webCameraViewButton.gameObject.SetActive(false);
                }
                if (webCameraViewButton != null)
                {
                    // The listener flips the scroll view on each click. Because Initialize runs
                    // only once per Destroy cycle, the listener is not added twice.
                    webCameraViewButton.onClick.AddListener(
                        () =>
                        {
                            if (scrollView != null)
                            {
                                scrollView.gameObject.SetActive(scrollView.gameObject.activeSelf == false);
                            }
                        }
                        );
                }
                if (shareFrame != null)
                {
                    shareFrame.SetActive(false);
                }
                if (functionFrame != null)
                {
                    functionFrame.SetActive(false);
                }
                if (stack != null)
                {
                    stack.SetActive(false);
                }
                // Captured here so the receive callbacks can post viewer creation back to this
                // context. It stays null if Initialize never ran.
                SyncContext = System.Threading.SynchronizationContext.Current;
                initialized_ = true;
            }
        }
        /// <summary>
        /// Unsubscribes the participant handlers and allows Initialize to run again. It leaves
        /// streams, images and dictionaries as they are.
        /// </summary>
        public void Destroy()
        {
            if (initialized_ == true)
            {
                if (MMVVServiceManager.HasInstance == true)
                {
                    var mmvvServiceManager = MMVVServiceManager.Instance;
                    if (mmvvServiceManager != null)
                    {
                        mmvvServiceManager.OnParticipantAddedEvent -= OnParticipantAdded;
                        mmvvServiceManager.OnParticipantRemovedEvent -= OnParticipantRemoved;
                    }
                }
                initialized_ = false;
            }
        }
        /// <summary>
        /// Runs UpdateControl on every frame.
        /// </summary>
        void Update()
        {
            UpdateControl();
        }
        /// <summary>
        /// Two stages. Roughly every 3 seconds, enabled share entries whose engine is missing are
        /// torn down and rebuilt. On every frame while logged into a room, the cast controller is
        /// pointed at the current chat and share engines and dead chat viewers are pruned.
        /// </summary>
        private void UpdateControl()
        {
            // With all three features switched off in AppConfig, nothing runs, not even viewer
            // pruning.
            if (AppConfig.WebCameraForChatEnabled == false && AppConfig.WebCameraForShareEnabled == false && AppConfig.MonitorScreenShareEnabled == false)
            {
                return;
            }
            if (initialized_ == true)
            {
                // The reset happens before the room and login checks, so a check that fails still
                // consumes this 3-second window.
                if (updateTimeMeasurer_.HasPassed(UpdateTimeSec) == true)
                {
                    updateTimeMeasurer_.Reset();
                    if (RoomInfoManager.HasInstance == true && RoomInfoManager.Instance.IsEnteredRoom == true)
                    {
                        if (MMVVEngineManager.Instance.loginState == MMVVEngineManager.LoginState.LoggedIn)
                        {
                            // Entries are collected first because the finish and setup calls below
                            // add and remove dictionary entries, which would break the
                            // enumeration.
                            List<SendAndReceiveInfo> callInfos = new List<SendAndReceiveInfo>();
                            foreach (var sendAndReceiveInfo in sendAndReceiveInfos_.Values)
                            {
                                // An enabled entry with no engine for its connection type and
                                // alias is taken to have lost its connection. For example, a
                                // receiver whose WebCameraForShare engine was closed is picked up
                                // here.
                                if (sendAndReceiveInfo.enabled == true && MMVVServiceManager.Instance.GetMMVVEngine(sendAndReceiveInfo.connectionType, sendAndReceiveInfo.connectionAlias) == null)
                                {
                                    callInfos.Add(sendAndReceiveInfo);
                                }
                            }
                            foreach (var sendAndReceiveInfo in callInfos)
                            {
                                // A sender without shareWebCameraInfo is skipped. Which rebuild
                                // runs depends on which saved selection is non-null, not on the
                                // entry's source type.
                                if (sendAndReceiveInfo.senderEnabled == true)
                                {
                                    if (sendAndReceiveInfo.shareWebCameraInfo != null)
                                    {
                                        try
                                        {
                                            // The share webcam is reopened from the saved device,
                                            // index, size and flip. The texture and colour are
                                            // left null so the controller creates new ones.
                                            // Finishing first sends a stop request; setup then
                                            // sends a new play request before streaming again.
                                            if (setupSelectedWebCameraInfoForShare_ != null)
                                            {
                                                //WebCameraForShareのみ制御可能 ( Deviceの再起動を実施しているので，sendAndReceiveInfo.senderEnabledをfalseにしない)
                                                ImageDistributionManager.ShareWebCameraInfo swci = new ImageDistributionManager.ShareWebCameraInfo(sendAndReceiveInfo.shareWebCameraInfo);

                                                // setupSelectedWebCameraInfoForShare_ is not changed
                                                // here; the setup callback sets it to this new
                                                // object.
                                                WebCameraController.SelectedWebCameraInfo scwci = new WebCameraController.SelectedWebCameraInfo();
                                                scwci.webCamTexture = null;
                                                scwci.webCamDevice = setupSelectedWebCameraInfoForShare_.webCamDevice;
                                                scwci.webCamIndex = setupSelectedWebCameraInfoForShare_.webCamIndex;
                                                scwci.textureWidth = setupSelectedWebCameraInfoForShare_.textureWidth;
                                                scwci.textureHeight = setupSelectedWebCameraInfoForShare_.textureHeight;
                                                scwci.webCamColor = null;
                                                scwci.flip = setupSelectedWebCameraInfoForShare_.flip;

                                                // The copy of shareWebCameraInfo was taken before
                                                // finishing, because FinishWebCameraForShareReceiver
                                                // resets the entry and drops its share data.
                                                FinishWebCameraForShareSender();
                                                SetupWebCameraForShareSender(swci, scwci);
                                            }
                                            else if (setupSelectedScreenCaptureInfo_ != null)
                                            {
                                                //MonitorScreenShareのみ制御可能 ( Deviceを内部で再生成して制御しているので，sendAndReceiveInfo.senderEnabledをfalseにしない)
                                                ImageDistributionManager.ShareWebCameraInfo swci = new ImageDistributionManager.ShareWebCameraInfo(sendAndReceiveInfo.shareWebCameraInfo);

                                                // Screen capture is rebuilt from the saved bitrate,
                                                // monitor and window, and restarted through the same
                                                // play request path as a first start.
                                                MonitorScreenController.ScreenCaptureInfo sci = new MonitorScreenController.ScreenCaptureInfo();
                                                sci.bitrate = setupSelectedScreenCaptureInfo_.bitrate;
                                                sci.monitor = setupSelectedScreenCaptureInfo_.monitor;
                                                sci.window = setupSelectedScreenCaptureInfo_.window;

                                                FinishMonitorScreenSender();
                                                SetupMonitorScreenSender(swci, sci);
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            // A failing rebuild is only logged; the loop goes on
                                            // with the remaining entries, and the next pass can
                                            // try again.
                                            Debug.LogException(e);
                                        }

                                    }
                                }
                                else if (sendAndReceiveInfo.receiverEnabled == true)
                                {
                                    // The share description is copied before finishing, because
                                    // finishing resets the entry. Receiver rebuilds send no stop
                                    // request, since the flag passed to finish defaults to false.
                                    ImageDistributionManager.ShareWebCameraInfo swci = new ImageDistributionManager.ShareWebCameraInfo(sendAndReceiveInfo.shareWebCameraInfo);
                                    if (sendAndReceiveInfo.imageSourceType == SendAndReceiveInfo.ImageSourceType.MonitorScreen)
                                    {
                                        FinishMonitorScreenReceiver(sendAndReceiveInfo);        //ここでshareWebCameraInfoを破棄します．
                                        SetupMonitorScreenReceiver(swci);
                                    }
                                    else
                                    {
                                        FinishWebCameraForShareReceiver(sendAndReceiveInfo);        //ここでshareWebCameraInfoを破棄します．
                                        SetupWebCameraForShareReceiver(swci);
                                    }
                                }
                            }
                        }
                    }
                }
                // Engine binding. It runs on every frame, outside the 3-second throttle, so the
                // cast controller follows connection changes at once.
                if (RoomInfoManager.HasInstance == true && RoomInfoManager.Instance.IsEnteredRoom == true)
                {
                    if (MMVVEngineManager.Instance.loginState == MMVVEngineManager.LoginState.LoggedIn)
                    {
                        MMVVServiceManager.ConnectionType voiceConnectionType = MMVVServiceManager.Instance.GetConnectionTypeOfTransmitting();
                        MMVVEngine mmvvEngine = null;

                        // Chat video is sent on the video engine paired with the voice connection
                        // the user is transmitting on. With no link for that voice type, the
                        // binding is left as it was.
                        if (infoWebCameraForChat_.enabled == true)
                        {
                            MMVVServiceManager.ConnectionType connectionType = MMVVServiceManager.ConnectionType.None;
                            string connectionAlias = null;
                            ConnectionInfo connectionInfo = GetConnectionInfoFromConnectionType(voiceConnectionType);
                            if (connectionInfo != null)
                            {
                                connectionType = connectionInfo.videoConnectionType;
                                connectionAlias = connectionInfo.videoConnectionAlias;
                            }
                            if (connectionType != MMVVServiceManager.ConnectionType.None)
                            {
                                MMVVEngine cameraMMVVEngine = MMVVServiceManager.Instance.GetMMVVEngine(connectionType, connectionAlias);
                                if (imageDistributionManager_.castController.mmvvEngine != cameraMMVVEngine)
                                {
                                    imageDistributionManager_.castController.mmvvEngine = cameraMMVVEngine;
                                }
                            }
                        }
                        // A share sender that is already connected points mmvvEngineForVC at the
                        // transmitting voice engine and mmvvEngine at its share engine. Because
                        // this runs after the chat binding, an active share sender wins.
                        foreach (var sendAndReceiveInfo in sendAndReceiveInfos_.Values)
                        {
                            if (sendAndReceiveInfo.senderEnabled == true)
                            {
                                if (sendAndReceiveInfo.connectionType != MMVVServiceManager.ConnectionType.None)
                                {
                                    // The voice engine is fetched at most once per frame and
                                    // reused for every sender.
                                    if (mmvvEngine == null)
                                    {
                                        mmvvEngine = MMVVServiceManager.Instance.GetMMVVEngine(voiceConnectionType);
                                    }
                                    if (imageDistributionManager_.castController.mmvvEngineForVC != mmvvEngine)
                                    {
                                        imageDistributionManager_.castController.mmvvEngineForVC = mmvvEngine;
                                    }
                                    MMVVEngine anyMMVVEngine = MMVVServiceManager.Instance.GetMMVVEngine(sendAndReceiveInfo.connectionType, sendAndReceiveInfo.connectionAlias);
                                    if (imageDistributionManager_.castController.mmvvEngine != anyMMVVEngine)
                                    {
                                        imageDistributionManager_.castController.mmvvEngine = anyMMVVEngine;
                                    }
                                }
                            }
                        }
                        // The same lock the receive callbacks hold, so viewers are never removed
                        // while a frame is being written to them.
                        lock (ImageDistributionManager.locker)
                        {
                            var forChatViewingControllers = imageDistributionManager_.forChatViewingControllers;
                            if (forChatViewingControllers != null)
                            {
                                // A viewer whose image reads null (its WebCamImage object was
                                // destroyed) is dropped and destroyed. Iterating backwards keeps
                                // indices valid after Remove.
                                for (int i = forChatViewingControllers.Count - 1; i >= 0; i--)
                                {
                                    ViewingController viewingController = forChatViewingControllers[i];
                                    if (viewingController.image == null)
                                    {
                                        forChatViewingControllers.Remove(viewingController);
                                        viewingController.Destroy();
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion              // Control

        /// <summary>
        /// Starts sending the local webcam into voice chat. It does nothing if chat sending is
        /// already on. The distribution thread is paused for the whole setup so it never sees a
        /// half-configured controller. The local image is keyed by the hash of the character uuid,
        /// the same key the uuid overloads use.
        /// </summary>
        public void SetupWebCameraForChatSender(Transform root, WebCameraController.SelectedWebCameraInfo selectedWebCameraInfo = null)
        {
            if (infoWebCameraForChat_.senderEnabled == false)
            {
                infoWebCameraForChat_.senderEnabled = true;
                SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.webCameraEnabled = true;
                setupWebCameraRoot_ = root;
                setupSelectedWebCameraInfoForChat_ = selectedWebCameraInfo;
                // Clearing the share selections stops UpdateControl from reopening a share camera
                // while chat owns the device.
                setupSelectedWebCameraInfoForShare_ = null;
                setupSelectedScreenCaptureInfo_ = null;
                imageDistributionManager_.SetThreadPause(true);
                // Chat mode uses a zero texture size and a zero bitrate; the camera controller is
                // initialised right after with the chosen device.
                imageDistributionManager_.Setup(CastController.UseMode.Chat, true, Vector2Int.zero, 0);
                imageDistributionManager_.webCameraController.Initialize(WebCameraController.UsedType.Chat, selectedWebCameraInfo, false);
                if (stack != null && webCamImagePrefab != null)
                {
                    // If any part of the user info chain is null, the key becomes the hash of "",
                    // so a later lookup with the real uuid would not find this image.
                    string character_uuid = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
                    uint userId = (uint)character_uuid.GetHashCode();
                    // Removing first means a repeated setup replaces the old local image instead
                    // of leaving a duplicate object under stack.
                    RemoveWebCamImage(userId);
                    
                    GameObject webCamImageObject = Instantiate(webCamImagePrefab, stack.transform, false);
                    WebCamImage webCamImage = webCamImageObject.GetComponent<WebCamImage>();
                    // With no selectedWebCameraInfo given, the camera controller's own info gives the size.
                    WebCameraController.SelectedWebCameraInfo sizeInfo = selectedWebCameraInfo ?? imageDistributionManager_.webCameraController.selectedWebCameraInfo;
                    webCamImage.Initialize(sizeInfo.textureWidth, sizeInfo.textureHeight, SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.selfPlayerVoiceChatInfo, false);
                    webCamImageObject.SetActive(true);
                    SingletonMonoBehaviour<ImageDistributionManager>.Instance.webCameraController.SetSrcViewObject(webCamImageObject);        // 外部Rawimageに画像設定し生成
                    SingletonMonoBehaviour<ImageDistributionManager>.Instance.webCameraController.CreateTexture();
                    AddWebCamImage(userId, webCamImage);
                    // Small size mode or Loudspeaker mode shows the local user in the wipe list.
                    // Otherwise the image goes to VoiceChatInfoManager's slot.
                    if (SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.webCameraSize == VoiceChatInfoManager.WebCameraSize.Small
                        || webCamImage.voiceChatInfo.voiceChatMode == UserInfoManager.VoiceChatMode.Loudspeaker)
                    {
                        SingletonMonoBehaviour<WipeVoiceChatUser>.Instance.AddUser(character_uuid);
                    }
                    else
                    {
                        SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.SetWebCamImage(userId, webCamImage);
                    }
                }
                imageDistributionManager_.SetThreadPause(false);
            }
        }
        /// <summary>
        /// Stops sending chat video. It only runs if sending is on, and it leaves received chat
        /// video and connections alone.
        /// </summary>
        public void FinishWebCameraForChatSender()
        {
            // During an area move with private chat still connected, sending continues so the
            // private call keeps its video.
            if (RoomManager.isMoveBetweenAreas == true && SingletonMonoBehaviour<PrivateVoiceChatManager>.Instance.connectionState == ConnectionState.Connected)
            {
                return;     // エリア5で再接続後，WorldSceneに復帰しているが交互にWorldScene読み込みの影響でStackBottomが遅延取得されている問題回避
            }
            if (infoWebCameraForChat_.senderEnabled == true)
            {
                infoWebCameraForChat_.senderEnabled = false;
                SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.webCameraEnabled = false;
                imageDistributionManager_.SetThreadPause(true);
                // The source view object is destroyed before ResetForChatSender, while the thread
                // is still paused.
                imageDistributionManager_.webCameraController.DestroySrcViewObject();
                imageDistributionManager_.ResetForChatSender();
                imageDistributionManager_.SetThreadPause(false);
            }
        }
        /// <summary>
        /// Tears down received chat video. In an area move it keeps PrivateWorld links and the
        /// images and receivers of connected private-chat participants. Otherwise it disconnects
        /// every link, removes all images and resets the chat state.
        /// </summary>
        public void FinishWebCameraForChat()
        {
            if (RoomManager.isMoveBetweenAreas == true)
            {
                imageDistributionManager_.SetThreadPause(true);
                if (connectionInfos_ != null)
                {
                    for (int i = connectionInfos_.Count - 1; i >= 0; i--)
                    {
                        ConnectionInfo connectionInfo = connectionInfos_[i];
                        if (connectionInfo.voiceConnectionType != MMVVServiceManager.ConnectionType.PrivateWorld)
                        {
                            MMVVServiceManager.Instance.Disconnect(connectionInfo.videoConnectionType, connectionInfo.videoConnectionAlias);
                            connectionInfos_.RemoveAt(i);
                        }
                    }
                }

                // Ids of connected private-chat participants are passed to both image removal and
                // receiver reset, so their streams survive the move.
                List<uint> ignoreAppUserIntIds = new List<uint>();
                if (SingletonMonoBehaviour<PrivateVoiceChatManager>.Instance.connectionState == ConnectionState.Connected)
                {
                    foreach (var participationInfo in SingletonMonoBehaviour<PrivateVoiceChatManager>.Instance.participationInfos)
                    {
                        ignoreAppUserIntIds.Add(participationInfo.voiceChatInfo.appUserIntId);
                    }
                }
                SingletonMonoBehaviour<WipeVoiceChatUser>.Instance.RemoveUsers();
                RemoveWebCamImages(ignoreAppUserIntIds);
                imageDistributionManager_.ResetForChatReceiver(ignoreAppUserIntIds);
                imageDistributionManager_.SetThreadPause(false);
            }
            else
            {
                imageDistributionManager_.SetThreadPause(true);
                SingletonMonoBehaviour<WipeVoiceChatUser>.Instance.RemoveUsers();
                if (connectionInfos_ != null)
                {
                    foreach (var connectionInfo in connectionInfos_)
                    {
                        // Every link's video connection is disconnected before the list is
                        // cleared; after that, Disconnect could no longer be reached for them.
                        MMVVServiceManager.Instance.Disconnect(connectionInfo.videoConnectionType, connectionInfo.videoConnectionAlias);
                    }
                    connectionInfos_.Clear();
                }
                RemoveWebCamImages();
                imageDistributionManager_.ResetForChatReceiver();
                imageDistributionManager_.SetThreadPause(false);

                //初期化
                infoWebCameraForChat_.Reset();
            }
        }
        /// <summary>
        /// Opens the link's video connection if no engine exists for it yet. RecvDataCallback is
        /// attached only in Connect's completion callback, once the engine can be looked up. An
        /// existing engine keeps whatever callback it already has.
        /// </summary>
        private void ConnectForChat(ConnectionInfo connectionInfo)
        {
            if (connectionInfo != null)
            {
                imageDistributionManager_.SetThreadPause(true);
                MMVVEngine mmvvEngine = MMVVServiceManager.Instance.GetMMVVEngine(connectionInfo.videoConnectionType, connectionInfo.videoConnectionAlias);
                if (mmvvEngine == null)
                {
                    MMVVServiceManager.Instance.Connect(
                        connectionInfo.videoConnectionType,
                        connectionInfo.videoConnectionAlias,
                        connectionInfo.roomId,
                        false,
                        () => {
                            mmvvEngine = MMVVServiceManager.Instance.GetMMVVEngine(connectionInfo.videoConnectionType, connectionInfo.videoConnectionAlias);
                            if (mmvvEngine != null)
                            {
                                mmvvEngine.RecvDataCallback = RecvDataWebCameraForChat;
                            }
                        }
                    );
                }
                imageDistributionManager_.SetThreadPause(false);
            }
        }
        /// <summary>
        /// Joins chat video for a voice connection when the plan and AppConfig allow it for that
        /// voice type. An existing link is only reconnected if its engine is gone. Otherwise a new
        /// link is built from the voice type and room id hash.
        /// </summary>
        public void ConnectForChat(MMVVServiceManager.ConnectionType voiceConnectionType, string roomId)
        {
            if (IsChatWebCamUse() == false)
            {
                return;
            }
            // Each voice type has its own switch: Normal, PrivateWorld and PrivateArea are checked
            // separately, and any other voice type passes straight through to connecting.
            if (AppConfig.WebCameraForOpenVoiceChatEnabled == false && voiceConnectionType == MMVVServiceManager.ConnectionType.Normal)
            {
                return;
            }
            if (AppConfig.WebCameraForPrivateVoiceChatEnabled == false && voiceConnectionType == MMVVServiceManager.ConnectionType.PrivateWorld)
            {
                return;
            }
            if (AppConfig.WebCameraForAreaVoiceChatEnabled == false && voiceConnectionType == MMVVServiceManager.ConnectionType.PrivateArea)
            {
                return;
            }

            ConnectionInfo connectionInfo = GetConnectionInfoFromConnectionType(voiceConnectionType);

            if (connectionInfo != null)
            {
                MMVVEngine mmvvEngine = MMVVServiceManager.Instance.GetMMVVEngine(connectionInfo.videoConnectionType, connectionInfo.videoConnectionAlias);
                if (mmvvEngine == null)
                {
                    ConnectForChat(connectionInfo);
                }
            }
            else
            {
                connectionInfo = new ConnectionInfo();
                connectionInfo.voiceConnectionType = voiceConnectionType;
                connectionInfo.videoConnectionType = MMVVServiceManager.ConnectionType.WebCameraForChat;
                // Builds the alias from the voice type name and the room id hash in 8 hex digits.
                // For voice type Normal and a room hash of 255, the alias is "Normal.000000FF" and
                // roomId is "WebCameraForChat+Normal.000000FF".
                connectionInfo.videoConnectionAlias = string.Format("{0}.{1}", voiceConnectionType, roomId.GetHashCode().ToString("X8"));
                connectionInfo.roomId = string.Format("WebCameraForChat+{0}", connectionInfo.videoConnectionAlias);
                connectionInfos_.Add(connectionInfo);
                ConnectForChat(connectionInfo);
            }
        }
        /// <summary>
        /// Disconnects and forgets the link for a voice type. Nothing happens if no link exists,
        /// for example after an area move has already pruned it.
        /// </summary>
        public void DisconnectForChat(MMVVServiceManager.ConnectionType voiceConnectionType)
        {
            //エリア遷移後DisconnectAllでconnectionInfos_は消去されている
            ConnectionInfo connectionInfo = GetConnectionInfoFromConnectionType(voiceConnectionType);
            if (connectionInfo != null)
            {
                MMVVServiceManager.Instance.Disconnect(connectionInfo.videoConnectionType, connectionInfo.videoConnectionAlias);
                connectionInfos_.Remove(connectionInfo);
                // Only LoudspeakerArea also removes the chat viewers, images and wipe entries of
                // senders who have voice chat info for that connection type.
                if (voiceConnectionType == MMVVServiceManager.ConnectionType.LoudspeakerArea)
                {
                    List<ViewingController> viewingControllerList = new List<ViewingController>();
                    var forChatViewingControllers = imageDistributionManager_.forChatViewingControllers;
                    if (forChatViewingControllers != null)
                    {
                        // Matching viewers are collected into a separate list, so the list being
                        // enumerated is not changed while removals happen in the second loop.
                        foreach (var viewingController in forChatViewingControllers)
                        {
                            VoiceChatInfo voiceChatInfo = SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.GetVoiceChatInfo(viewingController.senderAppUserIntId, voiceConnectionType);
                            if (voiceChatInfo != null)
                            {
                                viewingControllerList.Add(viewingController);
                            }
                        }
                        foreach (var viewingController in viewingControllerList)
                        {
                            RemoveWebCamImage(viewingController.senderAppUserIntId);
                            imageDistributionManager_.RemoveForChatViewingController(viewingController);
                            SingletonMonoBehaviour<WipeVoiceChatUser>.Instance.RemoveUser(viewingController.senderAppUserIntId);
                        }
                    }
                    SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.SetCameraSharingButtonInLocationWhereCameraSharingIsDisabled(false);
                }
            }
        }
        /// <summary>
        /// Removes a user's wipe entry, chat viewer and image. When checkChatWebCamUse is true,
        /// this happens only if that user is not using chat webcam under the current rules. It
        /// returns true when the removal ran, and false for an empty uuid or a user who is still
        /// using webcam.
        /// </summary>
        public bool RemoveWebCamRelatedForChat(string uuid, bool checkChatWebCamUse)
        {
            if (string.IsNullOrEmpty(uuid) == false)
            {
                if (checkChatWebCamUse == false || (checkChatWebCamUse == true && IsChatWebCamUse(uuid) == false))
                {
                    SingletonMonoBehaviour<WipeVoiceChatUser>.Instance.RemoveUser(uuid);
                    SingletonMonoBehaviour<ImageDistributionManager>.Instance.RemoveForChatViewingController(uuid);
                    RemoveWebCamImage(uuid);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Starts sharing the local webcam onto a world object. With a null selection nothing
        /// happens. The entry is created and streaming begins only after the server accepts the
        /// play request. On rejection or a request error, the selection's webcam texture is stopped
        /// instead.
        /// </summary>
        public void SetupWebCameraForShareSender(ImageDistributionManager.ShareWebCameraInfo shareWebCameraInfo, WebCameraController.SelectedWebCameraInfo selectedWebCameraInfo)
        {
            if (selectedWebCameraInfo != null)
            {
                GimmickContentShareCameraPlay(SendAndReceiveInfo.ImageSourceType.WebCameraForShare, shareWebCameraInfo, selectedWebCameraInfo, () =>
                {
                    SendAndReceiveInfo sendAndReceiveInfo = GetSendAndReceiveInfo(shareWebCameraInfo.senderAppUserIntId, SendAndReceiveInfo.ImageSourceType.WebCameraForShare);
                    if (sendAndReceiveInfo == null)
                    {
                        sendAndReceiveInfo = CreateSendAndReceiveInfo(shareWebCameraInfo.senderAppUserIntId, SendAndReceiveInfo.ImageSourceType.WebCameraForShare);
                    }

                    // Only the share selection is kept, so the reconnect pass rebuilds this webcam
                    // and not a chat or screen source.
                    setupSelectedWebCameraInfoForChat_ = null;
                    setupSelectedWebCameraInfoForShare_ = selectedWebCameraInfo;
                    setupSelectedScreenCaptureInfo_ = null;
                    sendAndReceiveInfo.senderEnabled = true;
                    imageDistributionManager_.SetThreadPause(true);
                    // Share mode passes a zero texture size and the selection's bitrate.
                    imageDistributionManager_.Setup(CastController.UseMode.Share, true, Vector2Int.zero, selectedWebCameraInfo.bitrate);
                    imageDistributionManager_.webCameraController.Initialize(WebCameraController.UsedType.Share, selectedWebCameraInfo, false);
                    imageDistributionManager_.webCameraController.SetSrcViewObject(shareWebCameraInfo.viewingObject);
                    imageDistributionManager_.SetThreadPause(false);
                    //送信者はスレッドを殺さないとカメラへのアクセスが不可能になる．なので，カメラ取得は送信側で行って受信側で受け取るようにする．
                    SetupWebCameraForShareReceiver(shareWebCameraInfo);
                });
            }
        }
        /// <summary>
        /// Subscribes to a sender's share stream and registers the target object. It reuses the
        /// entry for this sender if one of webcam type exists; otherwise it replaces whatever is
        /// stored for that id. The alias is the sender id's hash code in 8 hex digits, and the
        /// channel name is built from it.
        /// </summary>
        public void SetupWebCameraForShareReceiver(ImageDistributionManager.ShareWebCameraInfo shareWebCameraInfo)
        {
            if (shareWebCameraInfo != null)
            {
                SendAndReceiveInfo sendAndReceiveInfo = GetSendAndReceiveInfo(shareWebCameraInfo.senderAppUserIntId, SendAndReceiveInfo.ImageSourceType.WebCameraForShare);
                if (sendAndReceiveInfo == null)
                {
                    sendAndReceiveInfo = CreateSendAndReceiveInfo(shareWebCameraInfo.senderAppUserIntId, SendAndReceiveInfo.ImageSourceType.WebCameraForShare);
                }

                sendAndReceiveInfo.receiverEnabled = true;
                sendAndReceiveInfo.connectionType = MMVVServiceManager.ConnectionType.WebCameraForShare;
                //ブロックごとにMMVV通信を確立する仕様とする．複数人が同時に入室してUserIDが被る可能性がある問題回避．
                sendAndReceiveInfo.connectionAlias = shareWebCameraInfo.senderAppUserIntId.GetHashCode().ToString("X8");
                sendAndReceiveInfo.roomId = SingletonMonoBehaviour<MMVVServiceManager>.Instance.MakeChannelName(string.Format("WebCameraForShare+{0}", sendAndReceiveInfo.connectionAlias));
                // A copy is stored so that later changes to the caller's object do not alter the
                // entry's recorded sender, target or flip.
                sendAndReceiveInfo.shareWebCameraInfo = new ImageDistributionManager.ShareWebCameraInfo(shareWebCameraInfo);
                imageDistributionManager_.SetThreadPause(true);
                MMVVEngine mmvvEngine = SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetMMVVEngine(sendAndReceiveInfo.connectionType, sendAndReceiveInfo.connectionAlias);
                // If an engine for this alias already exists, no new connection is made and its
                // callback is left unchanged.
                if (mmvvEngine == null)
                {
                    SingletonMonoBehaviour<MMVVServiceManager>.Instance.Connect(
                        sendAndReceiveInfo.connectionType,
                        sendAndReceiveInfo.connectionAlias,
                        sendAndReceiveInfo.roomId,
                        false,
                        () => {
                            mmvvEngine = SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetMMVVEngine(sendAndReceiveInfo.connectionType, sendAndReceiveInfo.connectionAlias);
                            if (mmvvEngine != null)
                            {
                                mmvvEngine.RecvDataCallback = RecvDataWebCameraForShare;
                            }
                        }
                    );
                }
                imageDistributionManager_.SetThreadPause(false);
                // Takes the viewing object out of thumbnail on/off management while video is
                // shown; the finish paths hand it back with false.
                IW_BridgeGimmick.instance.GetThumbnailOnOffManager().ThumbnailUnManageOnOff(shareWebCameraInfo.viewingObject, true);
                // Registering the share info is what lets GetViewingControllerForShare build a
                // viewer when the first frame arrives.
                imageDistributionManager_.AddShareWebCameraInfo(shareWebCameraInfo);

                if (shareFrame != null)
                {
                    shareFrame.SetActive(false);
                }
            }
        }
        /// <summary>
        /// Only logs; viewers for new participants are created lazily when their first frame
        /// arrives.
        /// </summary>
        private void OnParticipantAdded(string roomId, cyvevik.RoomMember roomMember)
        {
            Debug.Log(string.Format("ImageDistributionSample: OnParticipantAdded: {0}", roomId));
        }
        /// <summary>
        /// Acts only when the room belongs to a chat link. It then removes the user's image, chat
        /// viewer and wipe entry by the hash of the app user id string.
        /// </summary>
        private void OnParticipantRemoved(string roomId, string appUserId)
        {
            ConnectionInfo connectionInfo = GetConnectionInfoFromRoomId(roomId);
            Debug.Log(string.Format("ImageDistributionSample: OnParticipantRemoved: {0}: {1}", roomId, appUserId));

            if (connectionInfo != null)
            {
                RemoveWebCamImage(appUserId);
                imageDistributionManager_.RemoveForChatViewingController(appUserId);
                SingletonMonoBehaviour<WipeVoiceChatUser>.Instance.RemoveUser(appUserId);
            }
        }
        /// <summary>
        /// Blanks the captured output to black and resets the screen sender with the thread paused.
        /// It then finishes the receiver side with a stop request, which also disconnects and
        /// removes the entry. A null info does nothing.
        /// </summary>
        public void FinishMonitorScreenSender(SendAndReceiveInfo info)
        {
            if (info != null)
            {
                imageDistributionManager_.SetThreadPause(true);
                imageDistributionManager_.monitorScreenController.SetPixelFull(Color.black);    //終了前の映類を消去する
                imageDistributionManager_.ResetForMonitorScreenSender();
                imageDistributionManager_.SetThreadPause(false);
                FinishMonitorScreenReceiver(info, true);
            }
        }
        /// <summary>
        /// Finds the local character's screen-share entry by uuid hash. If none exists, the
        /// overload receives null and does nothing.
        /// </summary>
        public void FinishMonitorScreenSender()
        {
            string character_uuid = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
            SendAndReceiveInfo sendAndReceiveInfo = GetSendAndReceiveInfo(character_uuid, SendAndReceiveInfo.ImageSourceType.MonitorScreen);
            FinishMonitorScreenSender(sendAndReceiveInfo);
        }
        /// <summary>
        /// Webcam counterpart of the screen sender finish: blank, reset sender, then finish the
        /// receiver side with a stop request.
        /// </summary>
        public void FinishWebCameraForShareSender(SendAndReceiveInfo infoWebCameraForShare)
        {
            if (infoWebCameraForShare != null)
            {
                imageDistributionManager_.SetThreadPause(true);
                imageDistributionManager_.webCameraController.SetPixelFull(Color.black);    //終了前の映類を消去する
                imageDistributionManager_.ResetForShareSender();
                imageDistributionManager_.SetThreadPause(false);
                FinishWebCameraForShareReceiver(infoWebCameraForShare, true);
            }
        }
        /// <summary>
        /// Finds the local character's webcam-share entry. Without one, nothing is stopped.
        /// </summary>
        public void FinishWebCameraForShareSender()
        {
            string character_uuid = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
            SendAndReceiveInfo sendAndReceiveInfo = GetSendAndReceiveInfo(character_uuid, SendAndReceiveInfo.ImageSourceType.WebCameraForShare);
            FinishWebCameraForShareSender(sendAndReceiveInfo);
        }
        /// <summary>
        /// Ends a webcam share viewer. infoWebCameraForShare and its shareWebCameraInfo must be
        /// non-null. Disconnect reads the connection fields, so it must come before Reset clears
        /// them. The stop request is sent only when asked for, as the sender finish does.
        /// </summary>
        public void FinishWebCameraForShareReceiver(SendAndReceiveInfo infoWebCameraForShare, bool callGimmickContentShareCameraStop = false)
        {
            if (callGimmickContentShareCameraStop == true)
            {
                GimmickContentShareCameraStop(SendAndReceiveInfo.ImageSourceType.WebCameraForShare, infoWebCameraForShare.shareWebCameraInfo);
            }

            imageDistributionManager_.SetThreadPause(true);
            // The viewer is blanked before ResetForShareReceiver, so the target object is left
            // black and does not keep the last frame.
            ViewingController viewingController = imageDistributionManager_.GetForShareViewingController(infoWebCameraForShare.shareWebCameraInfo.senderAppUserIntId);
            if (viewingController != null)
            {
                viewingController.SetPixelFull(Color.black);
            }
            imageDistributionManager_.ResetForShareReceiver(infoWebCameraForShare.shareWebCameraInfo.senderAppUserIntId);
            imageDistributionManager_.SetThreadPause(false);
            IW_BridgeGimmick.instance.GetThumbnailOnOffManager().ThumbnailUnManageOnOff(infoWebCameraForShare.shareWebCameraInfo.viewingObject, false);
            // Clears any flip on the player menu, undoing what GetViewingControllerForShare set
            // when the viewer was created.
            imageDistributionManager_.FlipShareCameraPlayerMenu(infoWebCameraForShare.shareWebCameraInfo.viewingObject, false);
            MMVVServiceManager.Instance.Disconnect(infoWebCameraForShare.connectionType, infoWebCameraForShare.connectionAlias);
            RemoveInfoWebCameraForShare(infoWebCameraForShare.shareWebCameraInfo.senderAppUserIntId);
            infoWebCameraForShare.Reset();
        }
        /// <summary>
        /// Starts sharing a monitor screen. It shares the play-request gate of the webcam sender,
        /// but passes no webcam selection, so a failure has no texture to stop. On success it
        /// records only the screen selection, configures the capture at the target's texture size
        /// and bitrate, then subscribes as a receiver.
        /// </summary>
        public void SetupMonitorScreenSender(ImageDistributionManager.ShareWebCameraInfo shareWebCameraInfo, MonitorScreenController.ScreenCaptureInfo selectedScreenCaptureInfo)
        {
            GimmickContentShareCameraPlay(SendAndReceiveInfo.ImageSourceType.MonitorScreen, shareWebCameraInfo, null, () =>
            {
                MonitorScreenController monitorScreenController = imageDistributionManager_.monitorScreenController;
                SendAndReceiveInfo sendAndReceiveInfo = GetSendAndReceiveInfo(shareWebCameraInfo.senderAppUserIntId, SendAndReceiveInfo.ImageSourceType.MonitorScreen);
                if (sendAndReceiveInfo == null)
                {
                    sendAndReceiveInfo = CreateSendAndReceiveInfo(shareWebCameraInfo.senderAppUserIntId, SendAndReceiveInfo.ImageSourceType.MonitorScreen);
                }
                setupSelectedWebCameraInfoForChat_ = null;
                setupSelectedWebCameraInfoForShare_ = null;
                setupSelectedScreenCaptureInfo_ = selectedScreenCaptureInfo;
                imageDistributionManager_.SetThreadPause(true);
                // Unlike the webcam share, the texture size comes from
                // shareWebCameraInfo.viewingTextureSize.
                imageDistributionManager_.Setup(CastController.UseMode.Share, false, shareWebCameraInfo.viewingTextureSize, selectedScreenCaptureInfo.bitrate);    //Texsizeなど再設定．
                monitorScreenController.Initialize(selectedScreenCaptureInfo);
                monitorScreenController.SetSrcViewObject(shareWebCameraInfo.viewingObject);
                sendAndReceiveInfo.senderEnabled = true;
                // The receiver flag is cleared here and set again by SetupMonitorScreenReceiver
                // right after, on the same entry.
                sendAndReceiveInfo.receiverEnabled = false;
                imageDistributionManager_.SetThreadPause(false);
                SetupMonitorScreenReceiver(shareWebCameraInfo);
            });
        }
        /// <summary>
        /// Same as the webcam receiver setup, except the entry's type is MonitorScreen. It still
        /// uses the WebCameraForShare connection type, and the same alias derived from the sender
        /// id. A webcam share and a screen share from one sender therefore map to the same
        /// connection.
        /// </summary>
        public void SetupMonitorScreenReceiver(ImageDistributionManager.ShareWebCameraInfo shareWebCameraInfo)
        {
            if (shareWebCameraInfo != null)
            {
                SendAndReceiveInfo sendAndReceiveInfo = GetSendAndReceiveInfo(shareWebCameraInfo.senderAppUserIntId, SendAndReceiveInfo.ImageSourceType.MonitorScreen);
                if (sendAndReceiveInfo == null)
                {
                    sendAndReceiveInfo = CreateSendAndReceiveInfo(shareWebCameraInfo.senderAppUserIntId, SendAndReceiveInfo.ImageSourceType.MonitorScreen);
                }

                sendAndReceiveInfo.receiverEnabled = true;
                sendAndReceiveInfo.connectionType = MMVVServiceManager.ConnectionType.WebCameraForShare;
                //ブロックごとにMMVV通信を確立する仕様とする．複数人が同時に入室してUserIDが被る可能性がある問題回避．
                //WebCameraが利用しているWebCameraForShareの枠組みを利用．
                sendAndReceiveInfo.connectionAlias = shareWebCameraInfo.senderAppUserIntId.GetHashCode().ToString("X8");
                sendAndReceiveInfo.roomId = SingletonMonoBehaviour<MMVVServiceManager>.Instance.MakeChannelName(string.Format("WebCameraForShare+{0}", sendAndReceiveInfo.connectionAlias));
                sendAndReceiveInfo.shareWebCameraInfo = new ImageDistributionManager.ShareWebCameraInfo(shareWebCameraInfo);
                imageDistributionManager_.SetThreadPause(true);
                MMVVEngine mmvvEngine = SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetMMVVEngine(sendAndReceiveInfo.connectionType, sendAndReceiveInfo.connectionAlias);
                if (mmvvEngine == null)
                {
                    SingletonMonoBehaviour<MMVVServiceManager>.Instance.Connect(
                        sendAndReceiveInfo.connectionType,
                        sendAndReceiveInfo.connectionAlias,
                        sendAndReceiveInfo.roomId,
                        false,
                        () => {
                            mmvvEngine = SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetMMVVEngine(sendAndReceiveInfo.connectionType, sendAndReceiveInfo.connectionAlias);
                            if (mmvvEngine != null)
                            {
                                mmvvEngine.RecvDataCallback = RecvDataWebCameraForShare;
                            }
                        }
                    );
                }
                imageDistributionManager_.SetThreadPause(false);
                // As for webcams, the object leaves thumbnail management and its share info is
                // registered so the first frame can create a viewer.
                IW_BridgeGimmick.instance.GetThumbnailOnOffManager().ThumbnailUnManageOnOff(shareWebCameraInfo.viewingObject, true);
                imageDistributionManager_.AddShareWebCameraInfo(shareWebCameraInfo);

                if (shareFrame != null)
                {
                    shareFrame.SetActive(false);
                }
            }
        }
        /// <summary>
        /// Only logs the room and id.
        /// </summary>
        private void OnParticipantAdded(string roomId, uint appUserIntId)
        {
            Debug.Log(string.Format("ImageDistributionSample: OnParticipantAdded: {0}: {1}", roomId, appUserIntId));
        }
        /// <summary>
        /// Numeric form of the removal handler: it acts only for chat-link rooms and removes by app
        /// user id directly, without hashing.
        /// </summary>
        private void OnParticipantRemoved(string roomId, uint appUserIntId)
        {
            ConnectionInfo connectionInfo = GetConnectionInfoFromRoomId(roomId);
            Debug.Log(string.Format("ImageDistributionSample: OnParticipantRemoved: {0}: {1}", roomId, appUserIntId));

            if (connectionInfo != null)
            {
                RemoveWebCamImage(appUserIntId);
                imageDistributionManager_.RemoveForChatViewingController(appUserIntId);
                SingletonMonoBehaviour<WipeVoiceChatUser>.Instance.RemoveUser(appUserIntId);
            }
        }

        /// <summary>
        /// Screen counterpart of FinishWebCameraForShareReceiver, with the same non-null
        /// requirement and the same ordering. The difference is that it resets the monitor-screen
        /// receiver.
        /// </summary>
        public void FinishMonitorScreenReceiver(SendAndReceiveInfo infoMonitorScreen, bool callGimmickContentShareCameraStop = false)
        {
            if (callGimmickContentShareCameraStop == true)
            {
                GimmickContentShareCameraStop(SendAndReceiveInfo.ImageSourceType.MonitorScreen, infoMonitorScreen.shareWebCameraInfo);
            }

            imageDistributionManager_.SetThreadPause(true);
            ViewingController viewingController = imageDistributionManager_.GetForShareViewingController(infoMonitorScreen.shareWebCameraInfo.senderAppUserIntId);
            if (viewingController != null)
            {
                viewingController.SetPixelFull(Color.black);
            }
            imageDistributionManager_.ResetForMonitorScreenReceiver(infoMonitorScreen.shareWebCameraInfo.senderAppUserIntId);
            imageDistributionManager_.SetThreadPause(false);
            IW_BridgeGimmick.instance.GetThumbnailOnOffManager().ThumbnailUnManageOnOff(infoMonitorScreen.shareWebCameraInfo.viewingObject, false);
            imageDistributionManager_.FlipShareCameraPlayerMenu(infoMonitorScreen.shareWebCameraInfo.viewingObject, false);
            MMVVServiceManager.Instance.Disconnect(infoMonitorScreen.connectionType, infoMonitorScreen.connectionAlias);
            RemoveInfoWebCameraForShare(infoMonitorScreen.shareWebCameraInfo.senderAppUserIntId);
            infoMonitorScreen.Reset();
        }
        /// <summary>
        /// Chat frame callback. Under the lock it delivers to an existing viewer and returns. If
        /// there is none, it posts a second attempt to the captured context that may create the
        /// viewer. The posted attempt checks voiceChatInfoManager_ again, so frames that arrive
        /// after WorldLeave are dropped.
        /// </summary>
        private void RecvDataWebCameraForChat(MMVVEngine mmvvEngine, byte[] data, ushort seqnum, ushort seqnum_sub, ushort video_width, ushort video_height, uint senderUserId, uint senderUserAppIntId)
        {
            if (data != null && data.Length != 0)
            {
                // The first lookup passes false, so no prefab is instantiated from within the
                // callback.
                lock (ImageDistributionManager.locker)
                {
                    if (voiceChatInfoManager_ != null)
                    {
                        ViewingController viewingController = GetViewingControllerForChat(mmvvEngine, senderUserAppIntId, false);
                        if (viewingController != null)
                        {
                            viewingController.RecvData(data, seqnum, seqnum_sub, video_width, video_height);
                            return;
                        }
                    }
                }
                //ロック解放したタイミングで再度ロック
                SyncContext.Post(__ => {
                    // The posted attempt locks again, because another frame for the same sender
                    // may have created the viewer in the meantime. In that case Find returns it
                    // and nothing is duplicated.
                    lock (ImageDistributionManager.locker)
                    {
                        if (voiceChatInfoManager_ != null)
                        {
                            ViewingController vc = GetViewingControllerForChat(mmvvEngine, senderUserAppIntId);
                            if (vc != null)
                            {
                                vc.RecvData(data, seqnum, seqnum_sub, video_width, video_height);
                            }
                        }
                    }
                }, null);
            }
        }
        /// <summary>
        /// Share frame callback, with the same two-step delivery as chat but without the
        /// voiceChatInfoManager_ check. A viewer is created only if AddShareWebCameraInfo
        /// registered the sender's target.
        /// </summary>
        private void RecvDataWebCameraForShare(MMVVEngine mmvvEngine, byte[] data, ushort seqnum, ushort seqnum_sub, ushort video_width, ushort video_height, uint senderUserId, uint senderUserAppIntId)
        {
            if (data != null && data.Length != 0)
            {
                lock (ImageDistributionManager.locker)
                {
                    ViewingController viewingController = GetViewingControllerForShare(senderUserAppIntId, false);
                    if (viewingController != null)
                    {
                        viewingController.RecvData(data, seqnum, seqnum_sub, video_width, video_height);
                        return;
                    }
                }
                //ロック解放したタイミングで再度ロック
                SyncContext.Post(__ => {
                    lock (ImageDistributionManager.locker)
                    {
                        ViewingController vc = GetViewingControllerForShare(senderUserAppIntId);
                        if (vc != null)
                        {
                            vc.RecvData(data, seqnum, seqnum_sub, video_width, video_height);
                        }
                    }
                }, null);
            }
        }
        /// <summary>
        /// Set by Initialize; both receive callbacks post through it.
        /// </summary>
        private System.Threading.SynchronizationContext SyncContext;

        /// <summary>
        /// Finds the chat viewer for a sender or, when allowed, builds one. Building needs fewer
        /// than 20 viewers, stack, the prefab, the local voice chat info, and the sender's voice
        /// chat info. In Private mode that info may come from private-chat participation. The
        /// sender must also be either in this chat's video room or in Loudspeaker mode.
        /// </summary>
        private ViewingController GetViewingControllerForChat(MMVVEngine mmvvEngine, uint senderAppUserIntId, bool ifNotFoundAdd = true)
        {
            ViewingController retVal = null;
            var forChatViewingControllers = imageDistributionManager_.forChatViewingControllers;
            if (forChatViewingControllers != null)
            {
                retVal = forChatViewingControllers.Find(s => s.senderAppUserIntId == senderAppUserIntId);
                if (retVal == null)
                {
                    if (ifNotFoundAdd == true && forChatViewingControllers.Count < ForChatViewingControllerMax)
                    {
                        if (stack != null && webCamImagePrefab != null)
                        {
                            VoiceChatInfo selfPlayerVoiceChatInfo = SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.selfPlayerVoiceChatInfo;
                            if (selfPlayerVoiceChatInfo != null)
                            {
                                VoiceChatInfo voiceChatInfo = SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.GetVoiceChatInfo(senderAppUserIntId);
                                if (voiceChatInfo == null && selfPlayerVoiceChatInfo.voiceChatMode == UserInfoManager.VoiceChatMode.Private)
                                {
                                    PrivateVoiceChatManager.ParticipationInfo participationInfo = SingletonMonoBehaviour<PrivateVoiceChatManager>.Instance.GetParticipationInfo(senderAppUserIntId);
                                    if (participationInfo != null)
                                    {
                                        voiceChatInfo = participationInfo.voiceChatInfo;
                                    }
                                }
                                if (voiceChatInfo != null)
                                {
                                    MMVVServiceManager.ConnectionType connectionType = MMVVServiceManager.ConnectionType.None;
                                    // Maps the current chat type to a voice connection type: Open
                                    // gives Normal, Private gives PrivateWorld, Area gives
                                    // PrivateArea. Any other type leaves None, which normally has
                                    // no link, so only Loudspeaker senders qualify.
                                    VoiceChatType voiceChatType = SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.currentType;
                                    switch (voiceChatType)
                                    {
                                        case VoiceChatType.OpenVoiceChat:
                                            connectionType = MMVVServiceManager.ConnectionType.Normal;
                                            break;
                                        case VoiceChatType.PrivateVoiceChat:
                                            connectionType = MMVVServiceManager.ConnectionType.PrivateWorld;
                                            break;
                                        case VoiceChatType.AreaVoiceChat:
                                            connectionType = MMVVServiceManager.ConnectionType.PrivateArea;
                                            break;
                                    }
                                    ConnectionInfo connectionInfo = GetConnectionInfoFromConnectionType(connectionType);
                                    // The room check compares the link's roomId with the engine's
                                    // appRoomId. For example, with a link roomId of
                                    // "WebCameraForChat+Normal.000000FF", frames from an engine in
                                    // that room qualify, while frames from an engine in another
                                    // room do not, unless the sender is in Loudspeaker mode.
                                    if ((connectionInfo != null && connectionInfo.roomId == mmvvEngine.appRoomId) || voiceChatInfo.voiceChatMode == UserInfoManager.VoiceChatMode.Loudspeaker)
                                    {
                                        RemoveWebCamImage(senderAppUserIntId);
                                        GameObject webCamImageObject = Instantiate(webCamImagePrefab, stack.transform, false);
                                        WebCamImage webCamImage = webCamImageObject.GetComponent<WebCamImage>();
                                        webCamImage.Initialize(voiceChatInfo);
                                        // The image object starts inactive; the viewer is
                                        // initialised with its image and the sender's camera
                                        // resolution.
                                        webCamImageObject.SetActive(false);
                                        AddWebCamImage(senderAppUserIntId, webCamImage);
                                        retVal = new ViewingController();
                                        retVal.Initialize(senderAppUserIntId, webCamImage.image, new Vector2Int(voiceChatInfo.camResolutionWidth, voiceChatInfo.camResolutionHeight));
                                        forChatViewingControllers.Add(retVal);
                                        // Loudspeaker senders are shown only in the wipe list. All
                                        // others also get VoiceChatInfoManager's image slot.
                                        if (voiceChatInfo.voiceChatMode != UserInfoManager.VoiceChatMode.Loudspeaker)
                                        {
                                            SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.SetWebCamImage(senderAppUserIntId, webCamImage);
                                        }
                                        SingletonMonoBehaviour<WipeVoiceChatUser>.Instance.AddUser(senderAppUserIntId);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Hook registered with MMVVEngineManager in WorldJoinSetUp. It finds the receiving share
        /// entry whose sender id equals speakerAppIntId (the uint is widened to ulong for the
        /// comparison) and stores the voice sequence number on its viewer. It returns true only
        /// when a viewer took the value; a matching entry without a viewer ends the search and
        /// returns false.
        /// </summary>
        public bool SetSeqNumOvertaking(ulong speakerAppIntId, ushort seqnum_voice)
        {
            if (sendAndReceiveInfos_ != null)
            {
                foreach (var sendAndReceiveInfo in sendAndReceiveInfos_.Values)
                {
                    ImageDistributionManager.ShareWebCameraInfo swci = sendAndReceiveInfo.shareWebCameraInfo;

                    if (swci != null && sendAndReceiveInfo.receiverEnabled == true
                                && swci.senderAppUserIntId == speakerAppIntId)
                    {
                        var viewingController = imageDistributionManager_.GetForShareViewingController(swci.senderAppUserIntId);
                        if (viewingController == null) 
                            break;

                        viewingController.playing_seqnum_voice = seqnum_voice;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Finds or builds the share viewer for a sender. Building needs fewer than 4 viewers and a
        /// registered share info with a target object. The target gets its vertical flip and aspect
        /// ratio, and a texture of the sender's size. A UI Image target gets an Image viewer;
        /// anything else is treated as a MeshRenderer.
        /// </summary>
        private ViewingController GetViewingControllerForShare(uint senderAppUserIntId, bool ifNotFoundAdd = true)
        {
            ViewingController retVal = null;
            var forShareViewingControllers = imageDistributionManager_.forShareViewingControllers;
            if (forShareViewingControllers != null)
            {
                retVal = forShareViewingControllers.Find(s => s.senderAppUserIntId == senderAppUserIntId);
                if (retVal == null)
                {
                    if (ifNotFoundAdd == true && forShareViewingControllers.Count < ForShareViewingControllerMax)
                    {
                        var carameInfo = imageDistributionManager_.GetShareWebCameraInfo(senderAppUserIntId);
                        if (carameInfo != null && carameInfo.viewingObject != null)
                        {
                            var scale = carameInfo.viewingObject.transform.localScale;

                            // 画面反転に利用しているので変更しない．ミラー映像反映のため，ここで反転設定するのでReceiver側はミラー映像反映しなくして良い．
                            scale.y = carameInfo.flip == false ? Mathf.Abs(scale.y) : Mathf.Abs(scale.y) * -1;
                            carameInfo.viewingObject.transform.localScale = scale;

                            imageDistributionManager_.FlipShareCameraPlayerMenu(carameInfo.viewingObject, carameInfo.flip);

                            var image_ = carameInfo.viewingObject.GetComponent<Image>();
                            if (image_ != null)
                            {
                                var aspectRatioFitter_ = carameInfo.viewingObject.GetComponent<AspectRatioFitter>();
                                if (aspectRatioFitter_ != null)
                                {
                                    aspectRatioFitter_.aspectMode = AspectRatioFitter.AspectMode.HeightControlsWidth;
                                    // The ratio is width over height, so a 1280×720 stream gives
                                    // about 1.78. A zero height would give infinity.
                                    aspectRatioFitter_.aspectRatio = ((float)carameInfo.viewingTextureSize.x/ (float)carameInfo.viewingTextureSize.y);
                                }
                                retVal = new ViewingController();
                                retVal.Initialize(senderAppUserIntId, image_, carameInfo.viewingTextureSize);
                                forShareViewingControllers.Add(retVal);
                                retVal.CreateTexture(carameInfo.viewingTextureSize.x, carameInfo.viewingTextureSize.y);
                            }
                            else
                            {
                                // GetComponent may return null here; the viewer is then
                                // initialised with a null renderer.
                                MeshRenderer mr_ = carameInfo.viewingObject.GetComponent<MeshRenderer>();
                                retVal = new ViewingController();
                                retVal.Initialize(senderAppUserIntId, mr_, carameInfo.viewingTextureSize);
                                forShareViewingControllers.Add(retVal);
                                retVal.CreateTexture(carameInfo.viewingTextureSize.x, carameInfo.viewingTextureSize.y);
                            }
                        }
                    }
                }
            }
            return retVal;
        }
        #region External
        /// <summary>
        /// True if the chat info has either flag set.
        /// </summary>
        public bool IsChatWebCamEnabled()            // 現在ビデオチャットしてるか
        {
            return (infoWebCameraForChat_ != null && infoWebCameraForChat_.enabled == true);
        }
        /// <summary>
        /// True only while the local user is sending chat video.
        /// </summary>
        public bool IsChatWebCamSenderEnabled()
        {
            return (infoWebCameraForChat_ != null && infoWebCameraForChat_.senderEnabled == true);
        }
        /// <summary>
        /// Requires chat webcam to be on in AppConfig and the user's event ticket info to allow the
        /// camera. A missing ticket info counts as not allowed.
        /// </summary>
        public bool IsChatWebCamUse()                // ビデオチャットの利用できるプラン・環境でビデオチャットしてるか
        {
            if (AppConfig.WebCameraForChatEnabled == true)
            {
                var eventTicketInfo = SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo;
                if (eventTicketInfo != null && eventTicketInfo.isUseCamera == true)
                {
                    return true;
                }
            }
            return false;
        }        
        /// <summary>
        /// Adds the per-type AppConfig switch to the base check. Chat types not listed in the
        /// switch return false.
        /// </summary>
        public bool IsChatWebCamUse(VoiceChatType type)                // ビデオチャットの利用できるプラン・環境でビデオチャットしてるか
        {
            if (AppConfig.WebCameraForChatEnabled == true)
            {
                var eventTicketInfo = SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo;
                if (eventTicketInfo != null && eventTicketInfo.isUseCamera == true)
                {
                    switch (type)
                    {
                        case VoiceChatType.OpenVoiceChat:
                            return AppConfig.WebCameraForOpenVoiceChatEnabled;
                        case VoiceChatType.PrivateVoiceChat:
                            return AppConfig.WebCameraForPrivateVoiceChatEnabled;
                        case VoiceChatType.AreaVoiceChat:
                            return AppConfig.WebCameraForAreaVoiceChatEnabled;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Checks whether a given user would have chat webcam under the current chat type. A
        /// Loudspeaker primary connection falls back to the secondary one. Normal counts only
        /// during open chat, and PrivateArea only during area chat. PrivateWorld counts whenever
        /// private chat webcam is allowed, whatever the current type. Unknown users return false.
        /// </summary>
        public bool IsChatWebCamUse(string uuid)                // ビデオチャットの利用できるプラン・環境でビデオチャットしてるか
        {
            if (IsChatWebCamUse() == true)
            {
                VoiceChatType type = SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.currentType;
                VoiceChatInfo chatInfo = SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.GetVoiceChatInfo(uuid);
                if (chatInfo != null)
                {
                    MMVVServiceManager.ConnectionType connectionType = chatInfo.primary_connectionType;
                    if (connectionType == MMVVServiceManager.ConnectionType.LoudspeakerWorld || connectionType == MMVVServiceManager.ConnectionType.LoudspeakerArea)
                    {
                        connectionType = chatInfo.secondary_connectionType;
                    }
                    switch (connectionType)
                    {
                        case MMVVServiceManager.ConnectionType.Normal:
                            if (type == VoiceChatType.OpenVoiceChat)
                            {
                                if (IsChatWebCamUse(type) == true)
                                {
                                    return true;
                                }
                            }
                            break;
                        case MMVVServiceManager.ConnectionType.PrivateArea:
                            if (type == VoiceChatType.AreaVoiceChat)
                            {
                                if (IsChatWebCamUse(type) == true)
                                {
                                    return true;
                                }
                            }
                            break;
                        case MMVVServiceManager.ConnectionType.PrivateWorld:
                            if (IsChatWebCamUse(VoiceChatType.PrivateVoiceChat) == true)
                            {
                                return true;
                            }
                            break;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Opens the camera setup popup on smartphones and the share-content chooser on other
        /// devices. The target object and bitrate are passed on to it. Both AppConfig share
        /// switches must be on.
        /// </summary>
        private void SelectShareCamera(GameObject viewingObject, int bitrate)
        {
            if (AppConfig.WebCameraForShareEnabled == false || AppConfig.WebCameraForShareSenderEnabled == false)
            {
                return;
            }

            switch (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device)
            {
                case DeviceTypeManager.Device.Smartphone:
                    var setupShareCameraPopup_SP = (SetupShareCameraPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/Popup/SetupShareCameraPopup");
                    setupShareCameraPopup_SP.Initialize(viewingObject, SetupShareCameraPopup.Mode.Share, bitrate);
                    break;
                default:
                    var selectShareContentPopup = (SelectShareContentPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/SelectShareContentPopup");
                    selectShareContentPopup.Initialize(viewingObject, bitrate);
                    break;
            }
        }
        /// <summary>
        /// Derives the sender id from the uuid's hash, matching the keys used by the uuid lookups,
        /// and packs the target, size and flip.
        /// </summary>
        public ImageDistributionManager.ShareWebCameraInfo CreateShareWebCameraInfo(string character_uuid, GameObject viewingObject, int viewingTextureWidth, int viewingTextureHeight, bool flip)
        {
            uint senderAppUserIntId = (uint)character_uuid.GetHashCode();
            Vector2Int viewingTextureSize = new Vector2Int(viewingTextureWidth, viewingTextureHeight);
            return new ImageDistributionManager.ShareWebCameraInfo(senderAppUserIntId, viewingObject, viewingTextureSize, flip);
        }
        /// <summary>
        /// Entry point for starting a share sender. It only opens the selection popup; streaming
        /// starts later through the popup.
        /// </summary>
        public void PlayShareWebCamSender(GameObject viewingObject, int bitrate)
        {
            if (AppConfig.WebCameraForShareEnabled == false || AppConfig.WebCameraForShareSenderEnabled == false)
            {
                return;
            }

            SelectShareCamera(viewingObject, bitrate);
        }
        /// <summary>
        /// Starts viewing a known sender's webcam share, unless an entry of that type already
        /// exists for the sender. That prevents duplicate connections when the call repeats.
        /// </summary>
        public void PlayShareWebCamReceiver(string character_uuid, GameObject viewingObject, int viewingTextureWidth, int viewingTextureHeight, bool flip)
        {
            if (AppConfig.WebCameraForShareEnabled == false)
            {
                return;
            }

            SendAndReceiveInfo info = GetSendAndReceiveInfo(character_uuid, SendAndReceiveInfo.ImageSourceType.WebCameraForShare);
            if (info == null)
            {
                ImageDistributionManager.ShareWebCameraInfo shareWebCameraInfo = CreateShareWebCameraInfo(character_uuid, viewingObject, viewingTextureWidth, viewingTextureHeight, flip);
                SetupWebCameraForShareReceiver(shareWebCameraInfo);
            }
        }
        /// <summary>
        /// Asks the server about the share state of the object's gimmick in the current room and
        /// starts receiving only when status equals 1. Size and flip come from the response, where
        /// cameraFlip 1 means flipped. An error result shows the API error; a transport failure
        /// runs no handler here.
        /// </summary>
        public void PlayShareWebCamReceiver(GameObject viewingObject)
        {
            if (AppConfig.WebCameraForShareEnabled == false)
            {
                return;
            }

            int roomId = (int)RoomInfoManager.Instance.roomInfo.roomId;
            string gimmickName = viewingObject.GetComponent<IW_Thumbnail>().GimmickName;
            var requestData = GimmickContentShareCameraStatusContainer.GetRequestData(roomId, gimmickName);
            WebRequestManager.Instance.StartRequest(
                GimmickContentShareCameraStatusContainer.URL,
                WebRequestManager.ReceiveType.Json,
                requestData,
                () => {
                    var responseData = GimmickContentShareCameraStatusContainer.GetResponse(WebRequestManager.Instance.JsonText);
                    if (responseData.__bas.result == "OK")
                    {
                        if (responseData.__dat.status == 1)
                        {
                            SendAndReceiveInfo info = GetSendAndReceiveInfo(responseData.__dat.shareCharacterUuid, SendAndReceiveInfo.ImageSourceType.WebCameraForShare);
                            if (info == null)
                            {
                                ImageDistributionManager.ShareWebCameraInfo shareWebCameraInfo = CreateShareWebCameraInfo(
                                    responseData.__dat.shareCharacterUuid,
                                    viewingObject,
                                    responseData.__dat.resolutionWidth,
                                    responseData.__dat.resolutionHeight,
                                    responseData.__dat.cameraFlip == 1 ? true : false);
                                SetupWebCameraForShareReceiver(shareWebCameraInfo);
                            }
                        }
                    }
                    else
                    {
                        ErrorPopup.CreateTypeAPI(responseData.__err.errMsg, responseData.__err.errCode);
                    }
                }
            );
        }

        public void PlayShareMonitorScreenReceiver(string character_uuid, GameObject viewingObject, int viewingTextureWidth, int viewingTextureHeight, bool flip)
        {
            if (AppConfig.WebCameraForShareEnabled == false)
            {
                return;
            }

            SendAndReceiveInfo info = GetSendAndReceiveInfo(character_uuid, SendAndReceiveInfo.ImageSourceType.MonitorScreen);
            if (info == null)
            {
                ImageDistributionManager.ShareWebCameraInfo shareWebCameraInfo = CreateShareWebCameraInfo(character_uuid, viewingObject, viewingTextureWidth, viewingTextureHeight, flip);
                SetupMonitorScreenReceiver(shareWebCameraInfo);
            }
        }
        /// <summary>
        /// Stops the webcam share on an object. If the content viewer is showing this gimmick it is
        /// closed first. A sender is finished with a stop request always, while a receiver sends
        /// one only when asked.
        /// </summary>
        public void StopShareWebCam(GameObject viewingObject, bool callGimmickContentShareCameraStop = false)
        {
            if (AppConfig.WebCameraForShareEnabled == false)
            {
                return;
            }
            SendAndReceiveInfo info = GetSendAndReceiveInfo(viewingObject, SendAndReceiveInfo.ImageSourceType.WebCameraForShare);
            if (info != null)
            {
                ShareCameraContentViewer shareCameraContentViewer = ShareContentManager.Instance.GetShareCameraContentViewer;
                if (shareCameraContentViewer != null)
                {
                    string monitorName = shareCameraContentViewer.GetMonitorName;
                    if (viewingObject.GetComponent<IW_Thumbnail>().GimmickName == monitorName)
                    {
                        shareCameraContentViewer.OnClickedClose();  //メニュー閉じる
                    }
                }

                if (info.senderEnabled == true)
                {
                    FinishWebCameraForShareSender(info);
                }
                else if (info.receiverEnabled == true)
                {
                    FinishWebCameraForShareReceiver(info, callGimmickContentShareCameraStop);
                }
            }
        }
        /// <summary>
        /// Resolves the sender's webcam entry by uuid hash and stops it through its target object.
        /// No stop request is sent, since the flag defaults to false.
        /// </summary>
        public void StopShareWebCam(String senderCharacterUUID)
        {
            if (AppConfig.WebCameraForShareEnabled == false)
            {
                return;
            }
            SendAndReceiveInfo info = GetSendAndReceiveInfo(senderCharacterUUID, SendAndReceiveInfo.ImageSourceType.WebCameraForShare);
            if (info != null && info.shareWebCameraInfo != null)
            {
                StopShareWebCam(info.shareWebCameraInfo.viewingObject);
            }
        }

        /// <summary>
        /// Screen-share counterpart of StopShareWebCam, with the same viewer closing and the same
        /// stop-request rules.
        /// </summary>
        public void StopShareMonitorScreen(GameObject viewingObject, bool callGimmickContentShareCameraStop = false)
        {
            if (AppConfig.WebCameraForShareEnabled == false)
            {
                return;
            }
            SendAndReceiveInfo info = GetSendAndReceiveInfo(viewingObject, SendAndReceiveInfo.ImageSourceType.MonitorScreen);
            if (info != null)
            {
                ShareCameraContentViewer shareCameraContentViewer = ShareContentManager.Instance.GetShareCameraContentViewer;
                if (shareCameraContentViewer != null)
                {
                    string monitorName = shareCameraContentViewer.GetMonitorName;
                    if (viewingObject.GetComponent<IW_Thumbnail>().GimmickName == monitorName)
                    {
                        shareCameraContentViewer.OnClickedClose();  //メニュー閉じる
                    }
                }

                if (info.senderEnabled == true)
                {
                    FinishMonitorScreenSender(info);
                }
                else if (info.receiverEnabled == true)
                {
                    FinishMonitorScreenReceiver(info, callGimmickContentShareCameraStop);
                }
            }
        }
        /// <summary>
        /// Resolves the sender's screen entry by uuid hash and stops it through its target object,
        /// without a stop request.
        /// </summary>
        public void StopShareMonitorScreen(String senderCharacterUUID)
        {
            if (AppConfig.WebCameraForShareEnabled == false)
            {
                return;
            }
            SendAndReceiveInfo info = GetSendAndReceiveInfo(senderCharacterUUID, SendAndReceiveInfo.ImageSourceType.MonitorScreen);
            if (info != null && info.shareWebCameraInfo != null)
            {
                StopShareMonitorScreen(info.shareWebCameraInfo.viewingObject);
            }
        }

        /// <summary>
        /// Dispatches on the source type of whatever entry shows this object. Objects with no
        /// entry, or with a chat-typed entry, are ignored.
        /// </summary>
        public void StopShareCommon(GameObject viewingObject, bool callGimmickContentShareCameraStop = false)
        {
            SendAndReceiveInfo info = GetSendAndReceiveInfo(viewingObject);
            if (info != null)
            {
                if (info.imageSourceType == SendAndReceiveInfo.ImageSourceType.WebCameraForShare)
                {
                    StopShareWebCam(viewingObject, callGimmickContentShareCameraStop);
                }
                else if (info.imageSourceType == SendAndReceiveInfo.ImageSourceType.MonitorScreen)
                {
                    StopShareMonitorScreen(viewingObject, callGimmickContentShareCameraStop);
                }
            }
        }

        /// <summary>
        /// Stops the first sending entry found. The break is required, because stopping removes
        /// that entry from the dictionary being enumerated.
        /// </summary>
        public void StopShareCommonSender(bool callGimmickContentShareCameraStop = false)
        {
            if (sendAndReceiveInfos_ != null)
            {
                foreach (var sendAndReceiveInfo in sendAndReceiveInfos_.Values)
                {
                    if (sendAndReceiveInfo.shareWebCameraInfo != null && sendAndReceiveInfo.senderEnabled == true)
                    {
                        StopShareCommon(sendAndReceiveInfo.shareWebCameraInfo.viewingObject, callGimmickContentShareCameraStop);
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// True if a webcam-share entry for this object has either flag set.
        /// </summary>
        public bool IsShareWebCamEnabled(GameObject viewingObject)
        {
            SendAndReceiveInfo info = GetSendAndReceiveInfo(viewingObject, SendAndReceiveInfo.ImageSourceType.WebCameraForShare);
            if (info != null && info.enabled == true)
            {
                return true;
            }
            return false;
        }
        public bool IsShareWebCamSenderEnabled(GameObject viewingObject)
        {
            SendAndReceiveInfo info = GetSendAndReceiveInfo(viewingObject, SendAndReceiveInfo.ImageSourceType.WebCameraForShare);
            if (info != null && info.senderEnabled == true)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// True if any entry, webcam or screen, is sending.
        /// </summary>
        public bool IsShareWebCamSenderEnabled()
        {
            if (sendAndReceiveInfos_ != null && sendAndReceiveInfos_.Count > 0)
            {
                foreach (var senderInfo in sendAndReceiveInfos_.Values)
                {
                    if (senderInfo.senderEnabled == true)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        public bool IsShareWebCamReceiverEnabled(GameObject viewingObject)
        {
            SendAndReceiveInfo info = GetSendAndReceiveInfo(viewingObject, SendAndReceiveInfo.ImageSourceType.WebCameraForShare);
            if (info != null && info.receiverEnabled == true)
            {
                return true;
            }
            return false;
        }
        public bool IsShareMonitorScreenEnabled(GameObject viewingObject)
        {
            SendAndReceiveInfo info = GetSendAndReceiveInfo(viewingObject, SendAndReceiveInfo.ImageSourceType.MonitorScreen);
            if (info != null && info.enabled == true)
            {
                return true;
            }
            return false;
        }
        public bool IsShareMonitorScreenSenderEnabled(GameObject viewingObject)
        {
            SendAndReceiveInfo info = GetSendAndReceiveInfo(viewingObject, SendAndReceiveInfo.ImageSourceType.MonitorScreen);
            if (info != null && info.senderEnabled == true)
            {
                return true;
            }
            return false;
        }
        public bool IsShareMonitorScreenReceiverEnabled(GameObject viewingObject)
        {
            SendAndReceiveInfo info = GetSendAndReceiveInfo(viewingObject, SendAndReceiveInfo.ImageSourceType.MonitorScreen);
            if (info != null && info.receiverEnabled == true)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns the stored entry's type for the sender's uuid hash, or None when no entry
        /// exists.
        /// </summary>
        public SendAndReceiveInfo.ImageSourceType GetShareImageSourceType(string senderCharacterUUID)
        {
            SendAndReceiveInfo info = GetSendAndReceiveInfo(senderCharacterUUID);
            if (info != null)
            {
                return info.imageSourceType;
            }
            return SendAndReceiveInfo.ImageSourceType.None;
        }
        /// <summary>
        /// Asks the server to register a share on the object's gimmick with size, flip as 0 or 1,
        /// and the source type as its enum value (2 for webcam, 3 for screen). On an OK result the
        /// callback runs, then a play RPC announces the share with the local uuid. With a null
        /// share info no request is made and the callback never runs.
        /// </summary>
        private void GimmickContentShareCameraPlay(SendAndReceiveInfo.ImageSourceType imageSourceType, ImageDistributionManager.ShareWebCameraInfo shareWebCameraInfo, WebCameraController.SelectedWebCameraInfo selectedWebCameraInfo, UnityAction callbackFunc)
        {
            if (shareWebCameraInfo != null)
            {
                int roomId = (int)RoomInfoManager.Instance.roomInfo.roomId;
                string gimmickName = shareWebCameraInfo.viewingObject.GetComponent<IW_Thumbnail>().GimmickName;
                int cameraWidth = shareWebCameraInfo.viewingTextureSize.x;
                int cameraHeight = shareWebCameraInfo.viewingTextureSize.y;
                int cameraFlip = shareWebCameraInfo.flip == true ? 1 : 0;
                var requestData = GimmickContentShareCameraPlayContainer.GetRequestData(roomId, gimmickName, cameraWidth, cameraHeight, cameraFlip, (int)imageSourceType);
                WebRequestManager.Instance.StartRequest(
                    GimmickContentShareCameraPlayContainer.URL,
                    WebRequestManager.ReceiveType.Json,
                    requestData,
                    () =>
                    {
                        GimmickContentShareCameraPlayResponse responseData = GimmickContentShareCameraPlayContainer.GetResponse(WebRequestManager.Instance.JsonText);
                        if (responseData.__bas.result == "OK")
                        {
                            if (callbackFunc != null)
                            {
                                callbackFunc();
                            }
                            string characterUUID = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
                            SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar.RpcSend_ShareCameraPlay(characterUUID, characterUUID, gimmickName, cameraWidth, cameraHeight, cameraFlip);
                        }
                        else
                        {
                            // On a rejected request the webcam opened for the selection is
                            // stopped, because the callback that would have used it does not run.
                            if (selectedWebCameraInfo != null && selectedWebCameraInfo.webCamTexture != null)
                            {
                                selectedWebCameraInfo.webCamTexture.Stop();
                            }
                            ErrorPopup.CreateTypeAPI(responseData.__err.errMsg, responseData.__err.errCode);
                        }
                    },
                    (errorCode, container) =>
                    {
                        // Transport failure: the camera texture is stopped and a popup titled by
                        // source type is shown. FailedNextRequest is then called on the request
                        // manager.
                        if (selectedWebCameraInfo != null && selectedWebCameraInfo.webCamTexture != null)
                        {
                            selectedWebCameraInfo.webCamTexture.Stop();
                        }
                        string title = "";
                        if (imageSourceType == SendAndReceiveInfo.ImageSourceType.WebCameraForShare)
                        {
                            title = string.Format("ライブカメラを開始できませんでした。");
                        }
                        else if (imageSourceType == SendAndReceiveInfo.ImageSourceType.MonitorScreen)
                        {
                            title = string.Format("画面共有を開始できませんでした。");
                        }
                        else
                        {
                            title = string.Format("開始できませんでした。");
                        }
                        var popup = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok");
                        ((PopupCommonOk)popup).Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("確認"), title, null, null, true);
                        WebRequestManager.Instance.FailedNextRequest();
                    }
                );
            }
        }
        /// <summary>
        /// Asks the server to end the share on the object's gimmick. On OK it sends a stop RPC
        /// naming the local user, the sharer's uuid (null if the sharer is not found in the room)
        /// and the source type. Nothing happens without a target object or room info.
        /// </summary>
        private void GimmickContentShareCameraStop(SendAndReceiveInfo.ImageSourceType imageSourceType, ImageDistributionManager.ShareWebCameraInfo shareWebCameraInfo)
        {
            RoomInfo roomInfo = RoomInfoManager.Instance.roomInfo;

            if (shareWebCameraInfo != null && shareWebCameraInfo.viewingObject != null && roomInfo != null)
            {
                int roomId = (int)roomInfo.roomId;
                string gimmickName = shareWebCameraInfo.viewingObject.GetComponent<IW_Thumbnail>().GimmickName;
                var requestData = GimmickContentShareCameraStopContainer.GetRequestData(roomId, gimmickName);
                WebRequestManager.Instance.StartRequest(
                    GimmickContentShareCameraStopContainer.URL,
                    WebRequestManager.ReceiveType.Json,
                    requestData,
                    () =>
                    {
                        GimmickContentShareCameraStopResponse responseData = GimmickContentShareCameraStopContainer.GetResponse(WebRequestManager.Instance.JsonText);
                        if (responseData.__bas.result == "OK")
                        {
                            RoomUserinfo roomUserinfo = SingletonMonoBehaviour<RoomInfoManager>.Instance.GetRoomUserinfo(shareWebCameraInfo.senderAppUserIntId);
                            string shareCharacterUuid = null;
                            if (roomUserinfo != null)
                            {
                                shareCharacterUuid = roomUserinfo.characterUuid;
                            }
                            string characterUUID = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
                            if (SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar != null)
                            {
                                SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar.RpcSend_ShareCameraStop(characterUUID, shareCharacterUuid, gimmickName, (int)imageSourceType);
                            }
                        }
                        else
                        {
                            ErrorPopup.CreateTypeAPI(responseData.__err.errMsg, responseData.__err.errCode);
                        }
                    },
                    (errorCode, container) =>
                    {
                        string title = "";
                        if (imageSourceType == SendAndReceiveInfo.ImageSourceType.WebCameraForShare)
                        {
                            title = string.Format("ライブカメラを停止できませんでした。");
                        }
                        else if (imageSourceType == SendAndReceiveInfo.ImageSourceType.MonitorScreen)
                        {
                            title = string.Format("画面共有を停止できませんでした。");
                        }
                        else
                        {
                            title = string.Format("停止できませんでした。");
                        }
                        var popup = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok");
                        ((PopupCommonOk)popup).Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("確認"), title, null, null, true);
                        WebRequestManager.Instance.FailedNextRequest();
                    }
                );
            }
        }
        /// <summary>
        /// Passes the full-screen target to the webcam controller for the sending side.
        /// </summary>
        public void SetFullScreenViewObjectSenderForWebCamera(GameObject fullScreenViewObject)
        {
            ///<summary>
            ///送信に対する全画面表示の参照．（送信側はAvatarの位置で固定）
            ///</summary>
            imageDistributionManager_.webCameraController.SetFullScreenViewObject(fullScreenViewObject);
        }
        /// <summary>
        /// Passes the full-screen target to the screen capture controller for the sending side.
        /// </summary>
        public void SetFullScreenViewObjectSenderForMonitorScreen(GameObject fullScreenViewObject)
        {
            imageDistributionManager_.monitorScreenController.SetFullScreenViewObject(fullScreenViewObject);
        }
        public void CloseFullScreenViewObjectSenderForMonitorScreen()
        {
            imageDistributionManager_.monitorScreenController.CloseFullScreenViewObject();
        }
        /// <summary>
        /// Shows a received share in full screen. This requires a receiving webcam or screen entry
        /// for the object and an existing viewer, which is given the entry's flip so the
        /// full-screen view matches the in-world target.
        /// </summary>
        public void SetFullScreenViewObjectReceiver(GameObject fullScreenViewObject, GameObject viewingObject)
        {
            ///<summary>
            ///受信に対する全画面表示の参照．（受信側は受信した場所で生成したいのでこちらで対応．）
            ///</summary>
            SendAndReceiveInfo sendAndReceiveInfo = GetSendAndReceiveInfo(viewingObject);
            if (sendAndReceiveInfo != null && sendAndReceiveInfo.receiverEnabled == true)
            {
                if (sendAndReceiveInfo.imageSourceType == SendAndReceiveInfo.ImageSourceType.WebCameraForShare
                    || sendAndReceiveInfo.imageSourceType == SendAndReceiveInfo.ImageSourceType.MonitorScreen)
                {
                    if (sendAndReceiveInfo.shareWebCameraInfo != null)
                    {
                        ViewingController viewingController = imageDistributionManager_.GetForShareViewingController(sendAndReceiveInfo.shareWebCameraInfo.senderAppUserIntId);
                        if (viewingController != null)
                        {
                            viewingController.SetFullScreenViewObject(fullScreenViewObject, sendAndReceiveInfo.shareWebCameraInfo.flip);
                        }
                    }
                }
            }
        }
        #endregion
    }
}
