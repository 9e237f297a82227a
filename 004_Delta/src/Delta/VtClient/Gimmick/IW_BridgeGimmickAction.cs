using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Delta.Avatar;
using Delta.Avatar.ItemShop;
using Delta.Core.Utility;
using Delta.Core.Utility.Async;
using Delta.Network.Container;
using Delta.Network.RealTime;
using Delta.Device;
using dm = Delta.Device.DeviceTypeManager.Device;
using Delta.Ui;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;
using Delta.Ui.GameMenu.Middle;
using Delta.Ui.World;
using Delta.Network.WebRequest;
using Delta.Network.Container;
using Delta.Grimoire;
using Delta.Webview;
using Delta.Device.VirtualHand;
using Delta.Core;
using Delta.Core.Utility.Async;
using Delta.Core.Language;
using Delta.CloudGaming;
using IwSdk.Module;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Component.Gimmick.Gadget;
using Delta.VtClient.Gimmick.Chair;
#if BUILD_PLAYER
using Valve.VR;
using Delta.VtClien.Gimmick.Roulette;
#endif //BUILD_PLAYER


namespace Delta.VtClient.Gimmick
{
    public partial class IW_BridgeGimmick : MonoBehaviour
    {
        /// <summary>
        /// ワールドギミック Color
        /// </summary>
        private void SetColorAction(IwSdk.Component.Gimmick.IW_GimmickBase gimmick, IwSdk.Component.Gimmick.IW_GimmickActionCluster action)
        {
            IwSdk.Component.Gimmick.Action.IW_GimmickAction_SetColor colorAction = (IwSdk.Component.Gimmick.Action.IW_GimmickAction_SetColor)action;
            foreach(GameObject target in colorAction.GetReceiver())
            {
                if (NeedCast(gimmick))
                {
                    SendColor(target, colorAction.color, gimmick.CastType == IwSdk.Common.Constant.IW_CastType.LOCAL);
                    continue;
                }
                SetColor(target, colorAction.color);
            }
        }

        /// <summary>
        /// ワールドギミック Position
        /// </summary>
        private void SetPosAction(IwSdk.Component.Gimmick.IW_GimmickBase gimmick, IwSdk.Component.Gimmick.IW_GimmickActionCluster action)
        {
            // actionデータ更新
            IwSdk.Component.Gimmick.Action.IW_GimmickAction_Pos posAction = (IwSdk.Component.Gimmick.Action.IW_GimmickAction_Pos)action;
            GameObject referenceObj = posAction.targetObject_;
            List<GameObject> receiver = posAction.GetReceiver();

            bool isLocalPos = false;
            Vector3 setPos = Vector3.zero;

            if(referenceObj == null)
            {
                if (!posAction.isWorldPos_)
                {
                    isLocalPos = true;
                }
                    setPos = posAction.setPos_;
            }
            else
            {
                setPos = referenceObj.transform.position;
            }
           
            foreach (GameObject target in receiver)
            {
                if (NeedCast(gimmick))
                {
                    SetPosition(target, setPos, isLocalPos);
                    SendPosition(target, setPos, isLocalPos, gimmick.CastType == IwSdk.Common.Constant.IW_CastType.LOCAL);
                    continue;
                }
                SetPosition(target, setPos, isLocalPos);
            }
        }


        /// <summary>
        /// ワールドギミック Slide
        /// </summary>
        private void SetSlideAction(IwSdk.Component.Gimmick.IW_GimmickBase gimmick, IwSdk.Component.Gimmick.IW_GimmickActionCluster action)
        {
            IwSdk.Component.Gimmick.Action.IW_GimmickAction_Slide slideAction = (IwSdk.Component.Gimmick.Action.IW_GimmickAction_Slide)action;
            var slideGimmick = slideAction.slideGimmick_;
            if (slideGimmick == null)
            {
                return;
            }

            if (NeedCast(gimmick))
            {
                SendSlideSyncData(slideGimmick, slideAction.slideType_, gimmick.CastType == IwSdk.Common.Constant.IW_CastType.LOCAL);
                return;
            }
            SetSlideData(slideAction.slideType_, slideGimmick, slideGimmick.SlideIdx);
        }

