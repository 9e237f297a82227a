/*
 * Drives a set of dummy network clients. ServerConnect opens one connection at a time, OnConnect
 * joins each one to a world, and OnJoinedRoom spawns a synced character object whose entry in
 * mapping the rest of the class uses. The shared counter joinCount is raised by the join
 * callbacks. It gates each next connection and serves as the index of the dummy in progress. Each
 * frame Update either gives idle dummies random walk or wait actions through ActionState, or in
 * TrafficTest moves them all along a cube-shaped route, and then sends every dummy's transform and
 * camera IK. In batch mode Awake reads the test setup from command-line arguments before Start
 * connects.
 */
using System.Collections;
using System.Collections.Generic;
using Delta.Avatar.Animation;
using Delta.Network.Container;
using Delta.Network.RealTime;
using Delta.Network.WebRequest;
using Delta.DummyClient;
using iw;
using PelnoTia;
using PelnoTia.VoiceChat;
using static Mrs;
using UnityEngine;

using System;
using System.Linq;

public class DummyTest : MonoBehaviour
{
    /// <summary>
    /// TrafficTest is chosen automatically in batch mode. It switches Update from random per-dummy
    /// actions to a fixed route patrol.
    /// </summary>
    public enum DummyMode
    {
        Default,
        TrafficTest
    }

    /// <summary>
    /// Per-dummy state kept in mapping, keyed by the dummy's spawned sync object. initPos anchors
    /// the patrol route, moveDir is the per-frame step direction and DestinationIndex points into
    /// RoutePoints.
    /// </summary>
    private class DummyInfo
    {
        public IWDummyClient.DummyUnit unit;
        public GameObject EmoteObj;
        public GameObject CameraObj;
        public Vector3 initPos;
        public Vector3 moveDir;
        public int DestinationIndex = 0;
    }

    public DummyMode Mode { get; set; } = DummyMode.Default;
    /// <summary>
    /// Set only after ServerConnect has handled every requested dummy. The interactive GUI clears
    /// it when it makes all units leave.
    /// </summary>
    public bool isConnection { get; private set; } = false;
    public bool inRoom { get; private set; } = false;
    /// <summary>
    /// Set when the avatar is supplied on the command line with -av=.
    /// </summary>
    public bool SkipWeb { get; private set; } = false;
    /// <summary>
    /// Frames counted over the last interval of just over one real second, refreshed in Update.
    /// </summary>
    public int FPS { get; private set; } = 0;
    /// <summary>
    /// World units added per frame along the patrol direction in TrafficTest. It also sets the
    /// arrival tolerance at twice this value.
    /// </summary>
    public float Speed { get; set; } = 1;
    /// <summary>
    /// Degrees per frame that the camera child turns around the vertical axis in TrafficTest.
    /// </summary>
    public float RotateSpeed { get; set; } = 0;

    private IWDummyClient Dummy;

    //Type.Relayは未サポート
    private MrsConnectionType ConnectType = MrsConnectionType.PUN;
    private DummyAccountLogin accountLogins;
    private DummyJsonData dummyJson;
    private DummyGUI dummyGUI;

    private int fpsCount = 0;
    private float lastFPSTime = 0;

    private bool initialConnection = false; //初回の接続が確実にされているか
    private bool reconnectFlag = false;     //この間は再接続処理は行わない
    private bool movestart = false; //ダミープレイヤーが動くかどうかを決めるフラグ

    /// <summary>
    /// Number of dummies whose join attempt has finished, whether joined or refused. It is also the
    /// index of the dummy being connected, used for IDs, login data, server choice and the spawn
    /// grid.
    /// </summary>
    public int joinCount = 0;

    /// <summary>
    /// Connected units, added in OnConnect and removed in OnDisConnect.
    /// </summary>
    private List<IWDummyClient.DummyUnit> units = new List<IWDummyClient.DummyUnit>();
    private Dictionary<MunObjSync, DummyInfo> mapping = new Dictionary<MunObjSync, DummyInfo>();
    /// <summary>
    /// Current action of each dummy by user ID. A missing key tells a running ActionState coroutine
    /// to stop.
    /// </summary>
    private Dictionary<ulong, ActionType> dummyActions = new Dictionary<ulong, ActionType>();
    /// <summary>
    /// The eight corners of a cube with half-size 1, visited in order. Update scales them by 1.5
    /// times IWClient.FarDistance around each dummy's initPos.
    /// </summary>
    private Vector3[] RoutePoints = { new Vector3(1, 1, 1), new Vector3(1, 1, -1), new Vector3(-1, 1, -1), new Vector3(-1, 1, 1), new Vector3(-1, -1, 1), new Vector3(1, -1, 1), new Vector3(1, -1, -1), new Vector3(-1, -1, -1) };

