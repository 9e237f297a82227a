/*
 * Connects the client to a real-time server, joins a world room on it, and sets up the per-world
 * services once the join succeeds. Connection or Standby starts a coroutine that picks the host
 * and ports, waits for room info, and then connects. The OnConnect handler joins the room name
 * kept in oldRoomName, and OnJoinedRoom runs the long world setup. The handlers share several
 * fields: currentConnectionType steps through port sets on OnConnectionNotFound, and joinedRoom_
 * separates a first entry from a rejoin. lastResultCode picks the error popup, and
 * reconnectingDialog holds the reconnect popup. Handlers are attached in Start and removed in
 * OnDestroy.
 */
using PelnoTia;
using UnityEngine;


using iw;
using static Mrs;
using ResultCode = iw.ResultCode;
using System.Collections;
using Delta.VtClient;
using Delta.Core.Language;
using Delta.Sound;
using cyvevik;
using Delta.Core.Utility;
using Delta.Avatar;
using Delta.Core.Test;
using System;
using Delta.Device;
using Delta.Ui.Common;
using Delta.Ui;
using Delta.Ui.World;
using Delta.Network.WebRequest;
using Delta.Network.Container;
using Delta.Network.Thumbnail;
using Delta.Avatar.Animation;
using Delta.Ui.GameMenu;
using Delta.Avatar.Default;

namespace Delta.Network.RealTime
{
    public class FrontierNetworkManager : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Start, so it stays null until this component's first Start has run.
        /// </summary>
        public static FrontierNetworkManager Instance;

        /// <summary>
        /// When false, Standby, Connection and DisConnection return at once and make no server or
        /// room calls.
        /// </summary>
        [SerializeField]
        private bool networkJoin;

        /// <summary>
        /// Room to join once the server connection is up. OnConnect joins nothing while it is
        /// empty. Room_Join parses it as a ulong world id and compares it with a newly requested
        /// name to skip rejoining the same room.
        /// </summary>
        private string oldRoomName = "";
        private ServerSettings serverSettings;
        /// <summary>
        /// Port set currently being tried. Normal uses the single port from serverSettings. Each
        /// OnConnectionNotFound moves it to the next enum value until MAX.
        /// </summary>
        private RealtimeConst.CONNECTION_TYPE currentConnectionType;
        /// <summary>
        /// Popup opened on the first reconnect try. It is cleared by OnJoinedRoom, by Update once
        /// an error popup is up, or by its own leave callback. While it is set, OnReconnectTry
        /// opens no second popup.
        /// </summary>
        private PopupBase reconnectingDialog = null;
        /// <summary>
        /// False until an OnJoinedRoom finishes and again after DisConnection. The WorldJoinSetUp
        /// calls receive it while it still holds the value from before the current join, so false
        /// means a first entry and true means a rejoin.
        /// </summary>
        private bool joinedRoom_ = false;
        /// <summary>
        /// Reset to success by Connection and overwritten by OnJoinRoomFailed.
        /// OnInvalidDisconnected reads it to choose the message and the buttons of the error popup.
        /// </summary>
        private ResultCode lastResultCode = ResultCode.RESULTCODE_SUCCESS;

        [Header("テキストチャットコマンドによる強制移動フラグ")]
        [SerializeField]
        bool forcedMoveFlag = false;
        public bool setForcedMoveFlag { set { forcedMoveFlag = value; } }
        /// <summary>
        /// Name of a scene object whose position and rotation are copied to the avatar after a
        /// ticket-flow join. It is cleared at the end of every ticket-flow join, whether or not a
        /// match was found.
        /// </summary>
        public string joinSpawnObjName = "";

        private void Start()
        {
            // The handlers below are attached here, so IWClient events raised before this Start
            // are not seen by this component.
            Instance = this;
            serverSettings = Resources.Load("ServerSettings") as ServerSettings;

            // IWClient exposes these as static events, so each subscription must be undone in
            // OnDestroy. Otherwise the static event would keep calling into a destroyed component.
            IWClient.OnConnect += OnConnect;
            IWClient.OnDisConnect += OnDisConnect;
            IWClient.OnError += OnError;
            IWClient.OnInvalidDisconnected += OnInvalidDisconnected;
            IWClient.OnJoinRoom += OnJoinedRoom;
            IWClient.OnLeftRoom += OnLeftRoom;
            IWClient.OnJoinRoomFailed += OnJoinRoomFailed;
            IWClient.OnOtherDisconnected += OnOtherDisconnected;
            IWClient.OnOtherJoinRoom += OnOtherJoinRoom;
            IWClient.OnConnectionNotFound += OnConnectionNotFound;
            IWClient.OnRecconectTry += OnReconnectTry;
        }

        private void OnDestroy()
        {
            // Mirrors Start one for one; a handler added there must also be removed here.
            IWClient.OnConnect -= OnConnect;
            IWClient.OnDisConnect -= OnDisConnect;
            IWClient.OnError -= OnError;
            IWClient.OnInvalidDisconnected -= OnInvalidDisconnected;
            IWClient.OnJoinRoom -= OnJoinedRoom;
            IWClient.OnLeftRoom -= OnLeftRoom;
            IWClient.OnJoinRoomFailed -= OnJoinRoomFailed;
            IWClient.OnOtherDisconnected -= OnOtherDisconnected;
            IWClient.OnOtherJoinRoom -= OnOtherJoinRoom;
            IWClient.OnConnectionNotFound -= OnConnectionNotFound;
            IWClient.OnRecconectTry -= OnReconnectTry;
        }

