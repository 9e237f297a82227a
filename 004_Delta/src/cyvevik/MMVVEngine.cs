using UnityEngine;
using UnityEngine.Events;
using AOT;
using static Mrs3;
using System.Text;
using System.Collections.Generic;

using POpusCodec;
using POpusCodec.Enums;
using Enums = POpusCodec.Enums;

#if UNITY_IOS
using UnityEngine.iOS;
#endif

namespace cyvevik
{
public class MMVVEngine
{
    public const Enums.Delay Default_OpusDelay = Enums.Delay.Delay40ms;
    public const Enums.SamplingRate Default_SamplingRate = Enums.SamplingRate.Sampling24000;
    public const int Default_MicFrequency = 24000;

    public static Enums.Delay opusDelay = Enums.Delay.Delay40ms;
    public static Enums.SamplingRate samplingRate = Enums.SamplingRate.Sampling24000;
    public static int micFrequency = 24000;
    public const int MMVVEngineNum = 8;

    // Enums
    public enum UseMode
    {
        Sound,
        Video
    };

    public enum CastMode
    {
        OTHERCAST,
        NEARCAST,
        ECHOBACK,
    }

    public enum PlaybackMethod
    {
        Monaural,
        Stereo
    }

    public enum State
    {
        CLOSED = 0,
        CONNECTING = 1,
        JOIN_SENT = 3,
        JOIN_SUCCESS = 4,
        LEFT = 5,
    }

    // Internal classes
    public class ConnectionInfo
    {
        public ConnectionInfo()
        {
            sender = false;
            serverMix = false;
            id = -1;
            currentUserId = 0;
            lastPingSent = 0;
            pingSeq = 0;
            firstConnectTry = false;
            lastConnectTrialAt = 0;
            connectionTrialIndex = 0;
            currentIpAddress = "";
            currentPortNumber = 0;
            currentConnType = MrsConnectionType.UNKNOWN;
            serverConfigs = null;
        }

        public bool sender;
        public bool serverMix;
        public long id;  // -1 : error, otherwise mrs conn
        public uint currentUserId;
        public State state;
        public float lastPingSent;  // elapsedTime
        public uint pingSeq;  // seq to be sent with pings

        public bool firstConnectTry;
        public float lastConnectTrialAt;
        public int connectionTrialIndex;
        public string currentIpAddress;
        public ushort currentPortNumber;
        public MrsConnectionType currentConnType;
        public ServerConfig[] serverConfigs;
    }
    private ConnectionInfo sendConnectionInfo_ = new ConnectionInfo();
    public int sendConnectionInfoId = -1;

    private ConnectionInfo[] connectionInfos_;
    private MMVVEngineManager mmvvEngineManager_;

    private static long mrsctx = 0;
    private const int RecvBufferMax = 8;

    public class DebugInfo
    {
        public uint totalCastSent;
        public uint[] totalCastSents = new uint[4];
        public uint totalCastSentIndex;

        public uint pushSampleNum = 0u;
        public uint pushSampleNumPrev = 0u;

        public uint clipDataNum = 0u;
        public uint clipDataNumPrev = 0u;

        public uint clipDataCounter = 0u;
        public uint clipDataCounterPrev = 0u;

        public uint totalCastSentBytes;
        public uint totalCastSentBytesPrev;

        public uint toSendCounter;
        public uint toSendCounterPrev;

        public uint readMixedPlaybackSamplesCounter;
        public uint readMixedPlaybackSamplesCounterPrev;

        public uint mixedbufsTotalPushed;

        private float updateTime_ = 0f;
        public void Update()
        {
            updateTime_ += Time.deltaTime;
            if (updateTime_ > 1f)
            {
                updateTime_ -= 1f;

                totalCastSents[totalCastSentIndex] = totalCastSent;
                totalCastSent = 0u;
                totalCastSentIndex = (totalCastSentIndex + 1u) % 4u;
                totalCastSents[totalCastSentIndex] = 0u;
                
                totalCastSentBytesPrev = totalCastSentBytes; totalCastSentBytes = 0u;
                toSendCounterPrev = toSendCounter; toSendCounter = 0u;

                pushSampleNumPrev = pushSampleNum; pushSampleNum = 0u;
                clipDataNumPrev = clipDataNum; clipDataNum = 0u;
                clipDataCounterPrev = clipDataCounter; clipDataCounter = 0u;
                readMixedPlaybackSamplesCounterPrev = readMixedPlaybackSamplesCounter; readMixedPlaybackSamplesCounter = 0u;
            }
        }
    };
    private DebugInfo debugInfo_ = new DebugInfo();
    public DebugInfo debugInfo {
        get { return debugInfo_; }
    }
    public float audibleDistance = 6.0f;
    public float conversationalDistance = 4.0f;

    // Playback parameter
    public bool recvCastVoiceEnabled = true;
    public PlaybackMethod listenerPlaybackMethod = PlaybackMethod.Stereo;
    public Vector3 listenerPos = Vector3.zero;
    public Vector3 listenerAtOrient = Vector3.zero;


    private bool initialized_ = false;
    public bool transmission = false;

    public string appRoomId = "";
    public string appUserId = "";
    public uint appUserIntId = 0;

    public const float InputThresDef = 0.02f;
    private float inputThres_ = 0.02f;
    private const float SendEnabledTime = 1.5f;

    public float lastMicDecibel = -100;
    public float[] lastMixedDecibel = new float[2] { -100, -100 };

    public float inputVolRatio = 1.0f;
    public float outputVolRatio = 1.0f;

    public SampleBuffer micbuf;
    private static int lastMicPos;
    public SampleBuffer encodebuf;
    public SampleBuffer[] recvbufs = new SampleBuffer[MMVVEngine.RecvBufferMax];
    public SampleBuffer[] mixedbufs = new SampleBuffer[2];
    public SampleBuffer playedbuf;

    const int JITTER = 8192;

    public bool enableOpus = false;
    private OpusEncoder[] encoders = new OpusEncoder[2];
    public OpusDecoder[] decoders = new OpusDecoder[RecvBufferMax];
    private AudioClip outclip = null;

    private bool enableAec3_ = true;

    public int audioSettingsOutputSampleRate = 0;
    public float sendLossRate = 0.0f;
    private float lastStatUpdated = 0;
    public float overallMaxRttJitter = 0;
    public float overallMaxPingLossRate = 0;

    private ulong lastTotalSamplesRecorded;
    public ulong lastTotalSamplesRecordedPerSecond;
    private ulong lastTotalSamplesReceived;
    public ulong lastTotalSamplesReceivedPerSecond;
    private ulong lastTotalSamplesOutClipRead;
    public ulong lastTotalSamplesOutClipReadPerSecond;

    private ulong outclipReadTotal = 0;


    public uint totalCastReceived;
    public uint totalCastReceivedBytes;
    public uint totalCastSent;
    public uint totalCastSentBytes;

    public uint totalMixedFrameShortage;

    private UnityAction onJoinChannel = null;
    private UnityAction onMicHoldersUpdate = null;
    private static System.Threading.Thread networkThread = null;
    private System.Threading.SynchronizationContext SyncContext = null;

    public int maxJitter {
        get { return maxJitter_; }
        set { maxJitter_ = value; }
    }
    private int maxJitter_ = JITTER;

    private Mwc mwc = new Mwc(12345);

    public uint[] rttLogMs = new uint[20];  // latest rtt => [0], in ms
    private void appendRttMsLog(uint rttms)
    {
        for (int i = rttLogMs.Length - 1; i >= 1; --i) { rttLogMs[i] = rttLogMs[i-1]; }
        rttLogMs[0] = rttms;
    }
    private float calcAverageRtt()
    {
        uint acc = 0;
        for (int i = 0; i < rttLogMs.Length; ++i) { if (rttLogMs[i] != 0) acc += rttLogMs[i]; }
        return ((float)acc) / rttLogMs.Length;
    }
    public float calcCurrentRttJitter()
    {
        float avg = calcAverageRtt();
        float acc = 0;
        for (int i = 0; i < rttLogMs.Length; ++i) { acc += Mathf.Abs(rttLogMs[i] - avg); }
        float crj = acc / rttLogMs.Length;
        if (crj > overallMaxRttJitter) { overallMaxRttJitter = crj; }
        return crj;
    }

    private uint lastPongSeq;
    public uint[] pongSeqLog = new uint[20];  // latest pong seq => [0]
    private void appendPongSeqLog(uint seq)
    {
        for (int i = pongSeqLog.Length - 1; i >= 1; --i) { pongSeqLog[i] = pongSeqLog[i - 1]; }
        pongSeqLog[0] = seq;
    }
    public float calcPingLossRate()
    {
        int numLosts = 0;
        for (int i = 0; i < pongSeqLog.Length - 1; ++i) {
            if (pongSeqLog[i] == 0) { break; }
            if (pongSeqLog[i] != pongSeqLog[i+1] + 1) { ++numLosts; }
        }
        float plr = ((float)numLosts) / pongSeqLog.Length;
        if (plr > overallMaxPingLossRate) { overallMaxPingLossRate = plr; }
        return plr;
    }

    public AppData appData {
        get { return appData_; }
    }
    [System.Serializable]
    public class AppData
    {
        public string userName = "";
        public bool isMicMuted = false;
        public bool isCamMuted = false;
        public bool isCamFlipH = false;
        public bool isCamFlipV = false;
    };
    private AppData appData_ = new AppData();

    public float micLevelMultiplier = 1.0f;
    public List<RoomMember> members = new List<RoomMember>();
    public List<uint> deletedMemberUIds = new List<uint>();
    public List<string> participants = new List<string>();  // app_userids, currently not implemented
    public MicHolder_[] micHolders = new MicHolder_[16];

    private byte[] appDataByte_ = null;
    private bool updateAppData_ = false;

    private bool sendVoiceDataDisabled_ = false;

    public float nearcastCircleRadiusOrg = 0f;
    public float nearcastCircleRadiusRev = 0f;
    public float nearcastCircleRatio = 0f;
    public Vector3 currentPos = Vector3.zero;

    public bool distanceAttenuationEnabled = false;

    public const float ServerMixAudibleDistance = 1.0f;
    public const float ServerMixConversationalDistance = 0.8f;

    public System.Action<MMVVEngine, byte[], ushort, ushort, ushort, ushort, uint, uint> RecvDataCallback;