    /// <summary>
    /// These four animator parameter hashes are sent together with initial values in OnJoinedRoom.
    /// </summary>
    private const int walkAnimationHash = 1189052916;
    private const int jumpAnimationHash = 125937960;
    private const int runAnimationHash = 1748754976;
    private const int chairAnimationHash = -1799700313;

    /// <summary>
    /// None marks a dummy as idle so Update picks a new action for it. Update never picks Emotion,
    /// though ActionState handles it.
    /// </summary>
    public enum ActionType
    {
        Wait,
        Move,
        Emotion,
        None
    }
    /// <summary>
    /// How OnConnect spreads batch dummies over worlds: all in WorldID, ten per world, or one per
    /// world.
    /// </summary>
    private enum BatchMode
    {
        Default,
        TenPerWorld,
        OneManWorld
    }
    private class ServerAddr
    {
        public string IP;
        public int Port;
    }
    /// <summary>
    /// Filled from command-line arguments in Awake. startUserID is the user ID of the first dummy,
    /// and later dummies count up from it.
    /// </summary>
    private class BatchSetting
    {
        public BatchMode Mode = BatchMode.Default;
        public int Num = 0;
        public bool Voice = false;
        public float VoicePeriod = 0;
        public ServerAddr Server = new ServerAddr();
        public List<ServerAddr> List = new List<ServerAddr>();
        public ulong startUserID = 1_0000_0000;
        public ulong WorldID = 1;
    }
    private BatchSetting batchSetting = new BatchSetting();
    /// <summary>
    /// Arguments are parsed only in batch mode. Each one is matched by substring and its value read
    /// from a fixed offset, so it is expected in the form "-n=50". A value that fails to parse
    /// throws and ends Awake before the remaining arguments.
    /// </summary>
    private void Awake()
    {
        accountLogins = GetComponent<DummyAccountLogin>();
        dummyJson = GetComponent<DummyJsonData>();
        dummyGUI = GetComponent<DummyGUI>();

        if (Application.isBatchMode)
        {
            // Turning off vsync lets targetFrameRate hold the loop at 60 frames per second. This
            // matters because movement and sync messages happen once per frame.
            QualitySettings.vSyncCount = 0;
            Application.targetFrameRate = 60;
            Mode = DummyMode.TrafficTest;

            string[] args = Environment.GetCommandLineArgs();
            foreach (var str in args)
            {
                if (str.Contains("-m="))
                {
                    // The value is the numeric enum index: 0 Default, 1 TenPerWorld, 2
                    // OneManWorld.
                    batchSetting.Mode = (BatchMode)int.Parse(str.Substring(3));
                    Console.WriteLine("Batch Mode: " + batchSetting.Mode);
                    continue;
                }
                if (str.Contains("-n="))
                {
                    batchSetting.Num = int.Parse(str.Substring(3));
                    // The count also goes into the JSON settings, which ServerConnect and the
                    // movement code read as the number of dummies.
                    dummyJson.settingData.num = batchSetting.Num;
                    Console.WriteLine("Num: " + dummyJson.settingData.num);
                    continue;
                }
                if (str.Contains("-v="))
                {
                    batchSetting.Voice = true;
                    var mvc = (Resources.Load("Mun/munobj vc") as GameObject).GetComponent<NormerelVoice>();
                    // Frame length converted from milliseconds to seconds, so a 20 ms frame gives
                    // 0.02. The argument value is the byte size of the voice buffer.
                    batchSetting.VoicePeriod = (int)mvc.FrameSizeMs / 1000f;
                    voiceData = new byte[int.Parse(str.Substring(3))];
                    Console.WriteLine("Voice : " + batchSetting.VoicePeriod + " s: " + voiceData.Length);
                    continue;
                }
                if (str.Contains("-w="))
                {
                    batchSetting.WorldID = ulong.Parse(str.Substring(3));
                    Console.WriteLine("World: " + batchSetting.WorldID);
                    continue;
                }
                if (str.Contains("-ip="))
                {
                    batchSetting.Server.IP = str.Substring(4);
                    Console.WriteLine("IP: " + batchSetting.Server.IP);
                    continue;
                }
                if (str.Contains("-p="))
                {
                    batchSetting.Server.Port = int.Parse(str.Substring(3));
                    Console.WriteLine("Port: " + batchSetting.Server.Port);
                    continue;
                }
                // Format is host:port pairs joined by '-'. A list takes precedence over the single
                // -ip/-p server, and ServerConnect spreads dummies over it in turn.
                if (str.Contains("-l="))
                {
                    batchSetting.List.Clear();
                    var text = str.Substring(3).Split('-');
                    foreach (var t in text)
                    {
                        var addr = t.Split(':');
                        batchSetting.List.Add(new ServerAddr { IP = addr[0], Port = int.Parse(addr[1]) });
                    }
                    Console.WriteLine("List: " + batchSetting.List.Count);
                    continue;
                }
                if (str.Contains("-s="))
                {
                    Speed = float.Parse(str.Substring(3));
                    Console.WriteLine("Speed: " + Speed);
                    continue;
                }
                if (str.Contains("-r="))
                {
                    RotateSpeed = float.Parse(str.Substring(3));
                    Console.WriteLine("RotateSpeed: " + RotateSpeed);
                    continue;
                }
                if (str.Contains("-g="))
                {
                    dummyJson.settingData.spawnGridSize = float.Parse(str.Substring(3));
                    Console.WriteLine("Grid: " + dummyJson.settingData.spawnGridSize);
                    continue;
                }
                if (str.Contains("-sp="))
                {
                    // Expects three comma-separated floats, x,y,z.
                    var arg = str.Substring(4).Split(',');
                    dummyJson.settingData.spawnPoint = new Vector3(float.Parse(arg[0]), float.Parse(arg[1]), float.Parse(arg[2]));
                    Console.WriteLine("Start Point: " + dummyJson.settingData.spawnPoint);
                    continue;
                }
                if (str.Contains("-web="))
                {
                    WebRequestManager.SetReviewUrl(str.Substring(5));
                    Console.WriteLine("Web: " + WebRequestManager.URL);
                    continue;
                }
                if (str.Contains("-av="))
                {
                    SkipWeb = true;
                    // Format is code,version.
                    var avatar = str.Substring(4).Split(',');
                    accountLogins.OriginalAvatar = new AvatarInfo { binaryCode = avatar[0], binaryVersion = int.Parse(avatar[1]) };
                    Console.WriteLine("Avatar: " + accountLogins.OriginalAvatar.binaryCode + " v: " + accountLogins.OriginalAvatar.binaryVersion);
                    continue;
                }
            }
        }
    }
    void Start()
    {
        // The protocol from ServerSettings replaces the PUN default before any connection starts.
        var cfg = Resources.Load("ServerSettings") as ServerSettings;
        ConnectType = cfg.HostProtocol;

        Dummy = GetComponent<IWDummyClient>();
        // These client events are static, so OnDestroy removes the same handlers to stop calls
        // into a destroyed component.
        IWDummyClient.OnConnect += OnConnect;
        IWDummyClient.OnDisConnect += OnDisConnect;
        IWDummyClient.OnError += OnError;
        IWDummyClient.OnJoinRoom += OnJoinedRoom;
        IWDummyClient.OnLeftRoom += OnLeftRoom;
        IWDummyClient.OnJoinRoomFailed += OnJoinRoomFailed;

        // Nearcasts are raised for every MunObjSync, and DummyNearcast forwards only those
        // belonging to dummies.
        MunObjSync.OnNearcast += DummyNearcast;

        StartCoroutine(ServerConnect());
    }

