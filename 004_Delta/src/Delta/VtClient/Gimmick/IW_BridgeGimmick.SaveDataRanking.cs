/*
 * Handles the gimmick bridge's save-data rankings, point panels and several related gimmick
 * actions: vignette changes, procedure calls, renderer visibility, door room changes and room
 * presents. Synchronised actions pack values into a byte array with MrsGen at fixed offsets and
 * send it through SendSynchronize, and the matching Recieve method reads the same offsets and
 * applies the change locally. Ranking data comes from web requests through the WebRequestManager
 * singleton, whose success callbacks parse its JsonText, find the IW_SaveRanking by key in
 * saveRankingList_ and redraw matching boards from saveRankingBoardList_ through MakeRankingBoard.
 * Mission point updates wait in missionUpdatorQueues_ and are sent one at a time, with
 * currentMissionUpdate_ marking the request in flight; a completed update refreshes rankings and
 * re-checks point panels for unlocking.
 */
using System;
using System.Collections.Generic;

using MEC;

using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.UI;
using UnityEngine.Rendering.PostProcessing;

using UniRx;
using UniRx.Async;

using IwSdk.Common.Constant;
using IwSdk.Common.Utility;
using IwSdk.Component.Communication;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Component.Gimmick.Gadget;
using IwSdk.Component.Light;
using IwSdk.Component.Mark;
using IwSdk.Constant;

using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Network.Repository.Marker;
using Delta.Network.Repository.Cheer;
using Delta.Network.WebRequest;
using Delta.VtClient.VPet;




using IwSdk.Component.SaveData;
using Delta.Ui.Common;
using Delta.Network.Repository.PointCollect;
using Delta.Avatar;
using Delta.Network.Repository.VideoReproduction;
using Delta.Ui.Accessory;
using Delta.Ui.Gift;
using Delta.Network.Repository.VideoMessage;
using Delta.Network.Repository.ViewPage;
using Delta.Sound;
using Delta.Network.Repository.MediaWall;
using Delta.Network.Repository.Tetris;
using Delta.Network.Repository.QuizBoard;
using Delta.Network.Repository.TetrisBoard;
using Delta.Network.Repository.RouletteBoard;
using Delta.Network.Repository.AlbumBoard;
using Delta.Network.Repository.Shuffling;
using IwSdk.Component.Mark.EmotionControl;
using UnityEngine.Video;
using Delta.Network.Container.Emotion;

namespace Delta.VtClient.Gimmick
{
    /// <summary>
    /// ギミック用データブリッジコンポーネント
    /// </summary>
    public partial class IW_BridgeGimmick : MonoBehaviour
    {
		
        #region // Public関数

        /// <summary>
        /// ポストプロセスのビネットを変更
        /// </summary>
        private static void ExecPostProcessVignette(UnityEngine.Rendering.PostProcessing.PostProcessVolume postVolume, bool bEnable, bool bMode, uint valueMode, bool bColor, Color valueColor, bool bCenter, Vector2 valueCenter, bool bIntensity, float valueIntensity, bool bSmoothness, float valueSmoothness, bool bRoundness, float valueRoundness, bool bRounded, bool valueRounded)
        {
            // A null volume does nothing, and the profile must already hold a Vignette setting,
            // because this only edits an existing setting and never adds one.
            if (postVolume != null)
            {
                if (postVolume.profile.HasSettings<UnityEngine.Rendering.PostProcessing.Vignette>())
                {
                    UnityEngine.Rendering.PostProcessing.Vignette setting = postVolume.profile.GetSetting<UnityEngine.Rendering.PostProcessing.Vignette>();
                    // The enabled parameter's override is always switched on so that bEnable takes
                    // effect; every other property's override follows its own flag, and its value
                    // is written either way but stays inactive while that override is off.
                    setting.enabled.overrideState = true;
                    setting.enabled.value = bEnable;
                    setting.mode.overrideState = bMode;
                    // valueMode is cast straight to VignetteMode, so it must match a defined
                    // member of that enum.
                    setting.mode.value = (UnityEngine.Rendering.PostProcessing.VignetteMode)valueMode;
                    setting.color.overrideState = bColor;
                    setting.color.value = valueColor;
                    setting.center.overrideState = bCenter;
                    setting.center.value = valueCenter;
                    setting.intensity.overrideState = bIntensity;
                    setting.intensity.value = valueIntensity;
                    setting.smoothness.overrideState = bSmoothness;
                    setting.smoothness.value = valueSmoothness;
                    setting.roundness.overrideState = bRoundness;
                    setting.roundness.value = valueRoundness;
                    setting.rounded.overrideState = bRounded;
                    setting.rounded.value = valueRounded;
                }
            }
        }