        private void Update()
        {
            // Polled every frame because the error popup can be opened from anywhere. Clearing the
            // reference also lets a later reconnect try open a fresh popup once the error popup is
            // gone.
            if (ErrorPopup.IsShowErrorPopup() && reconnectingDialog != null)
            {
                reconnectingDialog.Close();
                reconnectingDialog = null;
            }
        }

        private void SetDebugLogString(string s)
        {
            // Falls back to the Unity console whenever DebugOutText reports that it did not take
            // the text.
            if (!DebugOutText.Instance.SetText(s))
            {
                Debug.Log(s);
            }
        }

        /// <summary>
        /// ロビー待機
        /// </summary>
        public void Standby()
        {
            // Connects to the server without naming a room. OnConnect then joins only what
            // oldRoomName already holds, which stays empty until Connection or Room_Join sets it.
            if (!networkJoin)
            {
                return;
            }
            Server_Join();
        }

        /// <summary>
        /// 部屋接続
        /// </summary>
        /// <param name="name"></param>
        /// <param name="num"></param>
        public void Connection(string name, int num = 20)
        {
            // lastResultCode is reset even when networkJoin is off, so a stale failure code does
            // not carry into the next attempt.
            ActionLogger.Message($"Connection() : 1");
            lastResultCode = ResultCode.RESULTCODE_SUCCESS;
            Debug.Log("FrontierNetworkManager.Connection");
            Debug.Log("FrontierNetworkManager.networkJoin " + networkJoin.ToString());
            if (!networkJoin)
            {
                return;
            }
            Debug.Log("FrontierNetworkManager.IWClient.isConnect " + IWClient.Instance.isConnect.ToString());

            ActionLogger.Message($"Connection() : 2");
            // Not connected: the name is stored and only the server connection is started. The
            // room join happens later, when OnConnect calls Room_Join(oldRoomName).
            if (!IWClient.Instance.isConnect)
            {
                ActionLogger.Message($"Connection() : 2-1");
                oldRoomName = name;
                Server_Join();
                ActionLogger.Message($"Connection() : 2-2");
                return;
            }
            else
            {
                ActionLogger.Message($"Connection() : 3");
                // Room_Join returns false only when the server is not connected. In that case the
                // whole server connection is restarted through Server_StateConnect.
                if (!Room_Join(name, num))
                {
                    ActionLogger.Message($"Connection() : 3-1");
                    Server_StateConnect();
                    ActionLogger.Message($"Connection() : 3-2");
                }
            }
            ActionLogger.Message($"Connection() : 4");
        }

        /// <summary>
        /// 部屋切断
        /// </summary>
        public void DisConnection()
        {
            Debug.Log("FrontierNetworkManager.Disconnection");
            if (!networkJoin)
            {
                return;
            }
            // The room is left before the server is dropped, because Room_DisConect does nothing
            // once the client is no longer in a room.
            Room_DisConect();
            Server_Disconnect();

            SingletonMonoBehaviour<AnimationEventManager>.Instance.StopAllApplauseSe();
            SingletonMonoBehaviour<LoudSpeakerVoiceChatManager>.Instance.WorldLeave();
            SingletonMonoBehaviour<FacePictureLoader>.Instance.WorldLeave();
            SingletonMonoBehaviour<VideoManager>.Instance.WorldLeave();
            SingletonMonoBehaviour<ImageDistribution.ImageDistributionServiceManager>.Instance.WorldLeave();
            SingletonMonoBehaviour<ARServiceManager>.Instance.WorldLeave();

            // With this false, the next OnJoinedRoom treats the entry as a first join and opens
            // the chat log again.
            joinedRoom_ = false;
        }

        private void Server_Join(RealtimeConst.CONNECTION_TYPE connectionType = RealtimeConst.CONNECTION_TYPE.Normal)
        {
            // The coroutine runs over later frames, so this returns before any connection has been
            // attempted.
            StartCoroutine(Server_Join_Coroutine(connectionType));
        }