    void OnDestroy()
    {
        IWDummyClient.OnConnect -= OnConnect;
        IWDummyClient.OnDisConnect -= OnDisConnect;
        IWDummyClient.OnError -= OnError;
        IWDummyClient.OnJoinRoom -= OnJoinedRoom;
        IWDummyClient.OnLeftRoom -= OnLeftRoom;
        IWDummyClient.OnJoinRoomFailed -= OnJoinRoomFailed;

        MunObjSync.OnNearcast -= DummyNearcast;
    }

    /// <summary>
    /// Looks up the dummy that owns the sync object and sends the data through its unit. update_pos
    /// selects the variant that also carries the object's transform. Objects not in mapping are
    /// ignored.
    /// </summary>
    void DummyNearcast(MunObjSync sync, ushort offset, float pf, byte[] data, bool update_pos, bool broadcast)
    {
        if (mapping.ContainsKey(sync))
        {
            if (update_pos)
            {
                Dummy.EntityNearcastPosition(mapping[sync].unit, sync.EntityID, sync.transform, offset, pf, data, broadcast);
            }
            else
            {
                Dummy.EntityNearcast(mapping[sync].unit, sync.EntityID, offset, pf, data, broadcast);
            }
        }
    }

    void Update()
    {
        // The tool counts as in-room only when every requested dummy has joined or been refused.
        // A partial disconnect does not lower joinCount, so this can stay true afterwards.
        inRoom = dummyJson ? joinCount == dummyJson.settingData.num : false;

        // The GUI connect flag drives disconnect and reconnect only in interactive mode.
        if (!Application.isBatchMode && dummyJson && accountLogins)
        {
            // Switching the GUI flag off while connected makes every unit leave. It also resets
            // joinCount, so a later reconnect starts again from the first login entry.
            if (!dummyGUI.mrsConnectFlag && isConnection)
            {
                for (int i = 0; i < units.Count; i++)
                {
                    Dummy.Leave(units[i], true);
                }
                joinCount = 0;
                isConnection = false;
            }
            else if (dummyGUI.mrsConnectFlag && joinCount == 0 && initialConnection && !reconnectFlag)
            {
                // reconnectFlag keeps this branch from starting a new ServerConnect on every
                // frame. ServerConnect clears the flag once its loop finishes.
                StartCoroutine(ServerConnect());
                reconnectFlag = true;
            }
        }

        float time = Time.realtimeSinceStartup;

        if (Mode == DummyMode.Default)
        {
            // In Default mode each idle dummy in the room gets a new action. Random.Range(1, 100)
            // returns 1 to 99, so 50 of the 99 values choose Move and the rest choose Wait.
            for (int i = 0; i < units.Count; i++)
            {
                if (units[i].inRoom && dummyJson && dummyActions.ContainsKey(units[i].UserID))
                {
                    if (dummyActions[units[i].UserID] == ActionType.None)
                    {
                        if (UnityEngine.Random.Range(1, 100) <= 50)
                        {
                            // ActionState sets the state before its first yield, so the same dummy
                            // is not picked again on the next frame.
                            StartCoroutine(ActionState(units[i], ActionType.Move));
                        }
                        else
                        {
                            StartCoroutine(ActionState(units[i], ActionType.Wait));
                        }

                    }
                }
            }
        }
        else if (movestart) //ダミープレイヤーが決められた位置に入ったら動かす
        {
            foreach (var elem in mapping)
            {
                var sync = elem.Key;
                var info = elem.Value;

                // Movement is per frame and not scaled by time. The first step uses RoutePoints[0]
                // unnormalized, so it moves √3 times Speed straight along the diagonal toward the
                // first corner. After each arrival the direction is normalized.
                sync.transform.position += info.moveDir * Speed;

                // With FarDistance 10, for example, corner (1,1,-1) lies 15 units from initPos on
                // each axis.
                Vector3 destination = info.initPos + RoutePoints[info.DestinationIndex] * IWClient.FarDistance * 1.5f;
                // The tolerance of two steps keeps a step from passing the corner unnoticed. The
                // index then wraps from 7 back to 0.
                if (Vector3.Distance(sync.transform.position, destination) < Speed * 2)
                {
                    info.DestinationIndex = (info.DestinationIndex + 1) % RoutePoints.Length;
                    destination = info.initPos + RoutePoints[info.DestinationIndex] * IWClient.FarDistance * 1.5f;
                    info.moveDir = (destination - sync.transform.position).normalized;
                }

                info.CameraObj.transform.Rotate(Vector3.up, RotateSpeed);
            }
        }

        // Every dummy sends its transform and camera IK each frame in both modes, including
        // dummies whose object is inactive.
        foreach (var elem in mapping)
        {
            var sync = elem.Key;
            var info = elem.Value;

            sync.RpcSend_TransformSync(sync.transform, dummyJson.settingData.height, MunObjSync.MoveType.Walk);
            sync.RpcSend_IKSync(info.CameraObj.transform, null, null, null, null);
        }

        fpsCount++;
        // Time is realtimeSinceStartup, so this measures real frames per second whatever the
        // timeScale.
        if (time - lastFPSTime > 1)
        {
            FPS = fpsCount;
            fpsCount = 0;
            lastFPSTime = time;
        }
    }