        /// <summary>
        /// プロシージャコールアクションの実行
        /// </summary>
        private void ExecuteProcedureCallAction(IW_GimmickBase gimmick, IW_GimmickAction_ProcedureCall rThis)
        {
            // The gimmick always receives the call with all three parameter arrays first; the
            // timeline handling below is extra work done only for TRIGGER_ACTION on timeline
            // gimmicks.
            gimmick.ReceiveProcedureCall
                (rThis.method, rThis.parameterInteger, rThis.parameterFloat, rThis.parameterString);

            if (rThis.method == IW_GimmickAction_ProcedureCall.CallMethod.TRIGGER_ACTION)
            {
                if (gimmick is IW_Timeline)
                {
                    // Each action cluster under the TRIGGER_ACTION trigger that is a timeline
                    // action gets its director driven with OPERATION_A; null entries and other
                    // action types are skipped.
                    foreach (IW_GimmickActionCluster x in gimmick.GetUnderTriggerAction(IW_GimmickTriggerType.TRIGGER_ACTION))
                    {
                        if (x == null) continue;
                        if (x.GetActionType() != IW_GimmickActionType.TIMELINE) continue;
                        PlayableDirector pd = ((IW_GimmickAction_Timeline)x).GetPlayableDirector();
                        // The first float parameter is passed as the operation value, falling back
                        // to 0 when the array is null or empty; for example parameterFloat {2.5,
                        // 1} passes 2.5. The synchronize component is looked up on the director's
                        // own object.
                        OperateTimeline(gimmick, pd, pd.GetComponent<IW_GimmickSynchronize>(), IW_GimmickAction_Timeline.TimelineAction.OPERATION_A, (rThis.parameterFloat != null && rThis.parameterFloat.Length > 0 ? rThis.parameterFloat[0] : 0.0f));
                    }
                }
            }
        }
        
        /// <summary>
        /// ギミックの表示状態変更
        /// </summary>
        private void SetRendererVisibility(UnityEngine.GameObject obj, bool isOn)
        {
            if (obj != null)
            {
                // GetComponents reads only the renderers on this object itself, not on its
                // children, so child meshes keep their current state.
                UnityEngine.Renderer[] renderers = obj.GetComponents<UnityEngine.Renderer>();
                foreach (UnityEngine.Renderer item in renderers)
                {
                    if (item != null)
                    {
                        item.enabled = isOn;
                    }
                }
            }
        }

        /// <summary>
        /// ギミックの表示状態を送信
        /// </summary>
        private void SendRendererVisibility(UnityEngine.GameObject obj, bool isOn, bool isBroadCast)
        {
            if (obj != null)
            {
                // Without a synchronize component the visibility change cannot be sent; only a
                // warning is logged, and nothing is applied locally here either.
                IW_GimmickSynchronize sh = GetGimmickSynchronize(obj);
                if (sh != null)
                {
                    IW_GimmickActionType t = IW_GimmickActionType.RENDERER_VISIBILITY;
                    // Buffer layout: byte 0 is a validity flag and byte 1 the visibility. The
                    // buffer length comes from the action type, so sender and receiver agree on
                    // its size.
                    byte[] data = new byte[IW_GimmickActionCluster.GetSynchroDataSize(t)];
                    MrsGen.set_bool(data, 0u, true);
                    MrsGen.set_bool(data, 1u, isOn);
                    // isBroadCast is passed on to SendSynchronize unchanged.
                    SendSynchronize(sh, t, data, isBroadCast);
                }
                else
                {
                    Debug.LogWarning("Cannot find IW_GimmickSynchronize when IW_GimmickAction_RendererVisibility : " + obj);
                }
            }
        }

        /// <summary>
        /// ギミックの表示状態を受信
        /// </summary>
        private void RecieveRendererVisibility(IW_GimmickSynchronize obj, byte[] data)
        {
            // Data whose byte-0 flag is false is ignored, so only buffers filled the way
            // SendRendererVisibility fills them take effect.
            if (MrsGen.get_bool(data, 0u))
            {
                bool isOn = MrsGen.get_bool(data, 1u);
                SetRendererVisibility(obj.gameObject, isOn);
            }
        }

        /// <summary>
        /// 部屋移動するかの確認
        /// </summary>
        private void ChangeRoomCheck(IW_Door gmk)
        {
            // Room types other than Normal and MyRoom fall through the switch and do nothing.
            switch (gmk.WarpRoomType)
            {
                case IW_Door.eRoomType.Normal:
                    // 目的のルームへ、
                    GoNextRoom(gmk, gmk.WarpRoomCode);
                    break;

                case IW_Door.eRoomType.MyRoom:
                    // マイルームに飛ばす処理
                    GoMyRoomCheck(gmk);
                    break;
            }
        }
        