        /// <summary>
        /// ワールドギミック Sound
        /// </summary>
        private void SetSoundAction(IwSdk.Component.Gimmick.IW_GimmickBase gimmick, IwSdk.Component.Gimmick.IW_GimmickActionCluster action)
        {
            IwSdk.Component.Gimmick.Action.IW_GimmickAction_AudioChange audioChangeAction = (IwSdk.Component.Gimmick.Action.IW_GimmickAction_AudioChange)action;
            if (audioChangeAction._soundData == null)
            {
                return;
            }

            int idx;
            double fadeTime;
            float vol, minDistance;
            uint id;
            bool is2D;
            IW_Sound.eSET_TYPE set_type;
            bool loop;

            InterpretSoundAction(audioChangeAction._soundData, audioChangeAction, out idx, out fadeTime, out vol, out minDistance, out id, out is2D, out set_type, out loop);
            if (set_type == IW_Sound.eSET_TYPE.VIDEO_PLAYER) //現状はスキップ
            {
                return;
            }

            if (NeedCast(gimmick))
            {
                SendSyncSoundData(audioChangeAction._soundData.gameObject, vol, is2D, fadeTime, idx, minDistance, id, set_type, loop, gimmick.CastType == IwSdk.Common.Constant.IW_CastType.LOCAL);
                return;
            }
            SetSoundData(audioChangeAction._soundData, vol, id, is2D, fadeTime, idx, minDistance, set_type, loop);

        }

