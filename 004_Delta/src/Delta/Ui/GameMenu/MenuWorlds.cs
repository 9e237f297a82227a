/*
 * Popup that lists rooms from the server as a grid and lets the user switch between event and
 * world lists, search them, and open a room's detail or a room-creation popup. Initialize wires
 * the two action buttons and the two tab toggles once, then shows the world list. Each tab or
 * search clears the grid and sends a web request. In the response callback, rooms whose owner is
 * on the user's block list are dropped and the rest go to RoomGridScrollView. Search filters live
 * in this object's fields, are handed to RoomSearchPopup, and return to All whenever a tab is
 * loaded or the popup is disabled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using NORMEREL.ReuseScroll;
using UnityEngine.Networking;
using Delta.Ui.Common;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using Delta.Device;
using UnityEngine.Events;
using UnityEngine.XR.ARFoundation;
using Delta.Network.Thumbnail;
using Delta.Avatar;
using Delta.Sound;

namespace Delta.Ui.GameMenu
{
    public class MenuWorlds : PopupBase
    {
        #region InspectorVariable
        [SerializeField]
        //閉じるボタン
        private UiColliderCallbacker closeBtn = null;
        [SerializeField]
        //ルーム情報を持ったグリッドビュー
        private RoomGridScrollView gridScroll = null;
        /// <summary>
        /// Index passed to the grid as the initial selection on every list build.
        /// </summary>
        [SerializeField]
        //初期位置となるインデックス
        private int selectIndex = 0;
        [SerializeField, Tooltip("Auto(特に指定しない限り選択項目位置), Top(初期位置を常に上に置く), Fit(初期位置を常に中心に置く)")]
        //選択項目が常に最上部・中段に入り込む設定
        private RoomGridScrollView.SpecifiedPositionType specifiedType = RoomGridScrollView.SpecifiedPositionType.AUTO;
        [SerializeField]
        //ノードの親となるオブジェクト
        private GameObject nodeParent = null;
        /// <summary>
        /// Element 0 opens the search popup and element 1 the creation popup; Initialize needs at
        /// least two elements.
        /// </summary>
        [SerializeField,Header("UI")]
        //検索・作成ボタン
        private UiColliderCallbacker[] uis = default;
        /// <summary>
        /// Element order matches MenuState: index 0 is the Event tab and index 1 the World tab,
        /// both for the callbacks and for which toggle PressButton turns on.
        /// </summary>
        [SerializeField]
        //タグリスト
        private UiColliderToggleCallbacker[] tags = default;
        [SerializeField]
        //タグの親となるオブジェクト
        private Transform tagParent = null;
        [SerializeField]
        //タグのPrefab
        private GameObject tagPrefab = null;
        #endregion
        #region InternalRecord
        /// <summary>開催日時録</summary>
        private RoomGridScrollView.EventOpenTime openTime = RoomGridScrollView.EventOpenTime.All;
        /// <summary>どのチケットを持っているか録</summary>
        private RoomGridScrollView.Ticket ticket = RoomGridScrollView.Ticket.All;
        /// <summary>
        /// Publishing filter sent with event searches; SearchReset sets it back to All.
        /// </summary>
        private RoomGridScrollView.PublishingSettings publishingSettings = RoomGridScrollView.PublishingSettings.All;
        /// <summary>
        /// Names of the selected category tags, kept by AddCategory and RemoveCategory and exposed
        /// through CategoryList.
        /// </summary>
        private List<string> categoryList = new List<string>();
        /// <summary>
        /// Which list is showing; SearchRooms uses it to pick the search endpoint, and it is passed
        /// to the search popup.
        /// </summary>
        private MenuState nowListState;
        /// <summary>
        /// Set while a tab's list request is in flight, so a second tap on either tab is ignored;
        /// the search methods do not check it, but they do clear it when their response arrives.
        /// </summary>
        private bool isViewComplete = false;
        #endregion

        public RoomGridScrollView.EventOpenTime OpenTime { get => openTime; set => openTime = value; }
        public RoomGridScrollView.Ticket Ticket { get => ticket; set => ticket = value; }
        public RoomGridScrollView.PublishingSettings PublicGrade { get => publishingSettings; set => publishingSettings = value; }
        /// <summary>
        /// Keyword sent by all three searches; SearchReset sets it to an empty string.
        /// </summary>
        public string SearchName { get; set; }
        public List<string> CategoryList => categoryList;

        /// <summary>
        /// Guards the one-time setup in Initialize; it is set after the first call that finds
        /// nodeParent.
        /// </summary>
        private bool initialized_ = false;
        /// <summary>
        /// Returns at once without a node parent. The first call assigns the button and tab
        /// callbacks and calls ThumbnailManager.SetRequestMax(4). Every call then selects the World
        /// tab, which reloads the world list unless a list request is still pending.
        /// </summary>
        public void Initialize()
        {
            if (nodeParent == null) return;
            if (!initialized_)
            {
                uis[0].Callback = () => OpenSearchPopup();
                uis[1].Callback = () => CreateRoomPopup();
                tags[0].Callback = () => EventList();
                tags[1].Callback = () => WorldList();
                ThumbnailManager.Instance.SetRequestMax(4);
            }
            PressButton(MenuState.World);
            initialized_ = true;
        }
        /// <summary>
        /// Values 0 and 1 double as indices into tags; Ticket drives SearchTicketEvents, and
        /// PressButton loads nothing for Ticket or All.
        /// </summary>
        public enum MenuState
        {
            Event,
            World,
            Ticket,
            All,
        }
        private enum ButtonType
        {
            None = 999,
            SearchEvents = 0, //選択したタグのイベント一覧を表示
            Create          //イベントの作成
        }
        /// <summary>
        /// Opens a WorldDetail popup for the tapped room; the cell index is not used.
        /// </summary>
        public void OnClickNode(int _index,NodeRoomGridScrollData data)
        {
            var win = (WorldDetail)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/WorldDetail", false, false);
            win.InitializeRoom(data.RoomInfo, null);
        }
        /// <summary>
        /// Leaving the popup drops its filters and its list, so the next opening starts from
        /// defaults.
        /// </summary>
        private void OnDisable()
        {
            SearchReset();
            ListReset();
        }
        private void SearchReset()
        {
            openTime = RoomGridScrollView.EventOpenTime.All;
            ticket = RoomGridScrollView.Ticket.All;
            publishingSettings = RoomGridScrollView.PublishingSettings.All;
            SearchName = "";
        }
        private void ListReset()
        {
            // Empties the grid and the selected category names; the filter fields are left to
            // SearchReset.
            gridScroll.Clear();
            categoryList.Clear();
        }
        private void EventList()
        {
            // Guard against overlapping list requests. It is cleared inside the callback once a
            // response arrives, whatever its result.
            if (isViewComplete) return;
            isViewComplete = true;
            // Filters go back to All and the grid empties before the request, so switching tabs
            // never keeps an earlier search.
            SearchReset();
            ListReset();
            nowListState = MenuState.Event;
            // Only the Event tab builds the category tags; each call replaces the 26 tags under
            // tagParent.
            TagInitialize();
            // Both tabs send the same room/list request; EventList reads roomList from the
            // response and WorldList reads worldRoomList.
            var requestData = RoomListContainer.GetRequestData((int)SingletonMonoBehaviour<DeviceTypeManager>.Instance.RequestDevice);
            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("room/list", WebRequestManager.ReceiveType.Json, requestData, async () =>
            {
                List<NodeRoomGridScrollData> scrollDataList = new List<NodeRoomGridScrollData>();
                uint index = 0;
                var res = RoomListContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                // Only an OK result with a non-empty room list rebuilds the grid; otherwise it
                // stays as empty as ListReset left it.
                if (res.__bas.result == "OK")
                {
                    if (res.__dat.roomList.Length != 0)
                    {
                        foreach (var rint in res.__dat.roomList)
                        {
                            // Rooms whose owner's character uuid is on the user's block list are
                            // skipped.
                            var blockList = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.CheckBlockList(rint.character.characterUuid);
                            if (!blockList)
                            {
                                NodeRoomGridScrollData scrollData = new NodeRoomGridScrollData();
                                scrollData.RoomInfo = rint;
                                // Ids count only the kept rooms, so they stay contiguous: rooms A,
                                // B (blocked) and C get ids 0 and 1.
                                scrollData.id = index++;
                                scrollData.mSelectCellDlg = OnClickNode;

                                scrollDataList.Add(scrollData);
                            }
                        }
                        gridScroll.Initialize(scrollDataList, selectIndex, specifiedType);
                    }
                }
                isViewComplete = false;
            }, null);
        }
        private void WorldList()
        {
            // Same guard as EventList; this tab does not rebuild the category tags.
            if (isViewComplete) return;
            SearchReset();
            ListReset();
            isViewComplete = true;
            nowListState = MenuState.World;
            var requestData = RoomListContainer.GetRequestData((int)SingletonMonoBehaviour<DeviceTypeManager>.Instance.RequestDevice);
            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("room/list", WebRequestManager.ReceiveType.Json, requestData, async () =>
            {
                List<NodeRoomGridScrollData> scrollDataList = new List<NodeRoomGridScrollData>();
                uint index = 0;
                var res = RoomListContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                if (res.__bas.result == "OK")
                {
                    // Reads worldRoomList; block filtering and id numbering match EventList.
                    if (res.__dat.worldRoomList.Length != 0)
                    {
                        foreach (var rint in res.__dat.worldRoomList)
                        {
                            var blockList = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.CheckBlockList(rint.character.characterUuid);
                            if (!blockList)
                            {
                                NodeRoomGridScrollData scrollData = new NodeRoomGridScrollData();
                                scrollData.RoomInfo = rint;
                                scrollData.id = index++;
                                scrollData.mSelectCellDlg = OnClickNode;

                                scrollDataList.Add(scrollData);
                            }
                        }
                        gridScroll.Initialize(scrollDataList, selectIndex, specifiedType);
                    }
                }
                isViewComplete = false;
            }, null);
        }

        /// <summary>
        /// タグの作成
        /// </summary>
        private void TagInitialize()
        {
            // Unity defers Destroy to the end of the frame, so removing children inside this loop
            // does not disturb the iteration; the old tags disappear after the new ones are
            // created.
            foreach (Transform child in tagParent)
            {
                Destroy(child.gameObject);
            }
            // Creates 26 tags from tagPrefab, one per loop index, each set up by calling
            // NodeCategory.SetInfo with no arguments.
            for (int i = 0; i < 26; i++)
            {
                var tag = Instantiate(tagPrefab, tagParent).GetComponent<NodeCategory>();
                RoomGridScrollView.EventCategory categorys = (RoomGridScrollView.EventCategory)System.Enum.ToObject(typeof(RoomGridScrollView.EventCategory), i);
                tag.SetInfo();
            }
        }

        /// <summary>
        /// リストにタグ情報を付与
        /// </summary>
        private void AddCategory(NodeCategory category)
        {
            // The tag's object name identifies it in categoryList, and the grid is told the tag's
            // category id.
            categoryList.Add(category.name);
            gridScroll.SelectedCategory((int)category.categoryData.category_id);
        }
        /// <summary>
        /// リストからタグ情報を削除
        /// </summary>
        private void RemoveCategory(NodeCategory category)
        {
            // Removes only the first entry with that name and does not notify the grid.
            categoryList.Remove(category.name);
        }

        /// <summary>
        /// 検索設定を行うポップアップを開く
        /// </summary>
        public void OpenSearchPopup()
        {
            // Seeds the popup with the current list type and filters and hands it this object.
            // Each opening subscribes SearchRooms to that popup's Sort event, and SearchRooms runs
            // against whatever the filter fields hold at that moment.
            var win = (RoomSearchPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/SortPopup", false, false);
            win.Initialize(nowListState, openTime, ticket, publishingSettings);
            win.menuWorlds = this;
            //検索終了時にSearchRoomを起動
            win.Sort += SearchRooms;
        }

        /// <summary>
        /// 作成ウィンドウを開く
        /// </summary>
        private void CreateRoomPopup()
        {
            // Plays se_common_ok with no callbacks, then opens the creation popup.
            IWAudioManager.Instance.PlaySound("se_common_ok", (IWAudioPlayer.AudioCallback)null, (IWAudioPlayer.AudioCallback)null, false);
            var win = (RoomCreatePopup)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/RoomCreatePopup", false, false);
            win.Initialize();
        }

        /// <summary>
        /// キーワードによる部屋検索
        /// </summary>
        private void SearchRooms()
        {
            // MenuState.All matches no case and starts no search.
            switch (nowListState)
            {
                //イベントによる部屋検索
                case MenuState.Event:
                    SearchEvents();
                    break;
                //ワールドの部屋検索
                case MenuState.World:
                    SearchWorlds();
                    break;
                //チケット参戦可能なイベント検索
                case MenuState.Ticket:
                    SearchTicketEvents();
                    break;
            }
        }

        /// <summary>
        /// イベントルームを検索する
        /// </summary>
        private void SearchEvents()
        {
            // Unlike SearchWorlds and SearchTicketEvents, event search also rebuilds the category
            // tags.
            ListReset();
            TagInitialize();
            //RoomGridScrollViewから検索条件を取得
            string publishing = ((int)publishingSettings).ToString();
            BaseRequestData requestData = RoomSearchContainer.EventRoomSearch.GetRequestData(
            SearchName, (int)openTime, (int)ticket, 0, publishing, 100, 0);
            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
            "room/search/event_rooms", WebRequestManager.ReceiveType.Json, requestData,
            async () =>
            {
                // Unlike the tab lists, the result field is not checked, and the grid is rebuilt
                // even from an empty list, so a search with no hits shows an empty grid.
                RoomSearchContainer.RoomSearchResponse searchResponse = RoomSearchContainer.EventRoomSearch.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                //リストがなしだったらnull入りのリストを送信→グリッド側で何もなしをConsoleLogしてくれる
                List<NodeRoomGridScrollData> scrollDataList = new List<NodeRoomGridScrollData>();
                //中身ありならgridScrollに放り込む
                if (searchResponse.__dat.roomCount > 0 || searchResponse.__dat.roomList != null)
                {
                    // Kept rooms are numbered from 0 in the order returned, skipping rooms with
                    // blocked owners.
                    uint index = 0;
                    foreach (var rint in searchResponse.__dat.roomList)
                    {
                        var blockList = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.CheckBlockList(rint.character.characterUuid);
                        if (!blockList)
                        {
                            NodeRoomGridScrollData scrollData = new NodeRoomGridScrollData();
                            scrollData.RoomInfo = rint;
                            scrollData.id = index++;
                            scrollData.mSelectCellDlg = OnClickNode;

                            scrollDataList.Add(scrollData);
                        }
                    }
                }
                //grid初期化
                gridScroll.Initialize(scrollDataList, selectIndex, specifiedType);
                isViewComplete = false;
            }, RoomSearchContainer.ErrorHandling
            );
        }
        /// <summary>
        /// ワールドルームを検索する
        /// </summary>
        private void SearchWorlds()
        {
            ListReset();
            BaseRequestData requestData;
            // World search sends only the keyword and the fixed values 100 and 0; the time, ticket
            // and publishing filters are not sent.
            requestData = RoomSearchContainer.WorldRoomSearch.GetRequestData(
            SearchName, 100, 0);
            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
            "room/search/world_rooms", WebRequestManager.ReceiveType.Json, requestData,
            async () =>
            {
                RoomSearchContainer.RoomSearchResponse searchResponse = RoomSearchContainer.WorldRoomSearch.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                List<NodeRoomGridScrollData> scrollDataList = new List<NodeRoomGridScrollData>();
                if (searchResponse.__dat.roomCount > 0 || searchResponse.__dat.roomList != null)
                {
                    uint index = 0;
                    foreach (var rint in searchResponse.__dat.roomList)
                    {
                        var blockList = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.CheckBlockList(rint.character.characterUuid);
                        if (!blockList)
                        {
                            NodeRoomGridScrollData scrollData = new NodeRoomGridScrollData();
                            scrollData.RoomInfo = rint;
                            scrollData.id = index++;
                            scrollData.mSelectCellDlg = OnClickNode;

                            scrollDataList.Add(scrollData);
                        }
                    }
                }
                // Rebuilds even from an empty list, as in SearchEvents.
                gridScroll.Initialize(scrollDataList, selectIndex, specifiedType);
                isViewComplete = false;
            }, RoomSearchContainer.ErrorHandling
            );
        }
        /// <summary>
        /// チケット参戦可能なイベントルームを検索する
        /// </summary>
        private void SearchTicketEvents()
        {
            ListReset();
            // Uses the same event_rooms endpoint as SearchEvents, but the ticket argument is fixed
            // at 1 in place of the chosen filter, and the argument after it is 1 rather than 0.
            BaseRequestData requestData;
            //"ticket":(int)被ってたヤツ
            requestData = RoomSearchContainer.EventRoomSearch.GetRequestData(
                    SearchName, (int)openTime, 1, 1, publishingSettings.ToString(),100,0);
            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
            "room/search/event_rooms", WebRequestManager.ReceiveType.Json, requestData,
            async () =>
            {
                RoomSearchContainer.RoomSearchResponse searchResponse = RoomSearchContainer.EventRoomSearch.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                //リストがなしだったらnull入りのリストを送信→グリッド側で何もなしをConsoleLogしてくれる
                List<NodeRoomGridScrollData> scrollDataList = new List<NodeRoomGridScrollData>();
                //中身ありならgridScrollに放り込む
                if (searchResponse.__dat.roomCount > 0 || searchResponse.__dat.roomList != null)
                {
                    uint index = 0;
                    foreach (var rint in searchResponse.__dat.roomList)
                    {
                        var blockList = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.CheckBlockList(rint.character.characterUuid);
                        if (!blockList)
                        {
                            NodeRoomGridScrollData scrollData = new NodeRoomGridScrollData();
                            scrollData.RoomInfo = rint;
                            scrollData.id = index++;
                            scrollData.mSelectCellDlg = OnClickNode;

                            scrollDataList.Add(scrollData);
                        }
                    }
                }
                //grid初期化
                gridScroll.Initialize(scrollDataList, selectIndex, specifiedType);
                isViewComplete = false;
            }, RoomSearchContainer.ErrorHandling
            );
        }

        /// <summary>
        /// ボタンによる表示の切り替え
        /// </summary>
        /// <param name="menuState"></param>
        public void PressButton(MenuState menuState)
        {
            //ONにするトグルを指定
            for (int i = 0; i < tags.Length; i++)
            {
                // Turns on the one toggle whose index equals the state's value: World (1) turns on
                // tags[1] and turns off every other toggle.
                tags[i].GetComponent<Toggle>().isOn = (int)menuState == i;
            }

            // Only Event and World load a list; Ticket and All just set the toggles.
            switch (menuState)
            {
                //イベントボタン
                case MenuState.Event:
                    EventList();
                    break;
                //ワールドボタン
                case MenuState.World:
                    WorldList();
                    break;
            }
        }
    }
}