        /// <summary>
        /// マイルームに移動するかの確認
        /// </summary>
        private void GoMyRoomCheck(IW_Door gmk)
        {
            string userID = "";
            // userID is taken from the door's configured user, the logged-in user's character, or
            // the character of the joined room; any other user type returns at once.
            switch (gmk.DoorWarpUserType)
            {
                case IW_Door.eMyRoomUserType.Set:
                    userID = gmk.DoorAnyUserId;
                    break;

                case IW_Door.eMyRoomUserType.MyRoom:
                    userID = SingletonMonoBehaviour<Delta.Avatar.UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
                    break;

                case IW_Door.eMyRoomUserType.RoomManager:
                    userID = SingletonMonoBehaviour<Delta.Avatar.UserInfoManager>.getInstance.UserInfo.JoinRoomInfo.character.characterUuid;
                    break;

                default:
                    return;
            }
        }

        /// <summary>
        /// マイルーム情報取得API
        /// </summary>
        private void ApuMyRoomDataGetSuccess()
        {
            // Reads the response body that WebRequestManager holds for the request that just
            // finished, so this must run as that request's success callback, before another
            // request replaces JsonText.
            string jsonText = SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText;
            RoomInfoResponse res = RoomInfoContainer.GetResponse(jsonText);

            // Only a result of exactly "OK" counts as success; anything else is turned into an
            // ErrorContainer and routed to ErrorMyRoomAPI.
            if (res.__bas.result == "OK")
            {
                // The door that started the request is recovered from the manager's requestObject
                // rather than being passed in.
                IW_Door gmk = SingletonMonoBehaviour<WebRequestManager>.Instance.requestObject as IW_Door;

                if (gmk.apiSuccess_ != null)
                {
                    // The door's success callback, when set, receives the room id before the move
                    // starts.
                    gmk.apiSuccess_(gmk, res.__dat.room.roomUuid);
                }

                GoNextRoom(gmk, res.__dat.room.roomUuid);
            }
            else
            {
                ErrorContainer errInfo = new ErrorContainer();
                errInfo.errCode = res.__err.errCode;
                errInfo.errMsg = res.__err.errMsg;
                // errVar is fixed at -1 and errLoc left null; only the code and message come from
                // the response.
                errInfo.errVar = -1;
                errInfo.errLoc = null;

                ErrorMyRoomAPI(res.__err.errCode, errInfo);
            }
        }

        /// <summary>
        /// マイルーム情報取得エラー時
        /// </summary>
        private void ErrorMyRoomAPI(int errCode, ErrorContainer container)
        {
            // The log shows the code immediately followed by the message.
            Debug.Log(">. RoomDoor action api error ... [ " + errCode + container.errMsg + " ] ");

            // The door is found again through requestObject; when it is missing or is not a door,
            // only the log above happens.
            IW_Door gmk = SingletonMonoBehaviour<WebRequestManager>.Instance.requestObject as IW_Door;
            if (gmk != null)
            {
                if (gmk.apiFailed_ != null)
                {
                    gmk.apiFailed_(gmk, errCode, container.errMsg);
                }
            }
        }
        
        /// <summary>
        /// 目的のルームへ移動
        /// </summary>
        private void GoNextRoom(IW_Door gmk, string roomId)
        {
            // A door without a world-change action cannot move anyone, and the call ends silently.
            IW_GimmickAction_WorldChange worldChangeAction = gmk.ActionWorldChange;
            if (worldChangeAction == null) return;

            // The action's fields are overwritten before each run: no shutdown, no world exit, the
            // given room id as the key and an empty spawn point name, so earlier settings never
            // carry over.
            worldChangeAction.isShutdown_ = false;
            worldChangeAction.changeWorldKey_ = roomId;
            worldChangeAction.isExitWorld_ = false;
            worldChangeAction.spawnPointName_ = "";

            // The action is passed to ExecuteTriggerEntry as a one-element cluster array; a false
            // result is only logged.
            if (!ExecuteTriggerEntry(gmk, (new IW_GimmickActionCluster[] { worldChangeAction })))
            {
                Debug.Log(">. door gmk failed ...");
            }
        }
        
        /// <summary>
        /// 部屋プレゼントの挙動を同期
        /// </summary>
        public void SyncRoomPresent(IW_Present gmk)
        {
            if (gmk == null) return;
            // Reapplies the present's current action state through SetRoomPresent; null presents
            // are ignored.
            SetRoomPresent(gmk, gmk.ActRoomPresent);
        }

