/*
 * Connects the gimmick SDK's static hooks to this client's services, and runs the gimmick actions
 * that need network, server or avatar access. Awake subscribes holder-sync events and assigns the
 * sound, slide and video operation senders, and Start registers the collision, timer, enable,
 * external-execute, dropdown and authority delegates that IW_GimmickBase calls back into. Action
 * handlers cast the given action cluster to its concrete type and then either start a
 * WebRequestManager request, send the operation over the network when NeedCast says so, or apply
 * the change locally. Update drives the per-frame checkers in a fixed order and then ticks the
 * registered pollings. Dynamic placement requests and picked-up chat scaling are also handled
 * here.
 */
using Delta.Avatar;
using Delta.Avatar.Emote;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using Frontier.VtClient.Gimmick;
using IwSdk.Component;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Component.Gimmick.Gadget;
using IwSdk.Component.Gimmick.Trigger;
using IwSdk.Component.Mark;
using IwSdk.Common;
using IwSdk.Common.Constant;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;


namespace Delta.VtClient.Gimmick
{
    public partial class IW_BridgeGimmick : MonoBehaviour
    {
        //------------------------------------------------------------
        //! @brief ギミック処理
        //------------------------------------------------------------
        private void InquiryServerAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            // The explicit cast throws if the cluster is not an InquiryServer action, so callers
            // must dispatch by action type.
            var inquiry = (IW_GimmickAction_InquiryServer)action;

            // Upper-casing makes the API-name match below case-insensitive, and a null or empty
            // name becomes "", which reaches the "Empty API" case.
            string extract = string.IsNullOrEmpty(inquiry.APIName) ? "" : inquiry.APIName.ToUpper();
            // Requests are rejected while the interval counter is still above zero; only the
            // "__CLEAR_FLAG" command gets past this check at any time.
            if ((inquiry.RequestIntervalCounter > 0) && (extract != "__CLEAR_FLAG"))
            {
                Debug.LogError("まだタイマーあります " + inquiry.RequestIntervalCounter + " / " + inquiry.RequestInterval);
                return;
            }
            if (extract != "__CLEAR_FLAG")
            {
                // Every call except the clear command restarts the interval, including the
                // collision and empty-name cases, so even a call that sends nothing blocks the
                // next one.
                inquiry.RequestIntervalCounter = inquiry.RequestInterval;
            }
            // The post-increment hands out the current value and advances the field, so each call
            // gets a sequential id; for example, with the field at 5 this call uses 5 and the next
            // uses 6. The clear and empty cases also take an id.
            uint waitingCounter = inquiryWaitingCounter_++;