    public MMVVEngine(UseMode useMode = UseMode.Sound, ServerInfo[,] serverInfos = null, int opusBitrate = 20000, MMVVEngineManager mmvvEngineManager = null, string dictKey = "")
    {
        useMode_ = useMode; mmvvEngineManager_ = mmvvEngineManager;
        dictKey_ = dictKey;
        EncodeAppData();

        RegisterEngine(this);

        Delta.Core.Utility.ActionLogger.DebugLog("MMVVEngine cons called");
        enableOpus = true;

        if (enableOpus)
        {
            var disableEncoderDtx = false;
            if (SystemInfo.processorType.Contains("Apple M"))
            {
                disableEncoderDtx = true;
            }
            for (int i = 0; i < encoders.Length; ++i) {
                encoders[i] = new OpusEncoder(samplingRate, Enums.Channels.Mono, opusBitrate, Enums.OpusApplicationType.Voip, opusDelay);
                if (!disableEncoderDtx) {
                    encoders[i].DtxEnabled = true;
                }
            }
            for (int i = 0; i < decoders.Length; ++i) {
                decoders[i] = new OpusDecoder(samplingRate, Enums.Channels.Mono);
            }
        }


        int NumSupportedServers = 1;
        if (serverInfos == null)
        {
            // initialize with default serverInfos
            connectionInfos_ = new ConnectionInfo[NumSupportedServers];
            ConnectionInfo ci = new ConnectionInfo();
            connectionInfos_[0] = ci;
            ci.serverConfigs = new ServerConfig[3];
            ci.serverConfigs[0] = new ServerConfig("null", (ushort)3478, MrsConnectionType.MRU);
            ci.serverConfigs[1] = new ServerConfig("null", (ushort)3478, MrsConnectionType.WS);
            ci.serverConfigs[2] = new ServerConfig("null", (ushort)80, MrsConnectionType.WS);
        }
        else
        {
            NumSupportedServers = serverInfos.GetLength(0);
            connectionInfos_ = new ConnectionInfo[NumSupportedServers];

            for (int i = 0; i < connectionInfos_.Length; ++i)
            {
                ConnectionInfo ci = new ConnectionInfo();
                connectionInfos_[i] = ci;
                ci.serverConfigs = new ServerConfig[serverInfos.GetLength(1)];
                
                for (int j = 0; j < ci.serverConfigs.Length; ++j)
                {
                    ServerInfo si = serverInfos[i, j];
                    ci.serverConfigs[j] = new ServerConfig(si.serverIp, si.portNumber, si.connType);
                }
            }
        }

        sendConnectionInfoId = UnityEngine.Random.Range(0, connectionInfos_.Length);
        Delta.Core.Utility.ActionLogger.DebugLogFormat("sendConnectionInfoId={0}", sendConnectionInfoId);
        sendConnectionInfo_ = connectionInfos_[sendConnectionInfoId];
        sendConnectionInfo_.sender = true;

        for (int i = 0; i < micHolders.Length; ++i)
        {
            micHolders[i] = new MicHolder_();
        }

        SyncContext = System.Threading.SynchronizationContext.Current;

        initialized_ = true;
    }

    public static void GlobalInitialize(bool desktopCapture)
    {
        currentMicDevice = null;
        clip = null;

        networkThreadDone = false;
        networkThread = new System.Threading.Thread(NetworkThreadFunc);
        networkThread.Start();

        enableDesktopAudioCapture = desktopCapture;

        Aec3.Init(Aec3.NoiseSuppressionLevel.HIGH, enableDesktopAudioCapture, true);
    }

    public static void GlobalFinalize()
    {
        networkThreadDone = true;
    }

    private static void RegisterEngine(MMVVEngine e)
    {
        // check if registered
        for (int i = 0; i < engines.Length; ++i) {
            if (engines[i] == e) { return; }
        }

        for (int i = 0; i < engines.Length; ++i) {
            if (engines[i] == null) {
                engines[i] = e;
                Delta.Core.Utility.ActionLogger.DebugLog("registered engine");
                break;
            }
        }
    }
    private static void UnregisterEngine(MMVVEngine e)
    {
        for (int i = 0; i < engines.Length; ++i) {
            if (engines[i] == e) {
                engines[i] = null;
                break;
            }
        }
    }

    public static MMVVEngine GetEngineByConn(long connid)
    {
        for (int i = 0; i < engines.Length; ++i) {
            MMVVEngine e = engines[i];
            if (e == null) continue;
            if (e.GetConnectionInfo(connid) != null) {
                return e;
            }
        }
        return null;
    }

    public ConnectionInfo[] connectionInfos { get { return connectionInfos_; } }
    public ConnectionInfo GetConnectionInfo(long id)
    {
        ConnectionInfo r = null;
        try {
            if (id != -1 && connectionInfos_ != null) {
                foreach (ConnectionInfo conn in connectionInfos_) {
                    if (conn == null) continue;
                    if (conn.id == id) {
                        r = conn;
                        break;
                    }
                }
            }
        }
        catch (System.Exception e) {
            Debug.LogException(e);
        }
        return r;
    }
    
    public MMVVEngine.ConnectionInfo sendConnectionInfo { get { return sendConnectionInfo_; } }
    public MMVVEngineManager mmvvEngineManager { get { return mmvvEngineManager_; } }

    public bool initialized
    {
        get { return initialized_; }
        set { initialized_ = value; }
    }

    public bool CompareState(State state)
    {
        foreach (ConnectionInfo conn in connectionInfos_) {
            if (conn.state != state) return false;
        }
        return true;
    }

    public void SkipMRU()
    {
        foreach (ConnectionInfo conn in connectionInfos_) {
            foreach (ServerConfig sc in conn.serverConfigs) {
                if (sc.connType != MrsConnectionType.MRU) continue;
                sc.enabled = false;
                Delta.Core.Utility.ActionLogger.DebugLog("serverConfig disabled ip:" + sc.serverIp + " port:" + sc.portNumber);
            }
        }
    }

    // Enable/Disable gain control. This affects transmitted samples, in addition to overall peak setting.
    public bool enableSimpleGainControl = false;
    public float currentVadGain = 1.0f;

    public bool debugSineWave = false;

    private UseMode useMode_;
    public UseMode useMode {
        get { return useMode_; }
        set { useMode_ = value; }
    }
    public CastMode castMode = CastMode.OTHERCAST;

    private bool toSend = false;
    private bool toSendLastPoll = false;

    public void EnableGainControl(bool enable)
    {
        enableSimpleGainControl = enable;
    }

    public double echoReturnLoss = 0;
    public double echoReturnLossEnhancement = 0;
    public int echoDelayMs = 0;

    public bool enableAec3
    {
        get
        {
            if (mmvvEngineManager_ != null)
            {
                return mmvvEngineManager_.enableAec3;
            }
            return enableAec3_;
        }
        set { enableAec3_ = value; }
    }

    public bool enableDebugRefSound = false;

    public bool enableMemberEvents = false;
    public bool skipNearcastDistanceCheck = false;
    public bool enableNearcastPositionChanged = false;

    public static ulong mmvvPing = 0;
    public static uint mmvvWriteRecordNum = 0;
    public static uint mmvvWriteRecordSize = 0;
    public static uint mmvvReadRecordNum = 0;
    public static uint mmvvReadRecordSize = 0;

    public static bool useSequenced = true;

    private static object locker = new object();

    private static MMVVEngine[] engines = new MMVVEngine[MMVVEngineNum];

    public static bool enableDesktopAudioCapture = false;

    private static bool networkThreadDone = false;

    private System.DateTime dt;
    private static float elapsedTime = 0f;

    public bool enableNoiseSuppression = false;
    private uint audioEnergyIndex_ = 0;
    private const uint AudioEnergyMax = 10;
    private float[] audioEnergys_ = new float[AudioEnergyMax];
    private float[] audioEnergyDiffs_ = new float[AudioEnergyMax];
    private const uint AudioEnergyNoiseDiffMax = 10;
    private float audioEnergyNoiseMax_ = -1;
    private float audioEnergyNoiseMin_ = -1;
    private const uint AudioEnergyNoiseHighMax = 10;
    private uint audioEnergyNoiseCount_ = 0; // ノイズのレベルを計測できた回数
    private float[] audioEnergyNoiseDiffs_ = new float[AudioEnergyNoiseDiffMax];
    private float[] audioEnergyNoiseHighs_ = new float[AudioEnergyNoiseHighMax];

    public const bool Default_NetworkThreadSleepAuto = true;
    public const int Default_NetworkThreadSleepBaseMS = 10;
    public static bool networkThreadSleepAuto = true;
    public static int networkThreadSleepBaseMS = 10;  // UnityEditor : 17(=60Hz)
    public static int networkThreadSleepMS = networkThreadSleepBaseMS;
    public static float networkThreadFPS = 0;

    private float[] prevRecvSamples = null; // PCM_S16_12KHZ_MONO

    private uint sineCounter;

    public float inputThres
    {
        get { return inputThres_; }
        set { inputThres_ = value; }
    }
    private float sendEnabledTimer_ = 0f;
    public float sendEnabledTimer {
        get { return sendEnabledTimer_; }
    }

    public void SetServerAddress(string ip)
    {
        if (string.IsNullOrEmpty(ip))
        {
            string defaultip = "203.0.113.10";
            Delta.Core.Utility.ActionLogger.DebugLog("mmvv: server ip is not set, using " + defaultip);
            ip = defaultip;
        }
        serverIp = ip;
        Delta.Core.Utility.ActionLogger.DebugLog("serverip setting:" + serverIp);
    }

    public static void SetMicDevice(string devname)
    {
        lock (locker) {
            micRecordingPositionStoppedDurationSec = 0;
            if (System.String.IsNullOrEmpty(devname))
            {
                if (!System.String.IsNullOrEmpty(MMVVEngine.currentMicDevice))
                {
                    if (clip != null)
                    {
                        Microphone.End(MMVVEngine.currentMicDevice);
                        clip = null;
                    }
                    MMVVEngine.currentMicDevice = null;
                }
            }
            else
            {
                MMVVEngine.currentMicDevice = devname;
                Delta.Core.Utility.ActionLogger.DebugLog("mmvv SetMicDevice devname:" + devname);
            }
        }
    }

    // アプリケーション終了時に呼出し
    public static void EndMicDevice()
    {
        micRecordingPositionStoppedDurationSec = 0;
        if (!System.String.IsNullOrEmpty(MMVVEngine.currentMicDevice))
        {
            if (clip != null)
            {
                Microphone.End(MMVVEngine.currentMicDevice);
                clip = null;
            }
            MMVVEngine.currentMicDevice = null;
        }
    }

    public static void StartMicDevice(string deviceName)
    {
        lock (locker) {
            currentMicDevice = deviceName;
            Delta.Core.Utility.ActionLogger.DebugLog("MMVVEngine.StartMicDevice device name:" + deviceName);
            if (!System.String.IsNullOrEmpty(deviceName))
            {
                clip = Microphone.Start(deviceName, true, 1, micFrequency);
                iPhoneSpeaker.ForceToSpeaker();
                if (clip != null)
                {
                    // start microphon on iphone
                    while(true){
                        int mpos = Microphone.GetPosition(deviceName);
                        lastMicPos = mpos;
                        if (mpos < 0){
                            continue;
                        }else{
                            break;
                        }
                    }
                    Delta.Core.Utility.ActionLogger.DebugLog("mmvv started mic:" + deviceName + " micpos:" + lastMicPos.ToString() + " freq:" + clip.frequency + " chan:" + clip.channels);
                }
            }
        }
    }

    public bool IsTransmitting()
    {
        return transmission;
    }

    public bool SetCurrentPosition(Vector3 pos)
    {
        int numSent = 0;
        foreach (ConnectionInfo conn in connectionInfos_) {
            currentPos = pos;

            UpdateRoomMemberPosition(conn.currentUserId, pos);
            lock (MMVVEngine.locker) {
                if (Mrs3.mrs_connection_is_writable(conn.id, 1024) > 0)
                {
                    Client.send_update_position(conn.id, (int)(this.currentPos.x * 10), (int)(this.currentPos.y * 10), (int)(this.currentPos.z * 10));
                    ++numSent;
                }
            }
        }
        return connectionInfos_.Length == numSent;
    }

