/*
 * Singleton that keeps the local user's state across scene loads: login and room data, the local
 * user's avatar and its animation parameters, profile and emote data, room authority, ping
 * averages and voice-chat state. Start creates the info objects, so any method that reads
 * AvatarInfo or UserInfo depends on Start having run; several avatar methods return early while
 * AvatarInfo is null. SetupAvatar prepares a newly made avatar for the local user and records it
 * through SetAvatarInfo, and ResetAvatarInfo destroys it and releases its cache entry. The
 * voice-chat methods derive mode and channel from MMVVServiceManager's transmitting connection,
 * and SendVoiceChatState both sends them to other players and stores them on the sync object.
 */
using AOT;
using UnityEngine;
using UnityEngine.Events;
using Delta.OtherThan;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Avatar.Animation;
using Delta.Device.Pointer;
using Delta.Avatar.Expression;
using Delta.Device.Warp;
using Delta.Ui;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;
using Delta.VtClient;
using Delta.Network.WebRequest;
using Delta.Ui.GameMenu.Notification;
using Delta.Network.Container;
using Delta.Network.RealTime;
using Delta.Avatar.Chat;
using Delta.PrivateSpeakArea;
using Delta.Analytics;
using Delta.Analytics.CoverGlassObject;
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick.Avatar;
using static Delta.Core.Utility.MMVVServiceManager;

namespace Delta.Avatar
{
    /// <summary>
    /// ユーザー情報及び、自分のアバター管理
    /// </summary>
    public class UserInfoManager : SingletonMonoBehaviour<UserInfoManager>
    {
        /// <summary>
        /// ボイスチャットの状態
        /// </summary>
        public enum VoiceChatMode
        {
            /// <summary>
            /// Values derived by GetVoiceChatMode and sent to other players by SendVoiceChatState.
            /// </summary>
            Normal = 0,
            Private = 1,
            Loudspeaker = 2,
            PrivateSpeakArea = 3,
        }

        [Header("XRCloud利用規約")]
        [SerializeField]
        private TermsOfUse xrCloudTermsOfUse = new TermsOfUse();
        /// <summary>
        /// Read-only access to the terms-of-use data serialized on this component.
        /// </summary>
        public TermsOfUse getPelmeDorTermsOfUse
        {
            get => xrCloudTermsOfUse;
        }

        /// <summary>
        /// ユーザーの情報
        /// </summary>
        public UserInfomation UserInfo { get; private set; }

        /// <summary>
        /// アバターの情報
        /// </summary>
        public AvatarInfomation AvatarInfo { get; private set; }

        /// <summary>
        /// 自分のプロフィールデータ
        /// </summary>
        public MyProfileData myProfileData { get; private set; }

        /// <summary>
        /// 自分のエモート情報
        /// </summary>
        public EmoteShortcutInfo myEmoteInfo { get; private set; }

        /// <summary>
        /// あなた宛にある褒章を保持
        /// </summary>
        EventTicketInfo eventTicketInfo_;
        /// <summary>
        /// Plain wrapper over eventTicketInfo_ with no checks on set.
        /// </summary>
        public EventTicketInfo eventTicketInfo
        {
            get => eventTicketInfo_;
            set => eventTicketInfo_ = value;
        }

        /// <summary>
        /// ユーザーの権限
        /// </summary>
        public IW_AuthorityType userRoomAuthority;

        /// <summary>
        /// ピンYトーン
        /// </summary>
        public float Ping1 = 0f;

        /// <summary>
        /// 5秒遅れのピンYトーン
        /// </summary>
        public float Ping2 = 0f;

        /// <summary>
        /// 5秒間のピン値保持
        /// </summary>
        private float pintbuf = 0f;

        /// <summary>
        /// 5秒間の計測用タイマー
        /// </summary>
        private float pinttimer = 0f;

        /// <summary>
        /// 加算回数
        /// </summary>
        private int count = 0;

        /// <summary>ルームのホストロールの定数</summary>
        private const int ROLE_HOST = 1;

        /// <summary>ルームのゲストロールの定数</summary>
        private const int ROLE_GUEST = 2;

        private const string PLAYER_LAYER = "Delta_Player";       //! ユーザーレイヤー
        private const string INVISIBLE_PLAYER_LAYER = "Delta_PlayerInvisible";  // 通常プレイヤーとはRayの当たり判定を変えて、通常プレイヤー操作→透明プレイヤーの上に来た場合にTPポイントあり、というように使用する