    /// <summary>
    /// Runs as each connection opens and sends the join. The dummy's index is joinCount, which only
    /// rises later in OnJoinedRoom or OnJoinRoomFailed.
    /// </summary>
    void OnConnect(IWDummyClient.DummyUnit unit)
    {
        Console.WriteLine("OnConnect: " + unit.conn);

        ulong worldID = 1;
        ulong userID = 1;
        ulong authenticity = 1;

        if (Application.isBatchMode)
        {

            switch (batchSetting.Mode)
            {
                case BatchMode.Default:
                    {
                        worldID = batchSetting.WorldID;
                        break;
                    }
                case BatchMode.OneManWorld:
                    {
                        // Example with WorldID 1 and joinCount 23: OneManWorld puts the dummy in
                        // world 25, TenPerWorld puts it in world 4, and its user ID is startUserID
                        // plus 23.
                        worldID = batchSetting.WorldID + (ulong)(joinCount + 1);
                        break;
                    }
                case BatchMode.TenPerWorld:
                    {
                        worldID = batchSetting.WorldID + (ulong)((joinCount / 10) + 1);
                        break;
                    }
            }
            // OnConnect reads joinCount, which advances in OnJoinedRoom or OnJoinRoomFailed. IDs
            // stay unique because ServerConnect never has more than one connection pending.
            userID = batchSetting.startUserID + (ulong)joinCount;
            authenticity = userID;
        }
        else
        {
            // Interactive dummies use the selected room and the login entry at joinCount, so
            // loginDatas needs at least num entries.
            worldID = ulong.Parse(accountLogins.SelectRoom.roomId.ToString());
            userID = (ulong)accountLogins.loginDatas[joinCount].characterId;
            authenticity = accountLogins.loginDatas[joinCount].accessKey;
        }
        Dummy.Join(unit, worldID, userID, authenticity, 0xac, 0x3ba);

        // Each user ID can be tracked only once, and OnDisConnect removes it again.
        dummyActions.Add(userID, ActionType.None);
        units.Add(unit);
    }