        /// <summary>
        /// プレゼント開封を送信
        /// </summary>
        private void SendPresentOpen(IW_Present gmk, long pId, long gmkId, string targetUserId, IW_GimmickAction_RoomPresent.eSyncType syncType)
        {
            if (gmk == null) return;
            IW_GimmickSynchronize sh = GetGimmickSynchronize(gmk.gameObject);
            // Presents without a synchronize component are not sent.
            if (sh == null) return;

            IW_GimmickActionType type = IW_GimmickActionType.ROOM_PRESENT;
            byte[] data = new byte[IW_GimmickActionCluster.GetSynchroDataSize(type)];

            // Layout: byte 0 is the flag, bytes 1 to 8 the present id, 9 to 16 the gimmick id, 17
            // to 20 the sync type, then a string field of up to 64 bytes from 21. Each offset is
            // the previous offset plus the size of the value before it (1 + 8 = 9, 9 + 8 = 17, 17
            // + 4 = 21).
            MrsGen.set_bool(data, 0u, true);
            MrsGen.set_i64(data, 1u, pId);
            MrsGen.set_i64(data, 9u, gmkId);
            MrsGen.set_i32(data, 17u, (int)syncType);
            MrsGen.set_str(data, 21u, targetUserId, 64u);

            // Always sent with the broadcast flag false.
            SendSynchronize(sh, type, data, false);
        }

        /// <summary>
        /// プレゼント開封を受信
        /// </summary>
        public void RecievePresentOpen(IW_GimmickSynchronize obj, byte[] data)
        {
            // A null object, null data or an empty buffer is ignored before any offset is read.
            if (obj == null || data == null || data.Length < 1) return;

            if (MrsGen.get_bool(data, 0u))
            {
                string targetUserId = "";
                long pId = MrsGen.get_i64(data, 1u);
                long gmkId = MrsGen.get_i64(data, 9u);
                int syncType = MrsGen.get_i32(data, 17u);
                // Fields are read back at the same offsets SendPresentOpen wrote them, and the
                // sync type integer is cast back to the enum.
                MrsGen.get_str(data, 21u, ref targetUserId, 64u);
                PresentOpen(pId, gmkId, targetUserId, (IW_GimmickAction_RoomPresent.eSyncType)syncType, obj.gameObject);
            }
        }
        
        /// <summary>
        /// Applies a present open on this client. For Self, the present action under the object
        /// gets the gimmick id, present id and target user, and is switched to All. For All, the
        /// present found by gimmick id is hidden, but only when it has no Animator in its children,
        /// inactive ones included. An unknown id or any other sync type does nothing.
        /// </summary>
        private void PresentOpen(long pId, long gmkId, string targetUserId, IW_GimmickAction_RoomPresent.eSyncType syncType, GameObject obj)
        {
            switch (syncType)
            {
                case IW_GimmickAction_RoomPresent.eSyncType.Self:
                    IW_GimmickAction_RoomPresent action = obj.GetComponentInChildren<IW_GimmickAction_RoomPresent>();
                    if (action != null)
                    {
                        action.SetGimmick(gmkId, pId, targetUserId);
                        action.SyncType = IW_GimmickAction_RoomPresent.eSyncType.All;
                    }
                    break;

                case IW_GimmickAction_RoomPresent.eSyncType.All:
                    IW_Present item = instance.GetRoomPresentGimmick(gmkId);
                    if (item == null) return;

                    if (item.GetComponentInChildren<Animator>(true) == null)
                    {
                        item.gameObject.SetActive(false);
                    }
                    break;
            }
        }
        
        /// <summary>
        /// ランキングボード内の自分のランキングウィンドウを表示する
        /// </summary>
        /// <param name="saveRanking">表示したいランキングクラス</param>
        public void CallMyselfWindow(IW_SaveRanking saveRanking)
        {
            // A null ranking opens no window.
            if (saveRanking != null)
            {
                List<IW_SaveData> myselfSaveDatas = new List<IW_SaveData>();
                // Every IW_SaveData on each listed save-data object and its descendants is
                // gathered; GetComponentsInChildren includes the object's own components too.
                foreach (var item in saveRanking.GetSaveData())
                {
                    if (item == null) continue;
                    myselfSaveDatas.AddRange(item.gameObject.GetComponentsInChildren<IW_SaveData>());
                }

                List<IW_SaveData.SaveDataElement> saveDataList = null;
                // When the ranking defines display data, the window rows are built from that data
                // through ListSavedataElement_WithDisplayData; otherwise they come from the
                // elements of the gathered save data.
                if (saveRanking.GetDisplayData().Count > 0)
                {
                    ListSavedataElement_WithDisplayData(myselfSaveDatas.ToArray() 
                                                        ,saveRanking.GetDisplayData() 
                                                        ,out saveDataList);
                }
                else
                {
                    ListSavedataElement(myselfSaveDatas.ToArray()
                                        , out saveDataList);
                }

                int allCurrent = 0;
                int allMax = 0;
                List<string> captions = new List<string>();
                List<string> tags = new List<string>();
                List<Texture> icons = new List<Texture>();
                // Each element gives one row of caption, coloured "current / max" tag and icon,
                // while current and max points are also summed for the total line. For example,
                // rows of 3/5 and 2/2 give a total of 5/7.
                foreach (var item in saveDataList)
                {
                    captions.Add(item.caption_);
                    tags.Add(MakePointTagString(item.currentPoint_,item.maxPoint_));
                    icons.Add(item.iconTexture_);

                    allCurrent += item.currentPoint_;
                    allMax += item.maxPoint_;
                }

                string message = "ポイントを獲得してパネルを開放しましょう！";

                string allAmount = MakePointTagString(allCurrent, allMax);

                // The popup is opened from the resource path and cast to GimmickPointWindow; the
                // arrays passed to Initialize share the same row order.
                var Window = (GimmickPointWindow)PopupManager.Instance.OpenPopup("Prefab/Menu/Ranking/GimmickPointWindow", false, false);
                Window.Initialize(captions.ToArray()
                                    , tags.ToArray()
                                    , icons.ToArray()
                                    , saveRanking.BannerImage
                                    , saveRanking.RuleImage
                                    , allAmount
                                    , message
                                    , saveRanking);
            }
        }
        