        /// <summary> ブロックリストが更新が成功したかどうか </summary>
        public bool isRegistrationUpdate = false;

        /// <summary> ブロックリストに登録してあるかどう</summary>
        public bool isRegistered = false;

        public bool isLoginFailed = false;

        private ErrorPopup errorPopup;

        // ボイスチャットで使用するユーザーID
        public string LoginWorldUuid = "";

        /// <summary>プレイヤーのアンケート情報</summary>
        [Header("プレイヤーのアンケート情報")]
        public string userQuestionnaire = "";

        /// <summary>アンケート情報取得時のイベントID</summary>
        [Header("アンケート情報取得時のイベントID")]
        public int getQuestionnaireEventID = -1;

        /// <summary>自ルーム内の目線発信者リスト</summary>
        public Communicator communicator { get; private set; }

        public bool isWorldCheck { get; set; }

        /// <summary>自分用のプロフィールデータ</summary>
        public ProfileDetailData bussinessData { get; set; } = null;

        /// <summary>
        /// トランスミッターの偏差を取得する
        /// </summary>
        public void UpdatePing()
        {
            // Ping1 always holds the latest sample. Time.deltaTime is added once per call, so the
            // 5-second window is measured in frame time only when this runs once per frame. When
            // the window closes, Ping2 becomes the mean of its samples; for example, samples of
            // 40, 50 and 60 give 50. count is raised before the check, so the division never sees
            // zero.
            Ping1 = (float)IWClient.Instance.Ping;

            pintbuf += (float)IWClient.Instance.Ping;
            count++;
            // 5秒経過
            pinttimer += Time.deltaTime;
            // The test is strictly greater than 5, and the timer restarts at 0 rather than
            // carrying over the excess.
            if (5f < pinttimer)
            {
                Ping2 = pintbuf / count;
                pintbuf = 0;
                pinttimer = 0;
                count = 0;
            }
        }

        /// <summary>
        /// 初期化
        /// </summary>
        private void Start()
        {
            // ユーザーの権限
            userRoomAuthority = IW_AuthorityType.Observer;

            // アバターの情報
            AvatarInfo = new AvatarInfomation();

            // ユーザーの情報
            UserInfo = new UserInfomation();

            this.myProfileData = new MyProfileData();

            this.communicator = new Communicator();

            // Keeps this manager alive across scene loads. The info objects above are created only
            // here, so they stay null until Start runs.
            DontDestroyOnLoad(this);
        }

        public void SetupAvatar(GameObject avatar, string originalCode = "")
        {
            // A null avatar is ignored. Otherwise avatar.transform.parent must exist, because the
            // layer loop below walks the parent's hierarchy.
            if (avatar == null)
            {
                return;
            }

            // Ensures an AnimationManager exists on the avatar before its parameters are set up.
            AnimationManager animator = avatar.GetComponent<AnimationManager>();
            if (!animator)
            {
                avatar.AddComponent<AnimationManager>();
            }

            // アバター情報を更新
            SetAvatarInfo(avatar, originalCode);

            // GetComponentsInChildren includes the parent itself and skips inactive objects, so
            // only active objects are moved to the player layer.
            foreach (Transform child in avatar.transform.parent.GetComponentsInChildren<Transform>())
            {
                child.gameObject.layer = LayerMask.NameToLayer(PLAYER_LAYER);
            }

            // MEMO:自分のPCには観察用アバターを描画しないが、PC版でカスタムキャストを行うと
            //      カスタムキャストで表示されるアバターが全く表示されなくなってしまう。
            //      それを防ぐ為に、アバターオブジェクト内の全てのSkinnedMeshRendererを無効にしておく
            if (originalCode == "avt_99999999-9999-9999-9999-999999999999")
            {
                // Called without includeInactive, so only renderers on active objects are switched
                // off.
                SkinnedMeshRenderer[] smrs = avatar.GetComponentsInChildren<SkinnedMeshRenderer>();
                if (smrs != null)
                {
                    foreach (SkinnedMeshRenderer smr in smrs)
                    {
                        smr.enabled = false;
                    }
                }
            }

            // Reuses an existing AvatarParameter or adds one, and Initialize runs in either case
            // before the camera is assigned.
            AvatarParameter param = avatar.GetComponent<AvatarParameter>();
            if (param == null)
            {
                param = avatar.AddComponent<AvatarParameter>();
            }
            param.Initialize();

            // カメラとヘッドトラッキングの設定（参照先の変更）
            param.SetCamera(SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_.transform);

            // アバター情報へAvatarParameterを記憶
            AvatarInfo.AvatarParameter = avatar.GetComponent<AvatarParameter>();

            SingletonMonoBehaviour<MoveController>.Instance.SetCameraAvatarCustom();

            var ik = param.IKController;
            if (ik != null)
            {
                ik.updateFootPos = true;
            }

            // Marks the avatar as active for movement and empties MoveManager's active list.
            SingletonMonoBehaviour<MoveManager>.Instance.AvaterActive = true;
            SingletonMonoBehaviour<MoveManager>.Instance.activeList.Clear();
        }

