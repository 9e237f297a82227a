/*
 * Keeps one shared manager that owns voice engines (MMVVEngine) in a dictionary keyed by "type" or
 * "type+alias", and copies shared audio and camera settings onto them: input threshold, mic level
 * and mute, camera mute and flip, the local mute list and max jitter. Each setter pushes its
 * change to every existing engine, and Connect applies the current values to each new engine.
 * Login must succeed before Connect or Update do anything, and Logout closes every engine and ends
 * the mic device. Which engine transmits is held in each engine's transmission flag, and a stack
 * of earlier transmitters lets Disconnect hand transmission back to the one below. Update is meant
 * to run once per frame: it polls the mic, clears per-frame member removals and retunes max jitter
 * once per second from the measured RTT jitter. Initialize creates the echo-canceller hint
 * buffers, keyed by connection id, and the sample and byte buffers used for voice recognition.
 */
using System.Collections.Generic;
using UnityEngine;
using Delta.Core;
using Delta.Core.Utility;

namespace cyvevik {

    public class MMVVEngineManager {

        static MMVVEngineManager _Instance;

        /// <summary>
        /// Creates the manager on first access and returns the same object afterwards; Initialize
        /// is not run here and must be called separately.
        /// </summary>
        public static MMVVEngineManager Instance {
            get {
                if (_Instance == null) {
                    _Instance = new MMVVEngineManager();
                }
                return _Instance;
            }
        }

        /// <summary>
        /// Login moves LoggedOut to LoggedIn and Logout moves it back; no other transitions exist.
        /// </summary>
        public enum LoginState {
            LoggedOut = 0,
            LoggedIn = 1,
        }

        /// <summary>
        /// Builds the dictionary key, e.g. ("voice", null) gives "voice" and ("voice", "a") gives
        /// "voice+a". GetConnectionTypeOfTransmitting recovers the type by cutting at the first
        /// '+', so a type that itself contains '+' comes back shortened.
        /// </summary>
        public string MakeMMVVEnginesKey(string type, string alias) {
            if (string.IsNullOrEmpty(alias)) {
                return type;
            }
            return string.Format("{0}+{1}", type, alias);
        }

        /// <summary>
        /// Initialize restores this value, and each engine receives the current bitrate only when
        /// CreateMMVVEngine builds it, so later changes do not reach existing engines.
        /// </summary>
        public const int OpusBitrateDefault = 20000;

        private int opusBitrate_ = OpusBitrateDefault;
        public int opusBitrate {
            get { return opusBitrate_; }
            set { opusBitrate_ = value; }
        }

        /// <summary>
        /// Entries are added only by CreateMMVVEngine and removed by RemoveMMVVEngine or
        /// DisconnectAll; the property hands out the live dictionary, not a copy.
        /// </summary>
        private Dictionary<string, MMVVEngine> mmvvEngines_ = new Dictionary<string, MMVVEngine>();
        public Dictionary<string, MMVVEngine> mmvvEngines {
            get { return mmvvEngines_; }
        }
        
        /// <summary>
        /// When false, Update skips PollMic on every engine; Initialize turns it back on.
        /// </summary>
        private bool pollMicEnabled_ = true;
        public bool pollMicEnabled {
            get { return pollMicEnabled_; }
            set { pollMicEnabled_ = value; }
        }

        /// <summary>
        /// Read only in Connect, so a new address affects later connections, not open ones.
        /// </summary>
        private string serverIp_ = "";
        public string serverIp {
            get { return serverIp_; }
            set { serverIp_ = value; }
        }

        /// <summary>
        /// Disconnect resets this to 0 and Update adds each frame's delta while logged in; a
        /// negative value stops the counting until it is set back to zero or above.
        /// </summary>
        private float sinceDisconnectedElapsedTimeSec_;
        public float sinceDisconnectedElapsedTimeSec {
            get { return this.sinceDisconnectedElapsedTimeSec_; }
            set { this.sinceDisconnectedElapsedTimeSec_ = value; }
        }

        /// <summary>
        /// The getter yields the stored flag only when echo cancelling or noise suppression is on
        /// and the mic is not muted. Example: echo canceller off, noise suppression on, unmuted,
        /// stored true gives true; muting the mic makes it false without touching the stored value.
        /// </summary>
        private bool enableAec3_ = true;
        public bool enableAec3 {
            get {
                if (echoCancellerEnabled || enableNoiseSuppression) {
                    if (!this.isMicMuted) {
                        return this.enableAec3_;
                    }
                }
                return false;
            }
            set { this.enableAec3_ = value; }
        }

        private bool echoCancellerEnabled_ = true;
        public bool echoCancellerEnabled {
            get { return this.echoCancellerEnabled_; }
            set { this.echoCancellerEnabled_ = value; }
        }

        private bool enableNoiseSuppression_ = true;
        public bool enableNoiseSuppression {
            get { return this.enableNoiseSuppression_; }
            set { this.enableNoiseSuppression_ = value; }
        }

        private bool enableVadGain_ = true;
        public bool enableVadGain {
            get { return this.enableVadGain_; }
            set { this.enableVadGain_ = value; }
        }

        private bool enableSimpleGainControl_;
        public bool enableSimpleGainControl {
            get { return this.enableSimpleGainControl_; }
            set { this.enableSimpleGainControl_ = value; }
        }

        /// <summary>
        /// Turning automatic change off re-applies the current micInputThreshold to every engine
        /// through SetInputThreshold; turning it on only stores the flag.
        /// </summary>
        private bool autoThresholdChangeEnabled_;
        public bool autoThresholdChangeEnabled {
            get { return this.autoThresholdChangeEnabled_; }
            set {
                this.autoThresholdChangeEnabled_ = value;
                if (!autoThresholdChangeEnabled_) {
                    SetInputThreshold(micInputThreshold);
                }
            }
        }

