/*
 * Drives a ticket menu popup with four list panels: purchased tickets, the areas of one ticket,
 * the areas inside one folder, and the rooms of one parallel area. Navigation switches between
 * panels by toggling each content root's SetActive state, and OnDisable clears all four grids.
 * Initialize chooses the first panel. Outside a room it requests the ticket list from the server.
 * Inside a room it builds the area list from the ticket stored in UserInfoManager.eventTicketInfo.
 * Choosing a ticket stores it there too, and the room join info requests later read that same
 * shared ticket.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Delta.Avatar;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Core.GameTime;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using Delta.Network.Thumbnail;
using Delta.Device;
using Delta.Ui.Common;
using NORMEREL.ReuseScroll;

namespace Delta.Ui.GameMenu
{
	/// <summary>
	/// Each panel's grid is filled by Initialize calls with a node list, the saved selectIndex and
	/// the specifiedType from the inspector. The grids keep their nodes while hidden, so panels
	/// reopened by the Return handlers show their previous contents.
	/// </summary>
	public class MenuTicket : PopupBase
	{
		/// <summary>
		/// Holds the detail popup most recently opened by OnClickNodeArea or OnClickParallelArea.
		/// Each new open replaces it.
		/// </summary>
		public AreaDetail areaDetailIns { get; set; }
		/// <summary> 予約券一覧 </summary>
		[Serializable]
		public class TicketContentInfo
		{
			/// <summary> タイトル(予約券名) </summary>
			public Text title;
			/// <summary> コンテンツルート </summary>
			public GameObject root;
			/// <summary> スクロール </summary>
			public TicketGridScrollView gridScroll;
			/// <summary> 内部インデックス </summary>
			public int selectIndex;
			/// <summary>GridScroll ターゲット基準配置のタイプセット</summary>
			public GridScrollView<NodeTicket, NodeTicketGridScrollData>.SpecifiedPositionType specifiedType;
			/// <summary> ボタン類 </summary>
			public UiColliderCallbacker[] uis;
		}

		/// <summary> 通常イベント券の内容 </summary>
		[Serializable]
		public class AreaContentInfo
		{
			/// <summary> タイトル(イベント券名) </summary>
			public Text title;
			/// <summary> コンテンツルート </summary>
			public GameObject root;
			/// <summary> スクロール </summary>
			public AreaGridScrollView gridScroll;
			/// <summary> 内部インデックス </summary>
			public int selectIndex;
			/// <summary>GridScroll ターゲット基準配置のタイプセット</summary>
			public GridScrollView<NodeArea, NodeAreaGridScrollData>.SpecifiedPositionType specifiedType;
			/// <summary> ボタン類 </summary>
			public UiColliderCallbacker[] uis;
		}

		/// <summary>並列券一覧の内容</summary>
		[Serializable]
		public class ParallelAreaContentInfo
		{
			/// <summary>タイトル(イベント券名)</summary>
			public Text title;
			/// <summary>並列ルーム券のコンテンツルート</summary>
			public GameObject root;
			/// <summary>並列ルーム券のスクロール</summary>
			public ParallelAreaGridScrollView gridScroll;
			/// <summary>並列ルーム券のインデックス</summary>
			public int selectIndex;
			/// <summary>GridScroll ターゲット基準配置のタイプセット</summary>
			public GridScrollView<NodeParallelArea, ParallelAreaGridScrollData>.SpecifiedPositionType specifiedType;
			/// <summary>ボタン類</summary>
			public UiColliderCallbacker[] uis;
		}

		/// <summary>
		/// Limits GetRoomJoinInfo to one request per RoomJoinInfoUpdateTimeSec.
		/// ParallelRoomJoinInfo also resets it, which pushes back the next periodic fetch.
		/// </summary>
		private TimeMeasurer roomJoinInfoTimeMeasurer_ = new TimeMeasurer(false);

		[SerializeField]
		public TicketContentInfo ticketContentInfo;
		[SerializeField]
		public AreaContentInfo areaContentInfo;
		[SerializeField]
		public ParallelAreaContentInfo parallelAreaContentInfo;
		/// <summary>
		/// Reuses AreaContentInfo because a folder holds the same NodeAreaGridScrollData nodes that
		/// AreaList builds for the area panel.
		/// </summary>
		[SerializeField]
		public AreaContentInfo folderContentInfo;
		[SerializeField]
		Text backtext;

		/// <summary>
		/// Minimum seconds between two room join info requests sent by GetRoomJoinInfo.
		/// </summary>
		const float RoomJoinInfoUpdateTimeSec = 60.0f;
		/// <summary>
		/// Together with parallelText, builds the parallel panel title. For ticket "A" and area "B"
		/// the title becomes "A &gt; B【パラレル】".
		/// </summary>
		const string rightArrow = " > ";
		const string parallelText = "【パラレル】";

		/// <summary>
		/// True from the moment TicketList sends its request until that request's callback runs.
		/// </summary>
		private bool isViewComplete = false;

		/// <summary>
		/// Guards the one-time setup in Initialize. Return clears it to force that setup to run
		/// again.
		/// </summary>
		private bool initialized_ = false;
		private bool debugEnabled_ = false;

		/// <summary> 予約券一覧表示が完了したか </summary>
		public bool isEndInitTicketList_ { get; set; }
		/// <summary> イベント券一覧が完了したか </summary>
		public bool isEndInitAreaList_ { get; set; }
		/// <summary>並列ルーム券一覧表示が完了したか </summary>
		public bool isEndInitParallelList_ { get; set; }
		/// <summary>予約券を複数スキャンしたか </summary>
		public bool isMultipleTicketBuy_ { get; set; }

		/// <summary>
		/// Each value is an index into the matching uis array, so the inspector order of the
		/// buttons must match these values. None is never used as an index.
		/// </summary>
		private enum TicketButtonType
		{
			/// <summary> 絞り込み </summary>
			Filter = 0,
			/// <summary> 並び替え </summary>
			Sort,
			None = 999,
		}

		private enum AreaButtonType
		{
			/// <summary> 戻る </summary>
			Return = 0,
			None = 999,
		}

		private enum FolderButtonType
		{
			/// <summary> 戻る </summary>
			Return = 0,
			None = 999,
		}

		private enum ParallelAreaButtonType
		{
			/// <summary> 戻る </summary>
			Return = 0,
			None = 999,
		}

		private enum ContentInfoId
		{
			/// <summary> 予約券一覧 </summary>
			Ticket = 0,
			/// <summary> 通常イベント券一覧 </summary>
			Area,
		}

		/// <summary>
		/// Resets the completion flags and applies the localized back text before choosing a panel.
		/// This means a list that is still loading reads as incomplete until its build finishes
		/// again.
		/// </summary>
		public void Initialize(bool debugEnabled = false)
		{
			//初期化フラグリセット
			isEndInitTicketList_ = false;
			isEndInitAreaList_ = false;
			isEndInitParallelList_ = false;
			
			debugEnabled_ = debugEnabled;

			backtext.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_menuticket_2_1");

			// The debug title suffix is appended with +=, so without this guard every later call
			// would add " - Debug -" again.
			if(!initialized_)
			{
				//ボタンのコールバック追加
				ticketContentInfo.uis[(int)TicketButtonType.Filter].Callback = FilterPopup;
				ticketContentInfo.uis[(int)TicketButtonType.Sort].Callback = SortPopup;
				areaContentInfo.uis[(int)AreaButtonType.Return].Callback = Return;
				folderContentInfo.uis[(int)FolderButtonType.Return].Callback = FolderReturn;
				parallelAreaContentInfo.uis[(int)ParallelAreaButtonType.Return].Callback = NodesFromParallelReturn;
				ThumbnailManager.Instance.SetRequestMax(4);
				if (debugEnabled_)
				{
					ticketContentInfo.title.text += " - Debug -";
				}
			}

			//ルーム内に入っていない時
			if (SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom == false)
			{
				//画面始めの全体の一覧画面を表示する
				areaContentInfo.uis[(int)AreaButtonType.Return].gameObject.SetActive(true);
				// Outside a room the area Return button is shown, so the user can go back to the
				// ticket list. Inside a room it is hidden, because the area list is then the top
				// panel.
				ticketContentInfo.root.gameObject.SetActive(true);
				folderContentInfo.root.gameObject.SetActive(false);
				areaContentInfo.root.gameObject.SetActive(false);
				parallelAreaContentInfo.root.gameObject.SetActive(false);
				TicketList();
			}
			//ルーム内に入っている時
			else
			{
				//通常イベント券の一覧を表示する。
				areaContentInfo.uis[(int)AreaButtonType.Return].gameObject.SetActive(false);
				// Inside a room the ticket list is never requested. The area list is built from
				// the ticket stored earlier by CreateAreaList, and GetRoomJoinInfo refreshes
				// participant counts if 60 seconds have passed.
				ticketContentInfo.root.gameObject.SetActive(false);
				folderContentInfo.root.gameObject.SetActive(false);
				areaContentInfo.root.gameObject.SetActive(true);
				parallelAreaContentInfo.root.gameObject.SetActive(false);
				// Reads .name directly, so this branch relies on UserInfoManager.eventTicketInfo
				// being set whenever IsEnteredRoom is true.
				areaContentInfo.title.text = SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo.name;
				AreaList(SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo);
				//ルームの参加者数を取得
				GetRoomJoinInfo();
			}

			initialized_ = true;
			// Cleared after every Initialize. The purchase popups set it, and Return checks it to
			// decide whether to rebuild the menu.
			isMultipleTicketBuy_ = false;
		}

		/// <summary>
		/// Empties all four grids whenever the popup is disabled, so the next display starts from
		/// freshly built lists.
		/// </summary>
		private void OnDisable()
		{
			ListReset();
		}

		/// <summary>リストを初期化する</summary>
		private void ListReset()
		{
			//スクロールビュー初期化
			ticketContentInfo.gridScroll.Clear();
			areaContentInfo.gridScroll.Clear();
			folderContentInfo.gridScroll.Clear();
			parallelAreaContentInfo.gridScroll.Clear();
		}

		/// <summary>引数に渡されたチケット情報変数をリストに追加する</summary>
		private void AddTicketInfos(EventTicketType type, EventTicketInfo[] eventTicketInfos, List<NodeTicketGridScrollData> dataList)
		{
			// Ids continue from the list's current count, so successive calls number the entries
			// consecutively. For example, two shown Official entries get ids 0 and 1, and the
			// first shown Organization entry then gets 2. Hidden entries use no id.
			uint id = (uint)dataList.Count;
			// A null or empty array adds nothing and leaves dataList unchanged.
			if (eventTicketInfos == null || 0 == eventTicketInfos.Length)
			{
				return;
			}
			foreach (EventTicketInfo eventTicketInfo in eventTicketInfos)
			{
				bool exists = false;
				// 表示する予約券の判定を行う
				if (debugEnabled_)
				{
					// Debug 用表記
					exists = true;
				}
				else
				{
					// Every type other than Official and Bought, such as Organization and Exam,
					// takes the else branch and is always shown.
					if (type == EventTicketType.Official || type == EventTicketType.Bought)
					{
						// 公式予約券、購入予約券のとき、 eventStatus が 3(使用可能)ならば表記する
						if (eventTicketInfo.eventStatus == 3)
						{
							exists = true;
						}
					}
					else 
					{
						//運営者予約券は日時などの情報でフィルタリングしているので表記する
						exists = true;
					}
				}

				if (exists)
				{
					NodeTicketGridScrollData data = new NodeTicketGridScrollData();
					data.eventTicketType = type;
					data.eventTicketInfo = eventTicketInfo;
					data.id = id++;
					// Every ticket node sends its click to OnClickNodeTicket, which opens that
					// ticket's area list.
					data.mSelectCellDlg = new NodeTicketGridScrollData.SelectCellDlg(OnClickNodeTicket);
					dataList.Add(data);
				}
			}
		}

		/// <summary> 予約券一覧 </summary>
		private void TicketList()
		{
			//2重で取得しない
			if (isViewComplete)
			{
				return;
			}

			//表示されているリストを初期化
			ListReset();

			// Set before the request is sent, so a second call while the list is still loading
			// returns early. The response callbacks clear this flag again, so a call after a
			// non-OK response requests the list again.
			isViewComplete = true;
			// Cleared here and set again only after an OK response is turned into grid nodes.
			isEndInitTicketList_ = false;

			// Send request
			if (debugEnabled_)
			{
				// 運営者の予約券のみを表示する
				string characterUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
				int deviceId = (int)SingletonMonoBehaviour<DeviceTypeManager>.Instance.RequestDevice;
				var param = TicketOrganizationListContainer.GetRequestData(characterUuid, deviceId);
				// Debug mode asks only for the organization list and shows every entry it returns,
				// because AddTicketInfos skips status filtering when debugEnabled_ is set.
				SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("ticket/organization_list", WebRequestManager.ReceiveType.Json, param,
					async () =>
					{
						List<NodeTicketGridScrollData> dataList = new List<NodeTicketGridScrollData>();
						TicketOrganizationListResponse response = TicketOrganizationListContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
						if (response.__bas.result == "OK")
						{
							AddTicketInfos(EventTicketType.Organization, response.__dat.eventTicketOrganizationInfos, dataList);
							ticketContentInfo.gridScroll.Initialize(dataList, ticketContentInfo.selectIndex, ticketContentInfo.specifiedType);
						}
						else
						{
							// On a non-OK response the server's message and code go to an error
							// popup, and the ticket grid stays empty after ListReset.
							ErrorPopup.CreateTypeAPI(response.__err.errMsg, response.__err.errCode);
						}
						isViewComplete = false;
					});
			}
			else
			{
				// 通常の予約券を表示する
				string characterUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
				int deviceId = (int)SingletonMonoBehaviour<DeviceTypeManager>.Instance.RequestDevice;
				// The normal request also sends AppConfig.ticketBoughtProductName along with the
				// character and device.
				var param = TicketBoughtListContainer.GetRequestData(characterUuid, deviceId, AppConfig.ticketBoughtProductName);
				SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("ticket/bought_list", WebRequestManager.ReceiveType.Json, param,
					async () =>
					{
						List<NodeTicketGridScrollData> dataList = new List<NodeTicketGridScrollData>();
						TicketBoughtListResponse response = TicketBoughtListContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
						if (response.__bas.result == "OK")
						{
							// メニューの券一覧にすべての公式・団体・購入の予約券一覧
							AddTicketInfos(EventTicketType.Official, response.__dat.eventTicketOfficialInfos, dataList);
							AddTicketInfos(EventTicketType.Organization, response.__dat.eventTicketOrganizationInfos, dataList);
							AddTicketInfos(EventTicketType.Exam, response.__dat.eventTicketExamInfos, dataList);
							AddTicketInfos(EventTicketType.Bought, response.__dat.eventTicketBoughtInfos, dataList);
							ticketContentInfo.gridScroll.Initialize(dataList, ticketContentInfo.selectIndex, ticketContentInfo.specifiedType);
							isEndInitTicketList_ = true;
						}
						else
						{
							ErrorPopup.CreateTypeAPI(response.__err.errMsg, response.__err.errCode);
						}
						isViewComplete = false;
					});
			}

			// webrequestが失敗しても購入したのでメニュー券表示(_joinTicketNumber)から飛んできた場合
			if (MainMenu.ReferenceTicketInfo != null)
			{
				// This sits outside the response callbacks, so the area list for
				// MainMenu.ReferenceTicketInfo opens whatever the list request returns.
				CreateAreaList(MainMenu.ReferenceTicketInfo);
			}

		}

		/// <summary> 予約券をクリックした </summary>
		public void OnClickNodeTicket(int _index, NodeTicketGridScrollData data)
		{
			// Only the ticket info is used; the clicked index is ignored.
			CreateAreaList(data.eventTicketInfo);
		}

		/// <summary> 予約券情報からイベント券一覧情報を生成する </summary>
		private void CreateAreaList(EventTicketInfo eventTicketInfo)
		{
			if (eventTicketInfo != null)
			{
				// An empty kickEnded lets the list open. Otherwise the date is parsed with
				// DateTime.Parse, which throws on text it cannot read. While game time is at or
				// before that moment, a confirm popup is shown and the list stays closed. For
				// example, with kickEnded at 12:00 a click at 11:59 or 12:00 is refused and a
				// click at 12:01 proceeds.
				if (!string.IsNullOrEmpty(eventTicketInfo.kickEnded))
				{
					DateTime kickEnd = DateTime.Parse(eventTicketInfo.kickEnded);
					if (SingletonMonoBehaviour<GameTimeManager>.Instance.GetGameUnixTime() <= GameTimeManager.GetUnixTimeByDataTime(kickEnd))
					{
						var popup = PopupManager.Instance.OpenPopup<PopupCommonOk>("Prefab/Menu/_Main/PopupCommon_ok", false);
						popup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"), Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_menuticket_1_1"));
						return;
					}
				}
				//イベント券の一覧を表示する。
				ticketContentInfo.root.gameObject.SetActive(false);
				areaContentInfo.root.gameObject.SetActive(true);
				areaContentInfo.title.text = eventTicketInfo.name;
				// Stores the chosen ticket in shared state. Initialize's in-room branch,
				// GetRoomJoinInfo and ParallelRoomJoinInfo all read it from here later.
				SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo = eventTicketInfo;
				AreaList(eventTicketInfo);
			}
		}

		/// <summary> イベント券一覧 </summary>
		private void AreaList(EventTicketInfo eventTicketInfo)
		{
			//初期化フラグリセット
			isEndInitAreaList_ = false;

			areaContentInfo.gridScroll.Clear();
			// With a null ticket the grid stays empty and isEndInitAreaList_ stays false.
			// Otherwise eventAreaInfos is enumerated without a check, so it must be non-null.
			if (eventTicketInfo != null)
			{
				// One counter numbers the ungrouped areas first and the folder nodes after them.
				// For example, with areas a, b, c, d where only a and c resolve to folder X, b
				// gets 0, d gets 1 and folder X gets 2.
				uint id = 0;
				//フォルダ名と予約券ノードデータ辞書
				Dictionary<string, List<NodeAreaGridScrollData>> folderDataDic = new Dictionary<string, List<NodeAreaGridScrollData>>();
				//一覧データ
				List<NodeAreaGridScrollData> gridDataList = new List<NodeAreaGridScrollData>();
				//フォルダ名と予約券ノードデータ辞書に予約券情報を追加していく
				foreach (EventAreaInfo eventAreaInfo in eventTicketInfo.eventAreaInfos)
				{
					string folderName = string.Empty;
					string areaName = string.Empty;

					//サーバから貰う予約券一覧のnameの先頭文字列が[](角括弧)で囲まれている時
					if (EventAreaInfo.GetFolderNameRegexParam(eventAreaInfo.name, ref folderName, ref areaName))
					{
						//予約券のGridScrollView用標準Dataクラスの作成
						NodeAreaGridScrollData data = new NodeAreaGridScrollData();
						data.eventAreaInfo = eventAreaInfo;
						data.mSelectCellDlg = new NodeAreaGridScrollData.SelectCellDlg(OnClickNodeArea);
						data.eventTicketInfo = eventTicketInfo;
						//角括弧で囲まれている文字列がフォルダ名辞書のKeyに存在しないとき
						if (!folderDataDic.ContainsKey(folderName))
						{
							//新規の一覧データを格納するリストを作成
							folderDataDic.Add(folderName, new List<NodeAreaGridScrollData>());
						}

						//フォルダ名辞書にデータを追加
						folderDataDic[folderName].Add(data);
					}
					else
					{
						//予約券のGridScrollView用標準Dataクラスの作成
						NodeAreaGridScrollData data = new NodeAreaGridScrollData();
						data.eventAreaInfo = eventAreaInfo;
						data.id = id++;
						data.mSelectCellDlg = new NodeAreaGridScrollData.SelectCellDlg(OnClickNodeArea);
						data.eventTicketInfo = eventTicketInfo;
						gridDataList.Add(data);
					}
				}

				//フォルダ名辞書に登録されているフォルダ数分回す
				foreach (var folderData in folderDataDic)
				{
					//フォルダの一覧データを作る
					NodeAreaGridScrollData data = new NodeAreaGridScrollData();
					data.folderDatas = folderData.Value;
					// A folder node is a synthetic EventAreaInfo named after the folder key, so
					// OnClickNodeFolder can use its name as the folder title.
					data.eventAreaInfo = new EventAreaInfo();
					data.eventAreaInfo.name = folderData.Key;
					// The folder shows the thumbnail of its first grouped area. First() cannot
					// fail here, because a list is only created for an area that is then added to
					// it.
					data.eventAreaInfo.thumbnailBinaryCode = folderData.Value.First().eventAreaInfo.thumbnailBinaryCode;
					data.id = id++;
					// Folder nodes send clicks to OnClickNodeFolder instead of OnClickNodeArea.
					data.mSelectCellDlg = new NodeAreaGridScrollData.SelectCellDlg(OnClickNodeFolder);
					data.eventTicketInfo = eventTicketInfo;
					// Ids restart at 0 for each folder because its contents go into the separate
					// folder grid. In the example above, a gets 0 and c gets 1.
					uint folderId = 0;
					foreach (var workData in data.folderDatas)
					{
						workData.id = folderId++;
					}
					//作ったフォルダの一覧データをリストに追加
					gridDataList.Add(data);
				}
				areaContentInfo.gridScroll.Initialize(gridDataList, areaContentInfo.selectIndex, areaContentInfo.specifiedType);

				// Set only after the grid holds the full list, so code polling this flag sees true
				// only once a non-null ticket has been laid out.
				isEndInitAreaList_ = true;
			}
		}

		/// <summary> 予約券をクリックした </summary>
		public void OnClickNodeArea(int _index, NodeAreaGridScrollData data)
		{
			//並列ルーム券でない場合は
			if (data.eventAreaInfo.isParallel == false)
			{
				if (SingletonMonoBehaviour<ClickBlocker>.HasInstance)
				{
					SingletonMonoBehaviour<ClickBlocker>.Instance.Open(ClickBlocker.LayerId.Front, 0.0f);
				}

				// イベント有効期限と現在時刻を比較してダイアログを表示
				if (data.eventAreaInfo != null)
				{
					// Areas marked isPutInRoom open the detail popup once the period check passes.
					// A failed check returns without opening anything. Other areas show a purchase
					// prompt instead.
					if (data.eventAreaInfo.isPutInRoom == true)
					{
						if (!AreaDetail.ConfirmationEventPeriod(data.eventAreaInfo))
						{
							return;
						}

						// 予約券情報
						areaDetailIns = PopupManager.Instance.OpenPopup<AreaDetail>("Prefab/Menu/PopUp/AreaDetail");
						// インスタンスを初期化
						areaDetailIns.InitializeEventAreaInfo(data.eventAreaInfo);
					}
					else
					{
						// Marks that a purchase may have happened, so Return rebuilds the menu and
						// requests the ticket list again.
						isMultipleTicketBuy_ = true;
						// 予約券購入確認ポップアップ
						var popup = PopupManager.Instance.OpenPopup<Common2ButtonPopup>("Prefab/Menu/_Main/PopupCommon_2Button", false);
						// プレビュー用URLを代入
						string ticketPreviewURL = data.eventTicketInfo.ticketURL;
						// インスタンスを初期化
						popup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
							string.Format(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_buy_ticket_body"), AppConfig.CautionTextColor),
							new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_buy_ticket_button"), () => { DeltaUtility.OpenUrl(ticketPreviewURL); }),
							new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"))
						);
					}
				}
			}
			//並列ルーム券であった場合
			else
			{
				// A parallel area must pass the same period check. Its room list is then rebuilt
				// from a fresh join info request instead of from local data.
				if (!AreaDetail.ConfirmationEventPeriod(data.eventAreaInfo))
				{
					return;
				}
				parallelAreaContentInfo.gridScroll.Clear();

				ParallelRoomJoinInfo(data);
			}
		}

		/// <summary> 並列ルーム券をクリックした</summary>
		public void OnClickParallelArea(int _index, ParallelAreaGridScrollData data)
		{
			if (SingletonMonoBehaviour<ClickBlocker>.HasInstance)
			{
				SingletonMonoBehaviour<ClickBlocker>.Instance.Open(ClickBlocker.LayerId.Front, 0.0f);
			}

			if (data.eventAreaInfo != null)
			{
				if (data.eventAreaInfo.isPutInRoom == true)
				{
					if (!AreaDetail.ConfirmationEventPeriod(data.eventAreaInfo))
					{
						return;
					}
					// 入場券情報
					areaDetailIns = PopupManager.Instance.OpenPopup<AreaDetail>("Prefab/Menu/PopUp/AreaDetail");
					// インスタンスを初期化
					areaDetailIns.InitializeEventAreaInfo(data.eventAreaInfo, null, _index, parallelAreaContentInfo.root, parallelAreaContentInfo.gridScroll);
				}
				else
				{
					isMultipleTicketBuy_ = true;
					// 予約券購入確認ポップアップ
					var popup = PopupManager.Instance.OpenPopup<Common2ButtonPopup>("Prefab/Menu/_Main/PopupCommon_2Button", false);
					// インスタンスを初期化
					popup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
						string.Format(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_buy_ticket_body"), AppConfig.CautionTextColor),
						new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_buy_ticket_button"), () => { DeltaUtility.OpenUrl(data.ticketUrl); }),
						new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"))
					);
				}
			}
		}

		/// <summary> フォルダをクリックした </summary>
		public void OnClickNodeFolder(int _index, NodeAreaGridScrollData data)
		{
			folderContentInfo.gridScroll.Clear();
			folderContentInfo.title.text = data.eventAreaInfo.name;
			// The folder grid shows the nodes grouped by AreaList, numbered from 0. The title is
			// the folder key held in the synthetic node's name.
			folderContentInfo.gridScroll.Initialize(data.folderDatas, folderContentInfo.selectIndex, folderContentInfo.specifiedType);

			//予約券一覧の背景オブジェクトを非表示にしておく
			ticketContentInfo.root.gameObject.SetActive(false);
			areaContentInfo.root.gameObject.SetActive(false);
			folderContentInfo.root.gameObject.SetActive(true);
		}

		/// <summary> 絞り込みボタンがクリックされた </summary>
		public void FilterPopup()
		{
		}

		/// <summary> 並び替えボタンがクリックされた </summary>
		public void SortPopup()
		{
		}

		/// <summary> 戻る </summary>
		private void Return()
		{
			// After a purchase prompt, the menu is rebuilt through Initialize so newly bought
			// tickets can appear. The ticket panel is shown afterwards in either case.
			if (isMultipleTicketBuy_)
			{
				initialized_ = false;
				Initialize(false);
			}
			ticketContentInfo.root.gameObject.SetActive(true);
			areaContentInfo.root.gameObject.SetActive(false);
		}

		/// <summary> 予約券使用画面から一覧画面に戻る </summary>
		private void NodesFromParallelReturn()
		{
			// Goes back from the parallel room list to the area list. The parallel grid keeps its
			// nodes until cleared.
			areaContentInfo.root.gameObject.SetActive(true);
			parallelAreaContentInfo.root.gameObject.SetActive(false);
		}

		/// <summary> フォルダ一覧からイベント券一覧へ戻る </summary>
		private void FolderReturn()
		{
			// Goes back from the folder list to the area list.
			ticketContentInfo.root.gameObject.SetActive(false);
			areaContentInfo.root.gameObject.SetActive(true);
			folderContentInfo.root.gameObject.SetActive(false);
		}

		private void GetRoomJoinInfo()
		{
			// Returns early until 60 seconds have passed on the measurer.
			if (!roomJoinInfoTimeMeasurer_.HasPassed(RoomJoinInfoUpdateTimeSec))
			{
				return;
			}

			// The measurer is reset before the request is sent, so an error response also waits a
			// full interval before the next try.
			roomJoinInfoTimeMeasurer_.Reset();

			if (SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo != null && SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom)
			{
				var param = RoomJoinInfoListContainer.GetRequestData(SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo.eventId.ToString());
				SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("room/join_info_list", WebRequestManager.ReceiveType.Json, param,
					() =>
					{
						RoomJoinInfoListResponse response = RoomJoinInfoListContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
						if (response.__bas.result == "OK")
						{
							if (response.__dat.roomJoinInfos != null)
							{
								// Checked again inside the callback because the user may have left
								// the room, or the ticket may have changed, while waiting.
								if (SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo != null && SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom)
								{
									var areaList = SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo.eventAreaInfos;
									if (areaList != null)
									{
										// Each room is matched against every area by id, and the
										// counts are written into the shared EventAreaInfo
										// objects. The area grid nodes built by AreaList hold
										// these same objects.
										foreach (RoomJoinInfo roomJoinInfo in response.__dat.roomJoinInfos)
										{
											foreach (EventAreaInfo eventAreaInfo in areaList)
											{
												//予約券一覧のルームIDとサーバから受け取った参加者数を格納しているルームIDが一致していたら...
												if (eventAreaInfo.id == roomJoinInfo.roomId)
												{
													//参加人数を予約券一覧に格納
													eventAreaInfo.joinNum = roomJoinInfo.roomJoinNum;
													eventAreaInfo.joinRealNum = roomJoinInfo.roomJoinRealNum;
													eventAreaInfo.joinMax = roomJoinInfo.roomJoinMaxNum;
												}
											}
										}
									}
								}
							}
						}
						else
						{
							ErrorPopup.CreateTypeAPI(response.__err.errMsg, response.__err.errCode);
						}
					});
			}
		}

		public void ParallelRoomJoinInfo(NodeAreaGridScrollData data)
		{
			// Resetting here makes the next GetRoomJoinInfo call wait another 60 seconds after
			// this request.
			roomJoinInfoTimeMeasurer_.Reset();

			// Reads the stored ticket without a null check, so a ticket must already be set by
			// CreateAreaList or by the in-room state.
			var param = RoomJoinInfoListContainer.GetRequestData(SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo.eventId.ToString());
			// Created outside the callback and filled inside it, only for the clicked parallel
			// area.
			List<ParallelAreaGridScrollData> dataList = new List<ParallelAreaGridScrollData>();
			SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("room/join_info_list", WebRequestManager.ReceiveType.Json, param,
				() =>
				{
					RoomJoinInfoListResponse response = RoomJoinInfoListContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
					if (response.__bas.result == "OK")
					{
						if (response.__dat.roomJoinInfos != null)
						{
							var areaList = SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo.eventAreaInfos;
							if (areaList != null)
							{
								foreach (RoomJoinInfo roomJoinInfo in response.__dat.roomJoinInfos)
								{
									foreach (EventAreaInfo eventAreaInfo in areaList)
									{
										//予約券一覧のルームIDとサーバから受け取った参加者数を格納しているルームIDが一致していたら...
										if (eventAreaInfo.id == roomJoinInfo.roomId)
										{
											//入場可能人数を予約券一覧に格納
											eventAreaInfo.joinMax = roomJoinInfo.roomJoinMaxNum;

											//並列ルーム券でクリックした予約券とIDが一致していたら
											if (eventAreaInfo.isParallel && eventAreaInfo.id == data.eventAreaInfo.id)
											{
												eventAreaInfo.parallelInfos = roomJoinInfo.parallelInfos;

												// Each parallelInfos entry becomes one node with an
												// id equal to its index, and every node shares the
												// same EventAreaInfo.
												for (int i = 0; i < eventAreaInfo.parallelInfos.Length; ++i)
												{
													ParallelAreaGridScrollData _data = new ParallelAreaGridScrollData();
													_data.eventAreaInfo = eventAreaInfo;
													_data.id = (uint)i;
													_data.mSelectCellDlg = new ParallelAreaGridScrollData.SelectCellDlg(OnClickParallelArea);
													_data.ticketUrl = SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo.ticketURL;
													dataList.Add(_data);
													if (_data.eventAreaInfo.parallelInfos[i].parallelObj != null)
													{
														_data.eventAreaInfo.parallelInfos[i].parallelObj.SetActive(true);
													}
												}
												// The panel switch and title happen only when the
												// clicked area appears in the response. If it does
												// not appear, the area panel stays visible.
												areaContentInfo.root.gameObject.SetActive(false);
												parallelAreaContentInfo.root.gameObject.SetActive(true);
												string ticketName = SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo.name;
												ticketName += rightArrow + data.eventAreaInfo.name + parallelText;
												parallelAreaContentInfo.title.text = ticketName;
												parallelAreaContentInfo.gridScroll.Initialize(dataList, parallelAreaContentInfo.selectIndex, parallelAreaContentInfo.specifiedType);
											}

										}
									}
								}
							}
						}
					}
					else
					{
						ErrorPopup.CreateTypeAPI(response.__err.errMsg, response.__err.errCode);
					}

					// Set after both OK and error responses. It marks that the reply arrived, not
					// that a list was built.
					isEndInitParallelList_ = true;
				});
		}
	}
}