            switch (extract)
            {
                case "__CLEAR_FLAG":
                    // Clearing flags returns before any web request is built and leaves the
                    // interval counter untouched.
                    InquiryServerClearOperation(gimmick, inquiry);       //! フラグを0にする処理
                    return;

                case "COLLISION_OPERATION":
                    foreach (var param in inquiry.ParameterField)
                    {
                        if (param == null)
                        {
                            continue;
                        }
                        if (param.valueType_ == IW_GimmickAction_InquiryServer.FieldValueType.STRING)
                        {
                            if (param.keyName_ == "area_name")
                            {
                                var areaName = param.valueString_; //! エリア名
                            }
                        }
                    }

                    // This case sends no request now; it queues a WaitingInquiry that carries the
                    // Execute_NFT callback and the gimmick's cast type.
                    var nftWaiting = new WaitingInquiry(waitingCounter, inquiry, Execute_NFT, gimmick.CastType);
                    // Inserting at index 0 keeps the newest waiting inquiry at the front of the
                    // list.
                    waitingInquiryList_.Insert(0, nftWaiting);
                    // Only the id of the most recently queued collision inquiry is kept; a second
                    // call overwrites the first id.
                    nft_waitId_ = waitingCounter;
                    return;

                case "":
                    Debug.LogError("Empty API");
                    return;

                default:
                    // Every other name is treated as an endpoint; the request below uses
                    // inquiry.APIName in its original casing, not the upper-cased copy.
                    var data = new BaseRequestData();

                    foreach (var param in inquiry.ParameterField)
                    {
                        if (param == null)
                        {
                            continue;
                        }

                        // Only INTEGER and STRING fields are added to the body; other value types
                        // are skipped silently.
                        switch (param.valueType_)
                        {
                            case IW_GimmickAction_InquiryServer.FieldValueType.INTEGER:
                                data.AddField(param.keyName_, param.valueInt_);
                                continue;

                            case IW_GimmickAction_InquiryServer.FieldValueType.STRING:
                                data.AddField(param.keyName_, param.valueString_);
                                continue;

                            default:
                                continue;
                        }
                    }

                    // The null-conditional yields null when the UserInfoManager instance is
                    // missing, so the event fields are added only when both the manager and its
                    // ticket info exist.
                    var ticketInfo = SingletonMonoBehaviour<UserInfoManager>.Instance?.eventTicketInfo;
                    if (ticketInfo != null)
                    {
                        Debug.LogError("イベント " + ticketInfo.eventId + " Room " + SingletonMonoBehaviour<RoomInfoManager>.Instance.roomInfo.roomUuid);
                        data.AddField("event_id", ticketInfo.eventId);
                        data.AddField("room_uuid", SingletonMonoBehaviour<RoomInfoManager>.Instance.roomInfo.roomUuid);
                        data.AddField("action", "ダミーログ");
                        // The current local time is sent as text in year-month-day
                        // hour:minute:second form.
                        data.AddField("action_date", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    }

                    SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(inquiry.APIName, WebRequestManager.ReceiveType.Json, data,
                        () =>
                        {
                            // The success callback takes no parameters and reads the response body
                            // from the manager's JsonText.
                            var j = Valve.Newtonsoft.Json.Linq.JObject.Parse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                            // The "__bas" entry is only logged; it does not affect the flags.
                            if (j.TryGetValue("__bas", out var token))
                            {
                                Debug.LogError($"token = {token}");
                            }
                            // Each query entry names a response parameter and a flag;
                            // ApplyFlagFromresult writes the value into that flag using the
                            // entry's assign mode.
                            foreach (var queryData in inquiry.QueryDataField)
                            {
                                ApplyFlagFromresult(inquiry, j, queryData.queryParameterName_, queryData.assign_, queryData.flagName_);
                            }
                        },
                        (errorCode, container) =>
                        {
                            // Failures are logged with the API name and then passed to the
                            // manager's default handling.
                            Debug.LogError("Error API " + inquiry.APIName);
                            WebRequestManager.DefaultFailureHandling(errorCode, container);
                        });
                    break;
            }
        }

        //------------------------------------------------------------
        //! @brief ギミック処理
        //------------------------------------------------------------
        private void SetActivateObjectBundleAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            var activateObjcetBundle = (IW_GimmickAction_ActivateObjectBundle)action;

            // Each receiver is handled on its own, so a bad receiver logs an error without
            // stopping the rest.
            foreach (var receiver in activateObjcetBundle.GetReceiver())
            {
                // When NeedCast is true the state change is sent over the network and not applied
                // here; the last argument tells the sender whether the gimmick's cast type is
                // CLUSTER.
                if (NeedCast(gimmick))
                {
                    SendActivateObjectBundle(receiver, activateObjcetBundle.Assign, activateObjcetBundle.IsEnable, activateObjcetBundle.IsRepeat, gimmick.CastType==IW_CastType.CLUSTER);
                }
                else
                {
                    // The && chain short-circuits: the state list is updated only when the
                    // receiver exists and has an IW_ActivateObjectBundleList, and the update must
                    // return true before anything is applied.
                    if (receiver != null && receiver.TryGetComponent<IW_ActivateObjectBundleList>(out var bundleList) &&
                        _SetActivateObjectBundleStateList(bundleList, activateObjcetBundle.Assign, activateObjcetBundle.IsEnable, activateObjcetBundle.IsRepeat))
                    {
                        // The updated state list is packed into its byte form and then applied to
                        // the receiver.
                        var bundle = ActiveBundleStateToByte(bundleList);
                        SetActivateObjectBundle(receiver, bundle);
                    }
                    else
                    {
                        Debug.LogError("IW_GimmickAction_ActivateObjectBundle パラメータ不備");
                    }
                }
            }
        }