        private bool voiceRecognitionEnabled_;
        public bool voiceRecognitionEnabled {
            get { return this.voiceRecognitionEnabled_; }
            set { this.voiceRecognitionEnabled_ = value; }
        }

        private bool sendThresholdEnabled_ = true;
        public bool sendThresholdEnabled {
            get { return this.sendThresholdEnabled_; }
            set { this.sendThresholdEnabled_ = value; }
        }

        private bool recvThresholdEnabled_ = true;
        public bool recvThresholdEnabled {
            get { return this.recvThresholdEnabled_; }
            set { this.recvThresholdEnabled_ = value; }
        }

        private bool serverMixEnabled_;
        public bool serverMixEnabled {
            get { return this.serverMixEnabled_; }
            set { this.serverMixEnabled_ = value; }
        }

        private bool sendServerMixEnabled_;
        public bool sendServerMixEnabled {
            get { return this.sendServerMixEnabled_; }
            set { this.sendServerMixEnabled_ = value; }
        }

        private bool recvServerMixEnabled_;
        public bool recvServerMixEnabled {
            get { return this.recvServerMixEnabled_; }
            set { this.recvServerMixEnabled_ = value; }
        }

        public System.Func<ulong, ushort, bool> SetSeqNumOvertaking;

        /// <summary>
        /// Order: store the address, re-enable polling, derive micLevelRatio from micLevel, reset
        /// the bitrate, create a fresh echo-hint dictionary (dropping any earlier buffers) and
        /// voice-recognition buffer, then run the engine's global setup.
        /// </summary>
        public void Initialize(string serverIp) {
            this.serverIp_ = serverIp;
            this.pollMicEnabled = true;
            // With the default micLevel of 1 this gives 1 / 4 = 0.25, so a later
            // SetMicLevel(micLevelRatio) from SetMicIsMute reproduces a level of 1.
            this.micLevelRatio = this.micLevel / MicLevelMax;
            opusBitrate_ = OpusBitrateDefault;
            InitializeEchoCancellerHintSampleBuffer();
            InitializeVoiceRecognition();
            MMVVEngine.GlobalInitialize(false);
        }

        /// <summary>
        /// Only the engine's global teardown runs; open engines are not closed and the login state
        /// is unchanged, so Logout or DisconnectAll has to be called for that.
        /// </summary>
        public void Destroy() {
            MMVVEngine.GlobalFinalize();
        }

        /// <summary>
        /// Seconds between two jitter adjustments in UpdateMaxJitter.
        /// </summary>
        private const float MaxJitterCheckTime = 1f;

        /// <summary>
        /// Counts down in UpdateMaxJitter; it starts at 0, so the first adjustment happens on the
        /// first logged-in Update.
        /// </summary>
        private float maxJitterCheckTimer_;
        public float maxJitterCheckTimer {
            get { return this.maxJitterCheckTimer_; }
            set { this.maxJitterCheckTimer_ = value; }
        }

        private bool updateMaxJitterEnabled_ = true;
        public bool updateMaxJitterEnabled {
            get { return this.updateMaxJitterEnabled_; }
            set { this.updateMaxJitterEnabled_ = value; }
        }

        /// <summary>
        /// Does nothing while logged out. For each engine it polls the mic when enabled and
        /// refreshes debug info; then it adjusts jitter and advances the disconnect timer.
        /// </summary>
        public void Update() {
            if (loginState == LoginState.LoggedIn) {
                foreach (var pair in mmvvEngines) {
                    MMVVEngine mmvv = pair.Value;
                    if (mmvv != null) {
                        if (pollMicEnabled) {
                            mmvv.PollMic();
                        }
                        mmvv.debugInfo.Update();
                        // Cleared every frame, so readers see only members removed since the
                        // previous Update.
                        mmvv.deletedMemberUIds.Clear();
                    }
                }
                UpdateMaxJitter();
                if (this.sinceDisconnectedElapsedTimeSec >= 0f) {
                    this.sinceDisconnectedElapsedTimeSec += Time.deltaTime;
                }
            }
        }