        /// <summary>
        /// 椅子コラボUI開閉ギミック
        /// </summary>
        private void SetChairAction(IwSdk.Component.Gimmick.IW_GimmickBase gimmick, IwSdk.Component.Gimmick.IW_GimmickActionCluster action)
        {
            // ジャンプが不許可
            if ((UserInfoManager.Instance.AvatarInfo.AreaAvatarInfo?.isCanJump ?? true) == false)
                return;

            // ジャンプが中
            if (MoveManager.Instance.IsJumping)
                return;

            // 接地していない
            if (MoveManager.Instance.GetAvatarIsGround() == false)
                return;

            // かつアバター状態が アイドル、かつ椅子状態
            // または 非表示中

            if (UserInfoManager.Instance.UserInfo.InvisibleAvatar)
                return;

            AnimationManager animManager = UserInfoManager.Instance.AvatarInfo.AvatarParameter.AnimationManager;

            if (animManager && !animManager.IsCurrentState(AnimationManager.AnimationType._idle_breath) && !animManager.IsCurrentState(AnimationManager.AnimationType._on_chair_Loop))
                return;


            var chairAction = (IwSdk.Component.Gimmick.Action.IW_GimmickAction_ChairStation)action;

            var targetGimmick = chairAction == null ? null : chairAction.gameObject.GetComponentInParent<IW_Chair>();

            // 移動不可能
            if (targetGimmick == null || MoveManager.Instance.GetMoveDir() != 0 || LocalChairManager.Instance.GetOtherPlayerSitCheck(targetGimmick))
            {
                return;
            }

            GameObject user = MoveManager.Instance.Avatar;
            Transform avatarPos = MoveManager.Instance.AvatarPosTransform;
            Transform headObj = MoveManager.Instance.HeadObj;
            Transform lHandObj = MoveManager.Instance.LHandObj;
            Transform rHandObj = MoveManager.Instance.RHandObj;

            // 座標系情報取得
            var posObj = targetGimmick.posGetObject_ == null ? targetGimmick.gameObject.transform : targetGimmick.posGetObject_.transform;
            var dirObj = targetGimmick.dirGetObject_ == null ? targetGimmick.gameObject.transform : targetGimmick.dirGetObject_.transform;

            var euler = Quaternion.LookRotation(dirObj.forward);
            Quaternion local_rot = Quaternion.Euler(0f, euler.eulerAngles.y, 0.0f);


            // 移動を完了させる
            MoveManager.Instance.SetGravityUpdate(false);

            MoveManager.Instance.SetWarpMove(posObj.position, Quaternion.LookRotation(dirObj.forward).eulerAngles, true);

            if (user != null)
            {
                targetGimmick.SitAvatarObject = user.transform;
            }

            if (onChairGimmick_)
            {
                StopCoroutine("SitChairEndedCheck");
                if (onChairObject_ != null)
                {
                    SendGimmick_ChairHolderCancel(onChairObject_);
                }
            }

            onChairGimmick_ = true;
            onChairObject_ = targetGimmick;

            StartCoroutine("SitChairEndedCheck", targetGimmick);
        }
        /// <summary>
        /// Ends sitting: stops the sit-end check and frees the chair held.
        /// </summary>
        public void StopChairCoroutine()
        {
            StopCoroutine("SitChairEndedCheck");
            SendGimmick_ChairHolderCancel(onChairObject_);
            onChairGimmick_ = false;
            onChairObject_ = null;
        }
        /// <summary>
        /// ワールド移動ギミック
        /// </summary>
        private void SetWorldAction(IwSdk.Component.Gimmick.IW_GimmickBase gimmick, IwSdk.Component.Gimmick.IW_GimmickActionCluster action)
        {
            if (!isSetWorldAction_)
            {
                return;
            }

            getWorldChangeInfo = (IwSdk.Component.Gimmick.Action.IW_GimmickAction_WorldChange)action;
            if(getWorldChangeInfo.isShutdown_)
            {//Shutdown要求
                if (AppConfig.IsCloudGaming && SingletonMonoBehaviour<TencentCloudGamingUDPController>.HasInstance)
                {
                    string sendMessage = JsonUtility.ToJson(new ShutdownJSon { code = 0, message = getWorldChangeInfo.shutdownMessage_ });

                    SingletonMonoBehaviour<TencentCloudGamingUDPController>.Instance.CustomDataChanelSendMessage("CloudGamingDisconnect", sendMessage);
                }
                return;
            }

            if (worldRequested_)
                return;

            if (RoomManager.NowRequestJoin())
                return;


            //退出ギミック
            if (getWorldChangeInfo.isExitWorld_)
            {
                InLobby();
                return;
            }


            worldRequested_ = true;

            if (AppConfig.flowType == AppConfig.FlowType.Ticket)
            {
                if (SingletonMonoBehaviour<UserInfoManager>.HasInstance && SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo != null)
                {
                    var eventTicketInfo = SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo;
                    eventTicketInfo?.eventId.ToString();
                }

            }

            //ワールド情報要求
            BaseRequestData form = RoomInfoContainer.GetRequestData(getWorldChangeInfo.changeWorldKey_, getWorldChangeInfo.changeWorldName_);

            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
                "room/info", WebRequestManager.ReceiveType.Json, form,
                () =>
                {
                    RoomInfoResponse response = RoomInfoContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);

                    if (response.__bas.result == "OK")
                    {
                        nextRoomInfo = response.__dat.room;

                        //⑩room/infoが返るまでにパラレルチェンジギミックを通っていたらパラレルを変更する
                        SingletonMonoBehaviour<RoomInfoManager>.Instance.parallelAreaMoveFlag = getWorldChangeInfo.parallelId_ >= 0;
                        SingletonMonoBehaviour<RoomInfoManager>.Instance.nextParallelID = getWorldChangeInfo.parallelId_;

                        // No ticket held (the default flow, where the worlds list is): no ticket check, the room is joined directly.
                        if (SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo == null)
                        {
                            Delta.SubScene.SubSceneManager.Instance.UnloadAll();
                            RoomManager.Join(nextRoomInfo, null, null, null, getWorldChangeInfo.spawnPointName_);
                            worldRequested_ = false;
                            return;
                        }

                        if (nextRoomInfo.organizationId != SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo.organizationId)
                        {
                            PopupCommonOk _popup;
                            _popup = (PopupCommonOk)(PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true, false));
                            _popup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_iw_bridgegimmickaction_1_1"),
                                    Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_iw_bridgegimmickaction_1_2"));

                            worldRequested_ = false;
                            return;
                        }

                        if (nextRoomInfo.eventId != 0 && nextRoomInfo.eventId != SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo.eventId)
                        {
                            //現在のチケットとは違うチケットの部屋にワープギミック踏んだ時

                            BaseRequestData eventInfoForm = TicketEventInfoContainer.GetRequestData(nextRoomInfo.eventId);

                            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
            "ticket/event_info", WebRequestManager.ReceiveType.Json, eventInfoForm,
            () =>
            {
                TicketEventInfoResponse eventInfoResponse = TicketEventInfoContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);

                if (eventInfoResponse.__bas.result == "OK")
                {



                    var eventInfo = eventInfoResponse.__dat;

                    if (eventInfo.eventTicketInfo.eventAreaInfos == null)
                    {
                        PopupCommonOk _popup;
                        _popup = (PopupCommonOk)(PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true, false));
                        _popup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_error_common_title"),
                                Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_iw_bridgegimmickaction_4_1"));

                        worldRequested_ = false;
                        return;
                    }

                    nextEventTiketInfo = eventInfo.eventTicketInfo;
                    nextEventAreaInfo = null;

                    foreach (var areaInfo in eventInfo.eventTicketInfo.eventAreaInfos)
                    {
                        if (areaInfo.roomUuid == nextRoomInfo.roomUuid)
                        {
                            nextEventAreaInfo = areaInfo;
                        }
                    }

                    if(nextEventAreaInfo == null)
                    {
                        PopupCommonOk _popup;
                        _popup = (PopupCommonOk)(PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true, false));
                        _popup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_error_common_title"),
                                Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_iw_bridgegimmickaction_4_1"));

                        worldRequested_ = false;
                        return;
                    }

                    var ticketUseButtonTxt = nextEventAreaInfo.isPutInRoom
                                    ? Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_iw_bridgegimmickaction_2_1")
                                    : Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_iw_bridgegimmickaction_2_2");

                    //モバイル以外
                    //部屋に入れる時 or チケットを持っている時はチケット購入キャンセルボタンを表示しない
                    PopupSetWorld.Param ticketCancelbtnParam = null;
                    if (nextEventAreaInfo.isPutInRoom == false && SingletonMonoBehaviour<DeviceTypeManager>.Instance.device != dm.Smartphone)
                    {
                        ticketCancelbtnParam = new PopupSetWorld.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_iw_bridgegimmickaction_3_1"),
                                        () =>
                                        {
                                            DeltaUtility.OpenUrl(eventInfo.ticketURL);
                                        },
                                        close: true, "se_common_ok");
                    }