    /// <summary>
    /// Removing the action entry stops this dummy's ActionState coroutine at its next check. The
    /// sync object is found by entity ID and destroyed.
    /// </summary>
    void OnDisConnect(IWDummyClient.DummyUnit unit)
    {
        Console.WriteLine("OnDisConnect: " + unit.conn);
        dummyActions.Remove(unit.UserID);
        units.Remove(unit);
        // SingleOrDefault returns null when no object matches, and the Unity bool check then skips
        // the removal.
        MunObjSync pair = mapping.Keys.SingleOrDefault(k => k.EntityID == unit.PlayerEntityID);
        if (pair)
        {
            mapping.Remove(pair);
            Destroy(pair.gameObject);
        }
    }

    void OnJoinedRoom(IWDummyClient.DummyUnit unit)
    {
        Console.WriteLine("OnJoinedRoom user: " + unit.UserID + " entity: " + unit.PlayerEntityID);

        GameObject normerelObj = GameObject.Instantiate(Resources.Load("Mun/munobj vc"), Vector3.zero, Quaternion.identity) as GameObject;
        var sync = normerelObj.GetComponent<MunObjSync>();
        sync.EntityID = unit.PlayerEntityID;
        sync.EntityType = MunObjSync.ENTITY_TYPE.OtherPlayerCharacter;

        DummyInfo info = new DummyInfo();
        info.unit = unit;
        unit.Sync = sync;

        // Default mode scatters dummies within ±spawnThreshold of spawnPoint on x and z, keeps
        // spawnPoint.y and gives each a random yaw.
        if (Mode == DummyMode.Default)
        {
            info.initPos = dummyJson.settingData.spawnPoint;
            info.initPos.x = UnityEngine.Random.Range(dummyJson.settingData.spawnPoint.x - dummyJson.settingData.spawnThreshold, dummyJson.settingData.spawnPoint.x + dummyJson.settingData.spawnThreshold);
            info.initPos.z = UnityEngine.Random.Range(dummyJson.settingData.spawnPoint.z - dummyJson.settingData.spawnThreshold, dummyJson.settingData.spawnPoint.z + dummyJson.settingData.spawnThreshold);
            sync.transform.rotation = Quaternion.Euler(0, UnityEngine.Random.Range(0, 360), 0);
        }
        else
        {
            // TrafficTest uses a square grid with side ceil(sqrt(num)), where joinCount gives the
            // row on x and the column on z. For example, num 10 gives side 4, so dummy 5 sits one
            // grid step along x and one along z from spawnPoint.
            int gridsize = Mathf.CeilToInt(Mathf.Sqrt(dummyJson.settingData.num));
            info.initPos = new Vector3(dummyJson.settingData.spawnGridSize * (joinCount / gridsize) + dummyJson.settingData.spawnPoint.x, dummyJson.settingData.spawnPoint.y, dummyJson.settingData.spawnGridSize * (joinCount % gridsize) + dummyJson.settingData.spawnPoint.z);
            info.moveDir = RoutePoints[info.DestinationIndex];
        }

        sync.transform.position = info.initPos;

        // The object is hidden, but its transform still moves and feeds the sync messages in
        // Update.
        sync.gameObject.SetActive(false);
        // The emote and camera children follow the body because they are parented. The camera
        // child at head height is what Update rotates and sends as IK.
        info.EmoteObj = new GameObject("Emote");
        info.EmoteObj.transform.position = sync.transform.position + new Vector3(0, dummyJson.settingData.height + 0.4f, 0);
        info.EmoteObj.transform.parent = sync.transform;

        info.CameraObj = new GameObject("Camera");
        info.CameraObj.transform.position = sync.transform.position + new Vector3(0, dummyJson.settingData.height, 0);
        info.CameraObj.transform.parent = sync.transform;

        // From here on, Update and DummyNearcast handle this object.
        mapping.Add(sync, info);
        sync.RpcSend_CharacterCreate(accountLogins.OriginalAvatar.binaryVersion, accountLogins.OriginalAvatar.binaryCode);

        //マイクオフのアイコンをだす(RPC)
        sync.RpcSend_MicIcon(false);
        //カメラオフのアイコンをだす(RPC)
        sync.RpcSend_CamIcon(true);

        if (Application.isBatchMode)
        {
            // Batch GUIDs and names are built from joinCount, such as Dummy0 and Dummy1.
            sync.RpcSend_CharacterInfo("dummy_guid" + joinCount.ToString(), "Dummy" + joinCount.ToString(), "comment", (int)unit.UserID);
        }
        else
        {
            sync.RpcSend_CharacterInfo(accountLogins.loginDatas[joinCount].characterUuid, accountLogins.userNames[joinCount], "comment", (int)unit.UserID);
        }

        //初期状態
        //アニメーションパラメータを同期（ですが初期値でもあるため、リストにいれておかなくてもOK）
        sync.RpcSend_MotionParams(
            new AnimationParameter[]{
                new AnimationParameter(
                    jumpAnimationHash,
                    AnimationParameter.Type.Bool,
                    true),
                new AnimationParameter(
                    runAnimationHash,
                    AnimationParameter.Type.Bool,
                    true),
                new AnimationParameter(
                    walkAnimationHash,
                    AnimationParameter.Type.Int,
                    true),
                //座りアニメーション
                new AnimationParameter(
                    chairAnimationHash,
                    AnimationParameter.Type.Bool,
                    true)}
                , new System.Object[] { false, false, 1, false }
            );

        // Incrementing last keeps joinCount equal to this dummy's index for everything above. The
        // change also releases ServerConnect to open the next connection.
        joinCount++;
        movestart = joinCount == dummyJson.settingData.num;
    }
    void OnLeftRoom(IWDummyClient.DummyUnit unit)
    {
        Debug.Log("OnLeftRoom: " + unit.UserID);
    }
    void OnError(IWDummyClient.DummyUnit unit, MrsConnectionError error)
    {
        Debug.Log("OnError: " + unit.conn + " code: " + error);
    }