        private IEnumerator Server_Join_Coroutine(RealtimeConst.CONNECTION_TYPE connectionType = RealtimeConst.CONNECTION_TYPE.Normal)
        {
            // Stored here so that OnConnectionNotFound advances from the type actually being
            // tried.
            currentConnectionType = connectionType;
            Debug.Log("src port : " + currentConnectionType);
            MrsConnectionType protocol = serverSettings.HostProtocol;
            //接続先のアドレスとポートを代入
            string addr =
                serverSettings.HostType == ServerSettings.HostingOption.OfficialServer ? 
                (connectionType != RealtimeConst.CONNECTION_TYPE.Normal && !string.IsNullOrEmpty(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.accessWsHost)) ? 
                SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.accessWsHost : SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.accessHost : 
                serverSettings.SelfServerAddress;

            // ushort.Parse throws for a non-numeric accessPort or one above 65535, which ends the
            // coroutine before any connect call.
            ushort port = 
                serverSettings.HostType == ServerSettings.HostingOption.OfficialServer ? 
                    ushort.Parse(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.accessPort) : 
                    serverSettings.SelfServerPort;

            Debug.Log("Connect " + serverSettings.HostType);
            // Normal builds one entry from the chosen port and the configured protocol. Other
            // types take their port list from ConnectionData.connectionPorts and ignore the port
            // computed above.
            PortData[] portData =
                currentConnectionType == RealtimeConst.CONNECTION_TYPE.Normal
                  ? new PortData[] { new PortData() { port = port, type = protocol } }
                  : ConnectionData.connectionPorts[currentConnectionType];

            // 想定外のシーン読み込みが走っていた場合は接続しない
            // (JOINが走る前にシーンがアンロードされ、ターミナルに登録された存在しないオブジェクトが利用されようとしてしまう問題への対処)
            while (SingletonMonoBehaviour<RoomInfoManager>.Instance.roomInfo == null)
            {
                // The wait loop exits only once roomInfo is set. It stops quietly if the scene
                // changes away from Normerel_Main first, and in that case no connect is attempted
                // and nothing else is raised.
                if (SingletonMonoBehaviour<SceneManager>.Instance.CurrentScene != SceneManager.SceneName.Normerel_Main)
                {
                    yield break;
                }
                else
                {
                    // yield return null re-checks once per frame until roomInfo appears or the
                    // scene changes.
                    yield return null;
                }
            }

            Debug.Log("FrontierNetworkManager.Server_Connect");

            // Nothing is returned here. Progress continues in the subscribed handlers, such as
            // OnConnect, OnError and OnConnectionNotFound.
            IWClient.Instance.ConnectServer(portData, addr, serverSettings.TimeOutTime );
            SetDebugLogString("_Realtime_ ServerJoin");
        }

        public void Server_Disconnect()
        {
            Debug.Log("FrontierNetworkManager.Server_Disconnect");
            Debug.Log("FrontierNetworkManager.IWClient.isConnect " + IWClient.Instance.isConnect.ToString());
            // Disconnecting while not connected is a no-op, so callers need not check first.
            if (!IWClient.Instance.isConnect)
            {
                return;
            }
            IWClient.Instance.Disconnect();
            SetDebugLogString("_Realtime_ ServerDisconnect");
        }

        private void Server_StateConnect()
        {
            // The server is dropped before joining again, and Server_Join starts from the Normal
            // type, so any earlier port scan starts over.
            if (IWClient.Instance.isConnect)
            {
                Server_Disconnect();
            }
            Server_Join();
        }

        private bool Room_Join(string name, int num = 20)
        {
            ActionLogger.Message($"Room_Join() : Start");
            // The only false result; Connection uses it to fall back to a full reconnect.
            if (!IWClient.Instance.isConnect)
            {
                return false;
            }

            ActionLogger.Message($"Room_Join() : 1");
            // Already in a room: the same name is a no-op. A different name reconnects the whole
            // server rather than leaving the room, and OnConnect then joins the newly stored name.
            if (IWClient.Instance.inRoom)
            {
                ActionLogger.Message($"Room_Join() : 1-1");
                if (oldRoomName == name)
                {
                    ActionLogger.Message($"Room_Join() : 1-1-1");
                    return true;
                }
                ActionLogger.Message($"Room_Join() : 1-2");
                oldRoomName = name;
                Server_StateConnect();
                ActionLogger.Message($"Room_Join() : 1-3");
                return true;
            }
            // Stored before parsing, so a name that ulong.Parse rejects with an exception is still
            // kept in oldRoomName for the next OnConnect.
            oldRoomName = name;

            var worldId = ulong.Parse(oldRoomName);
            var characterId = (ulong)SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterId;
            // Character id and access key come from the login info. The join result arrives later
            // through OnJoinedRoom or OnJoinRoomFailed.
            var accessKey = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.accessKey;
            //部屋に入る処理を実行

            IWClient.Instance.Join(worldId, characterId, accessKey, 172, 954);

            ActionLogger.Message($"Room_Join() : End");
            return true;
        }

        private void Room_DisConect()
        {
            // Leaving is skipped when the client is not in a room, so DisConnection can call this
            // unconditionally.
            if (!IWClient.Instance.inRoom)
            {
                return;
            }
            IWClient.Instance.Leave(false);
        }

        #region 実時間系
        /// <summary>
        /// Only logs; no retry or popup is started from here.
        /// </summary>
        public void OnError(Mrs.MrsConnectionError error)
        {
            SetDebugLogString("_Realtime_ Server Connected Failed: " + error);
        }