        /// <summary>
        /// Does nothing before Start has created AvatarInfo. Otherwise it records the avatar, its
        /// cache code and its IW_AvatarCustom, which may be null.
        /// </summary>
        public void SetAvatarInfo(GameObject avatar, string originalCode)
        {
            if (AvatarInfo == null)
            {
                return;
            }

            AvatarInfo.Avatar = avatar;
            AvatarInfo.OriginalAvatarCode = originalCode;
            AvatarInfo.AvatarCustom = avatar.GetComponent<IW_AvatarCustom>();
        }

        public void ResetAvatarInfo()
        {
            if (AvatarInfo == null)
            {
                return;
            }

            // Destroys the current avatar, then drops one cache reference for its code if the
            // bridge exists and the code is set. All four fields are cleared afterwards, so
            // HasAvatarInstance then returns false.
            Destroy(AvatarInfo.Avatar);

            if (IW_Bridge.HasInstance)
            {
                if (!string.IsNullOrEmpty(AvatarInfo.OriginalAvatarCode))
                {
                    IW_Bridge.Instance.DecrementCachedAvatar(AvatarInfo.OriginalAvatarCode);
                }
            }

            AvatarInfo.Avatar = null;
            AvatarInfo.OriginalAvatarCode = "";
            AvatarInfo.AvatarParameter = null;
            AvatarInfo.AvatarCustom = null;
        }

        public bool HasAvatarInstance()
        {
            if (AvatarInfo == null)
            {
                return false;
            }

            return AvatarInfo.Avatar != null;
        }

        /// <summary>
        /// Does nothing while there is no avatar parameter, AnimationManager or parameter manager;
        /// value defaults to null.
        /// </summary>
        public void SetAnimationParameter(AnimationParameter param, object value = null)
        {
            if (AvatarInfo == null || AvatarInfo.AvatarParameter == null)
            {
                return;
            }

            AnimationParameterManager paramManager = AvatarInfo.AvatarParameter.AnimationManager?.AnimationParamMgr;
            if (paramManager == null)
            {
                return;
            }

            paramManager.SetAnimationParameter(param, value);
        }

        public void SetAnimationParameterSync(AnimationParameter param, object value = null)
        {
            // Applies the value locally first, then sends the same parameter and value to other
            // players as one-element arrays.
            SetAnimationParameter(param, value);
            // 他プレイヤーへ同期
            var list = new AnimationParameter[] { param };
            var objlist = new object[] { value };
            NetworkPlayerManager.Instance.SetMoitonParams(list, objlist);
        }

        public void PlayIdleAnimation()
        {
            if (AvatarInfo == null || AvatarInfo.AvatarParameter == null)
            {
                return;
            }

            if (AvatarInfo.AvatarParameter.AnimationManager)
            {
                AvatarInfo.AvatarParameter.AnimationManager.PlayIdelAnimation();
            }
        }

        public void ResetAllAnimationParameterValues()
        {
            if (AvatarInfo == null || AvatarInfo.AvatarParameter == null)
            {
                return;
            }

            AnimationParameterManager paramManager = AvatarInfo.AvatarParameter.AnimationManager?.AnimationParamMgr;
            if (paramManager == null)
            {
                return;
            }

            paramManager.ResetParameterValues();
        }

        public bool IsAvatarParam()
        {
            bool ret = false;

            if (AvatarInfo != null && AvatarInfo.AvatarParameter != null)
            {
                ret = true;
            }

            return ret;
        }