        /// <summary>
        /// Every MaxJitterCheckTime seconds, takes the transmitting engine's RTT jitter times 100,
        /// truncates it to int, clamps it to [6144, 16384] and applies it to all engines. Example:
        /// 70.5 gives 7050, kept as is; 10 gives 1000, raised to 6144. The lookup uses the bare
        /// type, so it finds the engine registered without an alias.
        /// </summary>
        private void UpdateMaxJitter() {
            if (updateMaxJitterEnabled) {
                maxJitterCheckTimer_ -= Time.deltaTime;
                if (maxJitterCheckTimer_ <= 0f) {
                    // The timer is reset before the lookup, so when nobody transmits the next try
                    // waits a full interval.
                    maxJitterCheckTimer_ = MaxJitterCheckTime;
                    string type = GetConnectionTypeOfTransmitting();
                    if (!string.IsNullOrEmpty(type)) {
                        MMVVEngine mmvv = GetMMVVEngine(type);
                        if (mmvv != null) {
                            int currentMaxJitter = (int)(mmvv.calcCurrentRttJitter() * 100);
                            currentMaxJitter = Mathf.Clamp(currentMaxJitter, MinJitter, MaxJitter);
                            SetMaxJitter(currentMaxJitter);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// User name and ids are set by Login, and the two ids also by SwitchUUID; Connect reads
        /// them for each new connection.
        /// </summary>
        private string user_name_ = "";
        public string user_name {
            get { return user_name_; }
        }
        
        private string user_uuid_ = "";
        public string user_uuid {
            get { return this.user_uuid_; }
        }

        private string room_uuid_ = "";
        public string room_uuid {
            get { return this.room_uuid_; }
        }

        private LoginState loginState_ = LoginState.LoggedOut;
        public LoginState loginState {
            get { return loginState_; }
            private set {
                this.loginState_ = value;
            }
        }

        /// <summary>
        /// Fails on an empty user or room id, or when already logged in; an empty user name is
        /// accepted. It only records identity and connects nothing.
        /// </summary>
        public bool Login(string user_name, string user_uuid, string room_uuid) {
            if (string.IsNullOrEmpty(user_uuid)
                || string.IsNullOrEmpty(room_uuid)) {
                return false;
            }
            if (this.loginState == LoginState.LoggedOut) {
                this.user_name_ = user_name;
                this.user_uuid_ = user_uuid;
                this.room_uuid_ = room_uuid;
                this.loginState = LoginState.LoggedIn;
                return true;
            }
            return false;
        }

        /// <summary>
        /// No-op when logged out. Closes every engine and clears the transmitter stack before
        /// ending the mic device; the stored user and room ids stay as they were.
        /// </summary>
        public void Logout() {
            if (this.loginState == LoginState.LoggedIn) {
                DisconnectAll();
                MMVVEngine.EndMicDevice();
                this.loginState = LoginState.LoggedOut;
            }
        }

        /// <summary>
        /// Only allowed while logged in; only later Connect calls read the new ids from this class.
        /// </summary>
        public bool SwitchUUID(string user_uuid, string room_uuid) {
            if (string.IsNullOrEmpty(user_uuid)
                || string.IsNullOrEmpty(room_uuid)) {
                return false;
            }
            if (this.loginState == LoginState.LoggedIn) {
                this.user_uuid_ = user_uuid;
                this.room_uuid_ = room_uuid;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Holds earlier transmitters, topmost most recent; Connect pushes the current one before
        /// taking over transmission, and Disconnect of a transmitter pops back to the most recent
        /// one still connected.
        /// </summary>
        private Stack<string> stackTransmittingConnectionType_ = new Stack<string>();
        public Stack<string> stackTransmittingConnectionType {
            get { return stackTransmittingConnectionType_; }
        }
        
        /// <summary>
        /// With no argument it pushes the current transmitter's type, alias stripped; nothing is
        /// pushed when no engine transmits.
        /// </summary>
        public void PushStackTransmittingConnectionType(string type = null) {
            if (string.IsNullOrEmpty(type)) {
                type = GetConnectionTypeOfTransmitting();
            }
            if (!string.IsNullOrEmpty(type)) {
                stackTransmittingConnectionType_.Push(type);
            }
        }

        /// <summary>
        /// Discards entries whose engine no longer exists until one is found, then gives it
        /// transmission (which raises the change event). If the stack runs out first, no engine
        /// transmits and no event is raised.
        /// </summary>
        public void PopStackTransmittingConnectionType() {
            while (this.stackTransmittingConnectionType_.Count > 0) {
                string type = this.stackTransmittingConnectionType_.Pop();
                if (GetMMVVEngine(type) != null) {
                    SetTransmission(type);
                    break;
                }
            }
        }

        /// <summary>
        /// Returns the top entry without removing it, or null when empty; the loop body runs at
        /// most once.
        /// </summary>
        public string PeekStackTransmittingConnectionType() {
            while (this.stackTransmittingConnectionType_.Count > 0) {
                return this.stackTransmittingConnectionType_.Peek();
            }
            return null;
        }

        /// <summary>
        /// Runs only when the composed key is in the stack, then rebuilds the stack without every
        /// entry equal to type. ToArray lists the top first, so pushing from the last element back
        /// keeps the order: top-to-bottom [a, b, a] with type "a" becomes [b].
        /// </summary>
        private void RemoveStackTransmittingConnectionType(string type, string alias = null) {
            var key = MakeMMVVEnginesKey(type, alias);
            if (this.stackTransmittingConnectionType_.Contains(key)) {
                string[] arr = this.stackTransmittingConnectionType_.ToArray();
                this.stackTransmittingConnectionType_.Clear();
                for (int i = arr.Length - 1; i >= 0; i--) {
                    var arrType = arr[i];
                    if (arrType != type) {
                        this.stackTransmittingConnectionType_.Push(arrType);
                    }
                }
            }
        }

        private void ClearStackTransmittingConnectionType() {
            this.stackTransmittingConnectionType_.Clear();
        }

        /**************************/
        // MMVV関連
        /**************************/
        public MMVVEngine CreateMMVVEngine(string type, string alias, MMVVEngine.UseMode useMode, ServerInfo[,] serverInfos) {
            ActionLogger.DebugLogFormat("MMVVEngine:CreateMMVVEngine() type={0} : alias={1} : useMode={2}", type, alias, useMode);

            // Returns null without creating anything when the key already exists, so callers must
            // remove the old engine first, as Connect does through Disconnect.
            var key = MakeMMVVEnginesKey(type, alias);
            if (!mmvvEngines_.ContainsKey(key)) {
                MMVVEngine mmvv = new MMVVEngine(useMode, serverInfos, this.opusBitrate_, this, key);
                mmvvEngines_.Add(key, mmvv);
                return mmvv;
            }

            return null;
        }
        
        public MMVVEngine CreateMMVVEngine(string type, MMVVEngine.UseMode useMode, ServerInfo[,] serverInfos) {
            return CreateMMVVEngine(type, null, useMode, serverInfos);
        }

        /// <summary>
        /// Returns null for a null or empty type and for a key that is not registered.
        /// </summary>
        public MMVVEngine GetMMVVEngine(string type, string alias = null) {
            if (!string.IsNullOrEmpty(type)) {
                var key = MakeMMVVEnginesKey(type, alias);
                if (mmvvEngines_.Count > 0) {
                    if (mmvvEngines_.ContainsKey(key)) {
                        return mmvvEngines_[key];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Builds a new list on each call from engines whose send connection info asks for server
        /// mixing, in dictionary enumeration order.
        /// </summary>
        public List<MMVVEngine> GetServerMixMMVVEngines() {
            List<MMVVEngine> result = new List<MMVVEngine>();
            foreach (var pair in mmvvEngines_) {
                if (pair.Value.sendConnectionInfo.serverMix) {
                    result.Add(pair.Value);
                }
            }
            return result;
        }

        /// <summary>
        /// Only drops the dictionary entry; the engine is not closed here, which is why Disconnect
        /// calls Close first.
        /// </summary>
        public void RemoveMMVVEngine(string type, string alias = null) {
            var key = MakeMMVVEnginesKey(type, alias);
            if (mmvvEngines_.Count > 0) {
                if (mmvvEngines_.ContainsKey(key)) {
                    mmvvEngines_.Remove(key);
                }
            }
        }

        /// <summary>
        /// Passing the composed key as the type with a null alias looks up the same key again,
        /// since a null alias leaves it unchanged. Members are scanned in order and the first with
        /// a matching id is returned; null when the engine or member is missing.
        /// </summary>
        public RoomMember GetRoomMember(string type, string alias, uint appUserIntId) {
            var key = MakeMMVVEnginesKey(type, alias);
            var portalEngine = GetMMVVEngine(key);
            if (portalEngine != null) {
                foreach (var member in portalEngine.members) {
                    if (member.appUserIntId == appUserIntId) {
                        return member;
                    }
                }
            }
            return null;
        }

        public RoomMember GetRoomMember(string type, uint appUserIntId) {
            return GetRoomMember(type, null, appUserIntId);
        }

        /// <summary>
        /// Defaults are audible distance 6, conversational distance 4 and receiving cast voice on.
        /// When Connect gets null instead, the engine is created with the default use mode and null
        /// server infos, and all listener settings below are skipped.
        /// </summary>
        public class ConnectProperties {
            public MMVVEngine.UseMode useMode;
            public MMVVEngine.CastMode castMode;
            public ServerInfo[,] serverInfos;
            public float audibleDistance = 6;
            public float conversationalDistance = 4;
            public bool enableMemberEvents;
            public bool skipNearcastDistanceCheck;
            public bool distanceAttenuationEnabled;
            public bool recvCastVoiceEnabled = true;
            public MMVVEngine.PlaybackMethod listenerPlaybackMethod;
            public bool sendVoiceDataDisabled;
            public bool skipMRU;
            public bool serverMix;
        }

        /// <summary>
        /// Returns silently when not logged in. Replaces any engine under the same key, optionally
        /// takes over transmission, registers callbacks before ConnectToRoom so the join is not
        /// missed, and copies the manager's current settings onto the new engine.
        /// </summary>
        public void Connect(string type, string alias, string roomId, bool transmission, MMVVEngineManager.ConnectProperties connectProperties, UnityEngine.Events.UnityAction onJoinCallback, UnityEngine.Events.UnityAction micHolderUpdateCallback, UnityEngine.Events.UnityAction afterRegistrationCallback) {
            if (this.loginState != LoginState.LoggedIn) {
                return;
            }

            // Frees the key so CreateMMVVEngine does not return null; if the old engine was
            // transmitting, this may already hand transmission to another engine.
            Disconnect(type, alias);
            MMVVEngine mmvv = CreateMMVVEngine(type, alias, connectProperties != null ? connectProperties.useMode : default(MMVVEngine.UseMode), connectProperties != null ? connectProperties.serverInfos : null);
            
            if (transmission) {
                // 送話を渡す場合は現在の送話を保持する
                PushStackTransmittingConnectionType();
                
                // Must follow the push, which reads the current transmitter; afterwards only the
                // new engine has its flag set.
                ClearTransmission();
                mmvv.transmission = true;

                // The static device name is applied only when it differs from the engine's current
                // device.
                if (MMVVEngine.currentMicDevice != selectMicDeviceName) {
                    MMVVEngine.SetMicDevice(selectMicDeviceName);
                }
            }
            mmvv.SetServerAddress(serverIp_);
            if (onJoinCallback != null) {
                mmvv.RegisterOnJoinChannelCallback(onJoinCallback);
            }

            if (connectProperties != null && connectProperties.serverMix) {
                // The lambda captures this engine and sends its server-mix configuration once the
                // join callback runs.
                mmvv.RegisterOnJoinChannelCallback(() => {
                    mmvv.SendConfigServerMix(mmvv.sendConnectionInfo);
                });
            }

            if (micHolderUpdateCallback != null) {
                mmvv.RegisterMicHolderUpdateCallback(micHolderUpdateCallback);
            }
            if (connectProperties != null) {
                mmvv.SetListenerProperties(connectProperties.audibleDistance, connectProperties.conversationalDistance);
                // The listener starts at the origin with zero vectors until callers move it.
                mmvv.SetListenerPosition(Vector3.zero, Vector3.zero);
                mmvv.castMode = connectProperties.castMode;
                mmvv.enableMemberEvents = connectProperties.enableMemberEvents;
                mmvv.skipNearcastDistanceCheck = connectProperties.skipNearcastDistanceCheck;
                mmvv.SetDistanceAttenuationEnabled(connectProperties.distanceAttenuationEnabled);
                mmvv.SetRecvCastVoiceEnabled(connectProperties.recvCastVoiceEnabled);
                mmvv.SetListenerPlaybackMethod(connectProperties.listenerPlaybackMethod);
                mmvv.sendVoiceDataDisabled = connectProperties.sendVoiceDataDisabled;
                if (connectProperties.skipMRU) {
                    mmvv.SkipMRU();
                }
            }
            // These copy the manager's state so a new engine matches existing ones; noise
            // suppression is forced on whatever enableNoiseSuppression says.
            mmvv.inputThres = this.micInputThreshold;
            mmvv.enableRepeatOnPacketLoss = false;
            mmvv.enableNoiseSuppression = true;
            mmvv.maxJitter = this.maxJitter_; // 最大JitterはJavaScriptSDK環境仕様に合わせる
            mmvv.SetLocalMuteUsers(localMuteUsers);
            mmvv.SetUserName(user_name_);
            mmvv.SetIsMicMuted(this.isMicMuted);
            mmvv.SetIsCamMuted(this.isCamMuted);
            mmvv.SetIsCamFlip(this.isCamFlipH, this.isCamFlipV);
            // Sets this engine's multiplier to 0 when muted, otherwise to micLevel.
            UpdateMicLevel(type, alias);            
            // The numeric user id is the user id string's hash cast to uint; LocalMute uses the
            // same conversion, so its list entries match ids built this way.
            mmvv.ConnectToRoom(roomId, user_uuid_, (uint)user_uuid_.GetHashCode());
            ActionLogger.DebugLog("MMVV Connect RoomId:" + roomId);

            // 接続直後に行う処理
            if (afterRegistrationCallback != null) {
                // Runs synchronously right after ConnectToRoom, before the change event.
                afterRegistrationCallback();
            }

            //受話もしくは送話が変更された時のイベントを発火
            if (transmission) {
                // Raised only when this connection took transmission, not for receive-only
                // connections.
                if (OnTransmissionChangedEvent != null) OnTransmissionChangedEvent(type, alias);
            }
        }

        /// <summary>
        /// Receives the type and alias passed to Connect or SetTransmission; SetTransmission raises
        /// it even when no engine matched.
        /// </summary>
        public delegate void TransmissionChangedHandler(string type, string alias);
        public event TransmissionChangedHandler OnTransmissionChangedEvent;

        /// <summary>
        /// Closes every engine, then empties the dictionary and transmitter stack; no event is
        /// raised and the disconnect timer is not reset.
        /// </summary>
        public void DisconnectAll() {
            foreach (var mmvv in mmvvEngines_.Values) {
                if (mmvv != null) {
                    mmvv.Close();
                }
            }
            mmvvEngines_.Clear();
            ClearStackTransmittingConnectionType();
        }

        /// <summary>
        /// No-op when no engine has this key. Transmission state is captured before Close, and
        /// stack entries are removed before popping, so transmission cannot return to the engine
        /// just closed.
        /// </summary>
        public void Disconnect(string type, string alias = null) {
            var engine = GetMMVVEngine(type, alias);
            if (engine != null) {
                var isTransmitting = engine.IsTransmitting();
                engine.Close();
                RemoveMMVVEngine(type, alias);
                RemoveStackTransmittingConnectionType(type, alias);
                if (isTransmitting) {
                    PopStackTransmittingConnectionType();
                }
                this.sinceDisconnectedElapsedTimeSec = 0f;
            }
        }

        /// <summary>
        /// Leaves no engine transmitting and raises no event.
        /// </summary>
        public void ClearTransmission() {
            foreach (var mmvv in mmvvEngines_.Values) {
                if (mmvv != null) {
                    mmvv.transmission = false;
                }
            }
        }
        
        /// <summary>
        /// Clears every flag, then sets the one engine; if the key is unknown nobody transmits, yet
        /// the event still fires.
        /// </summary>
        public void SetTransmission(string type, string alias = null) {
            foreach (var mmvv in mmvvEngines_.Values) {
                if (mmvv != null) {
                    mmvv.transmission = false;
                }
            }

            var port = GetMMVVEngine(type, alias);
            if (port != null) {
                port.transmission = true;
            }
            
            //受話もしくは送話が変更された時のイベントを発火
            if (OnTransmissionChangedEvent != null) OnTransmissionChangedEvent(type, alias);
        }

        public bool IsTransmitting(string type, string alias = null) {
            var port = GetMMVVEngine(type, alias);
            return port != null && port.IsTransmitting();
        }

        /// <summary>
        /// OTHERCAST and ECHOBACK always receive. NEARCAST receives when it transmits itself, or
        /// when the engine found under the transmitter's bare type is not NEARCAST. Example: A is
        /// NEARCAST and idle, B is OTHERCAST and transmitting, so A receives; with B NEARCAST, or
        /// nobody transmitting, A does not. Null and other modes give false.
        /// </summary>
        public bool IsReceipting(MMVVEngine mmvv) {
            if (mmvv != null) {
                if (mmvv.castMode == MMVVEngine.CastMode.OTHERCAST) {
                    return true;
                }
                if (mmvv.castMode == MMVVEngine.CastMode.ECHOBACK) {
                    return true;
                }
                if (mmvv.castMode == MMVVEngine.CastMode.NEARCAST) {
                    if (mmvv.IsTransmitting()) {
                        return true;
                    }
                    string type = GetConnectionTypeOfTransmitting();
                    if (!string.IsNullOrEmpty(type)) {
                        var mmvv2 = GetMMVVEngine(type);
                        if (mmvv2 != null) {
                            if (mmvv2.castMode != MMVVEngine.CastMode.NEARCAST) {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        public bool IsReceipting(string type, string alias = null) {
            var mmvv = GetMMVVEngine(type, alias);
            return IsReceipting(mmvv);
        }

        /// <summary>
        /// Cuts the transmitter's key at '+' and keeps the first part, e.g. "voice+a" gives
        /// "voice"; null when nobody transmits.
        /// </summary>
        public string GetConnectionTypeOfTransmitting() {
            string key = GetKeyOfTransmitting();
            string result = null;
            if (!string.IsNullOrEmpty(key)) {
                char[] delimiter = new char[] { '+' };
                string[] split = key.Split(delimiter);
                if (split.Length > 0) {
                    result = split[0];
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the first transmitting engine's key in dictionary enumeration order, or null.
        /// </summary>
        public string GetKeyOfTransmitting() {
            foreach (var pair in mmvvEngines_) {
                MMVVEngine mmvv = pair.Value;
                if (mmvv != null) {
                    if (mmvv.IsTransmitting()) {
                        return pair.Key;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Static, so shared by every manager instance; Connect switches the mic device to it when
        /// taking transmission.
        /// </summary>
        public static string selectMicDeviceName;

        /// <summary>
        /// Last ratio passed to SetMicLevel, stored unclamped and reused by SetMicIsMute.
        /// </summary>
        private float micLevelRatio;

        /// <summary>
        /// Besides muting engines, this also makes the enableAec3 getter return false.
        /// </summary>
        private bool isMicMuted;

        private bool isCamMuted;

        private bool isCamFlipH;

        private bool isCamFlipV;

        // タスター用追記項目
        private float micInputThreshold = 0.03f;
        /// <summary>
        /// Level constants used by GetInputThresholdLevel, PrevInputThreshold and
        /// NextInputThreshold.
        /// </summary>
        public const float InputThresholdLv0 = 0.00f;
        public const float InputThresholdLv1 = 0.01f;
        public const float InputThresholdLv2 = 0.02f;
        public const float InputThresholdLv3 = 0.03f;
        public const float InputThresholdLv4 = 0.04f;
        public const float InputThresholdLv5 = 0.05f;
        public const float InputThresholdDef = 0.03f;
        /// <summary>
        /// SetInputThreshold clamps to [0, 1]; SetMicLevel clamps micLevel to [0, 4].
        /// </summary>
        private const float InputThresholdMin = 0.0f;
        private const float InputThresholdMax = 1.0f;
        private const float MicLevelMin = 0.0f;
        private const float MicLevelMax = 4.0f;

        /// <summary>
        /// Multiplier given to engines while the mic is not muted.
        /// </summary>
        private float micLevel = 1f;
        /// <summary>
        /// Holds hashed user ids; the whole list is passed to every engine when it changes and to
        /// each new engine in Connect.
        /// </summary>
        private List<uint> localMuteUsers_ = new List<uint>();

        public List<uint> localMuteUsers {
            get { return this.localMuteUsers_; }
        }

        /// <summary>
        /// Clamps, stores and pushes the threshold to every engine, e.g. 1.5 becomes 1.0 and -0.2
        /// becomes 0.
        /// </summary>
        public void SetInputThreshold(float value) {
            this.micInputThreshold = Mathf.Clamp(value, InputThresholdMin, InputThresholdMax);
            foreach (var mmvv in mmvvEngines_.Values) {
                if (mmvv != null) {
                    mmvv.inputThres = micInputThreshold;
                }
            }
        }

        public float GetInputThreshold() {
            return this.micInputThreshold;
        }

        /// <summary>
        /// Returns the smallest level whose constant is at least the threshold, e.g. 0.025 gives 3
        /// and 0.03 gives 3; a value above 0.05 falls through to 0, the same as a threshold of 0.
        /// </summary>
        public int GetInputThresholdLevel() {
            if (micInputThreshold <= InputThresholdLv0) return 0;
            else if (micInputThreshold <= InputThresholdLv1) return 1;
            else if (micInputThreshold <= InputThresholdLv2) return 2;
            else if (micInputThreshold <= InputThresholdLv3) return 3;
            else if (micInputThreshold <= InputThresholdLv4) return 4;
            else if (micInputThreshold <= InputThresholdLv5) return 5;
            return 0;
        }

        /// <summary>
        /// Steps one level down from the highest constant not above the value, e.g. 0.035 goes to
        /// 0.02 and 0.2 goes to 0.04. A value from 0.01 to below 0.02 wraps to 0.05, and anything
        /// below 0.01, including 0, jumps to 0.03.
        /// </summary>
        public void PrevInputThreshold() {
            if (micInputThreshold >= InputThresholdLv5) SetInputThreshold(InputThresholdLv4);
            else if (micInputThreshold >= InputThresholdLv4) SetInputThreshold(InputThresholdLv3);
            else if (micInputThreshold >= InputThresholdLv3) SetInputThreshold(InputThresholdLv2);
            else if (micInputThreshold >= InputThresholdLv2) SetInputThreshold(InputThresholdLv1);
            else if (micInputThreshold >= InputThresholdLv1) SetInputThreshold(InputThresholdLv5);
            else SetInputThreshold(InputThresholdLv3);
        }

        /// <summary>
        /// Steps one level up from the lowest constant not below the value, e.g. 0.025 goes to
        /// 0.04. Anything up to 0.01, including 0, goes to 0.02, a value above 0.04 up to 0.05
        /// wraps to 0.01, and anything above 0.05 goes to 0.03.
        /// </summary>
        public void NextInputThreshold() {
            if (micInputThreshold <= InputThresholdLv1) SetInputThreshold(InputThresholdLv2);
            else if (micInputThreshold <= InputThresholdLv2) SetInputThreshold(InputThresholdLv3);
            else if (micInputThreshold <= InputThresholdLv3) SetInputThreshold(InputThresholdLv4);
            else if (micInputThreshold <= InputThresholdLv4) SetInputThreshold(InputThresholdLv5);
            else if (micInputThreshold <= InputThresholdLv5) SetInputThreshold(InputThresholdLv1);
            else SetInputThreshold(InputThresholdLv3);
        }

        /// <summary>
        /// Updates one engine's multiplier only; unlike SetMicLevel it does not call SetIsMicMuted.
        /// </summary>
        public void UpdateMicLevel(string type, string alias = null) {
            var mmvv = GetMMVVEngine(type, alias);
            if (mmvv != null) {
                mmvv.micLevelMultiplier = isMicMuted ? 0 : micLevel;
            }
        }

        /// <summary>
        /// The level is ratio times 4, clamped, e.g. 0.5 gives 2, 1.5 gives 4 and -1 gives 0. Every
        /// engine gets 0 as multiplier while muted, otherwise the level, along with the mute flag.
        /// </summary>
        public void SetMicLevel(float ratio) {
            this.micLevelRatio = ratio;
            this.micLevel = Mathf.Clamp(micLevelRatio * MicLevelMax, MicLevelMin, MicLevelMax);
            foreach (var mmvv in mmvvEngines_.Values) {
                if (mmvv != null) {
                    mmvv.micLevelMultiplier = isMicMuted ? 0 : micLevel;
                    mmvv.SetIsMicMuted(isMicMuted);
                }
            }
        }

        /// <summary>
        /// Reuses the stored ratio so SetMicLevel carries the new mute state to every engine.
        /// </summary>
        public void SetMicIsMute(bool micIsMute) {
            this.isMicMuted = micIsMute;
            SetMicLevel(this.micLevelRatio);
        }

        public bool GetMicIsMute() {
            return this.isMicMuted;
        }

        public void SetCamIsMute(bool camIsMute) {
            this.isCamMuted = camIsMute;
            foreach (var mmvv in mmvvEngines_.Values) {
                if (mmvv != null) {
                    mmvv.SetIsCamMuted(isCamMuted);
                }
            }
        }

        public void SetCamIsFlip(bool camIsFlipH, bool camIsFlipV) {
            this.isCamFlipH = camIsFlipH;
            this.isCamFlipV = camIsFlipV;
            foreach (var mmvv in mmvvEngines_.Values) {
                if (mmvv != null) {
                    mmvv.SetIsCamFlip(this.isCamFlipH, this.isCamFlipV);
                }
            }
        }

        /// <summary>
        /// Hashes the id the same way Connect does and adds or removes it at most once; engines are
        /// updated only when the list actually changes, and empty ids are ignored. Two ids with the
        /// same hash share one entry.
        /// </summary>
        public void LocalMute(string user_uuid, bool mute) {
            if (!string.IsNullOrEmpty(user_uuid)) {
                var user_int_id = (uint)user_uuid.GetHashCode();
                if (mute) {
                    if (!localMuteUsers_.Contains(user_int_id)) {
                        localMuteUsers_.Add(user_int_id);
                        UpdateLocalMute();
                    }
                }
                else {
                    if (localMuteUsers_.Contains(user_int_id)) {
                        localMuteUsers_.Remove(user_int_id);
                        UpdateLocalMute();
                    }
                }
            }
        }

        public bool IsExistLocalMuteUser(string user_uuid) {
            if (!string.IsNullOrEmpty(user_uuid)) {
                var user_int_id = (uint)user_uuid.GetHashCode();
                return localMuteUsers_.Contains(user_int_id);
            }
            return false;
        }

        /// <summary>
        /// Hands the same list object to every engine.
        /// </summary>
        private void UpdateLocalMute() {
            foreach (var mmvv in mmvvEngines_.Values) {
                if (mmvv != null) {
                    mmvv.SetLocalMuteUsers(this.localMuteUsers_);
                }
            }
        }

        /// <summary>
        /// Returns the transmitting engine's raw mic peak (micbuf.timedMax), found by bare type,
        /// with no threshold or gain applied; 0 when nobody transmits.
        /// </summary>
        public float AudioEnergySelfRaw() {
            float result = 0;
            var type = GetConnectionTypeOfTransmitting();
            var mmvv = GetMMVVEngine(type);
            if (mmvv != null) {
                result = mmvv.micbuf.timedMax;
            }
            return result;
        }

        /// <summary>
        /// Starts from the transmitter's encode-buffer peak and zeroes it while sendEnabledTimer is
        /// not positive. The threshold is checked before gain, so it compares the unscaled value:
        /// peak 0.02 with threshold 0.03 gives 0, while 0.05 with multiplier 2 gives 0.1. The
        /// send-disabled check can still zero it afterwards.
        /// </summary>
        public float AudioEnergySelf(bool enableInputThreshold, bool enableVolumeControl, bool enableSendVoiceDataDisabled) {
            float result = 0;
            var type = GetConnectionTypeOfTransmitting();
            var mmvv = GetMMVVEngine(type);
            if (mmvv != null) {
                result = mmvv.encodebuf.timedMax;
                if (mmvv.sendEnabledTimer <= 0.0f) {
                    result = 0;
                }
                if (enableInputThreshold && result < mmvv.inputThres) {
                    result = 0;
                }
                if (enableVolumeControl) {
                    result *= mmvv.micLevelMultiplier;
                }
                if (enableSendVoiceDataDisabled && mmvv.sendVoiceDataDisabled) {
                    result = 0;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns 0 when logged out. An id of 0 or the engine's own id uses the local
        /// encode-buffer peak; otherwise the member's decibels become linear amplitude as
        /// 10^(dB/20), e.g. -20 dB gives 0.1, which passes a 0.03 threshold. Unknown members and
        /// values below the threshold give 0.
        /// </summary>
        public float AudioEnergy(string type, string alias, uint appUserIntId = 0) {
            if (this.loginState != LoginState.LoggedIn) {
                return 0;
            }
            float result = 0;
            var mmvv = GetMMVVEngine(type, alias);
            if (mmvv != null) {
                if (appUserIntId == 0) {
                    result = mmvv.encodebuf.timedMax;
                } else if (mmvv.appUserIntId == appUserIntId) {
                    result = mmvv.encodebuf.timedMax;
                } else {
                    var roomMember = GetRoomMember(type, alias, appUserIntId);
                    if (roomMember != null) {
                        result = Mathf.Pow(10.0f, roomMember.currentDecibel / 20.0f);
                    }
                }
                if (result < mmvv.inputThres) {
                    result = 0;
                }
            }
            return result;
        }

        public float AudioEnergy(string type, uint appUserIntId = 0) {
            return AudioEnergy(type, null, appUserIntId);
        }

        private int maxJitter_ = 8192; // MMVVも初期値として8192が最大 低すぎると再生がバグる
        public const int DefJitter = 8192; // JavaScriptSDKのデフォルト
        public const int MaxJitter = 16384;
        public const int MinJitter = 6144;
        /// <summary>
        /// The setter only stores; existing engines get a new value through SetMaxJitter, new ones
        /// through Connect.
        /// </summary>
        public int maxJitter {
            get { return this.maxJitter_; }
            set { this.maxJitter_ = value; }
        }

        /// <summary>
        /// No clamping here; UpdateMaxJitter clamps before calling it.
        /// </summary>
        public void SetMaxJitter(int maxJitter) {
            this.maxJitter_ = maxJitter;
            foreach (var mmvv in mmvvEngines_.Values) {
                if (mmvv != null) {
                    mmvv.SetMaxJitter(maxJitter);
                }
            }
        }

        /// <summary>
        /// Null until Initialize; every method below checks for that and then does nothing or
        /// returns null.
        /// </summary>
        private Dictionary<long, SampleBuffer> echoCancellerHintBufs_;

        public Dictionary<long, SampleBuffer> echoCancellerHintBufs {
            get { return echoCancellerHintBufs_; }
        }

        public void InitializeEchoCancellerHintSampleBuffer() {
            echoCancellerHintBufs_ = new Dictionary<long, SampleBuffer>();
        }

        /// <summary>
        /// One buffer per connection id, built with 96000 and 24000 as its sizes; a duplicate id is
        /// ignored.
        /// </summary>
        public void CreateEchoCancellerHintSampleBuffer(long conn) {
            if (echoCancellerHintBufs_ != null) {
                if (!echoCancellerHintBufs_.ContainsKey(conn)) {
                    echoCancellerHintBufs_.Add(conn, new SampleBuffer(48000 * 2, 48000 / 2, 0));
                }
            }
        }

        public void RemoveEchoCancellerHintSampleBuffer(long conn) {
            if (echoCancellerHintBufs_ != null) {
                if (echoCancellerHintBufs_.ContainsKey(conn)) {
                    echoCancellerHintBufs_.Remove(conn);
                }
            }
        }

        public SampleBuffer GetEchoCancellerHintSampleBuffer(long conn) {
            SampleBuffer result = null;
            if (echoCancellerHintBufs_ != null) {
                if (echoCancellerHintBufs_.ContainsKey(conn)) {
                    result = echoCancellerHintBufs_[conn];
                }
            }
            return result;
        }

        /// <summary>
        /// Negative ids and ids without a buffer are ignored.
        /// </summary>
        public void PushEchoCancellerHintSamples(long conn, float[] to_push, int srcOfs, int num, float multiplier) {
            if (conn >= 0) {
                var buf = GetEchoCancellerHintSampleBuffer(conn);
                if (buf != null) {
                    buf.PushSamples(to_push, srcOfs, num, multiplier);
                }
            }
        }

        /// <summary>
        /// Filled by PushVoiceRecognitionSamples and drained into the byte list by
        /// AddVoiceRecognitionBuffer.
        /// </summary>
        private volatile SampleBuffer voiceRecognitionEncodeBuffer_;
        private volatile List<byte> voiceRecognitionBuffer_ = new List<byte>();

        private void InitializeVoiceRecognition() {
            int fmodBufSamples = 48000 * 2; // FMODの受信バッファを独自に用意して済むように48KHzの２秒分を確保する
            int packetSamples = 48000 / 2; // 0.5秒分のパケット
            voiceRecognitionEncodeBuffer_ = new SampleBuffer(fmodBufSamples, packetSamples);
        }

        /// <summary>
        /// Builds unit floats from every second short (indices 0, 2, 4...), leaving 0 where the
        /// index runs past the array. Example: unit 3 with 4 shorts uses indices 0 and 2 and leaves
        /// the last float 0.
        /// </summary>
        public void PushVoiceRecognitionSamples(int unit, short[] tmp48k) {
            float[] fA = new float[unit];
            for (int i = 0; i < unit; ++i) {
                if (i * 2 < tmp48k.Length) {
                    fA[i] = Util.S16ToFloat(tmp48k[(int)(i * 2)]);
                }
            }
            voiceRecognitionEncodeBuffer_.PushSamples(fA, 0, unit, 1.0f);            
        }

        private object voiceRecognitioLocker_ = new object();
        /// <summary>
        /// Under the lock, reads size samples as size * 2 bytes, removes them from the sample
        /// buffer and appends them to the byte list.
        /// </summary>
        public void AddVoiceRecognitionBuffer(int size) {
            lock (voiceRecognitioLocker_) {
                var arr = new byte[size * 2];
                voiceRecognitionEncodeBuffer_.GetBytes(arr, 0, size, 1.0f);
                voiceRecognitionEncodeBuffer_.ShiftSamples(size);
                voiceRecognitionBuffer_.AddRange(arr);
            }
        }

        /// <summary>
        /// Returns the collected bytes, or null when there are none, then clears both the byte list
        /// and the sample buffer, so samples not yet moved by AddVoiceRecognitionBuffer are
        /// discarded too.
        /// </summary>
        public byte[] GetVoiceRecognitionBuffer() {
            byte[] arr = null;
            lock (voiceRecognitioLocker_) {
                if (voiceRecognitionBuffer_.Count > 0) {
                    arr = voiceRecognitionBuffer_.ToArray();
                    voiceRecognitionBuffer_.Clear();
                }
                ClearVoiceRecognitionBuffer();
            }
            return arr;
        }

        /// <summary>
        /// Takes no lock itself; GetVoiceRecognitionBuffer calls it while holding the lock.
        /// </summary>
        public void ClearVoiceRecognitionBuffer() {
            voiceRecognitionBuffer_.Clear();
            voiceRecognitionEncodeBuffer_.clear();
        }

    }

}