        /// <summary>
        /// Acts only on try number 0, so a run of retries opens at most one popup, and only while
        /// no error popup is showing. Movement is blocked by adding the "ReconnectTry" key to
        /// EnableControlStacker.
        /// </summary>
        private void OnReconnectTry(uint tryNum)
        {
            // 接続確認中ポップアップは再接続完了まで維持する
            // ただし、ゲーム終了を求めるエラーダイアログが表示された場合、再接続試行ポップアップはゲーム終了時に邪魔になるので消す
            if (tryNum == 0 && reconnectingDialog == null && !ErrorPopup.IsShowErrorPopup())
            {
                MoveController.Instance.EnableControlStacker.Add("ReconnectTry");
                var showDialog = (Common0ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_0Button", true, false);
                // LeaveReconnectDialog is passed as the popup's callback and releases the movement
                // lock and the reference.
                showDialog.Initialize(ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_frontiernetworkmanager_1_1"), ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_frontiernetworkmanager_1_2"), null, LeaveReconnectDialog);

                reconnectingDialog = showDialog;
            }
        }

        private void LeaveReconnectDialog()
        {
            // The key must match the string added in OnReconnectTry exactly, or movement stays
            // blocked.
            MoveController.Instance.EnableControlStacker.Remove("ReconnectTry");
            // ダイアログは閉じず、フラグ管理だけ解除する
            reconnectingDialog = null;
        }