        /// <summary>
        /// ポイント数に合わせて、色のついたテキストを生成
        /// </summary>
        /// <param name="allCurrent">現在のポイント</param>
        /// <param name="allMax">最大ポイント</param>
        /// <returns></returns>
        private string MakePointTagString(int allCurrent,int allMax)
        {
            string startColor = "";
            string endColor = "";
            string startColor2 = "";
            string endColor2 = "";
            string startColor3 = "";
            string endColor3 = "";

            // A current value that reaches or exceeds the max is wrapped in a single colour;
            // otherwise the current number and the " / max" part each get their own colour and the
            // outer tags stay empty. Example: 3 and 5 give
            // "<color=#3286DC>3</color><color=#104172> / 5</color>", while 5 and 5 give
            // "<color=#F5AA3E>5 / 5</color>". A max of 0 counts as reached for any current value
            // that is not negative.
            if (allCurrent >= allMax)
            {
                startColor = "<color=#F5AA3E>";
                endColor = "</color>";
            }
            else
            {
                startColor2 = "<color=#3286DC>";
                endColor2 = "</color>";
                startColor3 = "<color=#104172>";
                endColor3 = "</color>";
            }
            return startColor + startColor2 + allCurrent.ToString() + endColor2 + startColor3 + " / " + allMax.ToString() + endColor3 + endColor;
        }

        #endregion

        #region // Private関数
        
        /// <summary>
        /// 新規ランキング作成送信(ランキングを使用する場合は、IW_SaveRankingがすべてのセーブデータを監視するまで、送信しません)
        /// </summary>
        /// <param name="saveRanking">ランキング作成するためのランキング</param>
        private void SendMakeRankingRequest(IW_GimmickAction_SaveDataRanking rankingAction)
        {
            // Both the action and its ranking are required; if either is missing, an error is
            // logged and nothing is sent.
            if (rankingAction == null)
            {
                Debug.LogError("Savedata RankingAction is null");
                return;
            }

            if (rankingAction.GetSaveDataRanking() == null)
            {
                Debug.LogError("Savedata Ranking is null");
                return;
            }

            List<string> removeTargetKeys = new List<string>();

            // The Key of every save data the ranking watches is sent, together with the event id,
            // the joined room id cast to int and the ranking key.
            foreach (var item in rankingAction.GetSaveDataRanking().GetSaveData())
            {
                removeTargetKeys.Add(item.Key);
            }

            var requestData = MissionRankingCreateContainer.GetRequestData(SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo.eventId 
                                                                                , (int)SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.JoinRoomInfo.roomId 
                                                                                , removeTargetKeys 
                                                                                , rankingAction.GetSaveDataRanking().RankingKey);

            // The request runs asynchronously through WebRequestManager. On success the response
            // is only parsed; on failure an error is logged before the default failure handling
            // runs.
            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("mission/ranking/create"
                                                                                    ,WebRequestManager.ReceiveType.Json
                                                                                    ,requestData
                                                                                    ,() =>
                                                                                        {
                                                                                            var response = MissionRankingCreateContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                                                                                        }
                                                                                    ,(errorCode, container) =>
                                                                                        {
                                                                                            Debug.LogError("Ranking Create NG");
                                                                                            WebRequestManager.DefaultFailureHandling(errorCode, container);
                                                                                        }
                                                                                    );
        }
        