    /// <summary>
    /// A refused join counts as finished, so ServerConnect moves on and movestart can still be
    /// reached. No object is spawned.
    /// </summary>
    void OnJoinRoomFailed(IWDummyClient.DummyUnit unit, ResultCode code)
    {
        Debug.Log("OnJoinRoomFailed: " + unit.conn + " code: " + code);
        joinCount++;
        movestart = joinCount == dummyJson.settingData.num;
    }

    IEnumerator ServerConnect()
    {
        //サーバー接続とルーム参加
        yield return new WaitUntil(() => accountLogins && accountLogins.loginFlag && !isConnection && dummyGUI && dummyGUI.mrsConnectFlag && dummyJson);

        // Opens one connection per requested dummy. The earlier wait holds the loop until login,
        // the GUI flag and the components are ready and no connection set is active.
        for (int i = 0; i < dummyJson.settingData.num; i++)
        {
            int check = joinCount;
            if (Application.isBatchMode)
            {
                if (batchSetting.List.Count > 0)
                {
                    // With a server list, dummies go round-robin by joinCount. With three servers,
                    // for example, dummy 4 goes to the second one.
                    Dummy.ConnectServer(ConnectType, batchSetting.List[joinCount % batchSetting.List.Count].IP, (ushort)batchSetting.List[joinCount % batchSetting.List.Count].Port, 20000u);
                }
                else
                {
                    Dummy.ConnectServer(ConnectType, batchSetting.Server.IP, (ushort)batchSetting.Server.Port, 20000u);
                }
            }
            else
            {
                // Host and port come from the dummy's own login entry, and the timeout comes from
                // the settings.
                Dummy.ConnectServer(ConnectType, accountLogins.loginDatas[joinCount].accessHost, ushort.Parse(accountLogins.loginDatas[joinCount].accessPort), dummyJson.settingData.timeout_msec);
            }

            // Connections are strictly one at a time: the loop only moves on once OnJoinedRoom
            // or OnJoinRoomFailed bumps joinCount.
            yield return new WaitUntil(() => check != joinCount);
        }

        // Marks the set as connected. Clearing reconnectFlag lets Update start another reconnect
        // after a later disconnect.
        isConnection = true;
        initialConnection = true;
        if (reconnectFlag)
        {
            reconnectFlag = false;
        }
    }