                    ((PopupSetWorld)(PopupManager.Instance.OpenPopup("Prefab/Menu/Popup/SetWorldPopup", false, false))).Initialize
                    (
                        Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_iw_bridgegimmickaction_5_1"),                      //ヘッダー：アクセスの為のチケットのご提示
                        eventInfo.eventTicketInfo,
                        nextEventAreaInfo,
                        ticketUseButtonTxt,         //このチケットを使う(仕様書：戻る) or チケットを購入する　文言変更ギミックのためイベント情報変更したタイミングで呼ばれるようにする
                        new PopupSetWorld.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"),//このチケットを使う(仕様書：戻る)
                                                () =>
                                                {
                                                    if (nextEventAreaInfo.isPutInRoom)
                                                    {
                                                        //入室可能
                                                        this.CheckAreaLogin();
                                                        return;
                                                    }
                                                    //入室不可能

                                                    //変更されたイベント情報取得
                                                    BaseRequestData eventBUYInfoForm = TicketEventInfoContainer.GetRequestData(nextRoomInfo.eventId);

                                                    SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
                                                "ticket/event_info", WebRequestManager.ReceiveType.Json, eventBUYInfoForm,
                                                () =>
                                                {
                                                    TicketEventInfoResponse eventBUYInfoResponse = TicketEventInfoContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);

                                                    if (eventBUYInfoResponse.__bas.result == "OK")
                                                    {

                                                        var eventInfo = eventBUYInfoResponse.__dat;

                                                        if (eventInfo.eventTicketInfo.eventAreaInfos == null)
                                                        {
                                                            PopupCommonOk _popup;
                                                            _popup = (PopupCommonOk)(PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true, false));
                                                            _popup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_error_common_title"),
                                                                    Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_iw_bridgegimmickaction_4_1"));

                                                            worldRequested_ = false;
                                                            return;
                                                        }

                                                        nextEventAreaInfo = null;

                                                        //変更されたイベントエリア情報取得
                                                        foreach (var areaInfo in eventInfo.eventTicketInfo.eventAreaInfos)
                                                        {
                                                            if (areaInfo.roomUuid == nextRoomInfo.roomUuid)
                                                            {
                                                                nextEventAreaInfo = areaInfo;
                                                            }
                                                        }

                                                        if(nextEventAreaInfo == null)
                                                        {
                                                            PopupCommonOk _popup;
                                                            _popup = (PopupCommonOk)(PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true, false));
                                                            _popup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_error_common_title"),
                                                                    Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_iw_bridgegimmickaction_4_1"));

                                                            worldRequested_ = false;
                                                            return;
                                                        }

                                                        //入室可能
                                                        if (nextEventAreaInfo.isPutInRoom)
                                                        {
                                                            this.CheckAreaLogin();
                                                            return;
                                                        }
                                                        MainMenu.Instance.GameMenu.menuTicketIns.isMultipleTicketBuy_ = true;
                                                        //入室不可能
                                                        this.NotHaveTicket(eventInfo.ticketURL);
                                                    }
                                                    return;
                                                }, null);
                                        },
                                        close: true, "se_common_ok"),
                        new PopupSetWorld.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_iw_bridgegimmickaction_7_1"),//ショップチケットを確認する
                                                () =>
                                                {
                                                    var root = PopupManager.Instance.transform.root;

                                                    SingletonMonoBehaviour<WebviewControl>.Instance.WebviewIndicate_SimpleCloseButton(SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo.ticketPreviewURL + "/simple", null, null, root, WebviewControl.HideUIType.Chat);
                                                    root.GetComponentInChildren<IndicateArea>().GetComponent<Canvas>().sortingOrder = 101;
                                                },
                                                close: true, "se_common_ok"),
                        new PopupSetWorld.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"),//キャンセル
                                                () =>
                                                {
                                                    //何もしない
                                                },
                                                close: false, "se_common_cancel"),
                        ticketCancelbtnParam);
                }
                else
                {
                    Debug.Log("WorldLiset Response Err");
                }
            });
                        }
                        else
                        {
                            nextEventTiketInfo = SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo;
                            nextEventAreaInfo = null;

                            foreach (var areaInfo in SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo.eventAreaInfos)
                            {
                                if (areaInfo.roomUuid == nextRoomInfo.roomUuid)
                                {
                                    nextEventAreaInfo = areaInfo;
                                }
                            }

                            if(nextEventAreaInfo == null)
                            {
                                PopupCommonOk _popup;
                                _popup = (PopupCommonOk)(PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true, false));
                                _popup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_error_common_title"),
                                        Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_iw_bridgegimmickaction_4_1"));

                                worldRequested_ = false;
                                return;
                            }
                         
                            nextRoomInfo.subBinaryInfo = new SubBinaryInfo[nextEventAreaInfo.subBinaryInfo.Length];
                            System.Array.Copy(nextEventAreaInfo.subBinaryInfo, nextRoomInfo.subBinaryInfo, nextEventAreaInfo.subBinaryInfo.Length);
                            if (nextEventAreaInfo.isPutInRoom)
                            {
                                this.CheckAreaLogin();
                            }
                            else
                            {
                                this.NotHaveTicket(SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo.ticketURL);
                            }
                        }


                    }
                    else
                    {
                        Debug.Log("WorldLiset Response Err");
                    }
                    worldRequested_ = false;
                });
        }

        /// <summary>
        /// つかみギミック
        /// </summary>
        private void PickupAction(IwSdk.Component.Gimmick.IW_GimmickBase gimmick, IwSdk.Component.Gimmick.IW_GimmickActionCluster action)
        {
            // 手がすでに何かを持っているかチェック
            if (isPickedUp(HandType))
                return;

            // ギミック自体がすでに持たれているかチェック
            if (isPickedUp(gimmick))
                return;

            IwSdk.Component.Gimmick.IW_Pickup pickupGimmick = (IwSdk.Component.Gimmick.IW_Pickup)gimmick;
            
            IwSdk.Component.Gimmick.Action.IW_GimmickAction_Pickup pickupAction = (IwSdk.Component.Gimmick.Action.IW_GimmickAction_Pickup)action;
            if (pickupAction != null)
            {
                pickupAction.HandType = HandType == HandControllerBase.HandType.L ? IwSdk.Common.Constant.HandType.LEFT : IwSdk.Common.Constant.HandType.RIGHT;
                AttachPlayer(gimmick, pickupAction);
            }

            //アバターが持てない設定だったら裏に値を保存しておく
            UserInfoManager.Instance.AvatarInfo.SetnonVRLHand();

            //離せない場合は離すマークは非表示
            if (!pickupGimmick.IsCannotRelease)
            {
                MainMenu.Instance.Middle.SetGrabIcon(true);
            }
        }


        /// <summary>
        ///アバター試着ギミック
        /// </summary>
        private void TryOnAvatarAction(IwSdk.Component.Gimmick.IW_GimmickBase gimmick, IwSdk.Component.Gimmick.IW_GimmickActionCluster action)
        {
            IwSdk.Component.Gimmick.Action.IW_GimmickAction_TryOnAvatar act = action as IwSdk.Component.Gimmick.Action.IW_GimmickAction_TryOnAvatar;
            if(act != null && !string.IsNullOrEmpty(act.BinaryCode))
            {
                BaseRequestData form = BinaryInfoAvatarContainer.GetRequestData(act.BinaryCode);
                SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
                    BinaryInfoAvatarContainer.URL, WebRequestManager.ReceiveType.Json, form,
                    async () =>
                    {
                        BinaryInfoAvatarResponse response = BinaryInfoAvatarContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                        if (response.__bas.result == "OK")
                        {
                            BinaryInfoAvatarData dat = response.__dat;
                            await Delta.Core.Utility.SingletonMonoBehaviour<IW_Bridge>.Instance.GetComponent<AsyncBundleLoader>().StartBundleLoadAsync(act.BinaryCode, IwSdk.Common.Constant.CategoryId.AVATAR, false, dat.binaryInfo.binaryVersion, new AsyncBundleLoader.AsyncDelegate((bool isSuccess, string requestName, string assetName, bool isInstantiated, bool femaleMotion, UnityEngine.Object obj, AsyncBundleCallbackContext context, AsyncBundleLoader.AsyncResult resultInfo) =>
                            {
                                if (isSuccess)
                                {
                                    AvatarInfo tryalAvatarInfo = BinaryInfoToAvatarInfo(dat);
                                    UserInfoManager.Instance.UserInfo.TryalAvatarInfo(tryalAvatarInfo);
                                    if(isSuccess && obj != null)
                                    {
                                        GameObject targetObj = isInstantiated ? obj as GameObject : Instantiate(obj) as GameObject;
                                        if(targetObj != null)
                                        {
                                            IW_Bridge.OriginalAvatarSetUp(femaleMotion, targetObj, false);
                                        }
                                        
                                        //本人だったら
                                        if (NeedCast(gimmick))
                                        {
                                            NetworkPlayerManager.Instance.SetMyAvatarInfo(UserInfoManager.Instance.UserInfo.DefaultInfo.OriginalAvatarInfo);
                                            MoveManager.Instance.SetLocalModel(targetObj);
                                        }
                                        else
                                        {
                                            float height = MoveManager.getInstance.Height;  //身長の取得
                                            MoveManager.Instance.SetLocalModel(targetObj);
                                            MoveManager.Instance.NetworkHeight = height;    //身長の設定
                                        }
                                        
                                        UserInfoManager.Instance.SetupAvatar(targetObj);
                                    }                                        
                                }
                                else
                                {
                                    Debug.LogError("トライアルアバター実体化失敗");
                                }
                                return isSuccess;
                            })); 
                        }
                        else
                        {
                            ErrorContainer error = response.__err;
                            Debug.LogError("エラー " + error.errCode);
                        }
                    }, null);
            }
        }

        /// <summary>
        ///オブジェクトの生成
        /// </summary>
        private void CreateObjectAction(IwSdk.Component.Gimmick.IW_GimmickBase gimmick, IwSdk.Component.Gimmick.IW_GimmickActionCluster action)
        {
            IwSdk.Component.Gimmick.Action.IW_GimmickAction_ObjectCreate objCreateAction = (IwSdk.Component.Gimmick.Action.IW_GimmickAction_ObjectCreate)action;
            if (objCreateAction != null && objCreateAction.createObject_ != null)
            {
                CreateRequestEntity(objCreateAction, gimmick.gameObject, gimmick);
            }
        }

        /// <summary>
        ///オブジェクトの削除
        /// </summary>
        private void DestoryObjectAction(IwSdk.Component.Gimmick.IW_GimmickBase gimmick, IwSdk.Component.Gimmick.IW_GimmickActionCluster action)
        {
            IwSdk.Component.Gimmick.Action.IW_GimmickAction_ObjectDestroy objDestroyAction = (IwSdk.Component.Gimmick.Action.IW_GimmickAction_ObjectDestroy)action;
            foreach (var destroyTarget in objDestroyAction.GetReceiver())
            {
                if (destroyTarget != null)
                {
                    DestroyObject(destroyTarget, objDestroyAction, gimmick);
                }
            }
        }
    }
}