        /// <summary>
        /// ランキングのリクエストを送信(ランキングを使用する場合は、IW_SaveRankingがすべてのセーブデータを監視するまで、送信しません)
        /// </summary>
        /// <param name="targetRanking">送信を行うランキングデータ</param>
        public void RequestRankingGet(IW_SaveRanking targetRanking,Action<IW_SaveRanking> success)
        {
            // Requests are made only while in a room, and a null ranking is ignored.
            if (IWClient.Instance.inRoom == false) return;

            if (targetRanking == null) return;

            string rankingKey = targetRanking.RankingKey;

            var requestData = MissionRankingGetContainer.GetRequestData(SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo.eventId
                                                                        , (int)SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.JoinRoomInfo.roomId 
                                                                        , rankingKey);

            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("mission/ranking/get"
                                                                                    , WebRequestManager.ReceiveType.Json
                                                                                    , requestData
                                                                                    , () =>
                                                                                    {
                                                                                        var response = MissionRankingGetContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);

                                                                                        // inRoom is checked again because the response
                                                                                        // arrives later, and the user may have left the room
                                                                                        // in the meantime.
                                                                                        if (IWClient.Instance.inRoom)
                                                                                        {
                                                                                            // The ranking is looked up by the key the server
                                                                                            // returns, not by the targetRanking passed in, and
                                                                                            // success is invoked only when that key matches a
                                                                                            // known ranking.
                                                                                            var founded = FindRanking(response.__dat.ranking.key);
                                                                                            if (founded != null)
                                                                                            {
                                                                                                MissionRankingGet r = response.__dat.ranking;
                                                                                                ApplyRankingData(founded, r.list, r.self);
                                                                                                success?.Invoke(founded);
                                                                                            }
                                                                                        }
                                                                                    }
                                                                                    , (errorCode, container) =>
                                                                                    {
                                                                                        Debug.LogError("NG");
                                                                                        WebRequestManager.DefaultFailureHandling(errorCode, container);
                                                                                    }
                                                                                );
        }

        /// <summary>
        /// Replaces a ranking's entries with the server list and self entry, then rebuilds every
        /// board bound to that same ranking object. elements must not be null, because it is
        /// iterated directly.
        /// </summary>
        void ApplyRankingData(IW_SaveRanking founded, MissionRankingGetElement[] elements, MissionRankingGetElement self)
        {
            founded.ClearRanking();
            foreach (var element in elements)
            {
                founded.AddRankingElement(element.name, element.point, element.rank, element.characterUuid);
            }

            // A null self entry leaves SelfRanking unassigned here.
            if (self != null)
            {
                founded.SelfRanking = new IW_SaveRanking.Ranking(self.name, self.point, self.rank, self.characterUuid);
            }

            // Boards are matched by reference to the ranking object, and each match is rebuilt
            // with the new data.
            foreach (var rankingBoard in saveRankingBoardList_)
            {
                if (rankingBoard != null 
                    && rankingBoard.TargetRanking != null
                    && rankingBoard.TargetRanking == founded)
                {
                    MakeRankingBoard(rankingBoard);
                }
            }
        }
        

        /// <summary>
        /// ワールドランキング情報取得を送信
        /// </summary>
        public void ApplyWorldRankingBoard(string rankingKey, MissionRankingCreateElement[] elements)
        {
            // Unlike ApplyRankingData, boards are matched by ranking key, and the entries go into
            // the ranking's separate Rt list without a character id.
            foreach (var rankingBoard in saveRankingBoardList_)
            {
                if (rankingBoard != null
                    && rankingBoard.TargetRanking != null
                    && rankingBoard.TargetRanking.RankingKey == rankingKey)
                {
                    // The Rt list is cleared before it is refilled, so an empty elements array
                    // leaves the board with no Rt entries. A ranking shared by two boards is
                    // cleared and refilled once per board, with the same end result.
                    rankingBoard.TargetRanking.ClearRtRanking();
                    foreach (var element in elements)
                    {
                        rankingBoard.TargetRanking.AddRtRankingElement(element.name, element.point, element.rank);
                    }
                    MakeRankingBoard(rankingBoard);
                }
            }
        }
        
