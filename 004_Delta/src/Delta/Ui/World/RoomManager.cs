/*
 * Runs the client's entry into a room and the checks that follow it. Join records the pending room
 * in static state, turns away empty room ids and ended events or areas, blocks input, closes
 * popups, then shows the loading view and posts room/allow. On success an async continuation
 * stores the server-given host, resets avatar, gimmick, menu and network state, loads the world
 * through IW_Bridge and subscribes RoomGimmickInitCheck to entity queries. ErrorHandling clears
 * the pending state and shows a popup per error code, with a password retry through StartJoinRoom.
 * The entity-query handlers count synchronized gimmicks and call SendCheckTimer once the count is
 * reached, while UpdateNearCastRange and GetNearCastRange pick near and far distances from the
 * participant count.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Delta.Core.GameTime;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network.Container;
using Delta.Network.RealTime;
using Delta.Network.Thumbnail;
using Delta.Network.WebRequest;
using Delta.Ui.Common;
using Delta.Ui.Common.Loading;
using Delta.Ui.GameMenu;
using Delta.VtClient;
using Delta.VtClient.Gimmick;
using Delta.VtClient.Gimmick.VideoPlayerAction;
using IwSdk.Common;
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Delta.Avatar;

namespace Delta.Ui.World
{
    /// <summary>
    /// Static-only coordinator; every field is static, so all callers share one pending-join state,
    /// which Reset clears.
    /// </summary>
    public class RoomManager
    {
        /// <summary>
        /// Read-only view of the pending room; it is non-null from the start of Join until the
        /// room/allow request answers, fails, or an early check turns the room away.
        /// </summary>
        public static RoomInfo NextRoomInfo { get { return nextRoomInfo; } }

        /// <summary>
        /// Guard for Join: while it is set, further Join calls return at once without any popup or
        /// log beyond the start message.
        /// </summary>
        private static RoomInfo nextRoomInfo = null;
        /// <summary>
        /// Event id passed to the pending Join, kept beside nextRoomInfo so ErrorHandling can hand
        /// both to a password retry.
        /// </summary>
        private static string nextEventId = null;
        /// <summary>
        /// Set true by Join only when a room is already entered and the new event id equals the
        /// current room's event id; otherwise Join leaves it false.
        /// </summary>
        public static bool isMoveBetweenAreas = false;

        /// <summary>
        /// Number of gimmick entity queries counted since the last completed check;
        /// UpdateRoomGimmickCount resets it to zero when the threshold is reached.
        /// </summary>
        private static uint roomGimmickCount = 0;
        private static RoomInfo housingRoomInfo;

        /// <summary>
        /// True from the point Join blocks input until the room/allow continuation finishes or
        /// ErrorHandling runs.
        /// </summary>
        private static bool untilRequestEnd = false;
        /// <summary>
        /// Lets other code ask whether a join request is still in flight.
        /// </summary>
        public static bool NowRequestJoin()
        {
            return untilRequestEnd;
        }

        /// <summary>
        /// Clears the pending-join state so a new Join can start; roomGimmickCount is zeroed too,
        /// restarting the gimmick count.
        /// </summary>
        public static void Reset()
        {
            nextRoomInfo = null;
            nextEventId = null;
            isMoveBetweenAreas = false;
            roomGimmickCount = 0;
            untilRequestEnd = false;
        }

        /// <summary>
        /// 入室.
        /// </summary>
        /// <param name="info">Info.</param>
        public static void Join(RoomInfo info, string event_id = null, Action<GameObject[]> callBack = null, string roomPassword = null, string pointName = null, bool loadView = true)
        {
            ActionLogger.Message("Join() : Start");

            // A join is already pending, so this call is dropped without touching any state.
            if (nextRoomInfo != null)
            {
                return;
            }

            ActionLogger.Message("Join() : 1");

            // The guard is set before any check below, so each early return must clear
            // nextRoomInfo and nextEventId again, as the rejection branches do.
            nextRoomInfo = info;
            nextEventId = event_id;
            isMoveBetweenAreas = false;
            if (SingletonMonoBehaviour<RoomInfoManager>.HasInstance)
            {
                // int.Parse throws FormatException if event_id is not a whole number. This runs
                // after nextRoomInfo is set, so a throw here leaves the guard set and blocks every
                // later Join until Reset. A null event_id (a world room, the default room) is no
                // move between areas.
                if (SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom && nextEventId != null && SingletonMonoBehaviour<RoomInfoManager>.Instance.roomInfo.eventId == int.Parse(nextEventId))
                {
                    isMoveBetweenAreas = true;
                }
            }

            ActionLogger.Message("Join() : 2");

            // An empty room uuid cannot be joined; the pending state is undone and a localized
            // error popup is shown.
            if (info.roomUuid == "")
            {
                nextRoomInfo = null;
                nextEventId = null;
                ErrorPopup.CreateTypeLocaliz("text_system_error_roommanager_1", "ERROR");
                return;
            }

            ActionLogger.Message("Join() : 3");

            // The event's end date comes from the held ticket; with no ticket it is null, which
            // CheckEventOrAreaIsEnd treats as not ended.
            string endDateOfEvent = SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo?.endDate;
            // An ended event sends the user back to the ticket menu once the popup's confirm
            // action runs.
            if (CheckEventOrAreaIsEnd(endDateOfEvent))
            {
                nextRoomInfo = null;
                nextEventId = null;

                PopupCommonOk popupConfirmation = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok");
                popupConfirmation.Initialize(
                    ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                    "イベントは終了しました。\nチケット一覧へ戻ります。",
                    null,
                    () => { MainScene.Instance.BackToTicketMenu(); }
                );
                return;
            }

            ActionLogger.Message("Join() : 4");

            // This checks the area currently stored in RoomInfoManager, which at this point is
            // still the area from before this join; the success path below may replace it.
            string endDateOfArea = SingletonMonoBehaviour<RoomInfoManager>.Instance._nowEventAreaInfo?.endDate;
            if (CheckEventOrAreaIsEnd(endDateOfArea))
            {
                nextRoomInfo = null;
                nextEventId = null;

                PopupCommonOk popupConfirmation = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok");
                popupConfirmation.Initialize(
                    ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                    "入室期間が終了しましたので入室できません｡"
                );
                return;
            }

            ActionLogger.Message("Join() : 5");

            // From here input is blocked: the main menu stops taking raycasts and a front click
            // blocker opens; both are released in the continuation or in ErrorHandling.
            MainMenu.Instance.GraphicRaycasterEnabled(false);
            if (SingletonMonoBehaviour<ClickBlocker>.HasInstance)
            {
                SingletonMonoBehaviour<ClickBlocker>.Instance.Open(ClickBlocker.LayerId.Front);
            }
            // Devices ranked below VR in the enum, or any device using 3D UI, drop the
            // TicketMenuVR movement lock before entering the room.
            if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device < DeviceTypeManager.Device.VR || SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D)
            {
                SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Remove("TicketMenuVR");
            }

            untilRequestEnd = true;
            // The spawn point name is stored before loading so the mover can use it when the world
            // appears; null leaves the choice to MoveManager.
            SingletonMonoBehaviour<MoveManager>.Instance.NextSpawnTarget = pointName;

            // Gimmick timing and foot IK are reset for the new room; ErrorHandling calls
            // SetGimmickInitTime(true) if the request fails.
            IWTime.ResetGimmickInitTime();
            IKController.updateFootPosEnabled = false;

            // ギミック同期待ちフラグ解除
            SingletonMonoBehaviour<IW_Bridge>.Instance.isEndFinishInitializeWorldScene = false;
            SingletonMonoBehaviour<IW_Bridge>.Instance.isFadeinFinishedEvent = false;

            // Runs once the loading view is up (or directly when loadView is false); progressNum
            // is the load state chosen in callbackCloseAllPopup.
            var action1 = new UnityEngine.Events.UnityAction<int>((progressNum) =>
            {
                ActionLogger.Message("Join() : action1 : Start");

                var postData = RoomAllowContainer.GetRequestData(info.roomUuid, event_id, roomPassword);

                // A pending parallel-area move adds the target parallel room number to the request
                // and clears the flag, so it applies to this one request only.
                if (SingletonMonoBehaviour<RoomInfoManager>.Instance.parallelAreaMoveFlag)
                {
                    postData.AddField("parallel_room_num", RoomInfoManager.Instance.nextParallelID);
                    SingletonMonoBehaviour<RoomInfoManager>.Instance.parallelAreaMoveFlag = false;
                }

                // Failures go to ErrorHandling, which receives the error code and container from
                // WebRequestManager.
                SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(apiName: "room/allow",
                    type: WebRequestManager.ReceiveType.Json,
                    data: postData,
                    success: () =>
                    {
                        // The guard is cleared as soon as the server answers, before the world
                        // loads, so a new Join can be accepted while loading continues;
                        // untilRequestEnd stays true until the continuation ends.
                        nextRoomInfo = null;
                        nextEventId = null;

                        // The response is parsed from WebRequestManager's current JSON text, so it
                        // must be read here inside the success callback.
                        RoomAllowResponse response = RoomAllowContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);

                        // UnityAction returns void, so this async lambda runs as fire-and-forget:
                        // Invoke returns at the first await and the rest runs when
                        // RequestWorldAsync completes.
                        var action2 = new UnityEngine.Events.UnityAction(async () =>
                        {
                            ActionLogger.Message("Join() : action2 : Start");

                            // ROOM入室途中のカメラ描画ON→OFF
                            SingletonMonoBehaviour<DeviceTypeManager>.Instance.TargetCamera.clearFlags = CameraClearFlags.Color;

                            // Input blocking set up in Join is released here, before the allowJoin
                            // check, so it is released whether or not entry is allowed.
                            if (SingletonMonoBehaviour<ClickBlocker>.HasInstance)
                            {
                                SingletonMonoBehaviour<ClickBlocker>.Instance.Close(ClickBlocker.LayerId.Front);
                            }
                            MainMenu.Instance.GraphicRaycasterEnabled(true);

                            // ugcpf用 全てのハブでguaranteeを使用するため、接続先のxypfはサーバーから送られてきた値で上書きする
                            SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.accessHost = response.__dat.host;
                            SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.accessPort = response.__dat.port;
                            SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.accessWsHost = response.__dat.wsHost;

                            // The host, port and websocket host above are stored even when entry
                            // is refused; allowJoin must equal the exact string "true", any other
                            // value only logs an error.
                            if (response.__dat.allowJoin == "true")
                            {
                                // Everything from here resets state left by the previous room:
                                // pending avatar destroys, avatar parenting, grabbed objects, hand
                                // state and gimmick contact.
                                SingletonMonoBehaviour<OtherAvatarManager>.Instance.ClearDelayDestroyAvatar();

                                SingletonMonoBehaviour<MoveManager>.Instance.roomAllowData = response.__dat;

                                SingletonMonoBehaviour<MoveManager>.Instance.IsSetParent = false;
                                SingletonMonoBehaviour<MoveManager>.Instance.SelfAvatarParent = null;

                                // On PC the avatar position object is shown again; a null object
                                // is skipped by the null-conditional call.
                                if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device == DeviceTypeManager.Device.PC)
                                {
                                    SingletonMonoBehaviour<MoveManager>.Instance.AvatarPosObject?.SetActive(true);
                                }

                                // If no area matches the roomUuid (or no ticket is held, as in the
                                // default flow), _nowEventAreaInfo keeps the previous area. That
                                // value is then used for the AR and camera buttons below.
                                foreach (EventAreaInfo eventAreaInfo in SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo?.eventAreaInfos ?? new EventAreaInfo[0])
                                {
                                    if (eventAreaInfo.roomUuid == info.roomUuid)
                                    {
                                        SingletonMonoBehaviour<RoomInfoManager>.Instance._nowEventAreaInfo = eventAreaInfo;
                                        break;
                                    }
                                }

                                // Drops any picked-up object and hides the grab icon so nothing
                                // carried stays attached across rooms.
                                SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.RemovePickupObject();
                                MainMenu.Instance.Middle.SetGrabIcon(false);

                                if (SingletonMonoBehaviour<UserInfoManager>.Instance.IsAvatarParam())
                                {
                                    SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.AvatarParameter.NonVRHandRelease();
                                }

                                // チュートリアル対応
                                // ギミック側に保持させている棒オブジェクトをインスタンス解除→共有座標UI操作が復元する不具合対策
                                SingletonMonoBehaviour<MoveManager>.Instance.SetParentObject(null, 0);

                                // 接触しているギミック情報をまとめてクリーンアップ
                                GameObject avatarHitObj = SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.avatarHitObj_;
                                // The gimmick the avatar is touching gets a Raycast_Off collision
                                // event so its contact state ends before the world changes.
                                if (avatarHitObj != null)
                                {
                                    IW_GimmickBase gimmickBase = avatarHitObj.GetComponent<IW_GimmickBase>();
                                    SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.GimmickCollisionEnter(gimmickBase, IW_GimmickTriggerType.Raycast_Off);
                                }

                                // For non-VR or 3D-UI devices the HUD is opened here, the footer
                                // is reset and configured below, and the HUD is closed again
                                // afterwards.
                                if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device < DeviceTypeManager.Device.VR || SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D)
                                {
                                    if (MenuSingleton<CommonMenu>.Instance)
                                    {
                                        MainMenu.Instance.HUDOpen();
                                    }
                                }

                                // Read after the loop above, so this is the matched area for the
                                // new room or, with no match, the earlier area.
                                EventAreaInfo nowEventAreaInfo = SingletonMonoBehaviour<RoomInfoManager>.Instance._nowEventAreaInfo;
                                if (MenuSingleton<HUDBottom>.Instance)
                                {
                                    MenuSingleton<HUDBottom>.Instance.BottomReset();

                                    // Footer rules: cloud gaming hides AR and Camera; an
                                    // AR-supported area on a smartphone shows AR; everything else
                                    // hides AR; Camera otherwise follows the area's screenshot
                                    // flag.
                                    if (AppConfig.IsCloudGaming)
                                    {
                                        MainMenu.Instance.Bottom.SetButtonActive(HUDBottom.FooterType.AR, false);
                                        MainMenu.Instance.Bottom.SetButtonActive(HUDBottom.FooterType.Camera, false);
                                    }
                                    else if (nowEventAreaInfo.isARSupportedArea && SingletonMonoBehaviour<DeviceTypeManager>.Instance.device == DeviceTypeManager.Device.Smartphone)
                                    {
                                        MainMenu.Instance.Bottom.SetButtonActive(HUDBottom.FooterType.AR, true);

                                        // With the AR camera mode set to Real the screenshot
                                        // Camera button is hidden even if the area allows
                                        // screenshots.
                                        if (SingletonMonoBehaviour<ARServiceManager>.Instance.requestCameraMode == ARServiceManager.CameraMode.Real)
                                        {
                                            MainMenu.Instance.Bottom.SetButtonActive(HUDBottom.FooterType.Camera, false);
                                        }
                                        else
                                        {
                                            MainMenu.Instance.Bottom.SetButtonActive(HUDBottom.FooterType.Camera, nowEventAreaInfo.isScreenShotCameraEnabled);
                                        }
                                    }
                                    else
                                    {
                                        MainMenu.Instance.Bottom.SetButtonActive(HUDBottom.FooterType.AR, false);
                                        MainMenu.Instance.Bottom.SetButtonActive(HUDBottom.FooterType.Camera, nowEventAreaInfo.isScreenShotCameraEnabled);
                                    }
                                }

                                // The inner check repeats the outer condition, so on these devices
                                // camera mode is always exited here.
                                if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device < DeviceTypeManager.Device.VR || SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D)
                                {
                                    if (MenuSingleton<CommonMenu>.Instance)
                                    {
                                        MainMenu.Instance.HUDClose();
                                    }

                                    if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device < DeviceTypeManager.Device.VR
                                        || SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D)
                                    {
                                        CameraModeManager.getInstance?.ExitCameraMode();
                                    }
                                }

                                // Gimmick bridge coroutines and searches from the old world are
                                // stopped, and the server timer step is set to Join;
                                // SendCheckTimer later moves it to TimerInit.
                                SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.CleanupBridgeGimmick();
                                SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.StopChairCoroutine();
                                SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.StopSelfieAvatarSearch();

                                IW_BridgeGimmick.ServerTimeStep = IW_BridgeGimmick.ServerTimerCheckStep.Join;
                                MainMenu.Instance.GameMenu?.Close();

                                // Popups are closed only when no error popup is showing, so an
                                // error popup stays visible through the room change.
                                if (!ErrorPopup.IsShowErrorPopup())
                                {
                                    PopupManager.Instance.CloseAllPopup();
                                }

                                MenuInstance.Instance?.CloseMenu();
                                MenuInstance.Instance?.CloseWorldsMenu();

                                MainMenu.Instance.Bottom.DestroyWorldField();

                                ThumbnailManager.Instance?.UnloadUnusedCache();

                                // Tip equipment data from the response initializes CastManager,
                                // and the other-avatar dictionary is emptied for the new room.
                                CastManager.Instance.Initialize(response.__dat.tipEquipmentList, response.__dat.mstTipEquipmentList, response.__dat.mstTipEquipmentLevelList);
                                SingletonMonoBehaviour<OtherAvatarManager>.Instance.OtherList.UserDic.Clear();

                                // The world video gimmick list is replaced with an empty list
                                // before the new world registers its own.
                                IW_BridgeGimmick.instance.SetWorldVideoGimmickList(new List<IW_VideoController>(), true);

                                // 着ている過去衣装、ヘッドバンドに戻しておく & 着席解除
                                SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.RestoreNowDefaultAvatarInfo(out string applyHeadbandId, out int applyHeadbandColorType);
                                SingletonMonoBehaviour<UserInfoManager>.Instance.ResetAvatarInfo();

                                SingletonMonoBehaviour<IW_Bridge>.Instance.ClearCachedAvatar("");
                                SingletonMonoBehaviour<IW_Bridge>.Instance.ClearBlackList();

                                // UpdateNearCastRange reads UserInfo.JoinRoomInfo, so it is called
                                // after SetJoinRoomInfo has been given this room and password.
                                SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.SetJoinRoomInfo(info, roomPassword);

                                UpdateNearCastRange();

                                SingletonMonoBehaviour<RoomInfoManager>.Instance.Initialize();

                                // The top bar shows the area name derived from the room name
                                // through EventAreaInfo.GetAreaName.
                                MainMenu.Instance.Top.SetRoomName(EventAreaInfo.GetAreaName(info.roomName));

                                // The existing network connection is closed before the new world
                                // is requested.
                                FrontierNetworkManager.Instance.DisConnection();

                                // Join()が切れないようにここで一時的に呼び出す
                                await SingletonMonoBehaviour<IW_Bridge>.Instance.RequestWorldAsync(info.binaryCode, info.binaryVersion, callBack);
                                
                                // If a load error stopped loading meanwhile and LoadManager is
                                // back in Ready, the loading view is turned on again; the stop
                                // flag is then cleared either way.
                                if (SingletonMonoBehaviour<WebRequestManager>.Instance.isErrorLoadStop == true)
                                {
                                    if (SingletonMonoBehaviour<LoadManager>.HasInstance && SingletonMonoBehaviour<LoadManager>.Instance.loadState == LoadManager.LoadState.Ready)
                                    {
                                        SingletonMonoBehaviour<LoadManager>.Instance.LoadOn();
                                    }
                                    SingletonMonoBehaviour<WebRequestManager>.Instance.isErrorLoadStop = false;
                                }

                                // ProgressNext is called only for a positive load state; with
                                // loadView false the state passed in comes from an
                                // isNewDownloadOrUpdate that was never set.
                                if (progressNum > 0)
                                {
                                    SingletonMonoBehaviour<LoadManager>.Instance.ProgressNext();
                                }

                                // Entity queries are counted only after the world has loaded; the
                                // handler unsubscribes itself when the count completes, and
                                // ErrorHandling also removes it.
                                IWClient.OnEntityQuery += RoomGimmickInitCheck;

                                // Menus and popups can be opened and closed again on non-VR or
                                // 3D-UI devices once the room is set up.
                                if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device < DeviceTypeManager.Device.VR || SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D)
                                {
                                    if (MenuSingleton<CommonMenu>.Instance)
                                    {
                                        MenuSingleton<CommonMenu>.Instance.CanOpenAndCloseMenu = true;
                                    }

                                    if (PopupManager.Instance)
                                    {
                                        PopupManager.Instance.CanOpenAndCloseMenu = true;
                                    }
                                }

                                SingletonMonoBehaviour<CameraModeManager>.Instance.ChangeToNormalCameraMode(true);
                            }
                            else
                            {
                                // A refused join only logs here; the camera flags and
                                // untilRequestEnd below are still reset.
                                Debug.LogError($"response.__dat.allowJoin={response.__dat.allowJoin}");
                            }

                            // ROOM入室途中のカメラ描画ON→OFF
                            SingletonMonoBehaviour<DeviceTypeManager>.Instance.TargetCamera.clearFlags = CameraClearFlags.Skybox;

                            // Cleared last, after the await, so NowRequestJoin reports true
                            // through the whole world load.
                            untilRequestEnd = false;
                            ActionLogger.Message("Join() : action2 : End");
                        });
                        action2.Invoke();
                    },
                    failure: ErrorHandling
                );
                ActionLogger.Message("Join() : action1 : End");
            });

            // Runs after popups close: gravity updates stop, then either the loading view starts
            // action1 or action1 is called directly.
            var callbackCloseAllPopup = new Action(() =>
            {
                ActionLogger.Message("Join() : callbackCloseAllPopup : Start");

                SingletonMonoBehaviour<MoveManager>.Instance.SetGravityUpdate(false);
                // A world counts as new or updated when no cached file name exists or the room's
                // binary version is higher than the cached one; for example cached version 3 and
                // room version 4 gives true.
                bool isNewDownloadOrUpdate = false;
                if (loadView)
                {
                    FileValue fileValue = SingletonMonoBehaviour<IW_Bridge>.Instance.GetLoader().GetModelIDManager().GetFileName(info.binaryCode);
                    if ("" == fileValue.fileName_ || info.binaryVersion > fileValue.versionId_)
                    {
                        isNewDownloadOrUpdate = true;
                    }

                    // Without a progress display the load always starts in the None state; with
                    // it, the Download state is chosen for new or updated worlds.
                    if (!SingletonMonoBehaviour<IW_Bridge>.Instance.WorldDownloadShowProgress)
                    {
                        SingletonMonoBehaviour<LoadManager>.Instance.LoadOn((int)AsyncBundleLoader.LoadState.None, action1);
                    }
                    else
                    {
                        // The part count is the number of sub-binaries, or 1 when that array is
                        // null; for example three entries give 3.
                        SingletonMonoBehaviour<LoadManager>.Instance.LoadOn(isNewDownloadOrUpdate ? (int)AsyncBundleLoader.LoadState.Download : (int)AsyncBundleLoader.LoadState.None, action1, info.binarySize, 0, info.subBinaryInfo?.Length ?? 1);
                    }
                }
                else
                {
                    // loadView false skips the loading view and the file check, so
                    // isNewDownloadOrUpdate is still false and the None state is passed.
                    action1.Invoke(isNewDownloadOrUpdate ? (int)AsyncBundleLoader.LoadState.Download : (int)AsyncBundleLoader.LoadState.None);
                }

                ActionLogger.Message("Join() : callbackCloseAllPopup : End");
            });

            ActionLogger.Message("Join() : 6");

            // With an error popup on screen, popups are not closed and the callback runs at once;
            // otherwise it runs when CloseAllPopup finishes.
            if (!ErrorPopup.IsShowErrorPopup())
            {
                PopupManager.Instance.CloseAllPopup(callbackCloseAllPopup);
            }
            else
            {
                callbackCloseAllPopup.Invoke();
            }

            ActionLogger.Message("Join() : End");
        }

        /// <summary>
        /// 終了判定用の時間を受け取りTrueなら終了済み
        /// </summary>
        /// <param name="endDate">2020-08-01 08:50:00</param>
        /// <returns></returns>
        public static bool CheckEventOrAreaIsEnd(string endDate)
        {
            // A null, empty or whitespace end date means no end is set, so the event or area
            // counts as open.
            if (string.IsNullOrWhiteSpace(endDate))
            {
                return false;
            }

            //チケット購入もホームの方も全て表示しているのでここで引っかかるようにする
            var endDateTime = DateTime.ParseExact(endDate, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
            // The parsed time is read as wall-clock time at the JP zone's base UTC offset, then
            // shifted to the local zone; for example 12:00:00 at +09:00 is 03:00 UTC. Any other
            // string format makes ParseExact throw a FormatException.
            DateTimeOffset convertedEndTime = TimeZoneInfo.ConvertTime(new DateTimeOffset(endDateTime, SingletonMonoBehaviour<GameTimeManager>.Instance.TimeZoneInfo_JP.BaseUtcOffset), TimeZoneInfo.Local);
            // Current time comes from the game clock's unix time, not the device clock.
            DateTime nowTime = GameTimeManager.GetDateTimeByUnixTime(SingletonMonoBehaviour<GameTimeManager>.Instance.GetGameUnixTime());

            // The DateTime is converted to DateTimeOffset for the comparison; an end time equal to
            // now already counts as ended.
            bool isEnd = convertedEndTime <= nowTime;
            return isEnd;
        }

        /// <summary>
        /// Failure handler for room/allow; it undoes the pending join, unblocks input, ends the
        /// loading view and shows a popup per error code.
        /// </summary>
        private static void ErrorHandling(int errCode, ErrorContainer container)
        {
            // The pending room and event id are saved before clearing, so the password retry and
            // the default case can still use them.
            var bakRoomInfo = nextRoomInfo;
            var bakEventId = nextEventId;

            nextRoomInfo = null;
            nextEventId = null;
            untilRequestEnd = false;

            // The gimmick counter subscription and gimmick init time are reset here, since the
            // world was not entered.
            IWClient.OnEntityQuery -= RoomGimmickInitCheck;
            IWTime.SetGimmickInitTime(true);

            SingletonMonoBehaviour<LoadManager>.Instance.LoadEnd();
            if (MainMenu.HasInstance)
            {
                MainMenu.Instance.GraphicRaycasterEnabled(true);
            }
            if (SingletonMonoBehaviour<ClickBlocker>.HasInstance)
            {
                SingletonMonoBehaviour<ClickBlocker>.Instance.Close(ClickBlocker.LayerId.Front);
            }

            // Each handled code calls FailedNextRequest before opening its popup; unlisted codes
            // go to WebRequestManager's default handling.
            switch (errCode)
            {
                // First button opens a password input; its OK retries the join with the saved
                // room, event id and the typed password, and both cancel actions only close all
                // click blockers.
                case -25005:
                    //ロックされてるルームに入ろうとした場合
                    SingletonMonoBehaviour<WebRequestManager>.Instance.FailedNextRequest();
                    var popUp = (Common2ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button", true);
                    popUp.Initialize(
                        ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_roommanager_1_1"),
                        ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_roommanager_1_2"),
                        new Common2ButtonPopup.Param(
                            ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_roommanager_1_3"),
                            () =>
                            {
                                var popupPassword = (PopupCommonInput)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/Common_input", true);
                                popupPassword.Initialize(ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_roommanager_2_1"),
                                    ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_roommanager_2_2"), new PopupCommonInput.Param(ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_button_ok"),
                                    () =>
                                    {
                                        //ok処理
                                        StartJoinRoom(bakRoomInfo, bakEventId, popupPassword.GetInputString());
                                    }, true, "")
                                    , new PopupCommonInput.Param(ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_button_cancel"), () =>
                                    {
                                        //キャンセル処理
                                        if (SingletonMonoBehaviour<ClickBlocker>.HasInstance)
                                        {
                                            SingletonMonoBehaviour<ClickBlocker>.Instance.CloseAll();
                                        }
                                    }, true, "se_common_cancel")
                                    );
                                // The input field is switched to password content type after
                                // Initialize, which hides the typed characters.
                                popupPassword.SetInputContentType(InputField.ContentType.Password);
                            }, true, ""),
                        new Common2ButtonPopup.Param(ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_button_cancel"), () =>
                        {
                            //キャンセル処理
                            if (SingletonMonoBehaviour<ClickBlocker>.HasInstance)
                            {
                                SingletonMonoBehaviour<ClickBlocker>.Instance.CloseAll();
                            }
                        }, true, "se_common_cancel"), 1000);
                    break;
                // For -25004 the message is the same in every branch; only where the user ends up
                // differs.
                case -25004:
                    {
                        SingletonMonoBehaviour<WebRequestManager>.Instance.FailedNextRequest();

                        string msg = "";
                        msg = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_roommanager_3_2");

                        // Outside a parallel area, OK closes blockers and returns to the ticket
                        // menu; in a parallel area the return goes to the area list or an
                        // automatic transition.
                        if (SingletonMonoBehaviour<RoomInfoManager>.Instance._nowEventAreaInfo.isParallel == false)
                        {
                            PopupCommonOk popUpPassword = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok");

                            popUpPassword.Initialize(
                                ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_roommanager_3_1"),
                                msg,
                                () =>
                                    {
                                        if (SingletonMonoBehaviour<ClickBlocker>.HasInstance)
                                        {
                                            SingletonMonoBehaviour<ClickBlocker>.Instance.CloseAll();
                                        }
                                        SingletonMonoBehaviour<MainScene>.Instance.BackToTicketMenu();
                                    }, null, true
                            );
                        }
                        else
                        {
                            SingletonMonoBehaviour<ClickBlocker>.Instance.Open(ClickBlocker.LayerId.Front, new Color(255, 255, 255, 255));

                            // When launched with an event code, MainScene first performs the
                            // ParallelAreaFailedEnter transition and shows the popup in its
                            // callback, closing the front blocker opened just before.
                            if (UniversalDeepLinkManager.IsLaunchWithEventCode)
                            {
                                SingletonMonoBehaviour<MainScene>.Instance.AutoBackToType(AutoTransition.TransitionType.ParallelAreaFailedEnter, () =>
                                {
                                    PopupCommonOk popupCommonOk = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false, false);
                                    SingletonMonoBehaviour<ClickBlocker>.Instance.Close(ClickBlocker.LayerId.Front);
                                    popupCommonOk.Initialize(
                                        ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_roommanager_3_1"),
                                        msg,
                                        () =>
                                        {
                                            if (SingletonMonoBehaviour<ClickBlocker>.HasInstance)
                                            {
                                                SingletonMonoBehaviour<ClickBlocker>.Instance.CloseAll();
                                            }
                                        }, null, true
                                    );
                                });
                            }
                            else
                            {
                                // Otherwise the popup shows at once and its OK starts MainScene's
                                // BackToAreaList coroutine when a MainScene exists.
                                PopupCommonOk popupCommonOk = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false, false);
                                SingletonMonoBehaviour<ClickBlocker>.Instance.Close(ClickBlocker.LayerId.Front);
                                popupCommonOk.Initialize(
                                    ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_roommanager_3_1"),
                                    msg,
                                    () =>
                                    {
                                        if (SingletonMonoBehaviour<ClickBlocker>.HasInstance)
                                        {
                                            SingletonMonoBehaviour<ClickBlocker>.Instance.CloseAll();
                                        }

                                        if (SingletonMonoBehaviour<MainScene>.HasInstance) {
                                            SingletonMonoBehaviour<MainScene>.Instance.StartCoroutine(SingletonMonoBehaviour<MainScene>.Instance.BackToAreaList());
                                        }
                                    }, null, true
                                );
                            }
                        }
                    }
                    break;
                case -42003:
                    //ルームには入ることができない
                    SingletonMonoBehaviour<WebRequestManager>.Instance.FailedNextRequest();
                    var WaitingRoomPopup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok");
                    WaitingRoomPopup.Initialize(
                        ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                        ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_roommanager_4_1"),
                        null,
                        () =>
                        {
                            // OK returns to the ticket menu only while in the main scene with a
                            // room already entered; in any other case it just closes the popup.
                            if (SceneManager.Instance.CurrentScene == SceneManager.SceneName.Normerel_Main &&
                                SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom)
                            {
                                //ok処理
                                if (SingletonMonoBehaviour<ClickBlocker>.HasInstance)
                                {
                                    SingletonMonoBehaviour<ClickBlocker>.Instance.CloseAll();
                                }
                                SingletonMonoBehaviour<MainScene>.Instance.BackToTicketMenu();
                            }
                        }
                    );
                    break;
                case -25025:
                    // 入室できる人数を超えています
                    SingletonMonoBehaviour<WebRequestManager>.Instance.FailedNextRequest();

                    // OK only closes all click blockers; the user stays where they are.
                    var joinFullPopup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok");
                    joinFullPopup.Initialize(
                        ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                        ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_roommanager_5_1"),
                        () =>
                        {
                            //ok処理
                            if (SingletonMonoBehaviour<ClickBlocker>.HasInstance)
                            {
                                SingletonMonoBehaviour<ClickBlocker>.Instance.CloseAll();
                            }
                        }
                    );
                    break;
                default:
                    // The pending room and event id are put back, so nextRoomInfo is set again and
                    // Join stays guarded after default failure handling.
                    nextRoomInfo = bakRoomInfo;
                    nextEventId = bakEventId;
                    WebRequestManager.DefaultFailureHandling(errCode, container);
                    break;
            }
        }

        /// <summary>
        /// Retry entry used by the password popup; it runs only while an IW_Bridge exists and calls
        /// Join with no world callback, no spawn point and the loading view on.
        /// </summary>
        private static void StartJoinRoom(RoomInfo roomInfo, string event_id, string roomPassword = null)
        {
            if (SingletonMonoBehaviour<IW_Bridge>.Instance)
            {
                SingletonMonoBehaviour<MoveManager>.Instance.SetGravityUpdate(false);
                Join(roomInfo, event_id, roomPassword: roomPassword);
            }
        }

        /// <summary>
        /// Entity-query handler active after a world load; it looks up the gimmick by uuid and
        /// ignores queries for unknown uuids.
        /// </summary>
        private static void RoomGimmickInitCheck(ulong server_eid, ulong uuid, ulong holder_eid, int et, byte[] data)
        {
            IW_GimmickSynchronize sync = IW_GimmickSynchronize.GetSynchronizeByUUID(uuid);
            if (sync == null)
            {
                return;
            }

            // An entity id below 1 is not assigned yet, so counting is deferred until
            // OnEntityIDChanged fires for this gimmick.
            if (sync.EntityID < 1)
            {
                sync.OnEntityIDChanged += SetRoomGimmickEntityID;
                return;
            }

            // Each call adds one to the count, so repeated queries for the same uuid are counted
            // again.
            UpdateRoomGimmickCount(sync);
        }

        /// <summary>
        /// One-shot handler: it counts the gimmick once its entity id changes, then unsubscribes
        /// itself.
        /// </summary>
        private static void SetRoomGimmickEntityID(IW_GimmickSynchronize sync)
        {
            if (sync != null)
            {
                UpdateRoomGimmickCount(sync);
                sync.OnEntityIDChanged -= SetRoomGimmickEntityID;
            }
        }

        /// <summary>
        /// Starts the in-room server timer check: it marks gimmick time as set, records the current
        /// server time, moves the step from Join to TimerInit and sends a ping at once.
        /// </summary>
        public static void SendCheckTimer()
        {
            IW_BridgeGimmick.instance.IsGimmickTimeSet = true;
            IW_BridgeGimmick.instance.ServerTimeInRoomInit = IWTime.ServerTime;
            IW_BridgeGimmick.ServerTimeStep = IW_BridgeGimmick.ServerTimerCheckStep.TimerInit;
            IWClient.Instance.ImmidiatePing();
        }

        /// <summary>
        /// Counts reported room gimmicks and fires SendCheckTimer once the count reaches the number
        /// of countable synchronizers.
        /// </summary>
        private static void UpdateRoomGimmickCount(IW_GimmickSynchronize sync)
        {
            // Holder synchronizers are neither counted here nor in the total below.
            if (sync as IW_HolderSynchronize != null) return;

            roomGimmickCount++;

            int gimmickSyncCount = 0;
            // The total is recomputed on each call from SyncList, skipping holders and entries
            // with UUID 0.
            foreach (var gimmickSync in IW_GimmickSynchronize.SyncList)
            {
                if (gimmickSync as IW_HolderSynchronize != null) continue;
                if (gimmickSync.UUID == 0) continue;

                gimmickSyncCount++;
            }

            // With 3 countable synchronizers, the third counted query gives 3 <= 3, so the counter
            // resets, the timer check starts and the handler unsubscribes; an empty list triggers
            // on the first counted query.
            if (gimmickSyncCount <= roomGimmickCount)
            {
                roomGimmickCount = 0;
                SendCheckTimer();
                IWClient.OnEntityQuery -= RoomGimmickInitCheck;
            }
        }

        /// <summary>
        /// Sets IWClient near and far distances for the joined room; ranges are stored in tenths,
        /// so 30 becomes 3.0.
        /// </summary>
        public static void UpdateNearCastRange()
        {
            if (SingletonMonoBehaviour<UserInfoManager>.HasInstance && SingletonMonoBehaviour<RoomInfoManager>.HasInstance)
            {
                RoomInfo roomInfo = UserInfoManager.getInstance.UserInfo.JoinRoomInfo;
                if (roomInfo != null)
                {
                    if (roomInfo.nearCastRanges != null)
                    {
                        // The participant count is the current length of RoomInfoManager's join
                        // user list.
                        int participantsCount = RoomInfoManager.Instance.joinUserList.Count;

                        // Ranges are tried in list order and the first with thresholdMin at or
                        // below the count wins; with thresholds [50, 0] and 20 participants the
                        // second is used.
                        foreach (NearCastRange nearCastRange in roomInfo.nearCastRanges)
                        {
                            if (nearCastRange.thresholdMin <= participantsCount)
                            {
                                // Near uses the small range and far uses middle3; the method
                                // returns here, so the room's own distances are not applied.
                                IWClient.NearDistance = nearCastRange.nearCastRangeSmall / 10f;
                                IWClient.FarDistance = nearCastRange.nearCastRangeMiddle3 / 10f;
                                return;
                            }
                        }
                    }

                    // Used when the room has no range list or no range matches; a missing
                    // UserInfoManager, RoomInfoManager or joined room leaves the distances
                    // unchanged.
                    IWClient.NearDistance = roomInfo.nearDistance / 10.0f;
                    IWClient.FarDistance = roomInfo.farDistance / 10.0f;
                }
            }
        }

        /// <summary>
        /// Same selection as UpdateNearCastRange but returns the matching range itself.
        /// </summary>
        public static NearCastRange GetNearCastRange()
        {
            if (SingletonMonoBehaviour<UserInfoManager>.HasInstance && SingletonMonoBehaviour<RoomInfoManager>.HasInstance)
            {
                RoomInfo roomInfo = UserInfoManager.getInstance.UserInfo.JoinRoomInfo;
                if (roomInfo != null)
                {
                    if (roomInfo.nearCastRanges != null)
                    {
                        int participantsCount = RoomInfoManager.Instance.joinUserList.Count;

                        foreach (NearCastRange nearCastRange in roomInfo.nearCastRanges)
                        {
                            if (nearCastRange.thresholdMin <= participantsCount)
                            {
                                return nearCastRange;
                            }
                        }
                    }
                }
            }

            // Null when a manager is missing, no room is joined, the room has no range list or no
            // threshold fits; unlike UpdateNearCastRange there is no fallback to the room's
            // default distances.
            return null;
        }
    }
}
