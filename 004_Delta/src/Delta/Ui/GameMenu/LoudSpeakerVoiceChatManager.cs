/*
 * Lets a room member hold one of three shared "loudspeaker" mic slots, either on a world-wide
 * voice channel or on the channel of the loudspeaker area they stand in. The Setup coroutine waits
 * for the world scene and the character and room uuids, then connects the voice channel and image
 * distribution for that channel; the world channel is used only when the world defines no
 * loudspeaker areas. Update polls every few seconds to refresh the transmitting stack, the
 * HasOtherUserMic flag and the button state, and each frame it reconnects a dropped area channel.
 * Taking a slot goes through GetMic and GetMicExecute locally, or through SendGrantMic and
 * ReceiveGrantMic over avatar RPCs. The fields holdMicIndex and holdMicAreaId record the held slot
 * and are shared by every path; WorldLeave and OnDestroy return the slot and reset the state.
 */
using System.Collections;
using Delta.Avatar;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Ui.Common;
using Delta.Ui.GameMenu.VoiceChat;
using Delta.VtClient;
using Delta.Avatar.Animation;
using Delta.Network.Container;
using IwSdk.Common.Constant;
using IwSdk.Component.Area;
using cyvevik;
using UnityEngine;
using UnityEngine.Events;
using ImageDistribution;
using Delta.Network.RealTime;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// ラウドスピーカーマイクの管理クラス
    /// </summary>
    public class LoudSpeakerVoiceChatManager : SingletonMonoBehaviour<LoudSpeakerVoiceChatManager>
    {
        /// <summary>
        /// 拡声マイクの機能の種別
        /// </summary>
        public enum GetMicFrom
        {
            /// <summary>
            /// Normal shows a popup when this user already holds a slot; LiveCamera and ShareScreen
            /// return true silently in that case, and each of the three uses its own message when
            /// the slot is unavailable.
            /// </summary>
            Normal,
            LiveCamera,
            ShareScreen
        }

        /// <summary>
        /// 拡声マイクを使用中のユーザーがいるか
        /// </summary>
        public bool HasOtherUserMic { get; private set; }

        /// <summary>
        /// MmvvServiceManager
        /// </summary>
        private MMVVServiceManager mmvvServiceManager;

        /// <summary>
        /// マイクの使用・状態を保持しているMMVVServiceManager
        /// </summary>
        private MMVVServiceManager MmvvServiceManager
        {
            // Resolves the MMVVServiceManager singleton on first access and caches it in the
            // backing field, so later reads skip the singleton lookup.
            get
            {
                if (mmvvServiceManager == null)
                {
                    mmvvServiceManager = SingletonMonoBehaviour<MMVVServiceManager>.Instance;
                }
                return mmvvServiceManager;
            }
        }

        /// <summary>
        /// マイクの使用可能状態
        /// 使用許可を持っていればTrue
        /// </summary>
        private bool canUseMic = false;

        /// <summary>
        /// マイクの準備・接続が完了しているか
        /// </summary>
        private bool isSetupCompleted = false;

        /// <summary>
        /// 拡声マイクを使用できるワールドか
        /// </summary>
        public bool loudSpeakerAreaGimmickEnable { get; set;} = false;

        /// <summary>
        /// 拡声マイクを使用できるエリアか
        /// </summary>
        public bool IsEnabledLoudspeakerArea => areas != null && areas.Length != 0;

        /// <summary>
        /// 拡声マイクのチャンネルにいるアバター数の最大
        /// </summary>
        public int LoudspeakMicMax
        {
            get
            {
                // Both Max members equal 3, so the count is 3 either way; the branch only keeps
                // the limit tied to the enum family of the active channel, and loops over it visit
                // slots 0, 1 and 2.
                if (IsEnabledLoudspeakerArea)
                {
                    return (int)LoudSpeakerAreaMicIndex.LoudSpeakMicAreaMax;
                } else
                { 
                    return (int)LoudSpeakWorldMicIndex.LoudSpeakMicWorldMax;
                }
            }
        }

        /// <summary>
        /// 初期化処理
        /// </summary>
        private System.Collections.IEnumerator Setup(MMVVServiceManager.ConnectionType connectionType, IW_LoudSpeakerArea area = null)
        {
            // Yields one frame at a time until the bridge reports world scene initialisation
            // finished, so the authority check and the area lookup below run only after that flag
            // is set.
            while(SingletonMonoBehaviour<IW_Bridge>.Instance.isEndFinishInitializeWorldScene == false)
            {
                yield return null;
            }

            // マイク使用許可の有無
            canUseMic = SingletonMonoBehaviour<UserInfoManager>.Instance.userRoomAuthority == IW_AuthorityType.Delta_Delegator;

            // setup
            if (!isSetupCompleted)
            {
                // The flag is set before the uuid wait loop yields, so a Setup call made while an
                // earlier one is still waiting skips this block and does not reset the area and
                // hold state.
                isSetupCompleted = true;

                // クラス初期化
                currentAreaId = -1;
                // An area id of -2 means no mic is held; -1 is kept for the world channel, because
                // the release paths treat holdMicAreaId == -1 as the world channel.
                holdMicAreaId = -2;
                holdMicIndex = -1;
                // An empty array means the world has no loudspeaker areas.
                // IsEnabledLoudspeakerArea, the early exit below and the per-frame reconnect in
                // Update all read this array.
                areas = SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.GetLoudSpeakerArea();

                // characterUuid と roomUuid が取得できるまで待つ
                do
                {
                    // roomUuidはワールド全体で固有のuuid、ワールドに入室するたびにuuidが変わる
                    currentCharacterUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo?.LoginInfo?.characterUuid ?? "";
                    // The loop polls every frame and logs both values on each pass. It exits only
                    // when both uuids are non-empty, so it waits as long as either one is still
                    // missing.
                    currentRoomUuid = SingletonMonoBehaviour<RoomInfoManager>.Instance.roomInfo.roomUuid ?? "";
                    Debug.Log("LoudSpeaker Current Character Uuid: " + currentCharacterUuid);
                    Debug.Log("LoudSpeaker Current Room Uuid: " + currentRoomUuid);
                    yield return null;
                } while (string.IsNullOrEmpty(currentCharacterUuid) || string.IsNullOrEmpty(currentRoomUuid));
            }

            if (connectionType == MMVVServiceManager.ConnectionType.LoudspeakerWorld)
            {
                // ワールド準備
                
                if(areas.Length != 0)
                {
                    // Worlds with loudspeaker areas never join the world channel; a channel is
                    // joined only when OnEnterArea starts an area Setup.
                    yield break;// 拡声マイクエリアがある場合はワールドチャンネルに接続しない
                }

                // For a room uuid "R" this gives "R_LoudspeakerWorld".
                var channelName = string.Format("{0}_{1}",currentRoomUuid, MMVVServiceManager.ConnectionType.LoudspeakerWorld.ToString());
                MmvvServiceManager.Connect(MMVVServiceManager.ConnectionType.LoudspeakerWorld, channelName, false, OnJoinChannel, UpdateMicStatus, null);

                // 画像の配信・復元準備
                SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance.ConnectForChat(MMVVServiceManager.ConnectionType.LoudspeakerWorld,channelName);
            }
            else
            if (connectionType == MMVVServiceManager.ConnectionType.LoudspeakerArea)
            {
                // エリア準備

                currentAreaId = area.Id;

                // For room "R" and area 5 this gives "R_LoudspeakerArea_5". Update rebuilds the
                // same string when it reconnects, so both formats must stay identical.
                var channelName = $"{currentRoomUuid}_{MMVVServiceManager.ConnectionType.LoudspeakerArea.ToString()}_{currentAreaId}";
                // OnJoinChannel runs once the join completes and enables the loudspeaker button
                // only when canUseMic is set.
                MmvvServiceManager.Connect(MMVVServiceManager.ConnectionType.LoudspeakerArea, channelName, false, OnJoinChannel, UpdateMicStatus, null);

                // 画像の配信・復元準備
                SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance.ConnectForChat(MMVVServiceManager.ConnectionType.LoudspeakerArea, channelName);
            }
        }


        /// <summary>
        /// Set only inside Setup and not cleared by WorldLeave. GetMicExecute, PutMic and
        /// ReleaseMicFromNetworkDisconnection compare or use it as this user's identity.
        /// </summary>
        private string currentCharacterUuid = "";
        private string currentRoomUuid= "";
        /// <summary>
        /// -1 while outside every loudspeaker area. It is set from the area in Setup and reset by
        /// OnExitArea and WorldLeave.
        /// </summary>
        private int currentAreaId = -1;
        /// <summary>
        /// Copied from currentAreaId when a slot is taken, so -1 marks a world-channel slot and a
        /// value of 0 or more marks an area slot.
        /// </summary>
        private int holdMicAreaId = -2;
        /// <summary>
        /// -1 means this user holds no slot; otherwise it is the index 0–2 taken through
        /// GetMicExecute or ReceiveGrantMic.
        /// </summary>
        private int holdMicIndex = -1;
        private IW_LoudSpeakerArea[] areas = null;

        /// <summary>
        /// GetMicの初期化処理を管理するコルーチン
        /// </summary>
        private Coroutine coroutineSetupWorld_ = null;
        /// <summary>
        /// Area setup uses its own handle, so entering an area restarts only a pending area setup
        /// and leaves the world setup running.
        /// </summary>
        private Coroutine coroutineSetupArea_ = null;

        /// <summary>
        /// Seconds between polls of the mic state in Update.
        /// </summary>
        private const float UpdateTimeSec = 3f;
        /// <summary>
        /// OnExitArea sets this measurer's force field after it leaves an area.
        /// </summary>
        private TimeMeasurer updateTimeMeasurer_ = new TimeMeasurer(false);

        /// <summary>
        /// Slots 0–2 are real mic indices; the Max member is the slot count used by LoudspeakMicMax
        /// and is never a valid index.
        /// </summary>
        private enum LoudSpeakWorldMicIndex
        {
            LoudSpeakMicWorld0 = 0,
            LoudSpeakMicWorld1 = 1,
            LoudSpeakMicWorld2 = 2,
            LoudSpeakMicWorldMax = 3
        }
        private enum LoudSpeakerAreaMicIndex
        {
            LoudSpeakMicArea0 = 0,
            LoudSpeakMicArea1 = 1,
            LoudSpeakMicArea2 = 2,
            LoudSpeakMicAreaMax = 3
        }

        /// <summary>
        /// Returns any held slot and disconnects both channels when the component is destroyed.
        /// </summary>
        void OnDestroy()
        {
            WorldLeave();
        }

        // Update is called once per frame
        void Update()
        {
            // Update has two parts: this block runs at most once per UpdateTimeSec, and the area
            // reconnect check below runs every frame.
            if (updateTimeMeasurer_.HasPassed(UpdateTimeSec))
            {
                updateTimeMeasurer_.Reset();
                
                // 入室中は拡声マイクの使用状態を更新する
                if(SingletonMonoBehaviour<RoomInfoManager>.HasInstance && 
                    SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom)
                {
                    var manager = SingletonMonoBehaviour<MMVVServiceManager>.Instance;
                    // The mic state is read only while the voice engine reports LoggedIn.
                    if (MMVVEngineManager.Instance.loginState == MMVVEngineManager.LoginState.LoggedIn)
                    {
                        var characterUuid = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";

                        // 使用するINDEXを変えているときは、送信チャンネルも切り替える
                        var useLoudspeaker = manager.HasMic(characterUuid, !IsEnabledLoudspeakerArea);
                        // True when this character holds a slot in the family chosen by
                        // IsEnabledLoudspeakerArea: world slots when the world has no areas, area
                        // slots otherwise.
                        if (useLoudspeaker)
                        {
                            var txType = manager.GetConnectionTypeOfTransmitting();
                            if (txType != MMVVServiceManager.ConnectionType.Echo)
                            {
                                var loudspeakerType = IsEnabledLoudspeakerArea ? MMVVServiceManager.ConnectionType.LoudspeakerArea : MMVVServiceManager.ConnectionType.LoudspeakerWorld;

                                // When the stack top is the loudspeaker type but another non-Echo
                                // type is transmitting, the top entry is replaced with the type
                                // now transmitting. The new state is then sent with
                                // SendVoiceChatState.
                                if(txType != loudspeakerType &&
                                    manager.PeekStackTransmittingConnectionType() == loudspeakerType)
                                {
                                    manager.PopStackTransmittingConnectionType();
                                    manager.PushStackTransmittingConnectionType(txType);
                                    SingletonMonoBehaviour<UserInfoManager>.Instance.SendVoiceChatState();
                                }
                            }
                            
                        }

                        var userRoomAuthority = SingletonMonoBehaviour<UserInfoManager>.Instance.userRoomAuthority;
                        // Only Delegator users check the slots and update the button collider and
                        // HasOtherUserMic.
                        if (userRoomAuthority == IW_AuthorityType.Delta_Delegator)
                        {
                            // 他のユーザーがマイクを使用中かをチェック
                            bool hasOtherUserMic = false;
                            // Stops at the first used slot; for example, if slot 0 is free and
                            // slot 1 is used, the flag becomes true after two checks.
                            for (var i = 0; i < LoudspeakMicMax; i++)
                            {
                                if (SingletonMonoBehaviour<MMVVServiceManager>.Instance.MicIsUsed(i, !IsEnabledLoudspeakerArea))
                                {
                                    hasOtherUserMic = true;
                                    break;
                                }
                            }
                            MainMenu.Instance.Top.ChangeColliderLoudspeakerButton(useLoudspeaker);

                            // The property is assigned only when its value changes.
                            if (this.HasOtherUserMic != hasOtherUserMic)
                            {
                                this.HasOtherUserMic = hasOtherUserMic;
                            }
                        }

                        // 自分の拡声マイクの使用状態を更新
                        SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.voiceChatSwitcherLoudspeaker.SetHasMic(useLoudspeaker);
                    }
                }
            }

            {
                // The per-frame reconnect applies only to worlds with loudspeaker areas.
                if(areas == null || areas.Length == 0)
                {
                    return;
                }
                // A negative currentAreaId means the user is outside every area, so there is no
                // area channel to keep alive.
                if(!AppConfig.VoiceChatEnabled || currentAreaId < 0)
                {
                    // ボイスチャットを使用しない設定である　ないしは　エリア外の場合は何もしない
                    return;
                }
                // A non-null engine for the area type is taken to mean the channel is still
                // connected.
                if (MmvvServiceManager.GetMMVVEngine(MMVVServiceManager.ConnectionType.LoudspeakerArea,null) != null)
                {
                    return;// コネクトしているのでなにもしない
                }
                // 切断されていた場合はエリアチャンネルに再接続する
                var channelName = $"{currentRoomUuid}_{MMVVServiceManager.ConnectionType.LoudspeakerArea.ToString()}_{currentAreaId}";
                // Rejoins with the same channel name and callbacks that Setup uses, and restarts
                // image distribution for it.
                MmvvServiceManager.Connect(MMVVServiceManager.ConnectionType.LoudspeakerArea, channelName, false, OnJoinChannel, UpdateMicStatus, null);

                // 画像の配信・復元準備
                SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance.ConnectForChat(MMVVServiceManager.ConnectionType.LoudspeakerArea, channelName);
            }
        }

        //=================================================================================================================================

        /// <summary>
        /// ワールドに入ったとき
        /// </summary>
        public void WorldJoinSetUp()
        {
            // 拡声マイクボタンをリセット
            MainMenu.Instance.Top.GetColliderLoudspeakerButton().gameObject.SetActive(SingletonMonoBehaviour<UserInfoManager>.Instance.userRoomAuthority == IW_AuthorityType.Delta_Delegator);
           
            // The button is shown only to Delegator users and stays non-interactable until
            // OnJoinChannel enables it, even when voice chat is disabled.
            MainMenu.Instance.Top.GetColliderLoudspeakerButton().interactable = false;

            if (AppConfig.VoiceChatEnabled == false)
            {
                return;
            }

            // A repeated world join cancels any pending world setup before starting a new one.
            if (coroutineSetupWorld_ != null)
                StopCoroutine(coroutineSetupWorld_);
            coroutineSetupWorld_ = StartCoroutine(Setup(MMVVServiceManager.ConnectionType.LoudspeakerWorld));
        }

        /// <summary>
        /// ワールドを退出したとき
        /// </summary>
        public void WorldLeave()
        {
            // 拡声マイクを使用中の場合
            if (SingletonMonoBehaviour<MMVVServiceManager>.HasInstance)
            {
                // A held slot goes back to the world channel when it was taken with holdMicAreaId
                // -1, and to the area channel otherwise.
                if (holdMicIndex != -1)
                {
                    MmvvServiceManager.PutMic(holdMicIndex, (holdMicAreaId == -1) ? true : false);
                }

                // Both channels are disconnected whichever one was joined.
                MmvvServiceManager.Disconnect(true);// ワールドチャンネルを切断
                MmvvServiceManager.Disconnect(false);// エリアチャンネルを切断
            }

            // クラス初期化
            currentRoomUuid = "";
            // isSetupCompleted is cleared so the next Setup reloads the areas and uuids;
            // currentCharacterUuid is kept.
            currentAreaId = -1;
            holdMicAreaId = -2;
            holdMicIndex = -1;
            canUseMic = false;
            isSetupCompleted = false;
            areas = null;
        }

        /// <summary>
        /// 拡声マイクエリアに入った際に、拡声マイクエリア内で使用するのマイクを使用するための準備をする
        /// </summary>
        /// <param name="area"></param>
        public void OnEnterArea(IW_LoudSpeakerArea area)
        {
            if (AppConfig.VoiceChatEnabled == false)
            {
                return;
            }

            // Negative ids are rejected because -1 stands for "outside any area" in currentAreaId.
            if(area.Id < 0)
            {
                return;
            }

            // Only a pending area setup is cancelled, so moving quickly between areas keeps a
            // single area coroutine.
            if (coroutineSetupArea_ != null)
                StopCoroutine(coroutineSetupArea_);
            coroutineSetupArea_ = StartCoroutine(Setup(MMVVServiceManager.ConnectionType.LoudspeakerArea, area));

        }

        /// <summary>
        /// 拡声マイクエリアを退出したとき
        /// </summary>
        public void OnExitArea(int areaId)
        {
            // 拡声マイクを使用中だった場合、拡声マイクの使用中のINDEXを解放
            if (holdMicIndex != -1)
            {
                // Returns the slot on the area channel whatever holdMicAreaId holds, since leaving
                // an area ends area mic use.
                MmvvServiceManager.PutMic(holdMicIndex, false);
                
                // raisedHandを停止スルため、メッセージ送る
                var myuuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo?.LoginInfo?.characterUuid ?? "";
                // Sends raised-hand text false, then mutes the mic if it is not already muted.
                SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar.RpcSend_RaisedHandText(myuuid, false);
                
                // ミュートでない場合はミュートに切り替える
                if (!SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetMicIsMute())
                {
                    SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.voiceChatSwitcherMic.OnClickButton();
                }
            }
            // The area channel is disconnected even when no slot was held.
            MmvvServiceManager.Disconnect(false);

            // エリアチャンネルの画像の配信・復元を終了
            SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance.DisconnectForChat(MMVVServiceManager.ConnectionType.LoudspeakerArea);


            // クラス初期化
            currentAreaId = -1;
            holdMicAreaId = -2;
            holdMicIndex = -1;

            // The button stays disabled until the next channel join calls OnJoinChannel.
            MainMenu.Instance.Top.GetColliderLoudspeakerButton().interactable = false;

            // VoiceChatInfoごリストを更新
            SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.UpdateUserList(true);

            // Sets the force field of the poll timer after leaving the area.
            updateTimeMeasurer_.force = true;
        }


        // チャンネルにジョインしたときに実行される
        private void OnJoinChannel()
        {
            // canUseMic comes from the Delegator check in Setup or is forced true in
            // ReceiveGrantMic; other users get no enabled button on join.
            if (!canUseMic)
            {
                return;
            }

            MainMenu.Instance.Top.GetColliderLoudspeakerButton().interactable = true;

            // ボタンの有効化
            SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.voiceChatSwitcherLoudspeaker.SetButtonDisable(false);
        }

        // マイクの状態が更新されたときに実行される
        private void UpdateMicStatus()
        {
        }

        //==============================================================================================================================
        
        /// <summary>
        /// 対象のプレイヤーが拡声マイクを使用中かどうか調べます
        /// </summary>
        public bool IsLoudSpeaker(uint userUuid)
        {
            // Checks each of the three slots in the active family. A slot matches when its owner
            // uuid string's GetHashCode equals userUuid cast to int.
            for(int i = 0; i < LoudspeakMicMax; i++)
            {
                if(MmvvServiceManager.GetMicOwnerCharacterUuid(i, !IsEnabledLoudspeakerArea).GetHashCode() == (int)userUuid)
                {
                    return true;
                }
            }
            return false;
        }

        public void GetMic_World(int micIndex)
        {
            // Passes true so the world channel family is used.
            GetMic(micIndex, true);
        }

        public void GetMic_Area(int micIndex)
        {
            // Passes false so the area channel family is used.
            GetMic(micIndex, false);
        }

        /// <summary>
        /// 拡声マイクを使用する準備をしてから実行します
        /// </summary>
        public void GetMic(int micIndex, bool isWorldChannel)
        {
            var lang = Singleton<ApplicationLanguage>.Instance.Localiz;
            // Only the OK button acts; Cancel closes the popup without side effects.
            var popup = (Common2ButtonPopup)(PopupManager.Instance.OpenPopup(UIPrefabPath.PopupCommon_2Button, true));
            // 拡声マイクを使用するか
            popup.Initialize(
               lang.GetUIText("text_ui_custom_loudspeakervoicechatmanager_1_1"), // タイトル
                lang.GetUIText("text_ui_custom_loudspeakervoicechatmanager_1_2"),  // 説明文
                 new Common2ButtonPopup.Param(lang.GetSystemText("text_system_common_button_ok"),
                      () =>
                      {
                          GetMicExecute(micIndex, isWorldChannel, GetMicFrom.Normal);
                      }
                ),
                 new Common2ButtonPopup.Param(lang.GetSystemText("text_system_common_button_cancel"))
            );
        }

        /// <summary>
        /// Returns true when the slot is taken or this user already holds one, and false when the
        /// index is negative or the slot is in use.
        /// </summary>
        public bool GetMicExecute(int micIndex, bool isWorldChannel ,GetMicFrom from)
        {
            var lang = Singleton<ApplicationLanguage>.Instance.Localiz;

            // すでに拡声マイクを使用中の場合
            if (from == GetMicFrom.Normal)
            {
                // Both families are checked with currentCharacterUuid, so a user holding a world
                // slot cannot also take an area slot.
                if (MmvvServiceManager.HasMic(currentCharacterUuid, true) ||
               MmvvServiceManager.HasMic(currentCharacterUuid, false)
               )
                {
                    var popupok = (PopupCommonOk)(PopupManager.Instance.OpenPopup(UIPrefabPath.PopupCommon_ok));
                    popupok.Initialize(
                        lang.GetUIText("text_ui_custom_loudspeakervoicechatmanager_1_1"), // タイトル
                        lang.GetUIText("text_ui_custom_loudspeakervoicechatmanager_1_3")  // 説明文
                    );
                    return true;
                }
            
                // 同じマイクINDEXを複数人同時に使用できないよに
                if (micIndex < 0 ||
				MmvvServiceManager.MicIsUsed(micIndex, isWorldChannel)
                )
                {
                    // A negative index (for example -1 from FindAvailableMicIndex when all slots
                    // are full) is treated the same as an occupied slot.
                    var popupok = (PopupCommonOk)(PopupManager.Instance.OpenPopup(UIPrefabPath.PopupCommon_ok));
                    popupok.Initialize(
                        lang.GetUIText("text_ui_custom_loudspeakervoicechatmanager_1_1"), // タイトル
                        Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_loudspeakervoicechatmanager_1_4")  // 説明文
                    );
                    return false;
                }
            }
            else if(from == GetMicFrom.LiveCamera)
            {
                // Capture features reuse an existing slot without a popup and report success.
                if (MmvvServiceManager.HasMic(currentCharacterUuid, true) ||
               MmvvServiceManager.HasMic(currentCharacterUuid, false)
               )
                {
                    return true;
                }
            
                // 同じマイクINDEXを複数人同時に使用できないよに
                if (micIndex < 0 ||
				MmvvServiceManager.MicIsUsed(micIndex, isWorldChannel)
                )
                {
                    var popupok = (PopupCommonOk)(PopupManager.Instance.OpenPopup(UIPrefabPath.PopupCommon_ok));
                    popupok.Initialize(
                        lang.GetUIText("text_ui_custom_loudspeakervoicechatmanager_1_1"), // タイトル
                        lang.GetUIText("text_ui_custom_loudspeakervoicechatmanager_6_1")  // 説明文
                    );
                    return false;
                }
            }
            else if(from == GetMicFrom.ShareScreen)
            {
                if (MmvvServiceManager.HasMic(currentCharacterUuid, true) ||
               MmvvServiceManager.HasMic(currentCharacterUuid, false)
               )
                {
                    return true;
                }
            
                // 同じマイクINDEXを複数人同時に使用できないよに
                if (micIndex < 0 ||
				MmvvServiceManager.MicIsUsed(micIndex, isWorldChannel)
                )
                {
                    var popupok = (PopupCommonOk)(PopupManager.Instance.OpenPopup(UIPrefabPath.PopupCommon_ok));
                    popupok.Initialize(
                        lang.GetUIText("text_ui_custom_loudspeakervoicechatmanager_1_1"), // タイトル
                        lang.GetUIText("text_ui_custom_loudspeakervoicechatmanager_7_1")  // 説明文
                    );
                    return false;
                }
            }

            // マイクを使用する
            holdMicAreaId = currentAreaId;
            // With currentAreaId -1 the hold is recorded as a world slot, which WorldLeave and
            // ReleaseMic later read to pick the channel.
            holdMicIndex = micIndex;
            MmvvServiceManager.GetMic(micIndex, isWorldChannel);
            
            // Raised hand 表記
            SingletonMonoBehaviour<AnimationEventManager>.Instance.nodeTextChatInput.SystemMessage(lang.GetUIText("text_ui_custom_raised_hand_4"),UiRTLogNode.SystemLogtype.None);
            // 拡声マイク使用開始して送信MSG出力後、ミュートON中だったら、強制解除
            if (SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetMicIsMute())
            {
                // Toggling the mic switcher button is how the mute is cleared here.
                SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.voiceChatSwitcherMic.OnClickButton();
            }

            // 拡声マイク使用中はCamera共有をdisableに
            SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.SetCameraSharingButtonInLocationWhereCameraSharingIsDisabled(true);
            
            // raisedHandの送信
            var myuuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo?.LoginInfo?.characterUuid ?? "";
            // Resets EmoteSpeed to 1 and broadcasts raised-hand text false for this user.
            SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.AvatarParameter.AnimationManager.AvatarAnimator.SetFloat("EmoteSpeed", 1f);
            SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar.RpcSend_RaisedHandText(myuuid, false);
            
            return true;
        }

        public void PutMic_World(int micIndex)
        {
            PutMic(micIndex, true);
        }

        public void PutMic_Area(int micIndex)
        {
            PutMic(micIndex, false);
        }

        /// <summary>
        /// 拡声マイクの解除を確認してから実行します
        /// </summary>
        public void PutMic(int micIndex, bool isWorldChannel)
        {
            // userName stays empty when the slot has no owner or the owner is not in the room user
            // list.
            var userName = "";
            var micOwnerUuid = MmvvServiceManager.GetMicOwnerCharacterUuid(micIndex, isWorldChannel);
            if (!string.IsNullOrEmpty(micOwnerUuid))
            {
                var roomUserinfo = SingletonMonoBehaviour<RoomInfoManager>.Instance.GetRoomUserinfo(micOwnerUuid);
                if( roomUserinfo != null)
                {
                    userName = roomUserinfo.name;
                }
            }

            var popup = (Common2ButtonPopup)(PopupManager.Instance.OpenPopup(UIPrefabPath.PopupCommon_2Button, true));
            var popupBodyText = "";
            // Own slots and other users' slots use different texts, each chosen by the owner's
            // shared image source: webcam, monitor screen or neither.
            if (currentCharacterUuid == micOwnerUuid)
            {
                switch (SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance.GetShareImageSourceType(micOwnerUuid))
                {
                    case ImageDistributionServiceManager.SendAndReceiveInfo.ImageSourceType.WebCameraForShare:
                        popupBodyText = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_loudspeakervoicechatmanager_2_3");
                        break;
                    case ImageDistributionServiceManager.SendAndReceiveInfo.ImageSourceType.MonitorScreen:
                        popupBodyText = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_loudspeakervoicechatmanager_2_4");
                        break;
                    default:
                        popupBodyText = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_loudspeakervoicechatmanager_2_1");
                        break;
                }
            }
            else
            {
                switch (SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance.GetShareImageSourceType(micOwnerUuid))
                {
                    case ImageDistributionServiceManager.SendAndReceiveInfo.ImageSourceType.WebCameraForShare:
                        // Other-user texts are format strings that take the owner's name, which
                        // may be empty.
                        popupBodyText = string.Format(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_loudspeakervoicechatmanager_2_5"),userName);
                        break;
                    case ImageDistributionServiceManager.SendAndReceiveInfo.ImageSourceType.MonitorScreen:
                        popupBodyText = string.Format(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_loudspeakervoicechatmanager_2_6"),userName);
                        break;
                    default:
                        popupBodyText = string.Format(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_loudspeakervoicechatmanager_2_2"),userName);
                        break;
                }
            }
            // 拡声マイクを使用中なら解除
            popup.Initialize(
                Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_loudspeakervoicechatmanager_1_1"), // タイトル
                 popupBodyText,
                 new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"),
                      () =>
                      {
                          // On OK, the owner is compared with this user again, using the owner
                          // uuid read when the popup opened.
                          if (currentCharacterUuid == micOwnerUuid)
                          {
                              // 自分の場合
                              MmvvServiceManager.PutMic(micIndex, isWorldChannel);

                              // 遠隔でマイクのIndexをリセットするメッセージ送信
                              var myuuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo?.LoginInfo?.characterUuid ?? "";
                              // Sends the release RPC with this user's uuid as both the owner and
                              // the sender.
                              SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar.RpcSend_LoudSpeakerVoiceChatRelease(micOwnerUuid, myuuid);

                              // 拡声マイク解除した場合
                              canUseMic = cyvevik.MMVVEngineManager.selectMicDeviceName != null && SingletonMonoBehaviour<UserInfoManager>.Instance.userRoomAuthority == IW_AuthorityType.Delta_Delegator;

                              // 拡声マイクを解放した場合
                              holdMicAreaId = -2;
                              // canUseMic requires a selected mic device and Delegator authority
                              // again before the hold fields are cleared.
                              holdMicIndex = -1;
                          }
                          else
                          {
                              // 他者の場合
                              // 遠隔でマイクのIndexをリセットするメッセージ送信
                              var myuuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo?.LoginInfo?.characterUuid ?? "";
                              // Only the release RPC is sent for another user's slot; no local
                              // state changes here.
                              SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar.RpcSend_LoudSpeakerVoiceChatRelease(micOwnerUuid, myuuid);
                          }
                      }
                ),
                 new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"))
            );
        }

        /// <summary>
        /// Returns the lowest free slot 0, 1 or 2 in the family chosen by currentAreaId, or -1 when
        /// all three are used; for example, with slot 0 used and slot 1 free it returns 1.
        /// </summary>
        public int FindAvailableMicIndex()
        {
            if (currentAreaId == -1)
            {
                if (!mmvvServiceManager.MicIsUsed((int)LoudSpeakWorldMicIndex.LoudSpeakMicWorld0, true))
                {
                    return (int)LoudSpeakWorldMicIndex.LoudSpeakMicWorld0;
                }
                if (!mmvvServiceManager.MicIsUsed((int)LoudSpeakWorldMicIndex.LoudSpeakMicWorld1, true))
                {
                    return  (int)LoudSpeakWorldMicIndex.LoudSpeakMicWorld1;
                }
                if (!mmvvServiceManager.MicIsUsed((int)LoudSpeakWorldMicIndex.LoudSpeakMicWorld2, true))
                {
                    return  (int)LoudSpeakWorldMicIndex.LoudSpeakMicWorld2;
                }
            }
            else
            {
                if (!mmvvServiceManager.MicIsUsed((int)LoudSpeakerAreaMicIndex.LoudSpeakMicArea0, false))
                {
                    return  (int)LoudSpeakerAreaMicIndex.LoudSpeakMicArea0;
                }
                if (!mmvvServiceManager.MicIsUsed((int)LoudSpeakerAreaMicIndex.LoudSpeakMicArea1, false))
                {
                    return  (int)LoudSpeakerAreaMicIndex.LoudSpeakMicArea1;
                }
                if (!mmvvServiceManager.MicIsUsed((int)LoudSpeakerAreaMicIndex.LoudSpeakMicArea2, false))
                {
                    return  (int)LoudSpeakerAreaMicIndex.LoudSpeakMicArea2;
                }
            }
            return -1;
        }

        /// <summary>
        /// 拡声マイクを使用してと他者に依頼する
        /// </summary>
        public bool SendGrantMic(string characterUuid,bool isRaisedHand = false)
        {
            // 拡声マイクエリア外の場合のハズレールは表示
            if(currentAreaId == -1 && areas.Length != 0)
            {
                // In a world with areas, a user outside every area cannot grant a slot.
                var lang = Singleton<ApplicationLanguage>.Instance.Localiz;
                var popupok = (PopupCommonOk)(PopupManager.Instance.OpenPopup(UIPrefabPath.PopupCommon_ok));
                popupok.Initialize(
                    lang.GetUIText("text_ui_custom_loudspeakervoicechatmanager_1_1"), // タイトル
                    lang.GetUIText("text_ui_custom_loudspeakervoicechatmanager_3_1")  // 説明文
                );
                return false;
            }

            // 他者がワールドを退出している場合
            if (!SingletonMonoBehaviour<RoomInfoManager>.Instance.IsExistJoinUser(characterUuid))
            {
                // The target must still be in the room.
                var lang = Singleton<ApplicationLanguage>.Instance.Localiz;
                var popupok = (PopupCommonOk)(PopupManager.Instance.OpenPopup(UIPrefabPath.PopupCommon_ok, false));
                popupok.Initialize(
                    lang.GetUIText("text_ui_custom_loudspeakervoicechatmanager_1_1"), // タイトル
                    lang.GetUIText("text_ui_custom_loudspeakervoicechatmanager_3_2")  // 説明文
                );
                return false;
            }

            // 空いているマイクを探す
            var emptyMicIndex = FindAvailableMicIndex();
            // -1 means all three slots in the current family are taken.
            if (emptyMicIndex == -1)
            {
                var lang = Singleton<ApplicationLanguage>.Instance.Localiz;
                var popupok = (PopupCommonOk)(PopupManager.Instance.OpenPopup(UIPrefabPath.PopupCommon_ok, false));
                popupok.Initialize(
                    lang.GetUIText("text_ui_custom_loudspeakervoicechatmanager_1_1"), // タイトル
                    lang.GetUIText("text_ui_custom_loudspeakervoicechatmanager_3_3")  // 説明文
                );
                return false;
            }
            
            // 拡声マイク使用の依頼の送信
            var myuuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
            // Sends the free index and currentAreaId; the receiver rejects the grant unless its
            // own currentAreaId matches.
            SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar.RpcSend_LoudSpeakerVoiceChatGrant(characterUuid, myuuid, emptyMicIndex, currentAreaId, isRaisedHand);
            return true;
        }

        /// <summary>
        /// 他ユーザーから拡声マイク使用依頼を受け取った時に実行
        /// </summary>
        public void ReceiveGrantMic(int micIndex, int areaId, string from_uuid, bool raisedHandEnable)
        {
            // Requests are ignored silently while no mic device is selected.
            if (cyvevik.MMVVEngineManager.selectMicDeviceName == null)
            {
                // マイク未接続時は操作を無視する仕様
                return;
            }

            // A user who already holds a slot ignores further grants.
            if (holdMicIndex != -1)
            {
                // すでに使用中の場合はなにもしない
                return;
            }

            // エリアIDが違ったら失敗
            if (currentAreaId != areaId)
            {
                // The granter and the receiver must be in the same area, or both outside areas
                // (-1).
                var lang = Singleton<ApplicationLanguage>.Instance.Localiz;
                var popupok = (PopupCommonOk)(PopupManager.Instance.OpenPopup(UIPrefabPath.PopupCommon_ok));
                popupok.Initialize(
                    lang.GetUIText("text_ui_custom_loudspeakervoicechatmanager_1_1"), // タイトル
                    lang.GetUIText("text_ui_custom_loudspeakervoicechatmanager_4_1")  // 説明文
                );

                return;
            }

            // マイクが使用中ならエラー表示
            if (MmvvServiceManager.MicIsUsed(micIndex, (areaId == -1)))	
            {
                // The slot may have been taken between sending the grant and receiving it.
                var lang = Singleton<ApplicationLanguage>.Instance.Localiz;
                var popupok = (PopupCommonOk)(PopupManager.Instance.OpenPopup(UIPrefabPath.PopupCommon_ok));
                popupok.Initialize(
                     lang.GetUIText("text_ui_custom_loudspeakervoicechatmanager_1_1"), // タイトル
                     lang.GetUIText("text_ui_custom_loudspeakervoicechatmanager_4_2"),
                           () =>
                           {
                               Debug.Log("拡声マイクに空きがないため\n使用できませんでした。");
                           }
                );
                return;
            }
            
            // 挙手中の場合は挙手アニメーションを止める
            if (SingletonMonoBehaviour<AnimationEventManager>.Instance.raisedHandsKeep)
            {
                // Stops a kept raised-hand animation by resetting EmoteSpeed and clearing
                // isPlayRaisedHands.
                SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.AvatarParameter.AnimationManager.AvatarAnimator.SetFloat("EmoteSpeed", 1f);
                SingletonMonoBehaviour<AnimationEventManager>.Instance.isPlayRaisedHands = false;
            }

            // raisedHandの状態を送信
            var myuuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo?.LoginInfo?.characterUuid ?? "";
            // Broadcasts the raised-hand value supplied by the granter.
            SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar.RpcSend_RaisedHandText(myuuid, raisedHandEnable);
            
            // マイクを使用
            var isWorldChannel = (areaId == -1);
            // canUseMic is forced true so the join callback can enable the button for a granted
            // user without Delegator authority.
            canUseMic = true;//強制的に使用可能にする不具合対策
            holdMicAreaId = currentAreaId;
            holdMicIndex = micIndex;
            // The slot is taken at once but the mic level is set to 0, so nothing is heard until
            // the user presses OK.
            MmvvServiceManager.GetMic(micIndex, isWorldChannel);
            MmvvServiceManager.SetMicLevel(0f);

            {
                // 送信任されたことの表示をする
                var grantoruuid = from_uuid;

                var lang = Singleton<ApplicationLanguage>.Instance.Localiz;

                // OK sends an acceptance to the granter; Cancel sends a cancel message.
                var popup = (Common2ButtonPopup)(PopupManager.Instance.OpenPopup(UIPrefabPath.PopupCommon_2Button, true));
                popup.Initialize(lang.GetUIText("text_ui_custom_hostfunctionpopup_2_2"),
                    string.Format(lang.GetUIText("text_ui_custom_raised_hand_7")),
                     new Common2ButtonPopup.Param(lang.GetSystemText("text_system_common_button_ok"),
                            () =>
                            {
                                // 承認メッセージを送信
                                SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar.RpcSend_LoudSpeakerVoiceChatMessage(myuuid, grantoruuid);
                                
                                // Restores the level from the sensitivity setting divided by 100;
                                // for example, a setting of 80 gives 0.8.
                                MmvvServiceManager.SetMicLevel(AppConfig.Instance.soundVolumeMicSensitive / 100.0f);
                                
                                // ミュート中なら解除
                                if (SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetMicIsMute())
                                {
                                    SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.voiceChatSwitcherMic.OnClickButton();
                                }

                                // 拡声マイクをONにすると、Camera共有をdisableに切り替える
                                SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.SetCameraSharingButtonInLocationWhereCameraSharingIsDisabled(true);
                            }
                     ),

                     new Common2ButtonPopup.Param(lang.GetSystemText("text_system_common_button_cancel"),
                        () =>
                        {
                            // キャンセルの場合のリアクション
                            SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar.RpcSend_LoudSpeakerVoiceChatCancelMessage(myuuid, grantoruuid);
                            return;
                        }
            ));
            }
        }

        /// <summary>
		/// 拡声マイクを解放する
		/// </summary>
		public void ReleaseMic()
        {
            // A hold area of -1 means a world slot; with no hold (-2) the value is unused because
            // holdMicIndex is -1.
            var isWorldChannel = (holdMicAreaId == -1);

            // 拡声マイクを使用中
            if (holdMicIndex != -1)
            {
                // The slot is returned only when one is held, but the state below is reset in
                // every case.
                MmvvServiceManager.PutMic(holdMicIndex, isWorldChannel);
            }

            // After release, canUseMic needs a selected mic device and Delegator authority, which
            // drops the forced value set by ReceiveGrantMic.
            canUseMic = cyvevik.MMVVEngineManager.selectMicDeviceName != null && SingletonMonoBehaviour<UserInfoManager>.Instance.userRoomAuthority == IW_AuthorityType.Delta_Delegator;

            // 拡声マイクを解放した場合
            holdMicAreaId = -2;
            holdMicIndex = -1;
        }

        /// <summary>
        /// 他ユーザーから拡声マイク解放依頼を受け取った時に実行
        /// </summary>
        public void ReceiveReleaseMic()
        {
            // ミュートでない場合はミュートに切り替える
            if (!SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetMicIsMute())
            {
                // Mutes first, then re-enables camera sharing, and finally frees the slot through
                // ReleaseMic.
                SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.voiceChatSwitcherMic.OnClickButton();
            }

            // 拡声マイクをONにするとCamera共有をdisableに切り替えていたが、拡声マイク使用を止めるとCameraが使用可能に戻す
            SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.SetCameraSharingButtonInLocationWhereCameraSharingIsDisabled(false);

            ReleaseMic();
        }

        /// <summary>
        /// 他ユーザーから拡声マイク解放をするように送信されなかった時用
        /// </summary>
        public void ReleaseMicFromNetworkDisconnection()
        {
            // 拡声マイクを使用中
            if (holdMicIndex != -1)
            {
                // ミュートでない場合はミュートに切り替える
                if (!SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetMicIsMute())
                {
                    // Runs only while a slot is held: mutes, re-enables camera sharing and stops
                    // this user's webcam distribution.
                    SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.voiceChatSwitcherMic.OnClickButton();
                }
                
                // 拡声マイクをONにするとCamera共有をdisableに切り替えていたが、拡声マイク使用を止めるとCameraが使用可能に戻す
                SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.SetCameraSharingButtonInLocationWhereCameraSharingIsDisabled(false);
                
                // 配信しているウェブカメラ画像の配信を止める
                if (!string.IsNullOrEmpty(currentCharacterUuid))
                {
                    // ウェブカメラの配信ページから操作しているかも確認して止める
                    if (!SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance.RemoveWebCamRelatedForChat(currentCharacterUuid, true))
                    {
                        // When RemoveWebCamRelatedForChat returns false, the current webcam image
                        // for this user is read and passed to the voice chat info.
                        ImageDistribution.WebCamImage webCamImage = SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance.GetWebCamImage(currentCharacterUuid);
                        SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.SetWebCamImage(currentCharacterUuid, webCamImage);
                    }
                }
            }

            // Called whether or not a slot was held, so canUseMic and the hold fields are always
            // refreshed.
            ReleaseMic();
        }
    }
}