        /// <summary>
        /// ルーム内のランキングデータをすべて取得する
        /// </summary>
        public void RequestRankingDataAllGet()
        {
            // With flowType 0, no request is made at all.
            if (AppConfig.flowType == 0) return;

            var requestData = MissionRankingListContainer.GetRequestData(SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo.eventId 
                                                                            , (int)SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.JoinRoomInfo.roomId);

            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("mission/ranking/list"
                                                                                    , WebRequestManager.ReceiveType.Json
                                                                                    , requestData
                                                                                    , () =>
                                                                                    {
                                                                                        var response = MissionRankingListContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);

                                                                                        // Each ranking in the response is applied only when
                                                                                        // its key matches one in saveRankingList_; unknown
                                                                                        // keys are skipped.
                                                                                        foreach (MissionRankingGet r in response.__dat.rankings)
                                                                                        {
                                                                                            var targetRanking = FindRanking(r.key);
                                                                                            if (targetRanking != null)
                                                                                            {
                                                                                                ApplyRankingData(targetRanking, r.list, r.self);
                                                                                            }
                                                                                        }

                                                                                    }
                                                                                    , (errorCode, container) =>
                                                                                    {
                                                                                        // Error code -14000 logs an error and moves the
                                                                                        // manager on to its next request instead of running
                                                                                        // the default failure handling.
                                                                                        if (errorCode == -14000)
                                                                                        {
                                                                                            Debug.LogError("サーバーAPIの移植依頼 mission/ranking/list");
                                                                                            SingletonMonoBehaviour<WebRequestManager>.Instance.FailedNextRequest();
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            WebRequestManager.DefaultFailureHandling(errorCode,container);
                                                                                        }
                                                                                    }
                                                                                );
        }
        
        /// <summary>
        /// 対象のRankingデータを取得
        /// </summary>
        public IW_SaveRanking FindRanking(string key)
        {
            // A linear search of saveRankingList_ returns the first ranking whose key equals the
            // given one, or null when none does.
            IW_SaveRanking founded = null;
            foreach (var res in saveRankingList_)
            {
                if (res.RankingKey == key)
                {
                    founded = res;
                    break;
                }
            }
            return founded;
        }

        /// <summary>
        /// 検出したSavedataの中身を抽出
        /// </summary>
        public void ListSavedataElement(IW_SaveData[] saves
                                        , out List< IW_SaveData.SaveDataElement> list)
        {
            // Elements are appended in the order of the saves array, with each save contributing
            // its own list.
            List<IW_SaveData.SaveDataElement> ret = new List<IW_SaveData.SaveDataElement>();
            foreach (IW_SaveData s in saves)
            {
                ret.AddRange(s.ListSavedataElement());
            }

            list = ret;
        }

        /// <summary>
        /// 検出したSavedataの中身を抽出(ランキング表示用データを使用)
        /// </summary>
        public void ListSavedataElement_WithDisplayData(IW_SaveData[] saves
                                                        , List<IW_SaveRanking.DisplayData> displayList
                                                        , out List<IW_SaveData.SaveDataElement> list)
        {
            List<IW_SaveData.SaveDataElement> ret = new List<IW_SaveData.SaveDataElement>();

            // Each non-null display entry becomes one element carrying its caption, calculated
            // current and max points, and icon, in list order.
            foreach(var display in displayList)
            {
                if (display == null) continue;
                ret.Add(new IW_SaveData.SaveDataElement(display.caption_
                                                        , display.CalculatedCurrentPoint
                                                        , display.CalculatedMaxPoint
                                                        , display.iconTexture_));
            }

            list = ret;
        }
        
        /// <summary>
        /// ランキングボードを作成
        /// </summary>
        /// <param name="board">板情報</param>
        public void MakeRankingBoard(IW_RankingBoard board)
        {
            GameObject obj = null;
            RankingUIController objController = null;
            // rankingBoardUI_ maps each board to its canvas object, so the window is built once
            // per board and reused on later calls.
            if (!rankingBoardUI_.ContainsKey(board))
            {
                // On the first build the prefab is instantiated, given a RankingUIController and
                // parented under a new object with a Canvas; that canvas object is what gets
                // cached.
                obj = GameObject.Instantiate((GameObject)Resources.Load("Prefab/Menu/Ranking/RankingWindow"));
                objController = obj.AddComponent<RankingUIController>(); //初回作成のみコンポーネント追加
                var canvasObj = new GameObject("RankingCanvas");
                canvasObj.AddComponent<Canvas>();
                obj.transform.SetParent(canvasObj.transform);
                rankingBoardUI_.Add(board, canvasObj);
            }
            else
            {
                // On later builds the RankingWindow is found again under the cached canvas,
                // together with its controller.
                obj = rankingBoardUI_[board].GetComponentInChildren<RankingWindow>().gameObject;
                objController = obj.GetComponent<RankingUIController>();
            }

            if (objController != null)
            {
                // The controller receives the window, the board's ranking, the board's transform
                // reference and the value 10.
                objController.SetRanking(obj.GetComponent<RankingWindow>()
                                         , board.TargetRanking
                                         , board.TransformReference
                                         , 10);
            }

            // The reference object's own MeshRenderer and Collider are switched off once the UI is
            // in place; a null reference skips this step.
            if (board.TransformReference != null)
            {
                MeshRenderer mr;
                if (board.TransformReference.gameObject.TryGetComponent(out mr))
                {
                    mr.enabled = false;
                }

                Collider cl;
                if (board.TransformReference.gameObject.TryGetComponent(out cl))
                {
                    cl.enabled = false;
                }
            }
        }

        /// <summary>
        /// 初回SaveDataの初期化
        /// </summary>
        public void InitialSaveDataPointPanel()
        {
            // Null refreshes every ranking without naming a changed save data, and the panels are
            // checked straight after so that unlocks reflect the refreshed state.
            RefreshRankingData(null);
            CheckPointPanel();
        }


        #endregion

        /// <summary>
        ///ランキングのデータ等をすべてリフレッシュさせる
        /// </summary>
        private void RefreshRankingData(IW_SaveData saveData)
        {
            // Each non-null ranking refreshes with the given save data, which may be null.
            foreach (var item in saveRankingList_)
            {
                if (item != null)
                {
                    item.Refresh(saveData);
                }
            }
        }

        /// <summary>
        ///ポイントパネルの状態等をすべてチェックして、開錠処理を行う
        /// </summary>
        private void CheckPointPanel()
        {
            foreach (var pp in pointPalenList_)
            {
                // A panel is switched only once, because IsChangeUnlocked stays false until a swap
                // happens; a panel with no unlocked material is therefore checked again on every
                // call.
                if (pp.IsChangeUnlocked == false && pp.IsPassCheck())
                {
                    if (pp.UnlockedMaterial != null)
                    {
                        MeshRenderer mr = pp.GetComponent<MeshRenderer>();
                        if (mr != null)
                        {
                            // The renderer's current material is kept in OldMaterial before the
                            // unlocked material replaces it.
                            pp.OldMaterial = mr.material;
                            mr.material = pp.UnlockedMaterial;
                        }
                        // This is set even when the panel has no MeshRenderer, so such a panel is
                        // not retried.
                        pp.IsChangeUnlocked = true;
                    }
                }
            }
        }

        /// <summary>
        ///在室中のすべてのRankingデータ更新ステートを中断(部屋を退出した際に呼び出す)
        /// </summary>
        private void ExitSaveDataUpdate()
        {
            // Queued entries keep their place and are still sent, but with targetData_ null their
            // responses update no save data, rankings or panels.
            foreach(var item in missionUpdatorQueues_)
            {
                item.targetData_ = null;
            }
        }

        /// <summary>
        /// SaveData更新待ちキューの確認
        /// </summary>
        private void CheckSaveDataUpdate()
        {
            // currentMissionUpdate_ acts as a single in-flight marker: while one request is
            // pending, calls return without sending anything.
            if (currentMissionUpdate_ != null)
            {
                return;
            }

            if (missionUpdatorQueues_.Count == 0)
            {
                return;
            }

            // Entries leave the queue in first-in order, one per call; the next one goes out only
            // on a later call, after the current request has finished.
            currentMissionUpdate_ = missionUpdatorQueues_[0];
            missionUpdatorQueues_.RemoveAt(0);

            var requestData = MissionUpdateContainer.GetRequestData(currentMissionUpdate_.event_id,
                                                                    currentMissionUpdate_.room_id, currentMissionUpdate_.key,
                                                                    currentMissionUpdate_.sub_key,
                                                                    currentMissionUpdate_.point_type,
                                                                    currentMissionUpdate_.point, currentMissionUpdate_.point_limit,
                                                                    currentMissionUpdate_.point_min_limit, currentMissionUpdate_.update_limit);

            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("mission/update"
                                                                                    , WebRequestManager.ReceiveType.Json
                                                                                    , requestData
                                                                                    , () =>
                                                                                    {
                                                                                        // The response is applied only when the entry still
                                                                                        // has a target. The save data takes the returned sub
                                                                                        // key, point and count, then rankings refresh with
                                                                                        // that save data and the panels are checked again.
                                                                                        var response = MissionUpdateContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);

                                                                                        if(currentMissionUpdate_.targetData_ != null)
                                                                                        {
                                                                                            currentMissionUpdate_.targetData_.SetCurrentSubKey(response.__dat.info.subKey
                                                                                                                                                , response.__dat.info.point
                                                                                                                                                , response.__dat.info.count);
                                                                                            RefreshRankingData(currentMissionUpdate_.targetData_);
                                                                                            CheckPointPanel();
                                                                                        }

                                                                                        // The marker is cleared on both success and failure
                                                                                        // so that the queue can move on.
                                                                                        currentMissionUpdate_ = null;
                                                                                    }
                                                                                    , (errorCode, container) =>
                                                                                    {
                                                                                        currentMissionUpdate_ = null;
                                                                                        WebRequestManager.DefaultFailureHandling(errorCode,container);
                                                                                    }
                                                                                );
        }

#pragma warning restore 0414, 0162
    } // class IW_BridgeGimmick    
} // namespace Delta.VtClient.Gimmick