        //------------------------------------------------------------
        //! @brief ギミック処理
        //------------------------------------------------------------
        private void SetPlayerAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            var playerAction = (IW_GimmickAction_PlayerAction)action;
            // GetCommands can return null, which means there is nothing to run.
            var command = playerAction.GetCommands();
            if(command != null)
            {
                foreach(var c in command)
                {
                    // Only the "EMOTE" command is handled (matched case-insensitively); other
                    // commands are ignored.
                    if(c.Command.ToUpper() == "EMOTE")
                    {
                        // The first integer parameter is the emote id, and it must exist in
                        // EmoteMasterData before the emote plays on the local user's avatar.
                        if(c.IntParams != null && c.IntParams.Count > 0
                            && EmoteMasterData.GetEmoteDataById(c.IntParams[0], out var data))
                        { 
                            //EmoteManagerをOtherから取得できないから
                            UserInfoManager.Instance.AvatarInfo.AvatarParameter.EmoteManager.PlayEmote(c.IntParams[0], 2f);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Operate Particle
        ///
        /// WSBigDataにオペレーションを送信
        ///
        /// </summary>
        private void OperateParticleAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            // An explicit cast throws on a wrong type instead of returning null, so this check
            // only catches a null action.
            IW_GimmickAction_OperateParticle operate_particle = (IW_GimmickAction_OperateParticle)action;
            if (operate_particle == null)
            {
                return;
            }

            foreach (var receiver in operate_particle.GetReceiver())
            {
                if (receiver == null)
                {
                    continue;
                }

                // Networked receivers get the command together with the gimmick and the cluster
                // flag; otherwise the command is applied locally with both extra arguments set to
                // zero.
                if (NeedCast(gimmick))
                {
                    var bCluster = gimmick.CastType == IW_CastType.CLUSTER;
                    SendOperateParticle(receiver, operate_particle.GetCommand(), gimmick, bCluster);
                }
                else
                {
                    SetOperateParticle(operate_particle.GetCommand(), receiver, 0d, 0d);
                }
            }
        }

        //---------------------------------------------
        //! @brief Web Api実行
        //---------------------------------------------
        private void WebRequestAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            IW_GimmickAction_WebRequest act = (IW_GimmickAction_WebRequest)action;
            if (act == null)
            {
                return;
            }

            // MakeParameter builds the request fields; each one is added according to its value
            // type.
            IW_GimmickAction_WebRequest.ParameterData[] param = act.MakeParameter();

            var data = new BaseRequestData();

            foreach (var parameter in param)
            {
                switch (parameter.valueType_)
                {
                    case IW_GimmickAction_WebRequest.FieldValueType.INTEGER:
                        data.AddField(parameter.keyName_, parameter.valueInt_);
                        continue;

                    case IW_GimmickAction_WebRequest.FieldValueType.STRING:
                        data.AddField(parameter.keyName_, parameter.valueString_);
                        continue;

                    // CURRENT_EVENT_ID reads the event id from the user's ticket info and sends it
                    // as a string; types not listed fall out of the switch and are skipped.
                    case IW_GimmickAction_WebRequest.FieldValueType.CURRENT_EVENT_ID:
                        {
                            string str = SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo.eventId.ToString();
                            data.AddField(parameter.keyName_, str);
                            continue;
                        }
                }
            }

            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(act.APIName, WebRequestManager.ReceiveType.Json, data,
                () =>
                {
                    try
                    {
                        // Parsing and extraction run inside try, so a malformed body or a failing
                        // check is logged at the catch and does not escape the callback.
                        var jsonObject = JsonConvert.DeserializeObject<JObject>(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                        // Inside each extractor, the entries are checked in order and the inner
                        // loop stops at the first one that CheckJSonDictionary rejects. For
                        // example, with entries A, B and C, if B fails then C is never checked,
                        // but the next extractor still runs.
                        var res_seq = act.AllResponseExtractor();
                        for (int i = 0; i < res_seq.Length; i++)
                        {
                            for (int j = 0; j < res_seq[i].GetParameter().data_.Count; j++)
                            {
                                if (CheckJSonDictionary(jsonObject, res_seq[i].GetParameter().data_[j]))
                                {
                                    continue;
                                }
                                break;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("Exception in WebRequestAction " + e.ToString());
                    }
                },
                (errorCode, container) =>
                {
                    // Error code -14000 is logged and handed to FailedNextRequest, and the method
                    // returns without the default failure handling; every other code goes to the
                    // default handling.
                    if (errorCode == -14000)
                    {
                        Debug.LogError("サーバーAPIの移植依頼 mission/list");
                        SingletonMonoBehaviour<WebRequestManager>.Instance.FailedNextRequest();
                        return;
                    }
                    WebRequestManager.DefaultFailureHandling(errorCode, container);
                });
        }

        private void Awake()
        {
            // These += subscriptions are removed again in OnDestroy so the static events stop
            // calling into a destroyed component.
            IW_GimmickSynchronize.IsHolder += IsHolderSelf;
            IW_GimmickSynchronize.SetHolder += SetHolder;
            IW_GimmickSynchronize.ReleaseHolder += ReleaseHolder;
            IW_HolderSynchronize.OnSyncTransform += SendTransform;
            // The static instance field now points at the most recently awakened bridge.
            instance = this;

            //IW_SoundOperationにサウンドオペレーションを送信する処理を登録
            IW_SoundOperation.OperationFunc = SyncSoundToDataOnlySend;
            
            //IW_SlideOperationにスライドオペレーションを送信する処理を登録
            IW_SlideOperation.OperationFunc = SyncSlideToDataOnlySend;

            //IW_VideoOperationにビデオオペレーションを送信する処理を登録
            IW_VideoOperation.OperationFunc = SyncVideoToDataOnlySend;

            // エリア権限確認
            IW_EntryAuthorityArea.GlobalAuthoritySelfCheck = CheckEntryAuthorityArea;

            // Loaded-avatar notices from OtherAvatarManager are routed to AfterLoadAvatarNotice.
            OtherAvatarManager.loadAvatarNotice_ = AfterLoadAvatarNotice;

            AwakePDFObject();
            AwakeThumbnail();
        }

        private void OnDestroy()
        {
            // This mirrors Awake's event subscriptions; the three operation senders are set back
            // to null so the SDK stops sending through this object.
            IW_GimmickSynchronize.IsHolder -= IsHolderSelf;
            IW_GimmickSynchronize.SetHolder -= SetHolder;
            IW_GimmickSynchronize.ReleaseHolder -= ReleaseHolder;
            IW_HolderSynchronize.OnSyncTransform -= SendTransform;

            IW_SoundOperation.OperationFunc = null;
            IW_SlideOperation.OperationFunc = null;
            IW_VideoOperation.OperationFunc = null;

        }

        void Start()
        {
            // The SDK's player layer name is set before the delegates, so collision checks use the
            // client's player layer.
            IW_LayerNameList.SetPlayerLayerName("Delta_Player");

            // Start runs after every Awake, so these collision, timer and external-execute
            // delegates are in place before the first Update drives the checkers.
            IW_GimmickBase.SetOnCollisionDelegate(GimmickCollisionEnter);
            IW_GimmickBase.SetServerTimeDelegate(ServerTimeToGimmick);
            IW_GimmickBase.SetOnTimerDelegate(GimmickTimerEnter);
            IW_GimmickBase.SetExternalExecuteDelegate(GimmickExternalExecute);
            IW_GimmickBase.SetExternalExecuteActionDelegate(GimmickExternalExecuteAction);

            // UI
            IW_GimmickBase.SetUISupport_DropDownDelegate(ExtractionDropdownValue);
            IW_GimmickBase.SetOnEnableDelegate(GimmickOnEnable);

            IwSdk.Component.Gimmick.IW_GimmickBase.SetOnEnableDelegate(GimmickOnEnable);
            // The SDK asks GetUserAuthority for the local user's room authority whenever it needs
            // it.
            IwSdk.Component.Gimmick.IW_GimmickBase.SetClientAuthority(GetUserAuthority);

            //! アセットバンドルロード用のパスを設定
            IW_WorldBuffer.localFileSystemScheme = () =>
            {
                return "";
            };
        }

        //------------------------------------------------------------
        //! @brief プレゼントボックスのダイナミック配置を予約する
        //------------------------------------------------------------
        public bool CallDynamicGimmick_PresentBox(GameObject instance, Vector3 pos, int addId)
        {
            // Placement is refused while the world parameters are not loaded.
            if (worldParamter_ == null)
            {
                return false;
            }

            // This finds the first create action whose ObjectCreate target is the given prefab,
            // skipping null entries; the resulting index identifies which create action the
            // request uses.
            int index = worldParamter_.createActionList.FindIndex(e =>
            {
                if (e == null)
                {
                    return false;
                }
                return instance == e.GetComponent<IW_GimmickAction_ObjectCreate>().createObject_;
            });

            if (index < 0)
            {
                return false;  //! 該当オブジェクト無し
            }

            // A null request means no placement could be reserved, and the method returns false.
            var request = RequestDynamicObjectEntity(instance, index, pos, false);
            if (request != null)
            {
                // The add id is stored on the request and also as the buffer's 64-bit value; a
                // negative int wraps when converted, so -1 becomes 18446744073709551615.
                request.anyId_ = addId;
                AddDynamicCreateBuffer(request, "", (UInt64)addId, null, null);
                return true;
            }

            return false;

        }

        //------------------------------------------------------------
        //! @brief ダイナミック配置の予約
        //------------------------------------------------------------
        public void AddDynamicCreateBuffer(REQUESTRIST_ list, string strParam, UInt64 ui64Param, int[] iParam, IW_DynamicCreateObjectBase.EntityDelegate entityDelg)
        {
            // A null request list is logged and ignored, so nothing is reserved.
            if (list == null)
            {
                Debug.Log("リストがnullです");
                return;
            }

            // A new buffer replaces any earlier one on the list, so only the last reservation per
            // request is kept; entityID_ starts at 0.
            IW_DynamicCreateObjectBase.DynamicObjectBuffer data = new IW_DynamicCreateObjectBase.DynamicObjectBuffer();

            data.entityID_ = 0;
            data.str_ = strParam;
            data.i32_ = iParam;
            data.ui64_ = ui64Param;
            data.entityDelegate_ = entityDelg;

            list.dynamicObjectBuffer = data;
        }

        //---------------------------------------------
        //! @brief ピックアップした状態のチャットシート倍率変更
        //---------------------------------------------
        public void CallPickableChatScale(float rate, HandControllerBase.HandType handType)
        {
            // The rate is added to the running scale and clamped to between 0.5 and
            // CHAT_SCALE_MAX. For example, 1.0 plus 0.3 gives 1.3. The stored scale changes even
            // when the hand index is rejected below.
            chatScaleRate_ += rate;
            chatScaleRate_ = Mathf.Clamp(chatScaleRate_, 0.5f, CHAT_SCALE_MAX);
            int arrayIndex = (int)handType;
            // Only hand indices 1 and 2 are accepted; any other value is ignored without a log.
            if ((0 < arrayIndex) && (arrayIndex < 3))
            {
                if (pickupObject_[arrayIndex] != null && pickupObject_[arrayIndex].GetComponent<IW_PickupableChat>() != null)
                {
                    // The chat action is built with the clamped accumulated scale and run through
                    // ExecuteTrigger on the same object's IW_Pickup.
                    IW_GimmickActionCluster action = pickupObject_[arrayIndex].GetComponent<IW_PickupableChat>().GetChatPickInfoAction(1, chatScaleRate_);
                    if (action != null)
                    {
                        Debug.Log("ChatPickInfo実行します");
                        ExecuteTrigger(pickupObject_[arrayIndex].GetComponent<IW_Pickup>(), action);
                    }
                }
                else
                {
                    IwSdk.Common.IWLog.Log("スクリプトエラー : PickupableChatを持っていないギミックからの呼出し", 0x100000000);
                }
            }
        }

        public void CallPickupTest(HandControllerBase.HandType handType)
        {
            // This uses the same hand-index rule as CallPickableChatScale: only slots 1 and 2 are
            // used.
            int arrayIndex = (int)handType;
            if ((0 < arrayIndex) && (arrayIndex < 3))
            {
                if (pickupObject_[arrayIndex] != null)
                {
                    // A fixed test text action runs first, then a chat-info action with a fixed
                    // scale of 2.0.
                    IW_GimmickActionCluster action = pickupObject_[arrayIndex].GetComponent<IW_PickupableChat>().GetTextAction("テストテキスト");
                    if (action != null)
                    {
                        Debug.Log("setText実行します");
                        ExecuteTrigger(pickupObject_[arrayIndex].GetComponent<IW_Pickup>().GetComponent<IW_Pickup>(), action);
                    }

                    IW_GimmickActionCluster action2 = pickupObject_[arrayIndex].GetComponent<IW_PickupableChat>().GetChatPickInfoAction(1, 2.0f);
                    if (action2 != null)
                    {
                        Debug.Log("ChatPickInfo実行します");
                        ExecuteTrigger(pickupObject_[arrayIndex].GetComponent<IW_Pickup>(), action2);
                    }
                }
                else
                {
                    IwSdk.Common.IWLog.Log("スクリプトエラー : PickupableChatを持っていないギミックからの呼出し", 0x100000000);
                }
            }
        }
        //------------------------------------------------------------
        //! @brief 更新処理 Gimmickリストから辿って、実行する
        //------------------------------------------------------------
        private void Update()
        {
            // The checkers run once per frame in this fixed order, before the server-time handoff
            // and the pollings.
            CheckKey();
            CheckAuto();
            CheckSchedule();
            CheckInquiryServer();
            CheckValue();
            CheckDynamicObject();
            CheckPDFObject();
            CheckThumbnail();
            CheckPickup();
            CheckPDFFullScreen();
            CheckPlayVideoArea();
            CheckPlayShareCameraArea();
            CheckSaveDataUpdate();

            //初期化していた場合、取得が完了していたらフラグを落とす
            if (IsGimmickTimeSet && ServerTimeInRoomInit < IWTime.ServerTime)
            {
                ServerTimeStep = ServerTimerCheckStep.Normal;
                IWTime.SetGimmickInitTime(false);
                RegistScheduleBaseTime();
                IsGimmickTimeSet = false;
            }

            // Null pollings are skipped; each polling receives the frame's delta time and itself
            // as its second argument.
            foreach (var polling in pollings_)
            {
                if (polling != null)
                {
                    polling.Polling(Time.deltaTime, polling);
                }
            }
        }

        //------------------------------------------------------------
        //! @brief 遅延更新処理 Gimmick処理用
        //      本処理は、本クラスの関数内に入れないこと
        //------------------------------------------------------------
        private void LateUpdate()
        {
            // The late PDF check runs before the camera bank's late execution in each frame.
            LateCheckPDFObject();

            // The camera bank runs only when cameraBank_ is set and carries an IW_SceneCameraBank.
            if (cameraBank_ != null && cameraBank_.TryGetComponent(out IW_SceneCameraBank bank))
            {
                bank.LateExecute();
            }
        }

        public IW_SceneCameraBank GetSceneCameraBank()
        {
            // This returns null when no camera bank object is set or the object has no bank
            // component.
            if (cameraBank_ != null && cameraBank_.TryGetComponent(out IW_SceneCameraBank bank))
            {
                return bank;
            }

            return null;
        }

        //------------------------------------------------------------
        //! @brief エリア入場処理
        //------------------------------------------------------------
        private bool CheckEntryAuthorityArea(IW_EntryAuthorityArea area)
        {
            var self = SingletonMonoBehaviour<UserInfoManager>.getInstance.userRoomAuthority;
            // The area's allowed types are a bit mask, and entry is granted when the user's
            // authority shares any bit with it. For example, mask 6 with authority 2 gives 2, so
            // entry is allowed; authority 8 gives 0, so it is refused.
            if ((area.EnableAuthorityType_s32 & (Int32)self) > 0)
            {
                return true;
            }

            return false;
        }

        //------------------------------------------------------------
        //! @brief 当たり判定でのコリジョン
        //------------------------------------------------------------
        public bool GimmickCollisionEnter(IW_GimmickBase rThis, IW_GimmickTriggerType trigger)
        {
            // Collisions are ignored while a warp is in progress, and false is returned only in
            // that case.
            if (SingletonMonoBehaviour<MoveManager>.Instance.NowWarping > 0)
            {
                return false;
            }
            
            // The avatar's current hit object is tracked only for value enter and exit triggers
            // that actually ran; the method returns true even when ExecuteTrigger did not.
            if (ExecuteTrigger(rThis, trigger))
            {
                if (trigger == IW_GimmickTriggerType.ON_VALUE_ENTER)
                {
                    avatarHitObj_ = rThis.gameObject;
                }
                else if (trigger == IW_GimmickTriggerType.ON_VALUE_EXIT)
                {
                    avatarHitObj_ = null;
                }
            }
            return true;
        }

        //------------------------------------------------------------
        //! @brief タイマーでコール
        //------------------------------------------------------------
        private void GimmickTimerEnter(IW_GimmickBase rThis, IW_GimmickTrigger_OnTimer timerTrigger)
        {
            // Timer triggers are passed straight to ExecuteTrigger.
            ExecuteTrigger(rThis, timerTrigger);
        }

        //------------------------------------------------------------
        //! @brief SetActive(true)でコール
        //------------------------------------------------------------
        private void GimmickOnEnable(IW_GimmickBase rThis)
        {
            List<IW_GimmickTriggerCluster> clusters = null;
            try
            {
                // If looking up the start triggers throws, the error is logged and clusters stays
                // null, so no start action runs but the cast type is still reset and restored.
                clusters = rThis.FindTrigger(IW_GimmickTriggerType.ON_START);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError(e);
            }

            //OnEnableで実行されるアクションが「すべてに同一処理を配信」になっている場合は全体に配信する
            //(最初に手に取った人にだけ配信されてしまうので。)
            IW_CastType old = rThis.CastType;
            // The cast type is forced to DEFAULT only while the start clusters run and is then set
            // back to the saved value.
            rThis.SetCastType(IW_CastType.DEFAULT);
            if (clusters != null)
            {
                foreach (var cluster in clusters)
                {
                    ExecuteTrigger(rThis, cluster);
                }
            }
            rThis.SetCastType(old);
        }

        private static IW_AuthorityType GetUserAuthority()
        {
            if (!SingletonMonoBehaviour<UserInfoManager>.HasInstance)
            {
                // Reporting INVISIBLE lets the SDK ask for authority before the user info manager
                // exists.
                return IW_AuthorityType.INVISIBLE;
            }

            return SingletonMonoBehaviour<UserInfoManager>.getInstance.userRoomAuthority;
        }

        //------------------------------------------------------------
        //! @brief 外部実行
        //------------------------------------------------------------
        private void GimmickExternalExecute(IW_GimmickBase rThis, IW_GimmickTriggerType trigger)
        {
            // Gimmick_SyncTarget_XR_Nodeを無効化する
            if (enableInteract_)
                return;
            // The trigger is forwarded only while enableInteract_ is false.
            ExecuteTrigger(rThis, trigger);
        }

        //------------------------------------------------------------
        //! @brief 外部実行
        //------------------------------------------------------------
        private void GimmickExternalExecuteAction(IW_GimmickBase rThis, IW_GimmickActionCluster[] actions)
        {
            // Gimmick_SyncTarget_XR_Nodeを無効化する
            if (enableInteract_)
            {
                return;
            }
            // The action array is run directly through the ExecuteTrigger overload that takes
            // actions, without a trigger lookup.
            ExecuteTrigger(rThis, actions);
        }

        /// <summary>
        /// 指定したオブジェクトにドロップダウンが存在していた場合はその値を取得する
        /// </summary>
        /// <param name="obj">指定したオブジェクト</param>
        /// <param name="val">ドロップダウンの値を返し渡す用の変数</param>
        /// <returns>ドロップダウンがあり取得できていたらtrue / それ以外はfalse</returns>
        private bool ExtractionDropdownValue(GameObject obj, ref int val)
        {
            // On every false return, val is left exactly as the caller passed it.
            if (enableInteract_)
                return false;
            if (obj == null)
            {
                return false;
            }

            var dropdown = obj.GetComponent<Dropdown>();

            if (dropdown == null)
            {
                return false;
            }

            // The value is the selected option index of the UI Dropdown.
            val = dropdown.value;
            return true;
        }
        private IW_GimmickBase FindParentGimmick(GameObject baseObj, Collider collider)
        {
            // The walk starts at the parent, so gimmicks on baseObj itself are never matched; the
            // nearest ancestor that owns the collider wins.
            for (var t = baseObj.transform.parent; t != null; t = t.parent)
            {
                var gimmicks = t.gameObject.GetComponents<IW_GimmickBase>();
                foreach (var gimmick in gimmicks)
                {
                    // GetComponentsInChildren includes the gimmick's own object, so a collider on
                    // the gimmick object itself also counts.
                    var childColliders = gimmick.GetComponentsInChildren<Collider>();
                    if (childColliders.Contains(collider))
                    {
                        return gimmick;
                    }
                }
            }
            return null;
        }

        public bool UpdateGimmickSelect(Ray ray, bool isHitUI, out Vector3 hitPos, HandControllerBase.HandType handType, float rayLength = 10f)
        {
            // This overload fills the three trailing arguments with false, Vector3.zero and false;
            // the ray length defaults to 10.
            return UpdateGimmickSelect(ray, isHitUI, out hitPos, handType, rayLength, false, Vector3.zero, false);
        }
    }
}