        public bool IsAvatarCustom()
        {
            bool ret = false;

            if (AvatarInfo != null && AvatarInfo.AvatarCustom != null)
            {
                // Requires a camera transform on IW_AvatarCustom as well as the component itself.
                if (AvatarInfo.AvatarCustom.CameraTransform)
                {
                    ret = true;
                }
            }

            return ret;
        }

        /// <summary>
        /// ユーザーブロックリストの取得
        /// </summary>
        public void GetBlockUserListData()
        {
        }

        /// <summary>
        /// 自分のプロフィール情報の取得（idはコアで紐付けしているのでURLに必要ない）
        /// </summary>
        /// <param name="callback"></param>
        public void GetMyProfileData(UnityAction callback = null)
        {
            // The request carries no user ID, and myProfileData changes only in the response
            // handler below.
            var requestObj = MyProfileContainer.GetRequestData();

            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("my/profile", WebRequestManager.ReceiveType.Json, requestObj,
                async () =>
                {
                    var resObj = MyProfileContainer.GetResponse(WebRequestManager.Instance.JsonText);

                    // On OK, the profile is replaced and a null accountComment becomes an empty
                    // string before the callback runs. On any other result an API error popup is
                    // shown and the callback is never invoked.
                    if (resObj.__bas.result == "OK")
                    {
                        myProfileData = resObj.__dat;

                        // 自己紹介がnullの場合は空文字に変更
                        if (myProfileData.accountComment == null)
                        {
                            myProfileData.accountComment = "";
                        }

                        callback?.Invoke();
                    }
                    else
                    {
                        ErrorPopup.CreateTypeAPI(resObj.__err.errMsg, resObj.__err.errCode);
                    }
                }
            );
        }

        public void SetMyProfileData(MyProfileData data)
        {
            // data must not be null, because its accountComment is read right away under the same
            // null-to-empty rule as the web response path.
            this.myProfileData = data;

            // 自己紹介がnullの場合は空文字に変更
            if (myProfileData.accountComment == null)
            {
                myProfileData.accountComment = "";
            }
        }

        /// <summary>
        /// マイエモートデータの更新
        /// </summary>
        /// <param name="data"></param>
        public void SetMyEmoteData(EmoteShortcutInfo data)
        {
            this.myEmoteInfo = data;
        }

        /// <summary>
        /// ユーザーの権限を更新
        /// </summary>
        public void UserAuthorityUpdate()
        {
            bool isHost = false;
            bool isGuest = false;
            bool isExhibitor = false;

            // Requires UserInfo with both LoginInfo and JoinRoomInfo set.
            int loginCharacterID = UserInfo.LoginInfo.characterId;
            int joinCharacterID = UserInfo.JoinRoomInfo.characterId;

            // Event
            if (AppConfig.flowType == AppConfig.FlowType.Event)
            {
                // In the Event flow the user is host exactly when the joined room's character ID
                // equals the login character ID; no other role is checked.
                if(joinCharacterID == loginCharacterID)
                {
                    isHost = true;
                }
            }
            // Meeting
            else
            {
                // Meeting flow: only the first staff entry with the login UUID is examined, and
                // that one entry can set several flags at once.
                foreach (var user in RoomInfoManager.Instance.staffInfos)
                {
                    if (user.uuid == UserInfo.LoginInfo.characterUuid)
                    {
                        if (user.roleId == StaffInfo.RoleId.Host)
                        {
                            isHost = true;
                        }

                        if (user.roleId == StaffInfo.RoleId.Cast)
                        {
                            isGuest = true;
                        }

                        if (user.gradeId == StaffInfo.GradeId.Exhibitor)
                        {
                            isExhibitor = true;
                        }

                        break;
                    }
                }
            }

            // Precedence is Host, then Speaker for the cast role, then Exhibitor, else Observer.
            // For example, a cast entry with exhibitor grade ends up as Speaker.
            if (isHost)
            {
                userRoomAuthority = IW_AuthorityType.Host;
                return;
            }

            if (isGuest)
            {
                userRoomAuthority = IW_AuthorityType.Speaker;
                return;
            }

            if (isExhibitor)
            {
                userRoomAuthority = IW_AuthorityType.Exhibitor;
                return;
            }

            userRoomAuthority = IW_AuthorityType.Observer;
        }

