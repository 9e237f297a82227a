/*
 * Shows one area or room in a popup (thumbnail, name, member count, description, password and
 * official markers) and takes the user from the enter button to an actual room join. One of two
 * initializers fills the view and caches the area, a RoomInfo built from it or handed in, and the
 * thumbnail code. GoWorld then hands off to MainScene area selection, whose callback leads either
 * to avatar selection or straight to join confirmation. Confirmation leads to an optional password
 * prompt and then to AdmissionAsync, a coroutine on MainScene that leaves the current room if any,
 * joins the new one and applies the chosen avatar. For parallel areas a capacity check runs just
 * before joining and, when it fails, refreshes the parallel instance list from the server; the
 * static ConfirmationEventPeriod date check also runs before a parallel instance's popup opens.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Cinemachine;
using MEC;

using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Network.Thumbnail;
using Delta.Network.WebRequest;
using Delta.Avatar;
using Delta.Device;
using Delta.Ui.Common;
using Delta.Ui.World;
using Delta.Telop;
using Delta.SaveData;
using Delta.SubScene;
using Language = Delta.Core.Language.LocalizeTextLabel;
using LanguageID = Delta.Core.Language.LocalizeTextLabel.TEXT_SYSTEM_COMMON;
using LanguageIDUI = Delta.Core.Language.LocalizeTextLabel.TEXT_UI_AREADETAIL;
using Delta.VtClient;

namespace Delta.Ui.GameMenu
{

    /// <summary>
    /// エリア詳細ポップアップクラス.
    /// </summary>
    public class AreaDetail : PopupBase
    {
        /// <summary>
        /// Admission state of the area. SetAddmissionButton maps it to the enter button's label and
        /// color, GoWorld acts only on Admission and TicketHave, and ConfirmationJoin adds an extra
        /// confirmation step for TicketHave.
        /// </summary>
        private enum AdmissionType
        {
            /// <summary> 入場（入室）可能 </summary>
            Admission = 0,
            /// <summary> 満室 </summary>
            Full,
            /// <summary> 現在は会場オープンしておりません </summary>
            Close,
            /// <summary> チケットを購入する </summary>
            TicketBuy,
            /// <summary> まだ発売されていません  </summary>
            TicketUnSold,
            /// <summary> チケット売り切れ </summary>
            TicketSoldOut,
            /// <summary> 参加可能【既に所持している】 </summary>
            TicketHave,
            /// <summary> 応募を開始する </summary>
            LotteryReception,
            /// <summary> 抽選中 </summary>
            LotteryDuring,
            /// <summary> 参加を終了した </summary>
            LottryEnd

        }


        [SerializeField] private Text title;
        [SerializeField] private Text textDetail;
        [SerializeField] private Text roomName;
        [SerializeField] private Text roomJoinMember;
        [SerializeField] private Image thumbnailImage;
        [SerializeField] private GameObject official;
        /// <summary>
        /// Objects toggled together by ButtonActive; closeButton is always set to the opposite
        /// state, so the close button shows only while these are hidden.
        /// </summary>
        [SerializeField] private GameObject[] buttonUI;
        [SerializeField] private GameObject closeButton;

        [SerializeField] private Text createrName;
        /// <summary>
        /// The text of this label is also the key CheckProfile passes to the profile popup, so
        /// after SetCreaterInfo it must hold the creator's UUID.
        /// </summary>
        [SerializeField] private Text createrUUID;
        [SerializeField] private Image createrThumbnailImage;

        [SerializeField] private GameObject officialObj;
        [SerializeField] private GameObject userMuteObj;
        [SerializeField] private GameObject onlineObj;

        // 抽選関連
        [SerializeField] private Text lotteryText;
        [SerializeField] private Text ticketNum;
        [SerializeField] private Text ticketPrice;
        [SerializeField] private Button goButton;
        [SerializeField] private GameObject passwordIcon;
        [SerializeField] private GameObject ticketIcon;

        /// <summary>
        /// Collider callbacks; decision and cancel receive their handlers in each initializer,
        /// replacing any handler assigned earlier.
        /// </summary>
        [SerializeField] private global::Delta.Ui.Common.UiColliderCallbacker decision;
        [SerializeField] private global::Delta.Ui.Common.UiColliderCallbacker cancel;
        [SerializeField] private global::Delta.Ui.Common.UiColliderCallbacker profile;

        

        /// <summary>
        /// As an enum field it starts at Admission (0); SetAddmissionButton, GoWorld and
        /// ConfirmationJoin all read it.
        /// </summary>
        private AdmissionType mAdmissionType;

        /// <summary>
        /// Area the popup was opened for; its isParallel, parallelInfos and joinMax drive the
        /// member display and the capacity check in ParallelRoomJoinEnabled.
        /// </summary>
        private EventAreaInfo eventAreaInfo_ = null;
        /// <summary>
        /// Room handed to the join: built from the area in InitializeEventAreaInfo, or the caller's
        /// object itself in InitializeRoom.
        /// </summary>
        private RoomInfo roomInfo_ = null;
        /// <summary>
        /// Avatar chosen before joining; AdmissionAsync applies it after the join is requested, and
        /// null means no avatar change is made.
        /// </summary>
        private NodeAvatarGridScrollData selectData_ = null;


        /// <summary>
        /// Labels filled by LocalizeTextManager, matched by position to the names of
        /// TEXT_UI_AREADETAIL.
        /// </summary>
        [SerializeField, EnumNamedArray(typeof(Language.TEXT_UI_AREADETAIL))]
        private Text[] localizeTexts = null;

        /// <summary>
        /// Index into eventAreaInfo_.parallelInfos of the parallel instance this popup targets; 0
        /// is the first instance, which gets no number suffix.
        /// </summary>
        private int parallelid = 0;

        /// <summary>
        /// Result of the latest JoinRoom capacity check; AdmissionAsync reads it after requesting
        /// the join to decide whether to apply the avatar.
        /// </summary>
        private bool joinEnabled_ = true;

        /// <summary>
        /// Scroll view passed along from the opener; it is rebuilt with fresh instances when the
        /// target instance turns out to be full.
        /// </summary>
        private ParallelAreaGridScrollView parallelAreaGridScrollView;

        /// <summary>
        /// Thumbnail code registered with ThumbnailManager; OnDisable releases the reference under
        /// this same code, so it has to match the code given to StartRequest.
        /// </summary>
        private string binaryCode = "";

        /// <summary>
        /// Root of the parallel instance list; hidden while the list refresh request runs and shown
        /// again once refreshed instances are loaded.
        /// </summary>
        private GameObject rootObject;

        /// <summary>
        /// When true, cancelling the password prompt or backing out of avatar selection closes
        /// every popup instead of returning to this one.
        /// </summary>
        public bool isFocusClose = false;

        /// <summary>
        /// Detailポップアップ初期化処理.
        /// </summary>
        public void InitializeEventAreaInfo(EventAreaInfo info, Image thumbnail = null,int parallelID = 0, GameObject rootObj = null, ParallelAreaGridScrollView _parallelAreaGridScrollView = null)
        {
            // UIテキスト初期化

            LocalizeTextManager.Instance.SetUITexts(this.transform, localizeTexts, System.Enum.GetNames(typeof(LanguageIDUI)));
            // Returns before any area data is stored when the view is not wired up; the localized
            // labels above have already been applied by then.
            if (textDetail == null)
            {
                return;
            }
            if(info == null)
            {
                Debug.LogError("InitializeEventAreaInfo() _info Null");
            }

            // The decision handler raises the front click blocker, when one exists, before
            // starting the GoWorld chain, so further taps are blocked during the transition.
            decision.Callback = () =>
            {
                if (SingletonMonoBehaviour<ClickBlocker>.HasInstance)
                {
                    SingletonMonoBehaviour<ClickBlocker>.Instance.Open(ClickBlocker.LayerId.Front);
                }
                GoWorld();
            };
            cancel.Callback = () => { Cancel(); };


            title.text = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_areadetail_3_1");

            // エリア情報登録
            eventAreaInfo_ = info;

            // エリア情報→ルーム情報に変換して登録
            roomInfo_ = new RoomInfo();
            // Joining works on RoomInfo, so the area's id, connection, binary, character and
            // distance settings are copied into a new one; roomId takes the area id.
            roomInfo_.roomId = eventAreaInfo_.id;
            roomInfo_.roomUuid = eventAreaInfo_.roomUuid;
            roomInfo_.roomPassword = eventAreaInfo_.roomPassword;
            roomInfo_.needPassword = eventAreaInfo_.needPassword;
            roomInfo_.binaryCode = eventAreaInfo_.binaryCode;
            roomInfo_.binaryVersion = eventAreaInfo_.binaryVersion;
            roomInfo_.binarySize = eventAreaInfo_.binarySize;
            roomInfo_.subBinaryInfo = null;
            // Sub-binary entries are copied into a new array only when present; a null or empty
            // source leaves subBinaryInfo null rather than an empty array.
            if (eventAreaInfo_.subBinaryInfo != null && eventAreaInfo_.subBinaryInfo.Length > 0)
            {
                roomInfo_.subBinaryInfo = new SubBinaryInfo[info.subBinaryInfo.Length];
                System.Array.Copy(eventAreaInfo_.subBinaryInfo, roomInfo_.subBinaryInfo, info.subBinaryInfo.Length);
            }
            roomInfo_.characterId = eventAreaInfo_.characterId;
            roomInfo_.nearDistance = eventAreaInfo_.nearDistance;
            roomInfo_.farDistance = eventAreaInfo_.farDistance;
      
            roomInfo_.roomName = eventAreaInfo_.name;
            roomInfo_.nearCastRanges = eventAreaInfo_.nearCastRanges;

            // 会話可能距離とスピーカーが聞こえる距離
            roomInfo_.conversationalDistance = eventAreaInfo_.conversationalDistance;
            roomInfo_.audibleDistance = eventAreaInfo_.audibleDistance;
            roomInfo_.isARSupportedArea = eventAreaInfo_.isARSupportedArea;

            // Cached for OnDisable; it is the same code the thumbnail download below uses.
            binaryCode = info.thumbnailBinaryCode;
            // サムネダウンロード
            if (thumbnail)
            {
                // A sprite supplied by the caller is reused as is and no download is started.
                thumbnailImage.sprite = thumbnail.sprite;
            }
            else
            {
                ThumbnailManager.Instance.StartRequest(ThumbnailManager.DownloadType.World, info.thumbnailBinaryCode, thumbnailImage, "world");
            }

            // エリア名
            roomName.text = EventAreaInfo.GetAreaName(info.name);

            ParallelAreaGridScrollData data = new ParallelAreaGridScrollData();
            data.eventAreaInfo = eventAreaInfo_;
            // Stores the instance index and list references for JoinRoom, the capacity check and
            // OnClickParallelArea.
            parallelid = parallelID;
            parallelAreaGridScrollView = _parallelAreaGridScrollView;
            rootObject = rootObj;
            // パラレルエリアの場合
            if (eventAreaInfo_.isParallel == true)
            {
                // An index outside parallelInfos leaves the name without a suffix and the member
                // row unchanged.
                if (info.parallelInfos.Length > parallelID)
                {

                    // パラレルIDが１件目以外なら番号を付加する
                    if (parallelID != 0)
                    {
                            // For example, parallelID 2 whose parallelNum is 3 turns an area named
                            // "Hall" into "Hall3"; index 0 keeps the plain name.
                            roomName.text = roomName.text + info.parallelInfos[parallelID].parallelNum.ToString();
                    }

                    roomJoinMember.transform.parent.gameObject.SetActive(true);
                    // Shows the instance's real member count over the area-wide cap, e.g. 12
                    // members with joinMax 50 gives "12/50".
                    roomJoinMember.text = info.parallelInfos[parallelID].joinRealNum.ToString() + "/" + info.joinMax.ToString();
                }
            }
            // パラレルではない場合
            else
            {
                roomJoinMember.transform.parent.gameObject.SetActive(true);
                // Non-parallel areas show the area-wide real count over the same cap.
                roomJoinMember.text = info.joinRealNum.ToString() + "/" + info.joinMax.ToString();
            }

            // エリア詳細文
            textDetail.text = info.description;

            if (official != null)
            {
                // The null-conditional with == true treats a missing area as not official.
                official.SetActive(eventAreaInfo_?.isOfficialWorld == true);
            }

            // The lock icon mirrors needPassword; the ticket icon is always hidden by this
            // initializer.
            if (roomInfo_.needPassword)
            {
                // 鍵アイコンをオン
                passwordIcon.SetActive(true);
            }
            else
            {
                // 鍵アイコンをオフ
                passwordIcon.SetActive(false);
            }
            // ロットアイコンをオフ
            ticketIcon.SetActive(false);


            // ボタンタイプの決定
            SetAddmissionButton(mAdmissionType);
        }

        /// <summary>
        /// Detailポップアップ初期化処理
        /// </summary>
        /// <param name="info"> ルーム情報 </param>
        public void InitializeRoom(RoomInfo info,EventAreaInfo eventAreaInfo, Image thumbnail = null)
        {
            // Returns before any room data is stored when the view is not wired up.
            if(textDetail == null)
            {
                return;
            }
            if(info == null)
            {
                Debug.LogError( "InitializeRoom() _info Null");

            }
            decision.Callback = () =>
            {
                if (SingletonMonoBehaviour<ClickBlocker>.HasInstance)
                {
                    SingletonMonoBehaviour<ClickBlocker>.Instance.Open(ClickBlocker.LayerId.Front);
                }
                GoWorld();
            };
            cancel.Callback = () => { Cancel(); };

            title.text = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_areadetail_3_1");


            // The area is still needed beside the room: its parallel and official flags are read
            // below and GoWorld hands it to SelectAreaMode.
            eventAreaInfo_ = eventAreaInfo;
            roomInfo_ = info;
            // Here the thumbnail code is the room's binaryCode, keeping OnDisable's release paired
            // with the request below.
            binaryCode = info.binaryCode;
            // サムネダウンロード
            if (thumbnail)
            {
                thumbnailImage.sprite = thumbnail.sprite;
            }
            else
            {
                ThumbnailManager.Instance.StartRequest(ThumbnailManager.DownloadType.World, info.binaryCode, thumbnailImage, "world");
            }




            // エリア名
            roomName.text = info.roomName;

            // 同接
            if (eventAreaInfo_.isParallel == true)
            {
                // Parallel areas hide the member row here, whereas InitializeEventAreaInfo shows
                // the instance count.
                roomJoinMember.transform.parent.gameObject.SetActive(false);
            }
            else
            {
                roomJoinMember.transform.parent.gameObject.SetActive(true);
                // The count comes from the room's own fields, e.g. 8 and 20 give "8/20".
                roomJoinMember.text = info.roomJoinRealNum + "/" + info.roomJoinMaxNum;
            }

            // エリア詳細文
            textDetail.text = info.roomProfile;

            if (official != null)
            {
                official.SetActive(eventAreaInfo_?.isOfficialWorld == true);
            }

            // ボタンタイプの決定
            SetAddmissionButton(mAdmissionType);
        }



        /// <summary>
        /// Entry point of the decision button. Only Admission and TicketHave go on; for any other
        /// admission state this method does nothing further.
        /// </summary>
        public void GoWorld()
        {
            
                    // Without the bridge instance the chain stops before any area mode change.
                    if (SingletonMonoBehaviour<IW_Bridge>.Instance == null)
                    {
                        return;
                    }

            switch (mAdmissionType)
            {
                case AdmissionType.Admission:
                case AdmissionType.TicketHave:
                    {
                        // A user already inside a room tries to reuse an avatar: their original
                        // avatar if one is set, otherwise the default custom avatar when that
                        // feature is enabled.
                        if (SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom == true)
                            {
                                NodeAvatarGridScrollData originalData = null;
                                if (SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.DefaultInfo.OriginalAvatarInfo == null)
                                {
                                if (AppConfig.DefaultAvatarEnabled)
                                {
                                    // The marker string is resolved by GetAvatarData, which
                                    // returns null outside the VTLIVE ticket flow; the user then
                                    // goes to avatar selection instead.
                                    originalData = GetAvatarData("DefaultAvatarCustom");
                                }
                            }
                                else
                                {

                                    string tmpAvatarCode = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.DefaultInfo.OriginalAvatarInfo.binaryCode;
                                    originalData = GetAvatarData(tmpAvatarCode);
                                }

                                // When that avatar resolves, selection is skipped and the area
                                // mode callback goes straight to confirmation.
                                if (originalData != null)
                                {
                                    selectData_ = originalData;
                                    SingletonMonoBehaviour<MainScene>.Instance.SelectAreaMode(true, eventAreaInfo_, () =>
                                    {
                                        ConfirmationJoin();
                                    });
                                    return;
                                }
                            }



                            // Otherwise, including every entry from outside a room, the area mode
                            // callback opens avatar selection.
                            SingletonMonoBehaviour<MainScene>.Instance.SelectAreaMode(true, eventAreaInfo_, () =>
                            {
                                SelectAvatar();

                            });
                            break;
                    }
            }
        }

        /// <summary>
        /// プロフィールを閲覧
        /// </summary>
        public void CheckProfile()
        {

            // Opens the user profile popup keyed by the UUID text set in SetCreaterInfo.
            ProfilePopup profilePopup = PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/Profile_user", true) as ProfilePopup;
            profilePopup.Initialize(createrUUID.text, ProfilePopup.Mode.Normal);
        }



        /// <summary>
        /// 退室処理
        /// </summary>
        /// <param name="leaveRoomName">退室ルーム名</param>
        /// <param name="joinRoomInfo">入室情報</param>
        /// <param name="event_id"></param>
        /// <param name="roomPassword"></param>
        private void LeaveRoom(string leaveRoomName, RoomInfo joinRoomInfo, string event_id, string roomPassword)
        {

            // All sub scenes are unloaded before the join request is made.
            SubSceneManager.Instance.UnloadAll();

            JoinRoom(joinRoomInfo, event_id, roomPassword);

        }

        /// <summary>
        /// 入室処理
        /// </summary>
        /// <param name="joinRoomInfo">入室情報</param>
        /// <param name="event_id"></param>
        private void JoinRoom(RoomInfo joinRoomInfo, string event_id, string roomPassword = null)
        {
            // Reset on every call so AdmissionAsync sees only this attempt's result; non-parallel
            // areas always stay enabled.
            joinEnabled_ = true;
            if (eventAreaInfo_.isParallel == true)
            {
                // A full parallel instance stops here without calling RoomManager.Join;
                // ParallelRoomJoinEnabled has already shown the full-room popup.
                joinEnabled_ = ParallelRoomJoinEnabled(joinRoomInfo);
                if (joinEnabled_ == false)
                {
                    return;
                }
            }

            if (eventAreaInfo_.isParallel == true)
            {
                // These RoomInfoManager fields are set before Join so they hold the target
                // instance index while the join runs.
                SingletonMonoBehaviour<RoomInfoManager>.Instance.parallelAreaMoveFlag = true;
                SingletonMonoBehaviour<RoomInfoManager>.Instance.nextParallelID = parallelid;
            }

            // The third argument is passed as null; roomPassword stays null when the room asked
            // for no password.
            RoomManager.Join(joinRoomInfo, event_id, null, roomPassword);
        }

        /// <summary>
        /// Returns false only for a parallel area whose target instance is unavailable;
        /// non-parallel areas return true. parallelid must index parallelInfos, and that instance's
        /// joinNum must be below joinMax unless the account grade is one listed in the switch.
        /// Example: joinNum 50 with joinMax 50 fails for an unlisted grade and passes for grade 10.
        /// An out-of-range parallelid fails for every grade, since the grade switch sits inside the
        /// range check.
        /// </summary>
        private bool ParallelRoomJoinEnabled(RoomInfo joinRoomInfo)
        {
            bool ret = true;

            // パラレルエリアの場合
            if (eventAreaInfo_.isParallel == true)
            {
                bool isEnabled = false;

                // 入場しようとしている人数が入場上限未満
                if (eventAreaInfo_.parallelInfos.Length > parallelid)
                {
                    isEnabled = true;

                    // 現在の人数が満員
                    if (eventAreaInfo_.parallelInfos[parallelid].joinNum >= eventAreaInfo_.joinMax)
                    {
                        isEnabled = false;
                    }

                    // The listed numeric account grades pass regardless of the full check above.
                    switch (SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo.accountGrade)
                    {
                        case 10:
                            isEnabled = true;
                            break;
                        case 30:
                            isEnabled = true;
                            break;
                        case 9999:
                            isEnabled = true;
                            break;
                        case 99999:
                            isEnabled = true;
                            break;

                    }


                }

                if (isEnabled == false)
                {
                    ret = false;

                    // On failure a fixed-text OK popup says the destination room is full; its OK
                    // handler refreshes the instance list rather than retrying the join.
                    PopupCommonOk popup = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true) as PopupCommonOk;
                    popup.Initialize("確認", "移動先のルームが満員です", null, () =>
                    {
                        EventTicketInfo eventTicketInfo = SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo;
                        BaseRequestData requestData = RoomJoinInfoListContainer.GetRequestData(eventTicketInfo.eventId.ToString());

                        List<ParallelAreaGridScrollData> dataList = new List<ParallelAreaGridScrollData>();

                        // The list root is hidden while the join info request is in flight.
                        rootObject.SetActive(false);
                        SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
                                "room/join_info_list",
                                WebRequestManager.ReceiveType.Json,
                                requestData,
                                () =>
                                {
                                    // The response is parsed from the manager's JSON text, and
                                    // only the "OK" result string leads to an update.
                                    RoomJoinInfoListResponse response = RoomJoinInfoListContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);

                                    if (response.__bas.result == "OK")
                                    {
                                        if (response.__dat.roomJoinInfos != null)
                                        {
                                            EventAreaInfo[] areaInfos = SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo.eventAreaInfos;
                                            if (areaInfos != null)
                                            {
                                                foreach (var joinInfo in response.__dat.roomJoinInfos)
                                                {
                                                    foreach (var areaInfo in areaInfos)
                                                    {
                                                        // Each returned room updates the matching area's
                                                        // joinMax in the shared ticket info, so later checks
                                                        // and displays use the server's cap.
                                                        if (areaInfo.id == joinInfo.roomId)
                                                        {
                                                            areaInfo.joinMax = joinInfo.roomJoinMaxNum;

                                                            if (areaInfo.isParallel == true)
                                                            {
                                                                // Only the area being joined has its parallelInfos
                                                                // replaced and its list rebuilt; each entry's id is
                                                                // the instance index and taps route to
                                                                // OnClickParallelArea.
                                                                if (areaInfo.id == joinRoomInfo.roomId)
                                                                {
                                                                    areaInfo.parallelInfos = joinInfo.parallelInfos;

                                                                    for (int i = 0; i < areaInfo.parallelInfos.Length; ++i)
                                                                    {
                                                                        ParallelAreaGridScrollData listItemData = new ParallelAreaGridScrollData();
                                                                        listItemData.eventAreaInfo = areaInfo;
                                                                        listItemData.id = (uint)i;
                                                                        listItemData.mSelectCellDlg = OnClickParallelArea;

                                                                        dataList.Add(listItemData);

                                                                        if (listItemData.eventAreaInfo.parallelInfos[i].parallelObj != null)
                                                                        {
                                                                            // Each instance's object is reactivated when it has
                                                                            // one.
                                                                            listItemData.eventAreaInfo.parallelInfos[i].parallelObj.SetActive(true);
                                                                        }
                                                                    }

                                                                    // The root is shown again only inside this branch,
                                                                    // so it stays hidden when no returned room matches
                                                                    // the area being joined.
                                                                    rootObject.SetActive(true);
                                                                    parallelAreaGridScrollView.Initialize(dataList, 0);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }


                                            return;
                                        }
                                    }
                                    else
                                    {
                                        // A non-OK result shows the API error popup with the
                                        // server's message and code.
                                        ErrorPopup.CreateTypeAPI(response.__err.errMsg, response.__err.errCode);
                                    }

                                });
                        
                    }, true);


                }
            }


            // Returns at once; the refresh runs later from the popup's OK handler and does not
            // change this result.
            return ret;
        }

        /// <summary>
        /// Handles a tap on a parallel instance cell; _index is the instance index within
        /// parallelInfos.
        /// </summary>
        public void OnClickParallelArea(int _index, ParallelAreaGridScrollData data)
        {
            if (data.eventAreaInfo == null)
            {
                return;
            }

            // ワールドなら
            if (data.eventAreaInfo.isPutInRoom == true)
            {
                // チケットの期間内かのチェック
                if (ConfirmationEventPeriod(data.eventAreaInfo) == false)
                {
                    // Outside the allowed period ConfirmationEventPeriod has already shown its
                    // popup, so nothing opens.
                    return;
                }

                // Opens a new AreaDetail for the chosen instance and passes the list references
                // on, so a later full-room refresh can reuse them.
                AreaDetail popup = PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/AreaDetail", true) as AreaDetail;
                popup.InitializeEventAreaInfo(data.eventAreaInfo,null, _index, rootObject, parallelAreaGridScrollView);

            }
            // マルチならチケット購入ページ即遷移
            else
            {

                // Flags the ticket menu for buying multiple tickets before offering the purchase
                // link.
                MainMenu.Instance.GameMenu.menuTicketIns.isMultipleTicketBuy_ = true;



                Common2ButtonPopup popup = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button", false) as Common2ButtonPopup;
                popup.Initialize(
                    ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                    string.Format(ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_buy_ticket_body"), AppConfig.CautionTextColor),
                    new Common2ButtonPopup.Param
                    (ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_buy_ticket_button"),
                        () =>
                        {
                            // The buy button opens the cell's ticket URL; the cancel button has no
                            // handler.
                            DeltaUtility.OpenUrl(data.ticketUrl);
                        }),
                    new Common2ButtonPopup.Param(ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_button_cancel"),
                        null), maxWord: 1000);

            }

        }

        /// <summary>
        /// 入室可能時間かの確認
        /// </summary>
        public static bool ConfirmationEventPeriod(EventAreaInfo info)
        {
            // 運営ステータス取得
            AccountGrade userGrade = (AccountGrade)SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo.accountGrade;

            // 期間指定可能ユーザーかのチェック
            bool checkUserGrade = (
                                    userGrade == AccountGrade.Master
                                    || userGrade == AccountGrade.Owner
                                    || userGrade == AccountGrade.Staff
                                    || userGrade == AccountGrade.Developer
                                    || userGrade == AccountGrade.Exhibitor
                                    || userGrade == AccountGrade.PrecedeUser
                                  );


            // An empty or whitespace startDate means no time window, so entry is allowed whatever
            // endDate holds.
            if (string.IsNullOrWhiteSpace(info.startDate) == false)
            {
                DateTime nowDate = DateTime.Now;
                // DateTime.Parse reads the string in the current culture and is compared with
                // local DateTime.Now; a string it cannot parse makes Parse throw.
                DateTime startDate = DateTime.Parse(info.startDate);

                // 入場制限に引っかからないかのチェック
                // 管理権限ユーザーなら期間指定の判定が通る
                if (checkUserGrade == true && nowDate < startDate)
                {
                     // Privileged grades skip only the not-yet-started case and still face the end
                     // check below. Example: window 10:00 to 12:00, a Staff user at 09:00 passes
                     // here, but at 13:00 falls through and is refused.
                     return true;
                }



                // 終了時間が指定されていない場合
                if (string.IsNullOrWhiteSpace(info.endDate))
                {
                    // With no end date the area stays open indefinitely once it has started.
                    if (nowDate < startDate)
                    {
                        PopupCommonOk popup = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false) as PopupCommonOk;
                        // The popup shows the start time, formatted as yyyy/MM/dd HH:mm, inside
                        // the localized message.
                        popup.Initialize(ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_confirm"), string.Format(ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_area_start_time"), startDate.ToString("yyyy/MM/dd HH:mm")), null, null, true);
                        return false;
                    }
                }
                // 終了時間が指定されている場合
                else
                {
                    // A current time equal to either bound counts as inside the window, since both
                    // comparisons are strict.
                    DateTime endDate = DateTime.Parse(info.endDate);

                    // 時間外
                    if (nowDate < startDate || (endDate < nowDate))
                    {
                        // The refusal popup shows both bounds in the same format.
                        PopupCommonOk popup = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false) as PopupCommonOk;
                        popup.Initialize(ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_confirm"), 
                            string.Format(ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_area_start_end_time"), startDate.ToString("yyyy/MM/dd HH:mm"), endDate.ToString("yyyy/MM/dd HH:mm")), 
                            
                            null, null, true);
                        return false;
                    }

                }
            }

            // Reached when there is no start date or the current time lies inside the window.
            return true;
        }


        /// <summary>
        /// Runs each time the popup is disabled, not only when it is destroyed, and releases the
        /// thumbnail reference under binaryCode.
        /// </summary>
        private void OnDisable()
        {
            // サムネイルの参照をはがす
            ThumbnailManager.Instance.RemoveReference(binaryCode, thumbnailImage);
        }


        /// <summary>
        /// Shows or hides every assigned buttonUI entry and sets the close button to the opposite
        /// state; for example, false hides the action buttons and shows only close.
        /// </summary>
        public void ButtonActive(bool active)
        {
            foreach ( var ui in buttonUI)
            {
                if (ui)
                {
                    ui.SetActive(active);
                }
            }

            if (closeButton)
            {
                closeButton.SetActive(!active);
            }
        }

        /// <summary>
        /// リアルタイムで現在の入室人数を取得してワールドの入室人数だけ更新
        /// </summary>
        public void RealTimeRoomJoinNum()
        {
            // Combines the user's current room count with this area's cap and uses no parallel
            // index, so the figure fits the room the user is already in.
            if (eventAreaInfo_ != null)
            {
                roomJoinMember.text = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.JoinRoomInfo.roomJoinNum + "/" + eventAreaInfo_.joinMax;
            }
        }

        /// <summary>
        /// 作成者の情報をセット
        /// </summary>
        /// <param name="name"></param>
        /// <param name="Uuid"></param>
        /// <param name="online"></param>
        /// <param name="userMute"></param>
        /// <param name="official"></param>
        private void SetCreaterInfo(string name, string Uuid, bool online = false, bool userMute = false, bool official = false)
        {
            // The UUID text is later read by CheckProfile.
            createrName.text = name;
            createrUUID.text = Uuid;

            if (createrThumbnailImage)
            {
                // A loading image shows at once and the user thumbnail download moves into
                // afterOpenAnimationCallback, replacing whatever callback was assigned before.
                createrThumbnailImage.sprite = ThumbnailManager.Instance.GetLoadingImage("user");
                afterOpenAnimationCallback = () =>
                {
                    ThumbnailManager.Instance.StartRequest(ThumbnailManager.DownloadType.User, Uuid, createrThumbnailImage, "user");
                };
            }

            // Each status marker is optional and is skipped when not assigned.
            if (onlineObj)
            {
                onlineObj.SetActive(online);
            }
            if (userMuteObj)
            {
                userMuteObj.SetActive(userMute);
            }
            if (officialObj)
            {
                officialObj.SetActive(official);
            }

        }


        /// <summary>
        /// ルームに入るときにパスワードの確認
        /// </summary>
        private void CheckRoomPassword()
        {
            // Password rooms prompt first; open rooms go straight to OnAdmission with a null
            // password, which makes AdmissionAsync close all popups before joining.
            if (roomInfo_.needPassword)
            {
                PopupCommonInput popupPassword = PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/Common_input", true) as PopupCommonInput;
                popupPassword.Initialize(ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_areadetail_1_1"),
                    ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_areadetail_1_2"),
                    new PopupCommonInput.Param(ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_button_ok"),
                        () =>
                        {
                            // The typed text is sent as the password; when a password is given,
                            // AdmissionAsync skips its own close-all-popups step.
                            OnAdmission(popupPassword.GetInputString());
                        }),
                    new PopupCommonInput.Param(ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_button_cancel"),
                        () =>
                        {
                            if (isFocusClose == true)
                            {
                                PopupManager.Instance.CloseAllPopup();
                            }
                        }));
                // Input is limited to integer content.
                popupPassword.SetInputContentType(UnityEngine.UI.InputField.ContentType.IntegerNumber);
                popupPassword.AddIntegerPlus();

                // 作成者なら鍵の表示非表示が切り替え出来ないように表示する
                if (roomInfo_.characterId == SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterId)
                {
                    // For the room's creator (matching characterId) the stored password is filled
                    // in and locked, so they can enter without typing it.
                    popupPassword.SetInputString(roomInfo_.roomPassword);
                    popupPassword.SetInputInteractable(false);
                }


            }
            else
            {
                OnAdmission();
            }
        }

        /// <summary>
        /// ジャンプしていいかの確認画面
        /// </summary>
        private void ConfirmationJoin()
        {
            // The action is built and run at once. TicketHave users first confirm in a two-button
            // popup whose only defined button continues to the password check; any other state
            // goes there directly.
            UnityAction admissionAction = () =>
            {
                switch (mAdmissionType)
                {
                    default:
                        CheckRoomPassword();
                        break;
                    case AdmissionType.TicketHave:
                        {
                            Common2ButtonPopup popup = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button", true) as Common2ButtonPopup;
                            popup.Initialize(ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_areadetail_2_1"),
                        ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_areadetail_2_2"),

                            new Common2ButtonPopup.Param(ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_areadetail_2_3"),
                                () =>
                                {
                                    CheckRoomPassword();
                                }), null, maxWord: 1000);
                            break;
                        }
                }
            };

            admissionAction();


        }

        /// <summary>
        /// アバター選択画面に遷移
        /// </summary>
        private void SelectAvatar()
        {
            // Finds the avatar to use before joining: a remembered or deep-linked code is used
            // directly when it resolves, otherwise the avatar list popup asks the user.
            EventTicketInfo eventTicketInfo = SingletonMonoBehaviour<UserInfoManager>.Instance?.eventTicketInfo;

            string avatarBinaryCode = string.Empty;
            // Normal launches read the code saved under the character UUID with a key of project
            // id, URL type and event id; launches from an event deep link use the code the link
            // carried.
            if ( !UniversalDeepLinkManager.IsLaunchWithEventCode)
            {
                //ローカルに保存されたアバターコード取得
                avatarBinaryCode = SaveDataManager.GetString_UserData(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid,
                            AppConfig.projectId.ToString() + WebRequestManager.URLtype.ToString()+ eventTicketInfo.eventId.ToString(),  "");                      
            }
            else
            {
                //ディープリンクで受け取ったアバターコード取得
                avatarBinaryCode = SingletonMonoBehaviour<UniversalDeepLinkManager>.Instance.GetDirectLinkAllowEventData.avatarBinaryCode;
            }

            // An empty code, or one GetAvatarData cannot resolve, falls through to the list popup.
            NodeAvatarGridScrollData selectAvatarData = GetAvatarData(avatarBinaryCode);
            if (selectAvatarData != null)
            {
                // The default custom avatar is accepted only while DefaultAvatarEnabled is on; any
                // other resolved avatar is always accepted.
                if (selectAvatarData.avatarType != PopupAvatarListView.AvatarType.DefaultAvatarCustom ||
                   (AppConfig.DefaultAvatarEnabled && selectAvatarData.avatarType == PopupAvatarListView.AvatarType.DefaultAvatarCustom))
                {
                    selectData_ = selectAvatarData;
                    // InvisibleAvatar is set by comparing the avatar's binary code with one fixed
                    // code.
                    UserInfoManager.Instance.UserInfo.InvisibleAvatar = (selectData_.avatarInfo.binaryCode == "avt_99999999-9999-9999-9999-999999999999");
                    ConfirmationJoin();
                    return;
                }

            }

            // Initialize2 receives the area and a callback that gets the chosen cell data, or null
            // when the user backs out.
            PopupAvatarListView popup = PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/AvatarListViewPopup", true) as PopupAvatarListView;
            popup.Initialize2(eventAreaInfo_, (NodeAvatarGridScrollData selectData) =>
            {

                if (selectData != null && selectData.avatarType == PopupAvatarListView.AvatarType.DefaultAvatarCustom)
                {

                    // Choosing the default custom avatar first passes through MainScene's
                    // default-avatar check, and only its callback records the choice and
                    // continues.
                    SingletonMonoBehaviour<MainScene>.Instance.CheckDirectLinkDefaultAvatarCustomRequest(() =>
                    {
                        selectData_ = selectData;
                        UserInfoManager.Instance.UserInfo.InvisibleAvatar = (selectData_.avatarInfo.binaryCode == "avt_99999999-9999-9999-9999-999999999999");
                        ConfirmationJoin();

                        if (selectData.avatarType == PopupAvatarListView.AvatarType.DefaultAvatarCustom)
                        {
                            // The marker string is saved in place of a binary code, matching what
                            // GetAvatarData recognizes on the next visit.
                            SaveDataManager.SetString_UserData(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid,
                                AppConfig.projectId.ToString() + WebRequestManager.URLtype.ToString()+ eventTicketInfo.eventId.ToString(), "DefaultAvatarCustom");
                        }
                        else
                        {
                            SaveDataManager.SetString_UserData(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid,
                                AppConfig.projectId.ToString() + WebRequestManager.URLtype.ToString()+ eventTicketInfo.eventId.ToString(), selectData.avatarInfo.binaryCode);
                        }
                        // Persists the choice, so the save-data lookup at the top of this method
                        // finds it next time for this event.
                        SaveDataManager.Save_UserData();
                    });

                }
                else if (selectData != null)
                {
                    // Any other avatar is recorded and confirmation opens at once; its binary code
                    // is then saved under the same key.
                    selectData_ = selectData;
                    UserInfoManager.Instance.UserInfo.InvisibleAvatar = (selectData_.avatarInfo.binaryCode == "avt_99999999-9999-9999-9999-999999999999");
                    ConfirmationJoin();

                    if (selectData.avatarType == PopupAvatarListView.AvatarType.DefaultAvatarCustom)
                    {
                        SaveDataManager.SetString_UserData(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid,
                            AppConfig.projectId.ToString() + WebRequestManager.URLtype.ToString()+ eventTicketInfo.eventId.ToString(), "DefaultAvatarCustom");
                    }
                    else
                    {
                        SaveDataManager.SetString_UserData(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid,
                            AppConfig.projectId.ToString() + WebRequestManager.URLtype.ToString()+ eventTicketInfo.eventId.ToString(), selectData.avatarInfo.binaryCode);
                    }
                    SaveDataManager.Save_UserData();
                }
                else
                {
                    // Backing out clears the selection; with isFocusClose set all popups close,
                    // otherwise this popup stays open.
                    selectData_ = null;
                    if (isFocusClose == true)
                    {
                        PopupManager.Instance.CloseAllPopup();
                    }
                   
                }
            });


        }

        /// <summary>
        /// 入場ボタンタイプ設定.
        /// </summary>
        private void SetAddmissionButton(AdmissionType type)
        {
            // Defaults to the enter label on white; Admission and TicketHave keep these defaults.
            string buttonText = "入る";
            Color buttonColor = Color.white;

            switch (type)
            {
                     
                case AdmissionType.TicketBuy:
                    buttonText = "チケットを購入する";
                    break;
                case AdmissionType.LotteryReception:
                    buttonText = "抽選に参加する";
                    break;
                case AdmissionType.LotteryDuring:
                    buttonText = "抽選中";
                    break;
                case AdmissionType.Full:
                case AdmissionType.Close:
                case AdmissionType.TicketUnSold:
                case AdmissionType.TicketSoldOut:
                case AdmissionType.LottryEnd:
                    // Unavailable states keep the enter label and only turn gray.
                    buttonColor = Color.gray;
                    break;
                    
            }
            // The label goes to the first Text under goButton and the color to goButton's own
            // Image; the button's interactable state is not changed here.
            goButton.GetComponentInChildren<Text>().text = buttonText;
            goButton.GetComponent<Image>().color = buttonColor;
        }

        /// <summary>
        /// ルーム入場申請.
        /// </summary>
        private void OnAdmission(string password = null)
        {
            // Running the coroutine on MainScene keeps it alive even if this popup's GameObject is
            // deactivated or destroyed, either of which stops coroutines the popup itself owns in
            // Unity.
            SingletonMonoBehaviour<MainScene>.Instance.StartCoroutine(AdmissionAsync(password));
        }
        public IEnumerator AdmissionAsync(string password = null)
        {
            // With no password, every popup is closed and the coroutine waits frame by frame until
            // no page remains and no popup animation is running.
            if (password == null)
            {
                PopupManager.Instance.CloseAllPopup();

                while (PopupManager.Instance.IsExistsPage() || PopupManager.Instance.PopupAnimation)
                {
                    yield return null;
                }
            }

            // Without the bridge instance, nothing happens beyond closing the popups.
            if (SingletonMonoBehaviour<IW_Bridge>.Instance)
            {
                // A new empty RoomInfo is used when roomInfo_ is null.
                RoomInfo roomInfo = new RoomInfo();
                if (roomInfo_ != null)
                {
                    roomInfo = roomInfo_;
                }

                EventTicketInfo eventTicketInfo = SingletonMonoBehaviour<UserInfoManager>.Instance?.eventTicketInfo;

                // eventId becomes null when the ticket info is missing.
                string eventId = eventTicketInfo?.eventId.ToString();

                // A non-null current room name means the user is inside a room, so the leave path
                // runs and unloads sub scenes before joining.
                if (SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.JoinRoomInfo.roomName != null)
                {
                    // チケット画面なら
                    if (AppConfig.flowType == AppConfig.FlowType.Ticket)
                    {
                        // In the ticket flow the area is recorded in RoomInfoManager before
                        // leaving.
                        SingletonMonoBehaviour<RoomInfoManager>.Instance._nowEventAreaInfo = eventAreaInfo_;
                    }
                    LeaveRoom(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.JoinRoomInfo.roomName, roomInfo, eventId, password);
                }
                else
                {
                    JoinRoom(roomInfo, eventId, password);
                }

                // After a join has been requested, the result of the parallel capacity check made
                // in JoinRoom is reused; only when it passed is gravity stopped, pending avatar
                // loads dropped and the chosen avatar applied.
                if (joinEnabled_ == true)
                {
                    // GravityによるUpdateを止める
                    SingletonMonoBehaviour<MoveManager>.Instance.SetGravityUpdate(false);

                    // Pending asynchronous avatar loads in the bridge's loader are dropped.
                    SingletonMonoBehaviour<IW_Bridge>.Instance.GetLoader().RemoveAsyncAvatarList();

                    if (selectData_ != null)
                    {
                        // The chosen avatar is set on the profile menu's preview control, which is
                        // also used below to save and apply it.
                        ProfilePopup profile = MainMenu.Instance.GameMenu.GetMenuObj(UiColliderMenu.MenuObjectType.Profile) as ProfilePopup;
                        profile.previewAvatarControl.SetOriginalAvatar(selectData_.avatarInfo);



                        switch (selectData_.avatarType)
                        {
                            case PopupAvatarListView.AvatarType.Preset:
                            case PopupAvatarListView.AvatarType.Area:
                            case PopupAvatarListView.AvatarType.InvisibleAvatar:
                                {
                                    // Preset, area and invisible avatars become AreaAvatarInfo and
                                    // go through SaveAndApply; the coroutine polls each frame
                                    // until its completion callback fires.
                                    bool isCompleted = false;
                                    SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.AreaAvatarInfo = selectData_.avatarInfo;
                                    profile.previewAvatarControl.SaveAndApply(selectData_.avatarType, null, () =>
                                    {
                                        isCompleted = true;
                                    });
                                    while (!isCompleted)
                                    {
                                        yield return null;
                                    }
                                }
                                break;
                            case PopupAvatarListView.AvatarType.DefaultAvatarCustom:
                                {
                                    // The default custom avatar clears the original avatar, sets
                                    // save slot 1, then waits each frame until the
                                    // LastAvatarUpdate request's callback sets isCompleted.
                                    SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.SetOriginalAvatarInfo(null);
                                    SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.saveDataSlotNum = 1;
                                    bool isCompleted = false;
                                    DefaultAvatarContainer.LastAvatarUpdate.Request("", 1, "", () =>
                                    {
                                        isCompleted = true;
                                    }, null);
                                    while (!isCompleted)
                                    {
                                        yield return null;
                                    }
                                }
                                break;


                        }

                        // The current avatar is destroyed after the apply step, for every avatar
                        // type, including those the switch does not handle.
                        SingletonMonoBehaviour<MoveManager>.Instance.DestroyAvatar();
                    }
                }
            }
            // A final one-frame yield ends the coroutine.
            yield return null;
        }

        /// <summary>
        /// An aborted request clears every pending request in WebRequestManager; any other error
        /// code goes to the default failure handling along with its container.
        /// </summary>
        private void TicketApiErrorHandring(int error, ErrorContainer container)
        {
            if (error == WebRequest.RequestAbort)
            {
                //画面遷移を検出すると、通信中処理をクリア
                SingletonMonoBehaviour<WebRequestManager>.Instance.ClearRequests();
            }
            else
            {
                WebRequestManager.DefaultFailureHandling(error, container);
            }

        }

        /// <summary>
        /// Closes this popup with no callback.
        /// </summary>
        private void Cancel()
        {
            Close(null);
        }

        /// <summary>
        /// アバターバイナリコードからアバター情報を取得
        /// </summary>
        /// <param name="binaryCode"></param>
        /// <returns></returns>
        private NodeAvatarGridScrollData GetAvatarData(string binaryCode)
        {
            // A null or empty code resolves to nothing.
            if (string.IsNullOrEmpty(binaryCode))
            {
                return null;
            }

            // Codes are resolved only in the VTLIVE project with the ticket flow; elsewhere the
            // method returns null and callers fall back to the avatar list.
            if (AppConfig.projectId == AppConfig.ProjectId.VTLIVE && AppConfig.flowType == AppConfig.FlowType.Ticket)
            {



                // The saved marker produces a synthetic default avatar entry whose binary code is
                // empty.
                if (binaryCode == "DefaultAvatarCustom")
                {

                    NodeAvatarGridScrollData retData = new NodeAvatarGridScrollData();

                    AvatarInfo info = new AvatarInfo();
                    info.binaryName = "デフォルトアバター";
                    info.binaryCode = "";
                    info.avatarType = (int)PopupAvatarListView.AvatarType.DefaultAvatarCustom;


                    retData.avatarInfo = info;
                    retData.id = 0;
                    retData.avatarType = PopupAvatarListView.AvatarType.DefaultAvatarCustom;
                    retData.mSelectCellDlg = null;

                    return retData;

                }
                else if (eventAreaInfo_ != null)
                {
                    // Otherwise the code is looked up in this area's event avatars; the first
                    // match is copied field by field into a new AvatarInfo typed as Area.
                    foreach (var eventAvatar in eventAreaInfo_.eventAvatarInfos)
                    {
                        // ディープリンクのアバター情報を判定
                        if (binaryCode == eventAvatar.binaryCode)
                        {
                            NodeAvatarGridScrollData retData = new NodeAvatarGridScrollData();

                            AvatarInfo info = new AvatarInfo();
                            info.binaryName = eventAvatar.name;
                            info.binaryCode = eventAvatar.binaryCode;
                            info.binaryPath = eventAvatar.binaryPath;
                            info.binaryVersion = eventAvatar.binaryVersion;
                            // characterId is stored as text in AvatarInfo.
                            info.characterId = eventAvatar.characterId.ToString();
                            info.created = eventAvatar.created;
                            info.modified = eventAvatar.modified;
                            info.publicEnded = eventAvatar.publicEnded;
                            info.publicGrade = eventAvatar.publicGrade;
                            info.publicStarted = eventAvatar.publicStarted;
                            info.isOfficialAvatar = eventAvatar.isOfficialAvatar;
                            info.isCanMove = eventAvatar.isCanMove;
                            info.isCanJump = eventAvatar.isCanJump;
                            info.isCanRotate = eventAvatar.isCanRotate;
                            info.guestDisabled = eventAvatar.guestDisabled;
                            
                            retData.avatarInfo = info;
                            // Built data gets id 0 and no select delegate.
                            retData.id = 0;
                            retData.avatarType = PopupAvatarListView.AvatarType.Area;
                            retData.mSelectCellDlg = null;


                            return retData;


                        }
                    }
                }

            }

            // Returned when nothing matches, no area is set, or the project or flow differs.
            return null;

        }
    }

}