    public void SetDistanceAttenuationEnabled(bool distanceAttenuationEnabled)
    {
        this.distanceAttenuationEnabled = distanceAttenuationEnabled;
    }

    public void SetListenerProperties(float audibleDistance, float conversationalDistance)
    {
        this.audibleDistance = audibleDistance;
        this.conversationalDistance = conversationalDistance;
    }

    public void SetRecvCastVoiceEnabled(bool recvCastVoiceEnabled)
    {
        this.recvCastVoiceEnabled = recvCastVoiceEnabled;
    }

    public void SetListenerPlaybackMethod(PlaybackMethod listenerPlaybackMethod)
    {
        this.listenerPlaybackMethod = listenerPlaybackMethod;
    }

    public void SetListenerPosition(Vector3 listenerPos, Vector3 listenerAtOrient)
    {
        this.listenerPos = listenerPos;
        this.listenerAtOrient = listenerAtOrient;
    }

    public void ConnectToRoom(string app_room_id, string app_user_id, uint app_user_int_id)
    {
        Delta.Core.Utility.ActionLogger.DebugLog("CCCHCHCH:" + enableNearcastPositionChanged);
        if (string.IsNullOrEmpty(app_room_id)) { throw new System.Exception("invaid room id"); }
        if (string.IsNullOrEmpty(app_user_id)) { throw new System.Exception("invalid user id"); }

        lock (MMVVEngine.locker) {
            appRoomId = app_room_id;
            appUserId = app_user_id;
            appUserIntId = app_user_int_id;

            Delta.Core.Utility.ActionLogger.DebugLogFormat(
                "ConnectToRoom()\nappRoomId={0}\nappUserId={1}\nappUserIntId={2}",
                appRoomId, appUserId, appUserIntId);

            if (MMVVEngine.currentMicDevice != null) {
                if (clip == null) {
                    clip = Microphone.Start(MMVVEngine.currentMicDevice, true, 1, micFrequency);
                    iPhoneSpeaker.ForceToSpeaker();
                    if (clip != null)
                    {
                        while (true)
                        {
                            int mpos = Microphone.GetPosition(MMVVEngine.currentMicDevice);
                            lastMicPos = mpos;
                            if (mpos < 0)
                            {
                                continue;
                            }
                            else
                            {
                                break;
                            }
                        }
                        Delta.Core.Utility.ActionLogger.DebugLog("mmvv started mic:" + MMVVEngine.currentMicDevice + " micpos:" + lastMicPos.ToString() + " freq:" + clip.frequency + " chan:" + clip.channels);
                    }
                }
            }
            else
            {
                Delta.Core.Utility.ActionLogger.DebugLog("mmvv start without microphone.");
            }

            if (useMode == UseMode.Sound)
            {
                int bufferDurationMs = 48000;
                micbuf = new SampleBuffer(bufferDurationMs, micFrequency);
                encodebuf = new SampleBuffer(bufferDurationMs, micFrequency);
                for (int i = 0; i < recvbufs.Length; ++i)
                {
                    recvbufs[i] = new SampleBuffer(bufferDurationMs, micFrequency, maxJitter_);
                    if (connectionInfos_ != null && (connectionInfos_.Length == 1))
                    {
                        recvbufs[i].persistenceTime = 0.1f;  // enough time to stop sound and allow isTalking to be false
                    }
                }
                for (int i = 0; i < mixedbufs.Length; ++i)
                {
                    mixedbufs[i] = new SampleBuffer(bufferDurationMs, micFrequency);
                }

                playedbuf = new SampleBuffer(bufferDurationMs, micFrequency);

                if (AudioSettings.outputSampleRate != micFrequency)
                {
                    Delta.Core.Utility.ActionLogger.DebugLog("system sample rate is different! :" + AudioSettings.outputSampleRate);
                }
            }
            audioSettingsOutputSampleRate = AudioSettings.outputSampleRate;
            Delta.Core.Utility.ActionLogger.DebugLog("ConnectToRoom: AudioSettings.outputSampleRate:" + audioSettingsOutputSampleRate);
        }
    }

    public void SetMaxJitter(int maxJitter)
    {
        lock (MMVVEngine.locker) {
            maxJitter_ = maxJitter;
            if (recvbufs != null)
            {
                for (int i = 0; i < recvbufs.Length; ++i)
                {
                    SampleBuffer rb = recvbufs[i];
                    if (rb == null) continue;
                    rb.jitterLen = maxJitter;
                }
            }
        }
    }

    public void TryEnsureConnection()
    {
        foreach (ConnectionInfo conn in connectionInfos_) {
            if ((elapsedTime > conn.lastConnectTrialAt + 2.0f) || !conn.firstConnectTry) {
                conn.firstConnectTry = true;
                conn.lastConnectTrialAt = elapsedTime;
                if (Mrs3.mrs_connection_is_writable(conn.id, 1024) < 0) {

                    Delta.Core.Utility.ActionLogger.DebugLogFormat(
                        "TryEnsureConnection() dictKey={0}",
                        dictKey_);
                    Delta.Core.Utility.ActionLogger.DebugLog("conn: " + conn.id + " is not available, (re)connect. trialIndex:" + conn.connectionTrialIndex);

                    int nextcti = conn.connectionTrialIndex % conn.serverConfigs.Length;
                    ServerConfig scfg = conn.serverConfigs[nextcti];

                    if (scfg.enabled == false)
                    {
                        ++conn.connectionTrialIndex;
                        Delta.Core.Utility.ActionLogger.DebugLog("skipping disabled serverConfig. " + scfg.portNumber.ToString() + " , " + scfg.connType);
                        return;
                    }

                    if (string.IsNullOrEmpty(scfg.serverIp) || scfg.serverIp == "0.0.0.0")
                    {
                        ++conn.connectionTrialIndex;
                        return;
                    }   
                    if (scfg.serverIp == "null")
                    {
                        scfg.serverIp = this.serverIp;
                    }
                    conn.id = Mrs3.mrs_connect(mrsctx, (int)scfg.connType, scfg.serverIp, scfg.portNumber, 2000, 2 * 1024 * 1024, 2 * 1024 * 1024); // mrs_connect is expected to return immediately.
                    conn.currentIpAddress = scfg.serverIp;
                    conn.currentPortNumber = scfg.portNumber;
                    conn.currentConnType = scfg.connType;

                    Delta.Core.Utility.ActionLogger.DebugLog("mrs_connect: ctx:" + mrsctx + " conn:" + conn.id + " connType:" + scfg.connType + " serverIp:" + scfg.serverIp + " portNumber:" + scfg.portNumber);
                    ++conn.connectionTrialIndex;
                    Mrs3.mrs_set_connect_callback(conn.id, on_connect);
                    Mrs3.mrs_set_disconnect_callback(conn.id, on_disconnect);
                    Client.send_func = debug_send_record;
                    Mrs3.mrs_set_read_record_callback(conn.id, on_read_record);
                    Mrs3.mrs_set_error_callback(conn.id, on_error);
                    conn.state = MMVVEngine.State.CONNECTING;
                    conn.lastConnectTrialAt = elapsedTime;

                    if (mmvvEngineManager_ != null && conn.sender)
                    {
                        mmvvEngineManager_.CreateEchoCancellerHintSampleBuffer(conn.id);
                    }
                }
            }
        }
    }

    [MonoPInvokeCallback(typeof(MrsConnectCallback))]
    static void on_connect(long conn)
    {
        Delta.Core.Utility.ActionLogger.DebugLogFormat("on_connect() conn={0}", conn);
    }

    [MonoPInvokeCallback(typeof(MrsDisconnectCallback))]
    static void on_disconnect(long conn)
    {
        Delta.Core.Utility.ActionLogger.DebugLogFormat("on_disconnect() conn={0}", conn);
    }

    [MonoPInvokeCallback(typeof(MrsSendRecordFunction))]
    static bool debug_send_record(long conn, byte options, ushort payload_type, byte[] payload, uint payload_len)
    {
        ++mmvvWriteRecordNum;
        mmvvWriteRecordSize += payload_len;

        if (!useSequenced) {
            if (payload_type == 6 || payload_type == 7 || payload_type == 21 || payload_type == 8 || payload_type == 1) {
                options |= 0x04;
            }
        }

        bool result = Mrs3.mrs_send_record(conn, options, payload_type, payload, payload_len);
        if (!result) {
            Delta.Core.Utility.ActionLogger.DebugLog("cant send");
        }
        return result;
    }

    [MonoPInvokeCallback(typeof(MrsReadRecordCallback))]
    static void on_read_record(long conn, byte optbits, ushort payload_type, System.IntPtr _payload, uint payload_len)
    {
        ++mmvvReadRecordNum;
        mmvvReadRecordSize += payload_len;

        Client.readRecordCallback(conn, optbits, payload_type, _payload, payload_len);
    }

    [MonoPInvokeCallback(typeof(MrsErrorCallback))]
    static void on_error(long conn, MrsErrorCode code)
    {
        Delta.Core.Utility.ActionLogger.DebugLog("on_error: code:" + code);
        Mrs3.mrs_connection_close(conn);
    }

    public void ReadMixedPlaybackSamples(float[] data, int channels)
    {
        if (sendConnectionInfo_ != null && sendConnectionInfo_.state == State.JOIN_SUCCESS)
        {
            lock (MMVVEngine.locker) {
                ReadMixedPlaybackSamplesNeedLock(data, channels);
            }
        }
    }