        /// <summary>
        /// 不正切断時の処理
        /// </summary>
        private void OnInvalidDisconnected()
        {
            // The voice-chat service is logged out before any popup is built.
            SingletonMonoBehaviour<MMVVServiceManager>.Instance.Logout();
            ErrorPopup errorPopup;
            // For WORLD_NOT_FOUND the text is looked up here and then passed in; for other codes a
            // key string is passed as is.
            if(lastResultCode == ResultCode.RESULTCODE_WORLD_NOT_FOUND)
            {
                errorPopup = ErrorPopup.CreateTypeLocaliz(Delta.Core.Language.ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_roommanager_4_3"), "ERROR");
            }
            else
            {
                errorPopup = ErrorPopup.CreateTypeLocaliz("text_system_error_frontiernetworkmanager_1", "ERROR");
            }

            
            // These two codes get only a return option that clears requests and unloads all
            // sub-scenes. Every other cause also gets a continue option that rejoins through
            // CloseAllPopup.
            if (lastResultCode == ResultCode.RESULTCODE_WORLD_NOT_FOUND || lastResultCode == ResultCode.RESULTCODE_NOT_ALLOWED)
            {
                errorPopup.BackToTicketMenuSetting(delegate (UiColliderBase title)
                {
                    SingletonMonoBehaviour<WebRequestManager>.Instance.ClearRequests();
                    SubScene.SubSceneManager.Instance.UnloadAll();
                });
            }
            else
            {
                errorPopup.ContinueButtonSetting(delegate (UiColliderBase roomJoin)
                {
                    // ワールドに再入場する前に
                    // リクエスト中のリクエストをキャンセルする（２重再入場対策）
                    SingletonMonoBehaviour<WebRequestManager>.Instance.ClearRequests();

                    // Started on this component, so it stops if this component is destroyed before
                    // the rejoin finishes.
                    StartCoroutine(CloseAllPopup());
                }, delegate (UiColliderBase title)
                {
                    // リクエスト中のリクエストをキャンセルする
                    SingletonMonoBehaviour<WebRequestManager>.Instance.ClearRequests();
                    SubScene.SubSceneManager.Instance.UnloadAll();
                });
            }
        }


        private IEnumerator CloseAllPopup()
        {
            // Waits one frame at a time until PopupManager reports no open page, so the rejoin
            // never runs under a closing popup.
            PopupManager.Instance.CloseAllPopup();
            // ポップアップが全て閉じるのを待つ
            while (PopupManager.Instance.IsExistsPage())
            {
                yield return null;
            }

            // 再入場するイベントIDの取得
            string eventId = null;
            if (AppConfig.flowType == AppConfig.FlowType.Ticket)
            {
                // Each ?. yields null when the manager or the ticket info is missing, so eventId
                // stays null rather than throwing.
                eventId = SingletonMonoBehaviour<UserInfoManager>.Instance?.eventTicketInfo?.eventId.ToString();
            }

            // メニュー破棄
            MenuInstance.Instance?.CloseMenu();

            // 接続情報破棄
            if (SingletonMonoBehaviour<RoomInfoManager>.HasInstance)
            {
                // With roomInfo null, a later Server_Join_Coroutine waits in its loop until
                // roomInfo is set again.
                SingletonMonoBehaviour<RoomInfoManager>.Instance.roomInfo = null;
            }

            // イベントワールドへ再入場
            RoomManager.Reset();
            // RoomManager is reset first, then joined with the saved room info, the event id (null
            // outside the ticket flow) and the saved password.
            RoomManager.Join(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.JoinRoomInfo, eventId, roomPassword: SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.RoomPassword);
        }

        public void OnConnect()
        {
            //ルームに再接続
            if (oldRoomName != "")
            {
                // Runs after every successful server connect, including reconnects and port-scan
                // retries. The stored room is joined again each time.
                Room_Join(oldRoomName);
            }
            SetDebugLogString("_Realtime_ ServerConnected");
        }

        public void OnDisConnect()
        {
            SetDebugLogString("_Realtime_ OnDisConnect");
        }

        public void OnJoinedRoom()
        {
            ActionLogger.Message($"OnJoinedRoom() : Start");
            // Frame-rate switching starts here, and thumbnail requests from before the join are
            // dropped.
            SingletonMonoBehaviour<TargetFrameRateAutoSwitcher>.Instance.Run();
            AppConfig.Instance.UpdateFrameRate(false);

            ThumbnailManager.Instance.AbortAllRequest();

            SingletonMonoBehaviour<FacePictureLoader>.Instance.WorldJoinSetUp();
            // joinedRoom_ still holds its pre-join value here; it becomes true only at the end of
            // this method.
            SingletonMonoBehaviour<AttentionManager>.Instance.WorldJoinSetUp(joinedRoom_);
            SingletonMonoBehaviour<VideoManager>.Instance.WorldJoinSetUp(joinedRoom_);
            SingletonMonoBehaviour<ImageDistribution.ImageDistributionServiceManager>.Instance.WorldJoinSetUp(joinedRoom_);
            SingletonMonoBehaviour<Ui.GameMenu.VoiceChat.VoiceChatInfoManager>.Instance.WorldJoinSetUp(joinedRoom_);
            SingletonMonoBehaviour<PrivateVoiceChatManager>.Instance.WorldJoinSetUp(joinedRoom_);
            SingletonMonoBehaviour<PrivateTextChatManager>.Instance.WorldJoinSetUp(joinedRoom_);
            SingletonMonoBehaviour<UiRTDirectTextChatLog>.Instance.WorldJoinSetUp(joinedRoom_);
            SingletonMonoBehaviour<DefaultAvatarCache>.Instance.AllClearDefaultAvatarLastUpdateTimeCache();
            // The chat log panel opens only on a first join, not after a reconnect.
            if (!joinedRoom_)
            {
                MainMenu.Instance.PileUp.OpenPileUpLeft(PileUpArea.Type.ChatLog, PileUpArea.UserListMode.Normal);
            }
            SingletonMonoBehaviour<ARServiceManager>.Instance.WorldJoinSetUp(joinedRoom_);
            SingletonMonoBehaviour<NetworkPlayerManager>.Instance.CreateVcObj(joinedRoom_);
            SingletonMonoBehaviour<UserInfoManager>.Instance.GetMyProfileData();

            SetDebugLogString("_Realtime_ OnJoinedRoom");

            if (!joinedRoom_)
            {
                // Same first-join check: the loudspeaker button collider is set, and the user's
                // own character id is added to the share list.
                MainMenu.Instance.Top.ChangeColliderLoudspeakerButton(false);
                SingletonMonoBehaviour<Ui.GameMenu.ShareContent.ShareContentManager>.Instance.AddShareUserIdList(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterId);
            }

            // If private voice chat stays connected and the engine is logged in, the session is
            // switched to this room and room members are removed. Otherwise a fresh login is made.
            // Either branch throws if roomInfo is null.
            if (AppConfig.StayConnectedToPrivateVoiceChat && MMVVEngineManager.Instance.loginState == MMVVEngineManager.LoginState.LoggedIn)
            {
                // 強制接続中のプライベートボイスチャットに切り替えまして、部屋メンバーを削除する
                SingletonMonoBehaviour<MMVVServiceManager>.Instance.SwitchUUID(
                    SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid
                    , SingletonMonoBehaviour<RoomInfoManager>.Instance.roomInfo.roomUuid);
                SingletonMonoBehaviour<PrivateVoiceChatManager>.Instance.RemoveRoomMember();
            }
            else
            {
                SingletonMonoBehaviour<MMVVServiceManager>.Instance.Login(
                    SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid
                    , SingletonMonoBehaviour<RoomInfoManager>.Instance.roomInfo.roomUuid);
            }

            //音量のデフォルト設定
            WorldSoundVolumeAutomaticController.SetDefaultVolume();

            // RoomAllowDataからMMVVの設定情報を作成、登録
            RoomAllowData roomAllowData = null;
            // roomAllowData stays null when no MoveManager exists, and then the whole server-info
            // block is skipped.
            if (SingletonMonoBehaviour<MoveManager>.HasInstance)
            {
                roomAllowData = SingletonMonoBehaviour<MoveManager>.Instance.roomAllowData;
            }
            if (roomAllowData != null)
            {
                // Any exception, such as a port that ushort.Parse rejects, ends the remaining
                // groups. Groups already registered stay set, and setup after the catch still
                // runs.
                try
                {
                    ServerInfo[,] serverInfos = null;

                    if (roomAllowData.shareCameraServerInfo != null)
                    {
                        var shareCameraServerInfo = roomAllowData.shareCameraServerInfo;
                        // Host, port and wsHost must all be present. Each row holds three entries:
                        // MRU on host:port, WS on host:port, and WS on wsHost at port 80.
                        if (shareCameraServerInfo.host != null && shareCameraServerInfo.port != null && shareCameraServerInfo.wsHost != null)
                        {
                            // シェアカメラ
                            serverInfos = new ServerInfo[1, 3];
                            serverInfos[0, 0] = new ServerInfo(shareCameraServerInfo.host, ushort.Parse(shareCameraServerInfo.port), Mrs3.MrsConnectionType.MRU);
                            serverInfos[0, 1] = new ServerInfo(shareCameraServerInfo.host, ushort.Parse(shareCameraServerInfo.port), Mrs3.MrsConnectionType.WS);
                            serverInfos[0, 2] = new ServerInfo(shareCameraServerInfo.wsHost, 80, Mrs3.MrsConnectionType.WS);
                            // The same one-row array is registered for four connection types.
                            SingletonMonoBehaviour<MMVVServiceManager>.Instance.SetServerInfos(
                                MMVVServiceManager.ConnectionType.ImageDistributionEcho, serverInfos);
                            SingletonMonoBehaviour<MMVVServiceManager>.Instance.SetServerInfos(
                                MMVVServiceManager.ConnectionType.ImageDistribution, serverInfos);
                            SingletonMonoBehaviour<MMVVServiceManager>.Instance.SetServerInfos(
                                MMVVServiceManager.ConnectionType.WebCameraForChat, serverInfos);
                            SingletonMonoBehaviour<MMVVServiceManager>.Instance.SetServerInfos(
                                MMVVServiceManager.ConnectionType.WebCameraForShare, serverInfos);
                        }
                    }

                    if (roomAllowData.loudspeakerVoiceChatServerInfos != null && roomAllowData.loudspeakerVoiceChatServerInfos.Length > 0)
                    {
                        // ラウドスピーカー
                        serverInfos = new ServerInfo[roomAllowData.loudspeakerVoiceChatServerInfos.Length, 3];
                        for (int index = 0; index < roomAllowData.loudspeakerVoiceChatServerInfos.Length; index++)
                        {
                            var loudspeakerVoiceChatServerInfo = roomAllowData.loudspeakerVoiceChatServerInfos[index];
                            serverInfos[index, 0] = new ServerInfo(loudspeakerVoiceChatServerInfo.host, ushort.Parse(loudspeakerVoiceChatServerInfo.port), Mrs3.MrsConnectionType.MRU);
                            serverInfos[index, 1] = new ServerInfo(loudspeakerVoiceChatServerInfo.host, ushort.Parse(loudspeakerVoiceChatServerInfo.port), Mrs3.MrsConnectionType.WS);
                            serverInfos[index, 2] = new ServerInfo(loudspeakerVoiceChatServerInfo.wsHost, 80, Mrs3.MrsConnectionType.WS);
                        }
                        // The loudspeaker rows are shared by the echo and both loudspeaker
                        // connection types.
                        SingletonMonoBehaviour<MMVVServiceManager>.Instance.SetServerInfos(
                            MMVVServiceManager.ConnectionType.Echo, serverInfos);
                        SingletonMonoBehaviour<MMVVServiceManager>.Instance.SetServerInfos(
                            MMVVServiceManager.ConnectionType.LoudspeakerWorld, serverInfos);
                        SingletonMonoBehaviour<MMVVServiceManager>.Instance.SetServerInfos(
                            MMVVServiceManager.ConnectionType.LoudspeakerArea, serverInfos);
                    }

                    if (roomAllowData.pvcVoiceChatServerInfos != null && roomAllowData.pvcVoiceChatServerInfos.Length > 0)
                    {
                        // プライベートボイスチャット
                        serverInfos = new ServerInfo[roomAllowData.pvcVoiceChatServerInfos.Length, 3];
                        for (int index = 0; index < roomAllowData.pvcVoiceChatServerInfos.Length; index++)
                        {
                            var pvcVoiceChatServerInfo = roomAllowData.pvcVoiceChatServerInfos[index];
                            serverInfos[index, 0] = new ServerInfo(pvcVoiceChatServerInfo.host, ushort.Parse(pvcVoiceChatServerInfo.port), Mrs3.MrsConnectionType.MRU);
                            serverInfos[index, 1] = new ServerInfo(pvcVoiceChatServerInfo.host, ushort.Parse(pvcVoiceChatServerInfo.port), Mrs3.MrsConnectionType.WS);
                            serverInfos[index, 2] = new ServerInfo(pvcVoiceChatServerInfo.wsHost, 80, Mrs3.MrsConnectionType.WS);
                        }
                        SingletonMonoBehaviour<MMVVServiceManager>.Instance.SetServerInfos(
                            MMVVServiceManager.ConnectionType.PrivateWorld, serverInfos);
                        SingletonMonoBehaviour<MMVVServiceManager>.Instance.SetServerInfos(
                            MMVVServiceManager.ConnectionType.PrivateArea, serverInfos);
                    }

                    if (roomAllowData.threeDVoiceChatServerInfos != null && roomAllowData.threeDVoiceChatServerInfos.Length > 0)
                    {
                        // 空間音声チャット
                        serverInfos = new ServerInfo[roomAllowData.threeDVoiceChatServerInfos.Length, 3];
                        for (int index = 0; index < roomAllowData.threeDVoiceChatServerInfos.Length; index++)
                        {
                            var threeDVoiceChatServerInfo = roomAllowData.threeDVoiceChatServerInfos[index];
                            serverInfos[index, 0] = new ServerInfo(threeDVoiceChatServerInfo.host, ushort.Parse(threeDVoiceChatServerInfo.port), Mrs3.MrsConnectionType.MRU);
                            serverInfos[index, 1] = new ServerInfo(threeDVoiceChatServerInfo.host, ushort.Parse(threeDVoiceChatServerInfo.port), Mrs3.MrsConnectionType.WS);
                            serverInfos[index, 2] = new ServerInfo(threeDVoiceChatServerInfo.wsHost, 80, Mrs3.MrsConnectionType.WS);
                        }
                        SingletonMonoBehaviour<MMVVServiceManager>.Instance.SetServerInfos(
                            MMVVServiceManager.ConnectionType.Normal, serverInfos);
                        SingletonMonoBehaviour<MMVVServiceManager>.Instance.SetServerInfos(
                            MMVVServiceManager.ConnectionType.ServerMix, serverInfos);
                    }
                }
                catch(Exception e)
                {
                    Debug.LogException(e);
                }
            }

            // Runs whether or not the server-info block succeeded.
            SingletonMonoBehaviour<UserInfoManager>.Instance.UserAuthorityUpdate();

            SingletonMonoBehaviour<PrivateSpeakArea.PrivateSpeakAreaManager>.Instance.Initialize();
            SingletonMonoBehaviour<WaitingLine.WaitingLineManager>.Instance.WorldJoinSetUp();
            SingletonMonoBehaviour<NormalVoiceChatManager>.Instance.WorldJoinSetUp();
            SingletonMonoBehaviour<LoudSpeakerVoiceChatManager>.Instance.WorldJoinSetUp();
            SingletonMonoBehaviour<ShopifyEC.ShopifyECManager>.Instance.WorldJoinSetUp();
            SingletonMonoBehaviour<SoundDeviceChangeManager>.Instance.WorldJoinSetup();
            SingletonMonoBehaviour<UserInfoManager>.Instance.SendVoiceChatState();
            SingletonMonoBehaviour<EditMode.EditModeManager>.Instance.WorldJoinSetUp(joinedRoom_);

            // A successful join ends any reconnect in progress, so its popup is closed.
            if(reconnectingDialog != null)
            {
                reconnectingDialog.Close();
                reconnectingDialog = null;
            }

            // Every text chat input in the scene has its not-connected state cleared.
            NodeTextChatInput[] textChats = GameObject.FindObjectsOfType(typeof(NodeTextChatInput)) as NodeTextChatInput[];
            if (textChats != null)
            {
                if (textChats.Length >= 1)
                {
                    for (int j = 0; j < textChats.Length; j++)
                    {
                        textChats[j].setNotConect = false;
                    }
                }
            }
            //ワールド参加時はトレードを初期化
            SingletonMonoBehaviour<NameCardTradeManager>.Instance.Clear();
            // User info is fetched from the API after trades are cleared.
            SingletonMonoBehaviour<RoomInfoManager>.Instance.GetUserInfoFromAPI();

            // チケット起動時に入場可能時間がなければ
            // ゲーム開始での入場はさせない
            if (AppConfig.flowType == AppConfig.FlowType.Ticket)
            {
                // Ticket expiry check. endDate must match "yyyy-MM-dd HH:mm:ss" exactly, or
                // ParseExact throws. It is read at the base UTC offset of the GameTimeManager's
                // TimeZoneInfo_JP, converted to local time, and compared with game time.
                if (!string.IsNullOrEmpty(SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo.endDate))
                {
                    //入場可能時間
                    var endDate = DateTime.ParseExact(SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo.endDate, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                    //入場可能時間(現在設定している端末のタイムゾーン)
                    var convertEndDate = TimeZoneInfo.ConvertTime(new DateTimeOffset(endDate, SingletonMonoBehaviour<Core.GameTime.GameTimeManager>.Instance.TimeZoneInfo_JP.BaseUtcOffset), TimeZoneInfo.Local);
                    //現在時刻
                    var dateTxt = Core.GameTime.GameTimeManager.GetDateTimeByUnixTime(SingletonMonoBehaviour<Core.GameTime.GameTimeManager>.Instance.GetGameUnixTime());

                    //時間がオーバーしてる場合
                    TimeSpan diff = convertEndDate - dateTxt;
                    // Example: an end 5 minutes in the past gives Hours 0, Minutes -5 and Seconds
                    // 0, so the popup opens. An end 30 seconds ahead gives Seconds 30, so it does
                    // not.
                    if (diff.Hours <= 0 && diff.Minutes <= 0 && diff.Seconds <= 0)
                    {
                        var popup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok");
                        popup.Initialize(ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_confirm"), ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_frontiernetworkmanager_2_1"), () =>
                        {
                            // The OK callback disconnects, clears roomInfo, deletes the voice-chat
                            // object, resets avatar info, unloads the scene, and opens the ticket
                            // menu.
                            DisConnection();
                            SingletonMonoBehaviour<RoomInfoManager>.Instance.roomInfo = null;
                            SingletonMonoBehaviour<NetworkPlayerManager>.Instance.DeleteVcObj();
                            SingletonMonoBehaviour<UserInfoManager>.Instance.ResetAvatarInfo();
                            SingletonMonoBehaviour<IW_Bridge>.Instance.UnloadScene();
                            MainMenu.Instance.GameMenu.OpenMenu(UiColliderMenu.MenuObjectType.Ticket, true);
                        });
                    }
                }

                // チケットキーで入場した場合
                // 違うワールド・エリアからのRoom_Joinでは
                // 位置情報がリセットされてしまうので、ここでもう一度指定し直し
                if (joinSpawnObjName != "")
                {
                    // Each ?. yields an empty name when the scene manager or the avatar is
                    // missing, and then no object is searched for.
                    string sceneName = SingletonMonoBehaviour<SceneManager>.Instance?.GetSceneContainObject(SingletonMonoBehaviour<NetworkPlayerManager>.Instance?.SelfAvatar?.gameObject) ?? "";
                    Transform poseTransform = SingletonMonoBehaviour<MoveManager>.Instance?.AvatarPosTransform;
                    Transform currentTransform = null;
                    if(sceneName != "")
                    {
                        // FindObjectsOfTypeAll also returns inactive objects. The first one with a
                        // matching name in the avatar's scene wins.
                        foreach(GameObject obj in Resources.FindObjectsOfTypeAll(typeof(GameObject)))
                        {
                            if(joinSpawnObjName == obj.name && sceneName == SingletonMonoBehaviour<SceneManager>.Instance.GetSceneContainObject(obj))
                            {
                                currentTransform = obj?.transform;
                                break;
                            }
                        }
                        // The avatar pose is copied only when both the target transform and the
                        // match exist.
                        if (poseTransform != null && currentTransform != null)
                        {
                            poseTransform.position = currentTransform.position;
                            poseTransform.rotation = currentTransform.rotation;
                        }
                    }
                }
                // Cleared even when nothing matched, so the name applies to one ticket-flow join
                // only.
                joinSpawnObjName = "";
            }

            // 非対応端末ではイヤホンの利用を推奨する
            if (!iPhoneSpeaker.IsSupportedDevice && SingletonMonoBehaviour<ToastMessageManager>.HasInstance)
            {
                SingletonMonoBehaviour<ToastMessageManager>.Instance.Show("この端末ではイヤホンのご利用を推奨します。", 10f);
            }

            if (forcedMoveFlag)
            {
                // The flag is cleared before the popup opens, so the message shows once per forced
                // move.
                forcedMoveFlag = false;
                var showDialog = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok");
                showDialog.Initialize(ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_confirm")
                                    , string.Format(ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_frontiernetworkmanager_3_1"), SingletonMonoBehaviour<RoomInfoManager>.Instance.roomInfo.roomName));
            }

            RoomManager.isMoveBetweenAreas = false;
            // Set last, so every setup call above saw the pre-join value.
            joinedRoom_ = true;
            ActionLogger.Message($"OnJoinedRoom() : End");
        }

        /// <summary>
        /// 接続できるポートを見つけられなかったら
        /// </summary>
        public void OnConnectionNotFound()
        {
            // ポートスキャン
            currentConnectionType = currentConnectionType + 1;
            // The cast enum is advanced by one per failure, and a new connect is tried with that
            // type. Scanning relies on MAX following the types to scan. At MAX, all web requests
            // are aborted and cleared, and an error popup is shown.
            if (currentConnectionType != RealtimeConst.CONNECTION_TYPE.MAX)
            {
                Server_Join(currentConnectionType);
            }
            else
            {
                SingletonMonoBehaviour<WebRequestManager>.Instance.AllAbortRequests();
                SingletonMonoBehaviour<WebRequestManager>.Instance.ClearRequests();
                Debug.LogError("WebRequest Abort Call");
                // Continue rejoins through CloseAllPopup; the second callback does nothing.
                ErrorPopup.CreateTypeLocaliz("text_system_error_frontiernetworkmanager_1", "ERROR").ContinueButtonSetting(
                    (UiColliderBase roomJoin) => { StartCoroutine(CloseAllPopup()); }
                    , (UiColliderBase title) => { }
                );
            }
        }

        public void OnJoinRoomFailed(ResultCode resCode)
        {
            SetDebugLogString("_Realtime_ OnJoinRoomFailed: " + resCode);
            // Stored before branching, so OnInvalidDisconnected sees this code. Other codes are
            // only logged and stored, with no retry from here.
            lastResultCode = resCode;
            if(resCode == ResultCode.RESULTCODE_NOT_ALLOWED || resCode == ResultCode.RESULTCODE_WORLD_NOT_FOUND)
            {
                OnInvalidDisconnected();
            }
        }

        public void OnLeftRoom()
        {
            // Only logs; no state changes.
            SetDebugLogString("_Realtime_ OnLeftRoom");
        }

        private void OnOtherDisconnected(ulong user_id)
        {
            // Only logs the user id of the other player who disconnected.
            SetDebugLogString("OnOtherDisconnected: " + user_id);
        }

        private void OnOtherJoinRoom(ulong user_id)
        {
            // Only logs the user id of the other player who joined.
            SetDebugLogString("OnOtherJoinRoom: " + user_id);
        }
        #endregion
    }
}