    /// <summary>
    /// Runs one action for a dummy and then marks it None so Update chooses the next. The coroutine
    /// checks that the dummy still exists before it starts and after each yield.
    /// </summary>
    IEnumerator ActionState(IWDummyClient.DummyUnit unit, ActionType actionType)
    {
        if (!dummyActions.ContainsKey(unit.UserID)) yield break;
        dummyActions[unit.UserID] = actionType;
        switch (actionType)
        {
            case ActionType.Wait:
                {
                    yield return new WaitForSeconds(15);
                    break;
                }
            case ActionType.Move:
                {
                    // Move turns the dummy to a random yaw and walks it 1.5 units forward.
                    unit.Sync.transform.rotation = Quaternion.Euler(0, UnityEngine.Random.Range(0, 360), 0);
                    var rotation = Quaternion.Euler(new Vector3(0, unit.Sync.transform.eulerAngles.y, 0));
                    Vector3 endPos = (rotation * Vector3.forward).normalized * 1.5f + unit.Sync.transform.position;
                    float timer = 0;
                    float ratio = 0;
                    // Each frame lerps from the current position with ratio elapsed/3, capped at
                    // 1. After 3 s the ratio reaches 1, the dummy lands exactly on endPos and the
                    // loop exits without yielding, then pauses for 3 s.
                    while (ratio != 1)
                    {
                        if (!dummyActions.ContainsKey(unit.UserID)) yield break;
                        timer += Time.deltaTime;
                        ratio = timer / 3;
                        if (ratio >= 1) ratio = 1;
                        unit.Sync.transform.position = Vector3.Lerp(unit.Sync.transform.position, endPos, ratio);
                        if (ratio != 1) yield return null;
                    }
                    yield return new WaitForSeconds(3);
                    break;
                }
            case ActionType.Emotion:
                {
                    // Random.Range with int arguments excludes the maximum, so this gives 0 or 1.
                    var animationType = UnityEngine.Random.Range(0, 2);
                    DummyInfo info = mapping.Values.SingleOrDefault(v => v.unit == unit);
                    if (info != null) unit.Sync.RpcSend_EmoteAction(animationType, 2, info.EmoteObj.transform); //エモート、ジェスチャー発火
                    yield return new WaitForSeconds(6);
                    break;
                }
        }
        // The dummy may have disconnected during the wait.
        if (!dummyActions.ContainsKey(unit.UserID)) yield break;
        dummyActions[unit.UserID] = ActionType.None;
    }

    //ボイスデータ関連
    float lastVoiceTime = 0;
    byte[] voiceData;    // 送信するボイスデータの実体
}