    private void ReadMixedPlaybackSamplesNeedLock(float[] data, int channels)
    {
        outclipReadTotal += (ulong)data.Length;

        if (mixedbufs == null) return;
        for (int i = 0; i < mixedbufs.Length; ++i)
        {
            if (mixedbufs[i] == null) return;
        }

        ++debugInfo.readMixedPlaybackSamplesCounter;

#if true  // mixed
        for (int i = 0; i < mixedbufs.Length; ++i) {
            mixedbufs[i].UpdateTimed();
        }
        for (int i = 0; i < recvbufs.Length; ++i) {
            recvbufs[i].UpdateTimed();
        }

        float magnificationRatio = 1.0f;
        magnificationRatio = (float)audioSettingsOutputSampleRate / micFrequency;

        bool inputThreshold = ((mmvvEngineManager_ != null) ? mmvvEngineManager_.recvThresholdEnabled : true);

        int minmixedval = (int)(data.Length / channels / magnificationRatio);
        bool issentsome = false;
        if (enableDebugRefSound && recvbufs[0].GetUsed() < 2048)
        {
            float[] debugsnd = new float[2048];
            for (int i = 0; i < 2048; ++i)
            {
                debugsnd[i] = DebugRefSound.GetNextSample();
            }
            recvbufs[0].PushSamples(debugsnd, 0, 2048);

        }
        if (channels == 1)
        {
            if (mixedbufs[0].GetSpace() >= minmixedval)
            {
                float[] mixed = new float[(int)(minmixedval)];

                for (int i = 0; i < recvbufs.Length; ++i)
                {
                    SampleBuffer r = recvbufs[i];

                    int rest = r.GetUsed() - r.jitterLen;

                    if (rest > 0)
                    {
                        int times = rest / 512;
                        for (int j = 0; j < times; j++)
                        {
                            int interval = 512;

                            if (rest >= interval)
                            {
                                float[] s = r.GetSamples(0, interval);

                                if (s != null)
                                {
                                    float currentdb = (float)SampleBuffer.CalcDecibel(s);
                                    if ((Util.DecibelToLinear(currentdb) < InputThresDef)&& inputThreshold)
                                    {
                                        r.ShiftSamplesWithJitter(interval);
                                    }
                                    else {
                                        break;
                                    }
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                    }
                    if (mmvvEngineManager_ != null && mmvvEngineManager_.SetSeqNumOvertaking != null)
                    {
                        if (r.syncDatas.Count > 0)
                        {
                            mmvvEngineManager_.SetSeqNumOvertaking((ulong)r.speakerAppIntId, r.syncDatas[0].seqnum);
                        }
                        else
                        {
                            mmvvEngineManager_.SetSeqNumOvertaking((ulong)r.speakerAppIntId, 0);
                        }
                    }

                    float[] sample = r.ShiftSamplesWithJitter(minmixedval);

                    if (sample != null)
                    {
                        for (int j = 0; j < minmixedval; ++j)
                        {
                            if (sample[j] != 0.0f)
                            {
                                issentsome = true;
                            }
                            mixed[j] += sample[j] * r.monauralVolume;
                        }
                    }
                }

                if (issentsome)
                {
                    mixedbufs[0].PushSamples(mixed, 0, minmixedval, outputVolRatio);
                    debugInfo.mixedbufsTotalPushed += (uint)minmixedval;
                }

                lastMixedDecibel[0] = (float)mixedbufs[0].CalcDecibel();
                lastMixedDecibel[1] = lastMixedDecibel[0];
            }
        }
        else if (channels == 2)
        {
            if (mixedbufs[0].GetSpace() >= minmixedval && mixedbufs[1].GetSpace() >= minmixedval)
            {
                float[] mixedL = new float[(int)(minmixedval)];
                float[] mixedR = new float[(int)(minmixedval)];
                for (int i = 0; i < recvbufs.Length; ++i)
                {
                    SampleBuffer r = recvbufs[i];

                    //遅延させた結果サンプルの個数が用意した配列の長さを超える可能性があるのでそのサンプルを消費して遅延を抑える
                    int rest = r.GetUsed() - r.jitterLen;

                    if (rest > 0)
                    {
                        int times = rest / 512;
                        for (int j = 0; j < times; j++)
                        {
                            int interval = 512;
                            if (rest >= interval)
                            {
                                float[] s = r.GetSamples(0, interval);

                                if (s != null)
                                {
                                    float currentdb = (float)SampleBuffer.CalcDecibel(s);

                                    if ((Util.DecibelToLinear(currentdb) < InputThresDef)&& inputThreshold)
                                    {
                                        r.ShiftSamplesWithJitter(interval);
                                    }
                                    else {
                                        break;
                                    }


                                }
                                else
                                {
                                    break;
                                }

                            }
                        }
                    }
                    if (mmvvEngineManager_ != null && mmvvEngineManager_.SetSeqNumOvertaking != null)
                    {
                        if (r.syncDatas.Count > 0)
                        {
                            mmvvEngineManager_.SetSeqNumOvertaking((ulong)r.speakerAppIntId, r.syncDatas[0].seqnum);
                        }
                        else
                        {
                            mmvvEngineManager_.SetSeqNumOvertaking((ulong)r.speakerAppIntId, 0);
                        }
                    }

                    float[] sample = r.ShiftSamplesWithJitter(minmixedval);

                    if (sample != null)
                    {
                        for (int j = 0; j < minmixedval; ++j)
                        {
                            if (sample[j] != 0.0f)
                            {
                                issentsome = true;
                            }
                            mixedL[j] += sample[j] * r.stereoVolumes[0];
                            mixedR[j] += sample[j] * r.stereoVolumes[1];
                        }
                    }
                }

                if (issentsome)
                {
                    mixedbufs[0].PushSamples(mixedL, 0, minmixedval, outputVolRatio);
                    mixedbufs[1].PushSamples(mixedR, 0, minmixedval, outputVolRatio);
                    debugInfo.mixedbufsTotalPushed += (uint)minmixedval;
                }

                lastMixedDecibel[0] = (float)mixedbufs[0].CalcDecibel();
                lastMixedDecibel[1] = (float)mixedbufs[1].CalcDecibel();
            }
        }

        if (lastFilterReadAbsMax > timedFilterRead)
        {
            timedFilterRead = lastFilterReadAbsMax;
        }
        else 
        {
            timedFilterRead = timedFilterRead * 0.95f;
        }


        float[] leftsamples = null;
        float[] rightsamples = null;

        if (channels >= 1)
        {
            float max = 0f;
            //総アウトプット時に追加する遅延処理、遅延の時間分の配列の要素を取り出しリングバッファから取り除く
            leftsamples = mixedbufs[0].ShiftSamples(minmixedval, true);
            //レイテンシ調整後のサンプルがnullではない場合
            if (leftsamples != null)
            {
                for (int i = 0; i < (data.Length/channels) ; ++i)
                {
                    int inChannelsBasedSamplePos = (int)(i / magnificationRatio);
                    if (inChannelsBasedSamplePos >= leftsamples.Length) { break; }
                    float temps = leftsamples[inChannelsBasedSamplePos];
                    if (Mathf.Abs(temps) > max) {
                        max = Mathf.Abs(temps);
                    }
                    data[i * channels] = temps;

                }
            }
            else
            {
                ++totalMixedFrameShortage;
            }
            lastFilterReadAbsMax = max;
        }
        if (channels >= 2)
        {
            float max = 0f;
            rightsamples = mixedbufs[1].ShiftSamples(minmixedval, true);
            //レイテンシ調整後のサンプルがnullではない場合
            if (rightsamples != null)
            {
                for (int i = 0; i < (data.Length / channels) ; ++i)
                {
                    int inChannelsBasedSamplePos = (int)(i / magnificationRatio);
                    if (inChannelsBasedSamplePos >= rightsamples.Length) { break; }
                    float temps = rightsamples[inChannelsBasedSamplePos];
                    if (Mathf.Abs(temps) > max) {
                        max = Mathf.Abs(temps);
                    }
                    data[i * channels + 1] = temps;  // l/r l/r l/r
                }
            }
            else
            {
                ++totalMixedFrameShortage;
            }
            lastFilterReadAbsMax = max;
        }
        if (enableAec3)
        {
            if (rightsamples == null)
            {
                if (leftsamples != null)
                {
                    // AEC - move to EchoCancellerHintSampleBuffer buffer
                    if (mmvvEngineManager_ != null)
                    {
                        mmvvEngineManager_.PushEchoCancellerHintSamples(sendConnectionInfo_.id, leftsamples, 0, leftsamples.Length, 1.0f);
                    }
                    else
                    {
                        playedbuf.PushSamples(leftsamples, 0, leftsamples.Length);
                    }
                }
            }
            else
            {
                if (leftsamples != null)
                {
                    // AEC - merge LR to monaural sound and push into the buffer.
                    for (int i = 0; i < leftsamples.Length; ++i)
                    {
                        rightsamples[i] += leftsamples[i];
                        rightsamples[i] /= 2;
                    }
                    if (mmvvEngineManager_ != null)
                    {
                        mmvvEngineManager_.PushEchoCancellerHintSamples(sendConnectionInfo_.id, rightsamples, 0, rightsamples.Length, 1.0f);
                    }
                    else
                    {
                        playedbuf.PushSamples(rightsamples, 0, rightsamples.Length);
                    }
                }
            }
        }

#endif
    }

    public string serverIp = "127.0.0.1";

    public float lastFilterReadAbsMax;
    public float timedFilterRead;

    public void PollMic()
    {
        lock (MMVVEngine.locker) {
            if (micbuf == null) return;

            if (IsTransmitting() && clip)
            {
                float sineVolume = 0.2f;
                int micPos = Microphone.GetPosition(currentMicDevice);
                int diff = micPos - lastMicPos;
                float[] samples = new float[clip.samples * clip.channels];
                if (samples.Length != 0)
                {
                    clip.GetData(samples, 0);
                    debugInfo.clipDataNum += (uint)samples.Length;
                    ++debugInfo.clipDataCounter;
                }

                if (diff == 0 || samples.Length == 0)
                {
                    if (micPos == 0)
                    {
                        micRecordingPositionStoppedDurationSec += Time.deltaTime;
                    }
                }
                else if (diff < 0)
                {
                    // the recording position wrapped around the end of the clip
                    int tailNum = micFrequency - lastMicPos;
                    if (debugSineWave)
                    {
                        for (int i = 0; i < tailNum; ++i)
                        {
                            samples[lastMicPos + i] += GenerateNextSine(sineVolume);
                        }
                    }
                    debugInfo.pushSampleNum += (uint)tailNum;
                    if (tailNum >= 0)
                    {
                        micbuf.PushSamples(samples, lastMicPos, tailNum);
                    }
                    if (debugSineWave)
                    {
                        for (int i = 0; i < micPos; ++i)
                        {
                            samples[i] += GenerateNextSine(sineVolume);
                        }
                    }
                    debugInfo.pushSampleNum += (uint)micPos;
                    micbuf.PushSamples(samples, 0, micPos);
                    micRecordingPositionStoppedDurationSec = 0;
                }
                else
                {
                    if (debugSineWave)
                    {
                        for (int i = 0; i < diff; ++i)
                        {
                            samples[lastMicPos + i] += GenerateNextSine(sineVolume);
                        }
                    }
                    micbuf.PushSamples(samples, lastMicPos, diff);
                    debugInfo.pushSampleNum += (uint)diff;
                    micRecordingPositionStoppedDurationSec = 0;
                }
                lastMicPos = micPos;
            }

            if (micbuf.timedMax > inputThres)
            {
                sendEnabledTimer_ = SendEnabledTime;
            }
            else if (sendEnabledTimer_ > 0f)
            {
                sendEnabledTimer_ -= Time.deltaTime;
                if (sendEnabledTimer_ < 0f)
                {
                    sendEnabledTimer_ = 0f;
                }
            }

            foreach (SampleBuffer rb in recvbufs)
            {
                if (rb.persistenceTimer > 0f)
                {
                    rb.persistenceTimer -= Time.deltaTime;
                    if (rb.persistenceTimer <= 0f)
                    {
                        rb.persistenceTimer = 0f;
                    }
                }
            }
        }
    }

    public void Poll()
    {
        if (!initialized_) return;

        if (useMode == UseMode.Video) {
            TryEnsureConnection();
            foreach (ConnectionInfo conn in connectionInfos_) {
                if (Mrs3.mrs_connection_is_writable(conn.id, 1024) > 0) {

                    if (elapsedTime > conn.lastPingSent + 1.0f)
                    {
                        conn.lastPingSent = elapsedTime;
                        ++conn.pingSeq;
                        Client.send_ping(conn.id, conn.pingSeq, (ulong)(conn.lastPingSent * 1000), rttLogMs[0]);
                    }

                    if (conn.state == State.CONNECTING) {
                        SendJoin(conn);
                        if (enableMemberEvents) {
                            Client.send_request_user_list(conn.id);
                        }
                        conn.state = State.JOIN_SENT;
                    }
                    else if (conn.state == State.JOIN_SUCCESS) {
                        if (updateAppData_) {
                            SendSetAppData(conn);
                        }
                    }
                }
            }
            if (!enableMemberEvents) {
                CheckCleanRoomMembers();
            }
            updateAppData_ = false;
            return;
        }
        
        if (micbuf == null) return;

        if ((elapsedTime >= lastStatUpdated + 1.0f))
        {
            lastStatUpdated = elapsedTime;

            lastTotalSamplesRecordedPerSecond = micbuf.totalPushed - lastTotalSamplesRecorded;
            lastTotalSamplesRecorded = micbuf.totalPushed;

            lastTotalSamplesReceivedPerSecond = mixedbufs[0].totalPushed - lastTotalSamplesReceived;
            lastTotalSamplesReceived = mixedbufs[0].totalPushed;

            lastTotalSamplesOutClipReadPerSecond = outclipReadTotal - lastTotalSamplesOutClipRead;
            lastTotalSamplesOutClipRead = outclipReadTotal;
        }

        TryEnsureConnection();

        if (micbuf.GetUsed() > 0)
        {
            lastMicDecibel = (float)micbuf.CalcDecibel();
        }

        micbuf.UpdateTimed();

        if (micbuf.GetUsed() >= 240) // 10ms worth of teeny micbuf samples
        {
            if (enableAec3)
            {
                int min_tx_chunk = (enableOpus ? 240 : 240);
                short[] drec = new short[min_tx_chunk * 2];

                for (int i = 0; i < 10; ++i){
                    float[] sample = micbuf.ShiftSamples(min_tx_chunk, true);
                    if(sample == null){
                        break;
                    }

                    for(int j = 0; j < min_tx_chunk; ++j) {
                        drec[j * 2] = drec[j * 2 + 1] = Util.FloatToS16(sample[j]);
                    }
                    
                    Aec3.UpdateRecFrame(drec, min_tx_chunk * 2);

                    if(mmvvEngineManager_ != null)
                    {
                        for (int j = 0; j < min_tx_chunk * 2; ++j)
                        {
                            drec[j] = 0;
                        }
                        if (IsTransmitting())
                        {
                            Dictionary<long, SampleBuffer> hintBufs = mmvvEngineManager_.echoCancellerHintBufs;
                            if (hintBufs != null)
                            {
                                foreach (var hintBufKV in hintBufs)
                                {
                                    var hintBuf = hintBufKV.Value;

                                    // AEC - pull EchoCancellerHintSampleBuffer's samples
                                    sample = hintBuf.ShiftSamples(min_tx_chunk, true);

                                    if (mmvvEngineManager_.echoCancellerEnabled && sample != null)
                                    {
                                        for (int j = 0; j < min_tx_chunk; ++j)
                                        {
                                            short val = Util.FloatToS16(sample[j]);
                                            drec[j * 2] += val;
                                            drec[j * 2 + 1] += val;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // AEC - pull samples which has been pushed in ReadMixedPlaybackSamples()s
                        sample = playedbuf.ShiftSamples(min_tx_chunk, true);

                        if(sample != null)
                        {
                            for(int j = 0; j < min_tx_chunk; ++j){
                                drec[j*2] = drec[j*2+1] = Util.FloatToS16(sample[j]);
                            }
                        }
                        else
                        {
                            for (int j = 0; j < min_tx_chunk*2; ++j)
                            {
                                drec[j] = 0;
                            }
                        }
                    }

                    Aec3.UpdateRefFrame(drec, min_tx_chunk * 2);

                    if (mmvvEngineManager_ != null)
                    {
                        enableNoiseSuppression = mmvvEngineManager_.enableNoiseSuppression;
                    }

                    Aec3.Process(100, drec, min_tx_chunk * 2, enableNoiseSuppression);

                    var metrics = Aec3.GetMetrics();

                    echoReturnLoss = metrics.echo_return_loss;
                    echoReturnLossEnhancement = metrics.echo_return_loss_enhancement;
                    echoDelayMs = metrics.delay_ms;

                    sample = new float[min_tx_chunk];

                    for(int j = 0; j < min_tx_chunk; ++j)
                    {
                        sample[j] = Util.S16ToFloat(drec[j*2]);
                    }
                    encodebuf.PushSamples(sample, 0, min_tx_chunk);
                    if (mmvvEngineManager_ != null && mmvvEngineManager_.voiceRecognitionEnabled)
                    {
                        mmvvEngineManager_.PushVoiceRecognitionSamples(min_tx_chunk, drec);
                    }
                }

            }
            else
            {
                float[] sample = micbuf.ShiftSamples((micbuf.GetUsed()), true);
                encodebuf.PushSamples(sample, 0, sample.Length);
            }
        }

        encodebuf.UpdateSpectrum();

        encodebuf.UpdateTimed();

        if (mmvvEngineManager_ != null)
        {
            enableSimpleGainControl = mmvvEngineManager_.enableSimpleGainControl;
        }

        float prevGain = currentGain;

        if (enableSimpleGainControl)
        {
            const float targetPeak = 0.4f;
            currentGain = targetPeak / micbuf.currentPeak;
            if (currentGain > 1.0f)
            {
                currentGain = 1.0f;
            }
        }
        else
        {
            currentGain = 1.0f;
        }

        UpdateNoiseThreshold();
        if (encodebuf.timedMax > inputThres)
        {
            sendEnabledTimer_ = SendEnabledTime;
        }

        toSendLastPoll = toSend;

        if (micLevelMultiplier > 0)
        {
            toSend = HasMic(sendConnectionInfo_.currentUserId)
                        || (castMode == MMVVEngine.CastMode.NEARCAST)
                        || (castMode == MMVVEngine.CastMode.ECHOBACK);
            if (sendVoiceDataDisabled)
            {
                toSend = false;
            }
        }
        else
        {
            toSend = false;
        }
        
        foreach (ConnectionInfo conn in connectionInfos_) {
            if (Mrs3.mrs_connection_is_writable(conn.id, 1024) > 0) {

                // ping 
                if (elapsedTime > conn.lastPingSent + 1.0f)
                {
                    conn.lastPingSent = elapsedTime;
                    ++conn.pingSeq;
                    Client.send_ping(conn.id, conn.pingSeq, (ulong)(conn.lastPingSent * 1000), rttLogMs[0]);
                }

                if (conn.state == State.CONNECTING) {
                    SendJoin(conn);
                    if (enableMemberEvents) {
                        Client.send_request_user_list(conn.id);
                    }
                    conn.state = State.JOIN_SENT;
                }
                else if (conn.state == State.JOIN_SUCCESS) {
                    if (conn.sender && encodebuf.GetUsed() > 0) {
                        if (toSend) {
                            ++debugInfo.toSendCounter;
                            if (enableOpus) {

                                bool needFadeIn = toSendLastPoll ? false : true;

                                int encodeSamples = encodebuf.GetUsed();

                                int _delaySampleNum = 0;
                                if (opusDelay == Enums.Delay.Delay10ms)
                                {
                                    _delaySampleNum = 240;
                                }
                                else if(opusDelay == Enums.Delay.Delay20ms)
                                {
                                    _delaySampleNum = 480;
                                }
                                else if (opusDelay == Enums.Delay.Delay40ms)
                                {
                                    _delaySampleNum = 960;
                                }
                                else if (opusDelay == Enums.Delay.Delay60ms)
                                {
                                    _delaySampleNum = 1440;
                                }
                                switch(samplingRate)
                                {
                                    case Enums.SamplingRate.Sampling08000:
                                        _delaySampleNum /= 3;
                                        break;
                                    case Enums.SamplingRate.Sampling12000:
                                        _delaySampleNum /= 2;
                                        break;
                                    case Enums.SamplingRate.Sampling16000:
                                        _delaySampleNum = (int)(_delaySampleNum / 1.5f);
                                        break;
                                    case Enums.SamplingRate.Sampling24000:
                                        _delaySampleNum = (int)(_delaySampleNum / 1);
                                        break;
                                    case Enums.SamplingRate.Sampling48000:
                                        _delaySampleNum = (int)(_delaySampleNum * 2);
                                        break;
                                }

                                if (_delaySampleNum > 0)
                                {
                                    int times = encodeSamples / _delaySampleNum;
                                    if (mmvvEngineManager_ != null && mmvvEngineManager_.voiceRecognitionEnabled)
                                    {
                                        int voiceDataTryEncodeSamples = _delaySampleNum * times;
                                        mmvvEngineManager_.AddVoiceRecognitionBuffer(voiceDataTryEncodeSamples);
                                    }
                                    if (mmvvEngineManager_ != null && mmvvEngineManager_.serverMixEnabled && mmvvEngineManager_.sendServerMixEnabled && mmvvEngineManager_.echoCancellerEnabled && castMode == MMVVEngine.CastMode.NEARCAST && distanceAttenuationEnabled)
                                    {
                                        for (int i = 0; i < times; i++)
                                        {
                                            short[] dh = new short[_delaySampleNum];
                                            short[] dhServerMix = new short[_delaySampleNum];
                                            if ((i == 0) && needFadeIn)
                                            {
                                                encodebuf.FadeIn(0, 50);
                                            }

                                            float useAudibleDistanceVolume;
                                            float useConversationalDistanceVolume;

                                            // update vad-gain
                                            if (mmvvEngineManager_ != null && mmvvEngineManager_.enableVadGain && enableAec3)
                                            {
                                                var currentVadProb = Aec3.GetVoiceProbability();
                                                if (currentVadProb < 0.99f)
                                                {
                                                    currentVadGain = Mathf.Lerp(currentVadGain, currentVadProb, 0.04f);
                                                }
                                                else
                                                {
                                                    currentVadGain = 1.0f;
                                                }
                                            }
                                            else
                                            {
                                                currentVadGain = 1.0f;
                                            }

                                            useAudibleDistanceVolume = (micLevelMultiplier * prevGain * currentVadGain);
                                            useConversationalDistanceVolume = (micLevelMultiplier * currentGain * currentVadGain);
                                            encodebuf.GetS16ArrayLinearSlope(
                                                dh, 0, _delaySampleNum,
                                                useAudibleDistanceVolume, useConversationalDistanceVolume);

                                            encodebuf.GetS16ArrayLinearSlope(
                                                dhServerMix, 0, _delaySampleNum,
                                                useAudibleDistanceVolume * 0.1f, useConversationalDistanceVolume * 0.1f);

                                            encodebuf.ShiftSamples(_delaySampleNum, true);

                                            if (sendEnabledTimer_ <= 0f)
                                            {
                                                for (int ind = 0; ind < _delaySampleNum; ++ind)
                                                {
                                                    dh[ind] = 0;
                                                    dhServerMix[ind] = 0;
                                                }
                                            }

                                            byte[] encoded = encoders[0].Encode(dh);
                                            byte[] encodedServerMix = encoders[1].Encode(dhServerMix);

                                            CastBytes(encoded, encodedServerMix);
                                        }
                                    }
                                    else
                                    {
                                        for (int i = 0; i < times; i++)
                                        {
                                            short[] dh = new short[_delaySampleNum];
                                            if ((i == 0) && needFadeIn)
                                            {
                                                // Fade in
                                                encodebuf.FadeIn(0, 50);
                                            }

                                            float useAudibleDistanceVolume;
                                            float useConversationalDistanceVolume;

                                            // update vad-gain
                                            if (mmvvEngineManager_ != null && mmvvEngineManager_.enableVadGain && enableAec3)
                                            {
                                                var currentVadProb = Aec3.GetVoiceProbability();
                                                if (currentVadProb < 0.99f)
                                                {
                                                    currentVadGain = Mathf.Lerp(currentVadGain, currentVadProb, 0.04f);
                                                }
                                                else
                                                {
                                                    currentVadGain = 1.0f;
                                                }
                                            }
                                            else
                                            {
                                                currentVadGain = 1.0f;
                                            }

                                            useAudibleDistanceVolume = (micLevelMultiplier * prevGain * currentVadGain);
                                            useConversationalDistanceVolume = (micLevelMultiplier * currentGain * currentVadGain);
                                            encodebuf.GetS16ArrayLinearSlope(
                                                dh, 0, _delaySampleNum,
                                                useAudibleDistanceVolume, useConversationalDistanceVolume);

                                            encodebuf.ShiftSamples(_delaySampleNum, true);

                                            if (sendEnabledTimer_ <= 0f)
                                            {
                                                for (int ind = 0; ind < _delaySampleNum; ++ind)
                                                {
                                                    dh[ind] = 0;
                                                }
                                            }

                                            byte[] encoded = encoders[0].Encode(dh);

                                            CastBytes(encoded, null);
                                        }
                                    }
                                }
                            }
                            else
                            { // no opus
                                byte[] encoded = new byte[encodebuf.GetUsed() * 2];
                                encodebuf.GetBytes(encoded, 0, encodebuf.GetUsed(), inputVolRatio * micLevelMultiplier * currentGain);
                                encodebuf.clear();

                                CastBytes(encoded, null);
                            }

                        }
                        else if (conn.sender) // not to send
                        {
                            encodebuf.clear();
                        }
                    }
                    if (updateAppData_) {
                        SendSetAppData(conn);
                    }
                }
            }
            else if (conn.sender)
            {
                encodebuf?.clear();
            }
        }

        if (!enableMemberEvents) { CheckCleanRoomMembers(); }
        updateAppData_ = false;
    }

    public void CastBytesWithLock(byte[] bytes, ushort seqnum_sub = 0, ushort video_width = 0, ushort video_height = 0)
    {
        lock (MMVVEngine.locker) {
            CastBytes(bytes, null, seqnum_sub, video_width, video_height);
        }
    }

    public void CastBytes(byte[] bytes1, byte[] bytes2, ushort seqnum_sub = 0, ushort video_width = 0, ushort video_height = 0)
    {
        if (sendLossRate > 0)
        {
            if (mwc.NextFloat() < sendLossRate)
            {
                ++debugInfo.totalCastSent;
                ++totalCastSent;
                return;
            }
        }

        ushort seqnum = (ushort)((totalCastSent) & 0xffff);

        if (castMode == CastMode.NEARCAST)
        {
            Client.send_nearcast(sendConnectionInfo_.id, seqnum, seqnum_sub, bytes1);
        }
        else if (castMode == CastMode.ECHOBACK)
        {
            Client.send_echoback(sendConnectionInfo_.id, seqnum, seqnum_sub, video_width, video_height, bytes1);
        }
        else
        {
            Client.send_othercast(sendConnectionInfo_.id, seqnum, seqnum_sub, video_width, video_height, bytes1);
        }

        if (bytes2 != null)
        {
            CastBytesForServerMix(bytes2, seqnum);
        }

        ++debugInfo.totalCastSent;
        debugInfo.totalCastSentBytes += (uint)bytes1.Length;
        ++totalCastSent;
        totalCastSentBytes += (uint)bytes1.Length;
    }

    public void CastBytesForServerMix(byte[] bytes, ushort seqnum)
    {
        if ((useMode == UseMode.Sound) && (mmvvEngineManager_ != null) && (mmvvEngineManager_.serverMixEnabled) && (mmvvEngineManager_.sendServerMixEnabled))
        {
            List<MMVVEngine> targetServerMixMMVVEngines = mmvvEngineManager_.GetServerMixMMVVEngines();

            if (targetServerMixMMVVEngines.Count > 0)
            {
                ushort seqnum_sub = 0;

                foreach (MMVVEngine e in targetServerMixMMVVEngines)
                {
                    Client.send_nearcast(e.sendConnectionInfo_.id, seqnum, seqnum_sub, bytes);
                }
            }
        }
    }

    public void DebugForceCloseConn()
    {
        Delta.Core.Utility.ActionLogger.DebugLog("debugforcecloseconn");
        lock (MMVVEngine.locker) {
            foreach (ConnectionInfo conn in connectionInfos_) {
                if (conn.id != -1) {
                    Mrs3.mrs_connection_close(conn.id);
                    conn.id = -1;
                }
            }
        }
    }

    public void Close()
    {
        lock (MMVVEngine.locker) {
            foreach (ConnectionInfo conn in connectionInfos_) {
                if (conn.id == -1) {
                    Delta.Core.Utility.ActionLogger.DebugLog("mmvv Close: conn is not initialized");
                    continue;
                }
                Delta.Core.Utility.ActionLogger.DebugLog("mmvv.Close: closing.. state:" + conn.state);
                transmission = false;
                if (mmvvEngineManager_ != null)
                {
                    mmvvEngineManager_.RemoveEchoCancellerHintSampleBuffer(conn.id);
                }
                Client.send_leave(conn.id);
                Mrs3.mrs_connection_close(conn.id);
                UnregisterEngine(this);
                conn.id = -1;
            }
        }
    }

    public void ClearRecvBuffer()
    {
        if (recvbufs != null)
        {
            for (int i = 0; i < recvbufs.Length; ++i)
            {
                SampleBuffer rb = recvbufs[i];
                if (rb == null) continue;
                rb.clear();
            }
        }
    }

    public bool IsExistRecvBuffer(uint userid)
    {
        if (recvbufs != null)
        {
            for (int i = 0; i < recvbufs.Length; ++i)
            {
                SampleBuffer rb = recvbufs[i];
                if (rb == null) continue;
                if (rb.speakerUserId == userid)
                {
                    return true;
                }
            }
        }
        return false;
    }

    // find a recvbuffer with fit UID or empty slot
    public int FindRecvBufferIndex(uint userid)
    {
        if (recvbufs != null)
        {
            int ind;
            for (ind = 0; ind < recvbufs.Length; ++ind)
            {
                SampleBuffer rb = recvbufs[ind];
                if (rb == null) continue;
                if (rb.speakerUserId == userid)
                {
                    return ind;
                }
            }
            for (ind = 0; ind < recvbufs.Length; ++ind)
            {
                SampleBuffer rb = recvbufs[ind];
                if (rb == null) continue;
                if (rb.speakerUserId == 0)
                {
                    return ind;
                }
            }
            for (ind = 0; ind < recvbufs.Length; ++ind)
            {
                SampleBuffer rb = recvbufs[ind];
                if (rb == null) continue;
                if (rb.isPersistence == false)
                {
                    return ind;
                }
            }
        }
        return -1;
    }

    public void ReceiveEncodedBytes(uint senderuid, uint senderuser_appintid, ushort seqnum, AudioFormat afmt, byte[] encoded, float monauralVolume, float stereoVolumeL, float stereoVolumeR)
    {
        int recvbufind = FindRecvBufferIndex(senderuid);
        if (recvbufind < 0)
        {
            Delta.Core.Utility.ActionLogger.DebugLog("discarding samples from user:" + senderuid);
            return;
        }

        SampleBuffer r = recvbufs[recvbufind];
        r.monauralVolume = monauralVolume;
        r.stereoVolumes[0] = stereoVolumeL; r.stereoVolumes[1] = stereoVolumeR;

        float[] dh = null;
        if (enableOpus)
        {
            if (r.speakerUserId != senderuid)
            {
                decoders[recvbufind].ResetState();
            }
            decoders[recvbufind].enableRepeatOnPacketLoss = enableRepeatOnPacketLoss;

            if (afmt == AudioFormat.AUDIOFORMAT_OPUS_40MS_24KHZ_MONO)
            {
                dh = decoders[recvbufind].DecodePacketFloat(encoded, seqnum);
            }
            else if (afmt == AudioFormat.AUDIOFORMAT_PCM_S16LE_24KHZ_MONO)
            {
                short[] shbuf = new short[960];
                Util.BytesToS16LE(shbuf, encoded, Mathf.Min(encoded.Length / 2, shbuf.Length));
                dh = new float[960];
                Util.S16ToFloat(dh, shbuf, 0, 0, 960, 1.0f);
            }
            else if (afmt == AudioFormat.AUDIOFORMAT_PCM_S8_24KHZ_MONO)
            {
                sbyte[] sbbuf = System.Array.ConvertAll<byte, sbyte>(encoded, new System.Converter<byte, sbyte>((System.Byte b) => { return (System.SByte)b; })); // https://docs.microsoft.com/ja-jp/dotnet/api/system.array.convertall?view=net-5.0
                dh = new float[960];
                if (sbbuf.Length != dh.Length)
                {
                    System.Array.Resize(ref sbbuf, dh.Length);
                }
                Util.S8ToFloat(dh, sbbuf);
            }
            else if (afmt == AudioFormat.AUDIOFORMAT_PCM_S16_12KHZ_MONO)
            {
                short[] shbuf = new short[480];
                Util.BytesToS16LE(shbuf, encoded, Mathf.Min(encoded.Length / 2, shbuf.Length)); // 480 * 2 bytes
                float[] fbuf = new float[960];
                for (int i = 0; i < 480; ++i)
                {
                    fbuf[i * 2] = fbuf[i * 2 + 1] = Util.S16ToFloat(shbuf[i]);
                }

                float[] fbuf2 = new float[962];
                fbuf2[0] = (prevRecvSamples != null ? prevRecvSamples[958] : 0);
                fbuf2[1] = (prevRecvSamples != null ? prevRecvSamples[959] : 0);
                for (int i = 0; i < 960; ++i)
                {
                    fbuf2[i + 2] = fbuf[i];
                }

                dh = new float[960];
                for (int i = 0; i < 960; ++i)
                {
                    dh[i] = (fbuf2[i] + fbuf2[i + 1] * 2 + fbuf2[i + 2]) / 4;
                }
                prevRecvSamples = fbuf;
            }
        }
        else // not opus
        {
            if (encoded.Length % 2 > 0)
            {
                Delta.Core.Utility.ActionLogger.DebugLog("recv_cast: invalid data len:" + encoded.Length);
                return;
            }
            dh = Util.BytesToFloat(encoded, 0, encoded.Length);
        }
        ReceiveSamples(r, senderuid, senderuser_appintid, seqnum, dh, 1.0f);
    }

    public static bool recvFadeinEnabled = true;

    public void ReceiveSamples(SampleBuffer rb, uint senderuid, uint senderuser_appintid, ushort seqnum, float[] samples, float multiply)
    {
        ulong prevuid = rb.speakerUserId;
        rb.speakerUserId = senderuid;
        rb.speakerAppIntId = senderuser_appintid;

        if (recvFadeinEnabled)
        {
            if (prevuid != rb.speakerUserId)
            {
                int fades = 50;  // in samples

                for (int i = 0; i < fades && i < samples.Length; ++i)
                {
                    float roll = (float)i / fades;
                    samples[i] *= roll;
                }
            }
        }

        rb.PushSamples(samples, 0, samples.Length, multiply, seqnum);

        rb.PushJitterHistory(elapsedTime);

        float currentdb = (float)rb.CalcDecibel();

        if (Util.DecibelToLinear(currentdb) >= inputThres || (prevuid != rb.speakerUserId))
        {
            rb.persistenceTimer = rb.persistenceTime;
        }

        if (senderuid != 0)
        {
            EnsureRoomMember(senderuid, currentdb, null, senderuser_appintid, 3.0f);
        }
    }

    public void EnsureRoomMember(uint uid, float dB, string appuid, uint appuserintid, float expireSec)
    {
        // remove pre-existing member whose UID is not equal to the incoming uid, while the appuserintid matches
        for (int ind = members.Count - 1; ind >= 0; --ind)
        {
            RoomMember m = members[ind];
            if ((m.appUserIntId == appuserintid) && (m.userId != uid))
            {
                members.RemoveAt(ind);
            }
        }

        for (int ind = 0; ind < members.Count; ++ind)
        {
            RoomMember m = members[ind];
            if (m.userId == uid)
            {
                m.currentDecibel = dB;
                if (!string.IsNullOrEmpty(appuid))
                {
                    m.appUserId = appuid;
                }
                m.appUserIntId = appuserintid;
                m.lastActiveAt = elapsedTime;
                return;
            }
        }

        Delta.Core.Utility.ActionLogger.DebugLogFormat(
            "EnsureRoomMember() dictKey={0} : members.Count={1}",
            dictKey_,
            members.Count);

        RoomMember m1 = new RoomMember(uid, dB, appuid, appuserintid);
        members.Add(m1);
        m1.lastActiveAt = elapsedTime;
        m1.expireTimeSec = expireSec;
    }

    public void DeleteRoomMember(uint uid)
    {
        deletedMemberUIds.Add(uid);
        for (int ind = 0; ind < members.Count; ++ind)
        {
            RoomMember m = members[ind];
            if (m.userId == uid)
            {
                m.isDeletedRoomMember = true;   // from roommember
                members.RemoveAt(ind);
                return;
            }
        }
    }

    private void CheckCleanRoomMembers()
    {
        for (int ind = 0; ind < members.Count; ++ind)
        {
            RoomMember m = members[ind];
            if (m.lastActiveAt < (elapsedTime - m.expireTimeSec))
            {
                DeleteRoomMember(m.userId);
                return;
            }
        }
    }

    public void UpdateRoomMemberPosition(uint uid, Vector3 pos)
    {
        for (int ind = 0; ind < members.Count; ++ind)
        {
            RoomMember m = members[ind];
            if (m.userId == uid)
            {
                m.pos = pos;
                return;
            }
        }
    }

    public void ClearMemberCurrentDecibel()
    {
        foreach (RoomMember m in members)
        {
            m.currentDecibel = -100.0f;
        }
    }

    public RoomMember GetRoomMember(uint uid)
    {
        for (int ind = 0; ind < members.Count; ++ind)
        {
            RoomMember m = members[ind];
            if (m.userId == uid)
            {
                return m;
            }
        }
        return null;
    }

    private float GenerateNextSine(float vol)
    {
        float t1 = (float)sineCounter / 25f;
        float t2 = (float)sineCounter / 40f;
        float t3 = (float)sineCounter / 70f;
        float t4 = (float)sineCounter / 150f;
        ++sineCounter;
        return (Mathf.Sin(t1) + Mathf.Sin(t2) + Mathf.Sin(t3) + Mathf.Sin(t4)) / 4f * vol;
    }

    public static float micRecordingPositionStoppedDurationSec = 0f;
    public static string currentMicDevice = null;

    private static AudioClip clip = null;

    public float currentGain = 1.0f;

    private string dictKey_ = "";

    public bool enableRepeatOnPacketLoss = true;

    private static void NetworkThreadFunc()
    {
        Mrs3.mrs_initialize();
        mrsctx = Mrs3.mrs_context_create(MMVVEngine.MMVVEngineNum, 0);

        System.DateTime prevTime = System.DateTime.Now;
        System.DateTime networkThreadFPSUpdated = System.DateTime.Now;
        while (!networkThreadDone)
        {
            System.DateTime currentTime = System.DateTime.Now;
            System.TimeSpan ts = currentTime - prevTime;
            elapsedTime += ts.Milliseconds / 1000f;
            prevTime = currentTime;
            lock (MMVVEngine.locker)
            {
                for(int i = 0; i < engines.Length; ++i)
                {
                    MMVVEngine e = engines[i];
                    if (e != null)
                    {
                        e.ClearMemberCurrentDecibel();
                    }
                }
                Mrs3.mrs_update();
                for (int i = 0; i < engines.Length; ++i)
                {
                    MMVVEngine e = engines[i];
                    if (e != null)
                    {
                        e.Poll();
                    }
                }
            }
            {
                if (networkThreadSleepAuto)
                {
                    ts = System.DateTime.Now - prevTime;
                    networkThreadSleepMS = (int)(networkThreadSleepBaseMS - ts.TotalMilliseconds);
                    if (networkThreadSleepMS < 5)
                    {
                        networkThreadSleepMS = 5;
                    }
                }
                else
                {
                    networkThreadSleepMS = networkThreadSleepBaseMS;
                }
                System.Threading.Thread.Sleep(networkThreadSleepMS);
            }
            {
                System.DateTime now = System.DateTime.Now;
                if ((now - networkThreadFPSUpdated).Seconds >= 1.0f)
                {
                    networkThreadFPSUpdated = now;
                    double elapsedSec = (System.DateTime.Now - prevTime).TotalSeconds;
                    if (elapsedSec > 0f)
                    {
                        networkThreadFPS = (float)(1.0 / elapsedSec);
                    }
                    else
                    {
                        networkThreadFPS = 0f;
                    }
                }
            }
        }
        Mrs3.mrs_finalize();
        Delta.Core.Utility.ActionLogger.DebugLog("networkThreadFunc finished");
    }

    private void SendJoin(ConnectionInfo connectionInfo)
    {
        byte[] app_room_id_array = Encoding.ASCII.GetBytes(appRoomId);
        byte[] app_user_id_array = Encoding.ASCII.GetBytes(appUserId);

        byte optbits = 0;
        if (enableMemberEvents) { optbits |= 0x01; }
        if (skipNearcastDistanceCheck) { optbits |= 0x02; }
        if (enableNearcastPositionChanged) { optbits |= 0x04; }

        Client.send_join(connectionInfo.id, app_room_id_array, app_user_id_array, appUserIntId, optbits, appDataByte_);
        Delta.Core.Utility.ActionLogger.DebugLog("sending join appRoomId:" + appRoomId + " appUserId:" + appUserId + " intid:" + appUserIntId + " encpch:" + enableNearcastPositionChanged);
    }

    private void SendSetAppData(ConnectionInfo connectionInfo)
    {
        Client.send_set_app_data(connectionInfo.id, appDataByte_);
    }

    public void EncodeAppData()
    {
        appDataByte_ = System.Text.Encoding.UTF8.GetBytes(JsonUtility.ToJson(appData_));
        updateAppData_ = true;
    }

    public void SetUserName(string userName)
    {
        appData_.userName = userName;
        EncodeAppData();
    }
    public void SetIsMicMuted(bool isMicMuted)
    {
        appData_.isMicMuted = isMicMuted;
        EncodeAppData();
    }
    public void SetIsCamMuted(bool isCamMuted)
    {
        appData_.isCamMuted = isCamMuted;
        EncodeAppData();
    }
    public void SetIsCamFlip(bool isCamFlipH, bool isCamFlipV)
    {
        appData_.isCamFlipH = isCamFlipH;
        appData_.isCamFlipV = isCamFlipV;
        EncodeAppData();
    }

    public void SendConfigServerMix(ConnectionInfo connectionInfo)
    {
        byte[] payload = Encoding.UTF8.GetBytes("per_user_mix");
        Client.send_config(connectionInfo.id, payload);

        byte[] payload2 = Encoding.UTF8.GetBytes("afmt_s16le_12khz");
        Client.send_config(connectionInfo.id, payload2);

        byte[] payload3 = Encoding.UTF8.GetBytes("backend_mix");
        Client.send_config(connectionInfo.id, payload3);

        connectionInfo.serverMix = true;
    }

    public void SendConfigAudibleDistance(ConnectionInfo connectionInfo)
    {
        MMVVEngine engine = GetEngineByConn(connectionInfo.id);
        if (engine != null)
        {
            float audibleDistance = engine.audibleDistance;
            if ((engine.mmvvEngineManager != null) && engine.mmvvEngineManager.serverMixEnabled)
            {
                audibleDistance = ServerMixAudibleDistance;
            }
            string conf = string.Format("nearcast_radius {0}", audibleDistance);
            byte[] payload = System.Text.Encoding.UTF8.GetBytes(conf);
            Client.send_config(connectionInfo.id, payload);
        }
    }

    private void UpdateNoiseThreshold()
    {
        if (mmvvEngineManager_ != null && mmvvEngineManager_.autoThresholdChangeEnabled && IsTransmitting())
        {
            float currentEnergy = micbuf.timedMax;
            uint currentIndex = audioEnergyIndex_ % AudioEnergyMax;
            uint prevIndex = (audioEnergyIndex_ - 1) % AudioEnergyMax;

            audioEnergys_[currentIndex] = currentEnergy;
            audioEnergyDiffs_[currentIndex] = 0;

            if (audioEnergyIndex_ >= 1)
            {
                float prevEnergy = audioEnergys_[prevIndex];
                float diff = currentEnergy - prevEnergy;
                audioEnergyDiffs_[currentIndex] = diff;

                if (audioEnergyIndex_ >= 2)
                {
                    float prevDiff = audioEnergyDiffs_[prevIndex];
                    if (Mathf.Sign(diff) != Mathf.Sign(prevDiff))
                    {
                        if (Mathf.Sign(diff) < 0)
                        {
                            audioEnergyNoiseMax_ = prevEnergy; // noise frame maybe
                        }
                        else
                        {
                            audioEnergyNoiseMin_ = prevEnergy; // noise frame maybe
                        }
                        if (audioEnergyNoiseMax_ >= 0 && audioEnergyNoiseMin_ >= 0)
                        {
                            var noiseHighAccum = 0f;
                            uint noiseHighNum = 0;
                            for (uint i = 1; i < AudioEnergyNoiseHighMax; ++i)
                            {
                                if (i > audioEnergyNoiseCount_) break;
                                noiseHighAccum += audioEnergyNoiseHighs_[(audioEnergyNoiseCount_ - i) % AudioEnergyNoiseHighMax];
                                ++noiseHighNum;
                            }

                            var noiseHighAverage = 0f;
                            if (noiseHighNum > 0) noiseHighAverage = noiseHighAccum / noiseHighNum;

                            var noiseDiffAccum = 0f;
                            uint noiseDiffNum = 0;
                            for (uint i = 1; i < AudioEnergyNoiseDiffMax; ++i)
                            {
                                if (i > audioEnergyNoiseCount_) break;
                                noiseDiffAccum += audioEnergyNoiseDiffs_[(audioEnergyNoiseCount_ - i) % AudioEnergyNoiseDiffMax];
                                ++noiseDiffNum;
                            }

                            var noiseDiffAverage = 0f;
                            if (noiseDiffNum > 0) noiseDiffAverage = noiseDiffAccum / noiseDiffNum;

                            float currentInputThres = mmvvEngineManager_.GetInputThreshold();
                            if (Mathf.Abs(audioEnergyNoiseMax_ - noiseHighAverage) < 0.05f || audioEnergyNoiseMax_ < currentInputThres)
                            {
                                audioEnergyNoiseDiffs_[audioEnergyNoiseCount_ % AudioEnergyNoiseDiffMax]
                                    = Mathf.Abs(audioEnergyNoiseMax_ - audioEnergyNoiseMin_);
                                audioEnergyNoiseHighs_[audioEnergyNoiseCount_ % AudioEnergyNoiseHighMax]
                                    = audioEnergyNoiseMax_;

                                ++audioEnergyNoiseCount_;
                            }

                            audioEnergyNoiseMax_ = -1;
                            audioEnergyNoiseMin_ = -1;

                            inputThres = noiseHighAverage * SendEnabledTime;
                            if (inputThres < currentInputThres)
                            {
                                inputThres = currentInputThres;
                            }
                        }
                    }
                }
            }

            ++audioEnergyIndex_;
        }
    }

    public void OnJoin(long conn, uint uid)
    {
        Delta.Core.Utility.ActionLogger.DebugLogFormat("MMVVEngine:OnJoin() conn={0} : uid={1}",
                                                        conn, uid);
        ConnectionInfo ci = GetConnectionInfo(conn);
        if (ci != null)
        {
            ci.state = State.JOIN_SUCCESS;
            ci.currentUserId = uid;
            EnsureRoomMember(uid, -100, this.appUserId, this.appUserIntId, 999999.0f);
            UpdateRoomMemberPosition(uid, this.currentPos);

            SendConfigAudibleDistance(ci);

            SyncContext.Post((__) => {
                onJoinChannel?.Invoke();
            }, null);
        }
    }

    public void RegisterOnJoinChannelCallback(UnityAction callback)
    {
        onJoinChannel += callback;
    }

    public int GetConnectionWritable()
    {
        return Mrs3.mrs_connection_is_writable(sendConnectionInfo_.id, 1);
    }

    public void UpdateMicHolders(MicHolder[] holders)
    {
        for (int i = 0; i < holders.Length && i < micHolders.Length; ++i)
        {
            micHolders[i].user_id = holders[i].user_id;
            micHolders[i].app_user_id = System.Text.Encoding.UTF8.GetString(holders[i].app_user_id);
        }

        SyncContext.Post((__) => {
            onMicHoldersUpdate?.Invoke();
        }, null);
    }

    public void RegisterMicHolderUpdateCallback(UnityEngine.Events.UnityAction callback)
    {
        onMicHoldersUpdate += callback;
    }

    public void GetMic(byte index)
    {
        Delta.Core.Utility.ActionLogger.DebugLog("sending getmic " + index);
        Client.send_get_mic(sendConnectionInfo_.id, index);
    }

    public void PutMic(byte index)
    {
        Delta.Core.Utility.ActionLogger.DebugLog("sending putmic " + index);
        Client.send_put_mic(sendConnectionInfo_.id, index);
    }

    public int FindAvailableMic()
    {
        for (int i = 0; i < micHolders.Length; ++i)
        {
            if (micHolders[i].user_id == 0)
            {
                return i;
            }
        }
        return -1;
    }

    public int FindMicHolder(uint uid)
    {
        for (int i = 0; i < micHolders.Length; ++i)
        {
            if (micHolders[i].user_id == uid)
            {
                return i;
            }
        }
        return -1;
    }

    public int FindMicHolder(string app_user_id)
    {
        for (int i = 0; i < micHolders.Length; ++i)
        {
            if (micHolders[i].app_user_id == app_user_id) return i;
        }
        return -1;
    }

    public bool HasMic(uint uid)
    {
        for (int i = 0; i < micHolders.Length; ++i)
        {
            if (micHolders[i].user_id == uid) return true;
        }
        return false;
    }

    public bool HasMic(string app_user_id)
    {
        for (int i = 0; i < micHolders.Length; ++i)
        {
            if (micHolders[i].app_user_id == app_user_id) return true;
        }
        return false;
    }

    public MicHolder_ GetMicHolder(int ind)
    {
        return micHolders[ind];
    }

    public bool IsSending()
    {
        return toSend;
    }

    public string GetMicOwnerCharacterUuid(int micIndex)
    {
        //ユーザーIDに使う変数をキャラクターIDとして使うことでキャラクター識別
        return micHolders[micIndex].app_user_id;
    }

    public int GetTotalSkipSeq()
    {
        int totalSkipSeqnum = 0;
        for (int i = 0; i < decoders.Length; ++i)
        {
            if (decoders[i] != null)
            {
                totalSkipSeqnum += decoders[i].seqnumSkippedCount;
            }
        }
        return totalSkipSeqnum;
    }

    public string GetStatusText()
    {
        int calculatedTotalSkipSeq = GetTotalSkipSeq();
        return " ip:" + serverIp +
                    " writable:" + GetConnectionWritable() +
                    " state:" + connectionInfos_[0].state +
                    " room:" + appRoomId +
                    " uidstr:" + appUserId +
                    " uidint:" + connectionInfos_[0].currentUserId +
                    " micdev:" + currentMicDevice +
                    " mev:" + enableMemberEvents +
                    " ncpc:" + enableNearcastPositionChanged +
                    " ping:" + calcAverageRtt().ToString("F2") +
                    " jitter:" + calcCurrentRttJitter().ToString("F2") + "(" + overallMaxRttJitter.ToString("F2") + ")" +
                    " loss:" + calcPingLossRate().ToString("F2") + "(" + overallMaxPingLossRate.ToString("F2") + ")" +
                    " castmode:" + castMode +
                    " transport:" + connectionInfos_[0].currentConnType +
                    " connTrialInd:" + connectionInfos_[0].connectionTrialIndex +
                    " inputthres:" + inputThres.ToString("F3") +
                    " sending:" + IsSending() +
                    " castrecv:" + totalCastReceived +
                    " castsent:" + totalCastSent +
                    " sent-recv:" + (int)(totalCastSent - totalCastReceived) +
                    " mixedstg:" + totalMixedFrameShortage +
                    " pushpeak:" + micbuf.lastPushPeak.ToString("F3") +
                    " curPeak:" + micbuf.currentPeak.ToString("F3") +
                    " mic:" + lastMicDecibel.ToString("F2") + "dB " +
                    " mul:" + micLevelMultiplier.ToString("F2") +
                    " gain:" + currentGain.ToString("F3") +
                    " mixed[0]:" + lastMixedDecibel[0].ToString("F2") + "dB " +
                    " mixed[1]:" + lastMixedDecibel[1].ToString("F2") + "dB " +
                    " volRatio:" + inputVolRatio.ToString("F2") +
                    " recv[0].used:" + recvbufs[0].GetUsed() +
                    " mixed[0].used:" + mixedbufs[0].GetUsed() +
                    " mixed[1].used:" + mixedbufs[1].GetUsed() +
                    " outSR:" + audioSettingsOutputSampleRate +
                    " ERL: " + echoReturnLoss +
                    " ENH: " + echoReturnLossEnhancement.ToString("F3") +
                    " Edelay: " + echoDelayMs +
                    " NS:" + Aec3.GetNoiseSuppressorDiff().ToString("F3") +
                    " VAD: " + Aec3.GetVoiceProbability().ToString("F3") +
                    " pos: " + currentPos +
                    " skipseq: " + calculatedTotalSkipSeq +
                    " dtcap: " + enableDesktopAudioCapture +
                    " lblv: " + Aec3.GetLoopbackDeviceLevel() +
                    " lbused: " + Aec3.GetLoopbackBufferUsed()
                    ;
    }

    public void NotifyKeyPressed(bool pressed)
    {
        Aec3.NotifyKeyPressed(pressed);
    }

    public void BlockUser(uint uid_to_block)
    {
        Delta.Core.Utility.ActionLogger.DebugLog("BlockUser: uid:" + uid_to_block);
        foreach (ConnectionInfo conn in connectionInfos_) {
            Client.send_block_user_uid(conn.id, uid_to_block);
        }
    }

    public void BlockUser(string uid_to_block)
    {
        Delta.Core.Utility.ActionLogger.DebugLog("BlockUser: str:" + uid_to_block);
        byte[] uid_to_block_array = Encoding.ASCII.GetBytes(uid_to_block);
        foreach (ConnectionInfo conn in connectionInfos_) {
            Client.send_block_user_app_id(conn.id, uid_to_block_array);
        }
    }

    public bool sendVoiceDataDisabled {
        get { return sendVoiceDataDisabled_; }
        set { sendVoiceDataDisabled_ = value; }
    }

    public void ReceivePong(uint seq, ulong ts) {
        uint rttMs = (uint)(elapsedTime * 1000 - ts);

        appendRttMsLog(rttMs);
        appendPongSeqLog(seq);

        mmvvPing = rttMs;
    }

    public class LocationInfo {
        public Vector3 pos;
        public float distance;
        public LocationInfo(Vector3 pos, float distance) {
            this.pos = pos;
            this.distance = distance;
        }
    };
    private Dictionary<uint, LocationInfo> locationInfos_ = null;  // key is appUserIntId.
    private static object lockerLocationInfos = new object();
    public void SetLocationInfos(Dictionary<uint, LocationInfo> locationInfos) {
        lock (lockerLocationInfos) {
            locationInfos_ = locationInfos;
        }
    }

    public Dictionary<uint, LocationInfo> GetLocationInfos() {
        lock (lockerLocationInfos) {
            return locationInfos_;
        }
    }

    List<uint> localMuteUsers_ = new List<uint>();
    static object lockerLocalMuteUsers = new object();

    public void SetLocalMuteUsers(List<uint> localMuteUsers) {
        lock (lockerLocationInfos) {
            localMuteUsers_ = new List<uint>(localMuteUsers);
        }
    }

    public bool IsExistLocalMuteUser(uint appUserIntId) {
        lock (lockerLocalMuteUsers) {
            return localMuteUsers_.Contains(appUserIntId);
        }
    }

    public static AudioClip GetAudioClip() { return clip; }
}
} // namespace mmvv