        /// <summary>
        /// ボイスチャットの状態を取得する
        /// </summary>
        public VoiceChatMode GetVoiceChatMode()
        {
            // Loudspeaker world or area, Normal and PrivateWorld map directly. Any other
            // transmitting type falls through to the private speak area check, and Normal is
            // returned when the user is not in an area chat.
            ConnectionType connectType = SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetConnectionTypeOfTransmitting();

            if (connectType == ConnectionType.LoudspeakerWorld || connectType == ConnectionType.LoudspeakerArea)
            {
                return VoiceChatMode.Loudspeaker;
            }
            else if (connectType == ConnectionType.Normal)
            {
                return VoiceChatMode.Normal;
            }
            else if (connectType == ConnectionType.PrivateWorld)
            {
                return VoiceChatMode.Private;
            }

            if (SingletonMonoBehaviour<PrivateSpeakAreaManager>.Instance.GetNowAreaChat())
            {
                return VoiceChatMode.PrivateSpeakArea;
            }
            else
            {
                return VoiceChatMode.Normal;
            }
        }

        /// <summary>
        /// 現在の送信チャンネル名を取得する（プライベートワールドと通常以外は空文字）
        /// </summary>
        /// <returns></returns>
        public string GetVoiceChatChannelId()
        {
            string channelId = "";

            VoiceChatMode mode = GetVoiceChatMode();

            // Private mode uses PrivateVoiceChatManager's channel, and Normal mode uses the normal
            // engine's room ID only while it is transmitting. Loudspeaker and PrivateSpeakArea
            // leave the empty string.
            if (mode == VoiceChatMode.Private)
            {
                channelId = PrivateVoiceChatManager.Instance.channelId;
            }
            else if (mode == VoiceChatMode.Normal)
            {
                cyvevik.MMVVEngine mMVVEngine = SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetMMVVEngine(ConnectionType.Normal);

                if (mMVVEngine != null && mMVVEngine.IsTransmitting())
                {
                    channelId = mMVVEngine.appRoomId;
                }
                else
                {
                    channelId = "";
                }
            }
            else if (mode == UserInfoManager.VoiceChatMode.PrivateSpeakArea)
            {
                // 本筋で受け取らないので、エラー回避のためあけとく
                channelId = "";
            }

            return channelId;
        }


        /// <summary>
        /// 現在の送信チャンネルIDを取得する
        /// </summary>
        public string GetVoiceChatChannelName()
        {
            string channelId = "";

            // Takes the room ID of the engine for whichever connection type is transmitting,
            // without checking IsTransmitting, and returns empty only when no engine exists for
            // that type.
            var connectionType = SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetConnectionTypeOfTransmitting();
            var mmvv = SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetMMVVEngine(connectionType);
            if (mmvv != null)
            {
                return mmvv.appRoomId;
            }

            return channelId;
        }

        /// <summary>
        /// 自分のボイスチャットの状態をEmitする
        /// </summary>
        public void SendVoiceChatState(MunObjSync sync = null)
        {
            VoiceChatMode mode = GetVoiceChatMode();
            string channelId = GetVoiceChatChannelId();
            bool isOn = !SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetMicIsMute();

            // Without an argument the local avatar's sync object is used, and nothing is sent if
            // that is also null.
            if (sync == null)
            {
                sync = NetworkPlayerManager.Instance.SelfAvatar;
            }
            // Sends the mode, the channel, the current transmitting type and the type on top of
            // the transmitting stack to other players, then stores the same four values on the
            // local sync object.
            var sendMode = SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetConnectionTypeOfTransmitting();
            var stackMode = SingletonMonoBehaviour<MMVVServiceManager>.Instance.PeekStackTransmittingConnectionType();
            sync?.RpcSend_VoiceChatState(mode, channelId, sendMode, stackMode);
            sync?.SetVoiceChatInfo(mode, channelId, sendMode, stackMode);
        }

        /// <summary>
        /// UIのデバッグ機能を使用できるかどうか
        /// </summary>
        public static bool IsUseDebugFunction()
        {
            // Debug functions are always available in the Event flow. Otherwise they are available
            // only to a logged-in user whose staff entry has a non-default grade.
            if(AppConfig.flowType == AppConfig.FlowType.Event)
            {
                return true;
            }

            if (RoomInfoManager.HasInstance && UserInfoManager.HasInstance)
            {
                if (UserInfoManager.Instance.UserInfo != null && UserInfoManager.Instance.UserInfo.LoginInfo != null)
                {
                    var staff = RoomInfoManager.Instance.GetStaffInfo(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid);
                    if (staff != null && staff.gradeId != default(StaffInfo.GradeId))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
