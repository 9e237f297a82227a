/*
 * Holds the client-side state of the room the player has joined and keeps it in sync with the web
 * API. Initialize tears down per-area managers and voice state, clears roomInfo, then requests
 * room/info; only a successful response sets roomInfo and rebuilds the staff list from it.
 * GetUserInfoFromAPI refreshes the member list from room/user_list at most once per 30 seconds
 * unless forced, and otherwise serves the cached list. Every frame, Update adapts the local
 * avatar's send interval to how many players are nearby, but only in large event areas. Staff and
 * user lookups here are linear searches by UUID.
 */
using Delta.Avatar;
using Delta.Ui.GameMenu;
using Delta.Core.GameTime;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using Delta.Network.RealTime;
using Delta.Ui.Common;
using Delta.Ui.Common.Loading;
using Delta.Ui.GameMenu.ShareContent;
using Delta.Ui.World;
using Delta.VtClient;
using Delta.VtClient.Gimmick;
using System;
using System.Collections;
using System.Collections.Generic;
using Delta.Device;
using IwSdk.Common.Constant;
using UnityEngine;

/// <summary>
/// ルーム情報管理を行うクラス
/// </summary>
public class RoomInfoManager : SingletonMonoBehaviour<RoomInfoManager>
{
	// 現在のルームにいるユーザー一覧
	public List<RoomUserinfo> joinUserList
	{
		get { return joinUserList_; }
		private set { joinUserList_ = value; }
	}
	private List<RoomUserinfo> joinUserList_ = new List<RoomUserinfo>();
	/// <summary>
	/// Game Unix time of the last change to the member list; it is updated by a server refresh,
	/// DeleteJoinUser or AddJoinUser.
	/// </summary>
	private long joinUserListUpdateTime_ = 0;

	//ユーザー一覧更新時間（これより古いデータが来たら無視する）
	public long joinUserListUpdateTime
	{
		get { return joinUserListUpdateTime_; }
		private set { joinUserListUpdateTime_ = value; }
	}

	// 現在のルームの情報
	private RoomInfo roomInfo_ = null;
	/// <summary>
	/// A null value means no room is entered (see IsEnteredRoom); roomInfo is set only by a
	/// successful room/info response.
	/// </summary>
	public RoomInfo roomInfo
	{
		get { return roomInfo_; }
		set { roomInfo_ = value; }
	}

	//現在のルームのスタッフ情報
	public List<StaffInfo> staffInfos = new List<StaffInfo>();

	[Header("現在のワールドのイベントエリア情報")]
	public EventAreaInfo _nowEventAreaInfo = null;

	/// <summary>
	/// 権限タイプ
	/// </summary>
	public enum AuthorityType
	{
		Host,
		Guest,
		Public,
		None,
	}

	[Header("パラレルエリア移動設定遷移時のフラグ")]
	public bool parallelAreaMoveFlag = false;

	[Header("パラレルエリア移動設定時のパラレルID")]
	public int nextParallelID = 0;

	/// <summary>
	/// Game Unix time before which GetUserInfoFromAPI uses the cached list unless forced; 0 lets
	/// the next call query the server at once.
	/// </summary>
	public long canNextWebQueryTime = 0;
	public const long  INTERVAL_QUERY_TIME_SEC = 30; //ユーザー一覧取得間隔

	/// <summary>
	/// 年齢確認ルーム中かどうか
	/// false:通常（年齢確認外）ルーム
	/// true :年齢確認ルーム
	/// </summary>
	public bool ageLimitRoomFlag {
		get { return ageLimitRoomFlag_; }
		set { ageLimitRoomFlag_ = value; }
	}
	private bool ageLimitRoomFlag_ = false;

	/// <summary>
	/// 現在ルームにワールド参加中か
	/// </summary>
	public bool IsEnteredRoom {
		get {
			if (roomInfo == null) {
				return false;
			}
			return true;
		}
	}
	
	/// <summary>
	/// ルームとの接続を初期化通信処理
	/// 会議室→他のルームに移動されたときなど
	/// </summary>
	public void Initialize() {

		// 接続の開始
		if (
			AppConfig.StayConnectedToPrivateVoiceChat
			&& cyvevik.MMVVEngineManager.Instance.loginState ==
			   cyvevik.MMVVEngineManager.LoginState.LoggedIn
		) {
			// When configured to stay connected and already logged in, only the area-move
			// disconnect runs; otherwise it does a full logout and clears private voice chat
			// state.
			MMVVServiceManager.Instance.DisconnectForMoveBetweenAreas();
		} else {
			MMVVServiceManager.Instance.Logout();
			PrivateVoiceChatManager.Instance.Clear();
		}
		Delta.Ui.GameMenu.PrivateInfomationManager.Instance.Clear();
		AppConfig.Instance.SetVoiceChatBroadcast(AppConfig.VoiceChatBroadcast.Normal3D);
		MainMenu.Instance.badgeManager.Clear();
		// With the timer at 0, the first frame that passes the checks in UpdateSendTimeThreshold
		// recomputes the density straight away.
		ResetSendTimeThreshold();

		// Any existing DistantSymbolManager is destroyed first, so Initialize always sets up a
		// fresh one.
		if(DistantSymbolManager.HasInstance){
			DistantSymbolManager.Instance.Destroy();
		}
		DistantSymbolManager.Instance.Initialize();

		if (Delta.PrivateSpeakArea.PrivateSpeakAreaManager.HasInstance) {
			Delta.PrivateSpeakArea.PrivateSpeakAreaManager.Instance.Destroy();
		}

		if(ShareContentManager.HasInstance) {
			ShareContentManager.Instance.Destroy();
		}

		// エリア表示初期化
		roomInfo = null;

		// Runs only after an OK response has set roomInfo; it rebuilds staffInfos from
		// roomInfo.staffCharacters, casting the integer role and grade to the StaffInfo enums.
		GetRoomInfoFromAPI(() => {
			ClearStaffInfos();
			foreach (StaffCharacter staff in roomInfo.staffCharacters)
			{
				AddStaffInfos(new StaffInfo((StaffInfo.RoleId)staff.role, (StaffInfo.GradeId)staff.grade, staff.uuid, staff.name));
			}

			//ブリッジギミック管理にワールド権限情報を通知する
			IW_BridgeGimmick.instance.WorldAuthorityAreaCheck();

			//スタッフが立ち入りエリア内にいたら、ギミック編集UIを表示する
			if (AppConfig.IsCloudGaming)
			{
				HUDBottom.Instance.SetDispGimmickEdit(false);
			}
			else
			{
				switch ((StaffInfo.GradeId)ShareContentManager.Instance.GetMyGradeIdByMySelf())
				{
					case StaffInfo.GradeId.Exhibitor:
					case StaffInfo.GradeId.Staff:
					case StaffInfo.GradeId.Owner:
					case StaffInfo.GradeId.Master:
						HUDBottom.Instance.SetDispGimmickEdit(true);
						break;
					default:
						HUDBottom.Instance.SetDispGimmickEdit(false);
						break;
				}
			}
			IW_BridgeGimmick.instance.WorldChangesInfo = roomInfo.parallelWarpGimmics;

		});

		// Set as soon as the request has been started, so the next GetUserInfoFromAPI queries the
		// server without waiting out the interval.
		canNextWebQueryTime = 0;
	}

	// Update is called once per frame
	void Update () {
		UpdateSendTimeThreshold();
	}

	/// <summary>
	/// ユーザー一覧取得
	/// </summary>
	/// <param name="success">成功時のコールバック処理</param>
	/// <param name="failed">失敗時のコールバック処理</param>
	/// <param name="forceflag">trueになっていたら、強制的に問い合わせを行う</param>
	public void GetUserInfoFromAPI(Action success = null,Action failed = null,bool forceflag = false)
	{
		// With no joined room UUID, the method returns without calling either callback.
		string roomUuid = UserInfoManager.Instance.UserInfo.JoinRoomInfo.roomUuid;
		if (string.IsNullOrEmpty(roomUuid))
			return;


		// Example: a request started at time 1000 sets canNextWebQueryTime to 1030. An unforced
		// call at 1015 takes the cached branch, and a call at 1030 or later queries the server.
		if (forceflag || GameTimeManager.Instance.GetGameUnixTime() >= canNextWebQueryTime) {

			BaseRequestData itemRequestData = RoomUserListContainer.GetRequestData(roomUuid);
			WebRequestManager.Instance.StartRequest(
				"room/user_list",
				WebRequestManager.ReceiveType.Json,
				itemRequestData,
				() => {
					RoomUserListResponse userlistResponse = RoomUserListContainer.GetResponse(WebRequestManager.Instance.JsonText);
					if (userlistResponse.__bas.result == "OK") {
						// Filtering works on a copy, so removing entries does not change the list
						// being enumerated.
						List<RoomUserinfo> tmpUserList = new List<RoomUserinfo>(userlistResponse.__dat.characterList);
						foreach (RoomUserinfo user in userlistResponse.__dat.characterList) {
							// Entries whose avatarBinaryCode equals this exact literal are
							// dropped; every other entry is kept.
							if (user.avatarBinaryCode != "avt_99999999-9999-9999-9999-999999999999") {
							}
							else {
								tmpUserList.Remove(user);
							}

						}
						// The list is replaced with a new instance, so callers holding the old
						// list reference do not see later changes.
						joinUserList = new List<RoomUserinfo>(tmpUserList);
						joinUserListUpdateTime = GameTimeManager.Instance.GetGameUnixTime();
						Delta.Ui.World.RoomManager.UpdateNearCastRange();
						// Stacked names are discarded only after a fresh server list arrives,
						// because the cached branch overlays them on the list.
						stackUserList.Clear();
						success?.Invoke();

					}
					else {
						UnityEngine.Debug.Log("ルームプレイヤー情報取得に失敗:" + UserInfoManager.Instance.UserInfo.JoinRoomInfo.roomName);
						failed?.Invoke();
					}
				}
			);
			// The interval starts when the request is issued, not when it returns, so it also
			// applies after a failed response.
			canNextWebQueryTime = GameTimeManager.Instance.GetGameUnixTime() + INTERVAL_QUERY_TIME_SEC;
		}  else {
			// The cached branch filters the same avatar code again, then overlays names from
			// stackUserList; if several stack entries share a UUID, the last one wins.
			var tmpUserList2 = new List<RoomUserinfo>(joinUserList);
			foreach (RoomUserinfo user2 in joinUserList) {
				if (user2.avatarBinaryCode != "avt_99999999-9999-9999-9999-999999999999") {
				}
				else {
					tmpUserList2.Remove(user2);
				}

			}

			joinUserList = tmpUserList2;
			for (int idx = 0; idx < joinUserList.Count; idx++) {
				foreach (StackUserElement user2 in stackUserList) {
					if (joinUserList[idx].characterUuid == user2.useruuid) {
						joinUserList[idx].name = user2.username;
					}
				}
			}
			success?.Invoke();

		}
	}
	/// <summary>
	/// ルーム情報取得
	/// </summary>
	/// <param name="success">成功時のコールバック処理</param>
	/// <param name="failed">失敗時のコールバック処理</param>
	public void GetRoomInfoFromAPI(Action success = null, Action failed = null)
	{
		string roomUuid = UserInfoManager.Instance.UserInfo.JoinRoomInfo.roomUuid;
		if (string.IsNullOrEmpty(roomUuid))
			return;
		BaseRequestData itemRequestData = RoomInfoContainer.GetRequestData(roomUuid,"");
		WebRequestManager.Instance.StartRequest(
			"room/info",
			WebRequestManager.ReceiveType.Json,
			itemRequestData,
			() => {
				RoomInfoResponse roomInfoResponse = RoomInfoContainer.GetResponse(WebRequestManager.Instance.JsonText);
				if (roomInfoResponse.__bas.result == "OK") {
					roomInfo = roomInfoResponse.__dat.room;

					{
						// 案内タテ(新規ワールド立入時表示タイプ)
						{
							string text = roomInfo.attentionMessage;
							if (!string.IsNullOrEmpty(text)) {
								// "/all notoast " is tested before "/all " because a text with the
								// longer prefix also starts with the shorter one. Example: "/all
								// notoast Hi" becomes "Hi" with noToastCheck true, so no toast is
								// shown. Text with no prefix keeps the previous noToastCheck.
								if (text.StartsWith("/all notoast ")) {
									text = text.Replace("/all notoast ", "");
									AttentionManager.Instance.noToastCheck = true;
								}
								else if (text.StartsWith("/eventall notoast ")) {
									text = text.Replace("/eventall notoast ", "");
									AttentionManager.Instance.noToastCheck = true;
								}
								else if (text.StartsWith("/all ")) {
									text = text.Replace("/all ", "");
									AttentionManager.Instance.noToastCheck = false;
								}
								else if (text.StartsWith("/eventall ")) {
									text = text.Replace("/eventall ", "");
									AttentionManager.Instance.noToastCheck = false;
								}

								// A toast is queued only if the text is not blank once spaces are
								// removed.
								if (!AttentionManager.Instance.noToastCheck && ToastMessageManager.HasInstance) {
									if (!string.IsNullOrEmpty(text.Replace(" ", ""))) {
										StartCoroutine(ShowToastMessage(text));
									}
								}
							}

							// The attention text is set even when it is null or empty.
							AttentionManager.Instance.SetText(AttentionManager.TextId.System, text);
						}
					}

					// ルームの3Dボイス可否を反映する
					RoomAllowData moveData = MoveManager.Instance.roomAllowData;
					// The 3D voice setting comes from MoveManager's roomAllowData, not from this
					// response, and is left unchanged when that data is null.
					if (moveData != null) {
						MMVVServiceManager.Instance.is3dVoiceDisabled = moveData.is3dVoiceDisabled;
					}

					success?.Invoke();
				}
				else {
					UnityEngine.Debug.Log("ルーム情報取得に失敗:" + UserInfoManager.Instance.UserInfo.JoinRoomInfo.roomName);
					failed?.Invoke();
				}
			}
		);
	}

	/// <summary>
	/// Waits frame by frame while a LoadManager instance exists, then shows the toast with 10f as
	/// the second argument.
	/// </summary>
	IEnumerator ShowToastMessage(string msg) {
		while(LoadManager.HasInstance) {
			yield return null;
		}
		ToastMessageManager.Instance.Show(msg, 10f);
	}

	/// <summary>
	/// プレイヤーネーム更新
	/// </summary>
	/// <param name="character_uuid"></param>
	/// <param name="character_name"></param>
	public void UpdateName(string character_uuid, string character_name)
	{
		// Renames the matching staff entry and the matching member entry; either one may be
		// absent.
		StaffInfo staffInfo = GetStaffInfo(character_uuid);
		if (staffInfo != null) {
			staffInfo.name = character_name;
		}
		RoomUserinfo roomUserinfo = GetRoomUserinfo(character_uuid);
		if (roomUserinfo != null) {
			roomUserinfo.name = character_name;
		}
	}

	/// <summary>
	/// joinUserListに同じuuidが存在するか
	/// </summary>
	/// <param name="uuid"></param>
	/// <returns></returns>
	public bool IsExistJoinUser(string uuid)
	{
		if (GetRoomUserinfo(uuid) != null) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// 同じuuidのユーザー情報を取得
	/// </summary>
	/// <param name="uuid">キャラクターUUID</param>
	/// <returns>ユーザー情報</returns>
	public RoomUserinfo GetRoomUserinfo(string uuid)
	{
		var userinfo = joinUserList.Find(s => s.characterUuid == uuid);
		if (userinfo != null) {
			return userinfo;
		}
		return null;
	}

	public RoomUserinfo GetRoomUserinfo(uint appUserIntId)
	{
		// Matches by comparing the characterUuid's string hash code with appUserIntId cast to int;
		// for example, 0xFFFFFFFF compares as -1.
		var userinfo = joinUserList.Find(s => s.characterUuid.GetHashCode() == (int)appUserIntId);
		if (userinfo != null) {
			return userinfo;
		}
		return null;
	}

	/// <summary>
	/// joinUserListに同じuuidが存在したら削除する
	/// </summary>
	/// <param name="uuid"></param>
	public void DeleteJoinUser(string uuid)
	{
		var userinfo = joinUserList.Find(s => s.characterUuid == uuid);
		if (userinfo != null) {
			joinUserList.Remove(userinfo);
			// The timestamp changes only when an entry is actually removed.
			joinUserListUpdateTime = GameTimeManager.Instance.GetGameUnixTime();
		}
	}

	/// <summary>
	/// joinUserListに同じuuidが存在しなかったら加える
	/// </summary>
	/// <param name="roomUserinfo"></param>
	public void AddJoinUser(RoomUserinfo roomUserinfo)
	{
		// A duplicate characterUuid is ignored and leaves the timestamp unchanged.
		if (!IsExistJoinUser(roomUserinfo.characterUuid)) {
			joinUserList.Add(roomUserinfo);
			joinUserListUpdateTime = GameTimeManager.Instance.GetGameUnixTime();
		}
	}

	/// <summary>
	/// ユーザーIDからのスタッフ権限の取得
	/// </summary>
	/// <returns>スタッフ権限</returns>
	/// <param name="uuid">ユーザーID</param>
	public StaffInfo.GradeId GetStaffGradeId(string uuid)
	{
		// A UUID that is not in staffInfos is reported as the Guest grade.
		StaffInfo info = staffInfos.Find(s => s.uuid == uuid);
		if (info == null) {
			return StaffInfo.GradeId.Guest;
		}
		return info.gradeId;
	}

	/// <summary>
	/// ユーザーIDからスタッフ情報を取得
	/// </summary>
	/// <returns>スタッフ情報</returns>
	/// <param name="uuid">ユーザーID</param>
	public StaffInfo GetStaffInfo(string uuid)
	{
		return staffInfos.Find(s => s.uuid == uuid);
	}

	/// <summary>
	/// staffInfosに同じuuidが存在するか
	/// </summary>
	/// <param name="uuid"></param>
	/// <returns></returns>
	public bool IsExistStaffInfos(string uuid)
	{
		if (staffInfos.Find(s => s.uuid == uuid) != null) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// staffInfosに同じuuidが存在しなかったら加える
	/// </summary>
	/// <param name="staffInfo"></param>
	public void AddStaffInfos(StaffInfo staffInfo)
	{
		if (!IsExistStaffInfos(staffInfo.uuid)) {
			staffInfos.Add(staffInfo);

			// Only an entry for the logged-in character refreshes the user's authority. A
			// Developer grade or a maintenance account also spawns the debug overlay, unless one
			// already exists.
			if(staffInfo.uuid == UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid) {
				//自分自身の権限が追加された場合に実行

                UserInfoManager.Instance.UserAuthorityUpdate();
				if (staffInfo.gradeId == StaffInfo.GradeId.Developer || UserInfoManager.Instance.UserInfo.LoginInfo.isMaintenanceAccount)
				{
					if (!DebugInformation2.HasInstance) {
						//デバッグ情報の追加
						GameObject.Instantiate(Resources.Load<UnityEngine.GameObject>("DebugObject/DebugInformation2"));
					}
				}

			}
		}
	}

	//staffinfosに削除を行います
	public void DeleteStaffInfos(string uuid)
	{
		StaffInfo staffinfo = staffInfos.Find(s => s.uuid == uuid);
		if (staffinfo != null) {
			staffInfos.Remove(staffinfo);

			// Removing the logged-in character's own entry also refreshes that user's authority.
			if (staffinfo.uuid == UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid) {
				//自分自身の権限が削除された場合に実行

				UserInfoManager.Instance.UserAuthorityUpdate();
			}

		}
	}

	public void ClearStaffInfos()
	{
		staffInfos?.Clear();
	}
	/// <summary>
	/// Names here are overlaid on the cached member list by GetUserInfoFromAPI and cleared after
	/// each successful server refresh.
	/// </summary>
	public List<StackUserElement> stackUserList = new List<StackUserElement>();
	public int numberInRadius10m {
		get { return numberInRadius10m_; }
	}
	private int numberInRadius10m_ = 0; // 半径10メートルの範囲内にいる人数
	public const int SendTimeThresholdUpdate_JoinMax      = 200; // この人数以上であればこのコードを使う
	public const float SendTimeThresholdUpdate_Distance   = 10f; // 半径10メートルの範囲内にいる人数をよりチェックする
	public const float SendTimeThresholdUpdateTime        = 5f; // 5秒に1回更新する

	/// <summary>
	/// Rows are ordered by descending num, and the first row whose num is at most the nearby count
	/// wins. Example: 7 nearby players skip 30 and 20 and match 5, giving a time of 1.5. The row
	/// with num 0 catches the zero case.
	/// </summary>
	private SendTimeThresholdInfo[] sendTimeThresholdInfo_ = new SendTimeThresholdInfo[]{
		new SendTimeThresholdInfo(30, 3, true),
		new SendTimeThresholdInfo(20, 2, true),
		new SendTimeThresholdInfo(5,  1.5, true),
		new SendTimeThresholdInfo(1,  1, true),
		new SendTimeThresholdInfo(0,  0.5, true),
	};
	/// <summary>
	/// One row: the minimum nearby count, the send time passed to SetSendTimeThreshold, and whether
	/// camera position and rotation are sent.
	/// </summary>
	public class SendTimeThresholdInfo{
		public int num;
		public double time;
		public bool sendCameraInfoEnabled;
		public SendTimeThresholdInfo(int num, double time, bool sendCameraInfoEnabled){
			this.num = num;
			this.time = time;
			this.sendCameraInfoEnabled = sendCameraInfoEnabled;
		}
	}
	private float sendTimeThresholdUpdateTimer_ = 0;
	private void ResetSendTimeThreshold() {
		sendTimeThresholdUpdateTimer_ = 0;
		numberInRadius10m_ = 0;
	}
	public SendTimeThresholdInfo[] sendTimeThresholdInfo {
		get { return sendTimeThresholdInfo_; }
	}
	private void UpdateSendTimeThreshold() {
		// Runs only after fade-in, when no join request is pending, when a room is entered in an
		// event area with joinMax of at least 200, and when a self avatar exists.
		if (!SingletonMonoBehaviour<IW_Bridge>.Instance.isFadeinFinishedEvent) { return; }
		if (Delta.Ui.World.RoomManager.NowRequestJoin()) { return; }
		if (!IsEnteredRoom || _nowEventAreaInfo == null || _nowEventAreaInfo.joinMax < SendTimeThresholdUpdate_JoinMax) { return; }
		if(!SingletonMonoBehaviour<NetworkPlayerManager>.HasInstance) { return; }
		MunObjSync mos = NetworkPlayerManager.Instance.SelfAvatar;
		if(mos == null) { return; }
		// A countdown by frame time: once it reaches zero or below, it resets to 5 seconds and the
		// density is recomputed.
		sendTimeThresholdUpdateTimer_ -= Time.deltaTime;
		if(0 < sendTimeThresholdUpdateTimer_) { return; }
		sendTimeThresholdUpdateTimer_ = SendTimeThresholdUpdateTime;
		int set_num = 0;
		// Counts other players that have a sync object and a distance strictly below 10.
		foreach (KeyValuePair<string, Delta.Avatar.OtherPlayer> op in OtherAvatarManager.Instance.OtherList.UserDic){
			Delta.Avatar.OtherPlayer otherPlayer = op.Value;
			if (otherPlayer == null) { continue; }
			MunObjSync otherMos = otherPlayer.SyncObj;
			if(otherMos == null) continue;
			if (otherPlayer.distance < SendTimeThresholdUpdate_Distance) {
				set_num++;
			}
		}
		foreach (SendTimeThresholdInfo info in sendTimeThresholdInfo_){
			if (set_num >= info.num) {
				mos.SetSendTimeThreshold(info.time);
				if (info.sendCameraInfoEnabled) {
					mos.sendCameraPosEnabled = true;
					mos.sendCameraRotEnabled = true;
					IKController.forceOtherPlayerToLookAtForward = false;
				}
				else {
					mos.sendCameraPosEnabled = false;
					mos.sendCameraRotEnabled = false;
					IKController.forceOtherPlayerToLookAtForward = true;
				}
				break;
			}
		}
		numberInRadius10m_ = set_num;
	}
	
	/// <summary>
	/// パラレルスタッフかを判定する
	/// </summary>
	/// <param name="character_uuid"></param>
	/// <returns></returns>
	public bool IsParallelStaff(string character_uuid)
	{
		// Returns true only if the UUID appears in roomInfo.parallelCharacters; a null roomInfo or
		// null list gives false.
		if (string.IsNullOrEmpty(character_uuid)) {
			return false;
		}
		bool is_parallel_staff = false;
		if (roomInfo != null && roomInfo.parallelCharacters != null) {
			foreach (string uuid in roomInfo.parallelCharacters) {
				if(uuid == character_uuid) {
					is_parallel_staff = true;
					break;
				}
			}
		}
		return is_parallel_staff;
	}

	/// <summary>
	/// メニュー操作可能スタッフか
	/// </summary>
	/// <param name="character_uuid"></param>
	/// <returns></returns>
	public bool IsPlayerMenuControlStaff(string character_uuid)
	{
		// The same check as IsParallelStaff, but against roomInfo.playerMenuControlCharacters.
		if (string.IsNullOrEmpty(character_uuid)) {
			return false;
		}
		bool is_parallel_staff = false;
		if (roomInfo != null && roomInfo.playerMenuControlCharacters != null) {
			foreach (string uuid in roomInfo.playerMenuControlCharacters) {
				if(uuid == character_uuid) {
					is_parallel_staff = true;
					break;
				}
			}
		}
		return is_parallel_staff;
	}

	/// <summary>
	/// 検索権限
	/// </summary>
	/// <returns>The search authority.</returns>
	/// <param name="uuid">アバターのID</param>
	public IW_AuthorityType GetSearchAuthority(string uuid)
	{

		// An empty uuid skips every check and returns the enum's default value.
		IW_AuthorityType response = default(IW_AuthorityType);

		if (uuid != "") {

			bool debugTag = false;
			bool hostTag = false;
			bool castTag = false;


			// In roomInfo.staffCharacters, role 1 sets hostTag, role 2 sets castTag, and grade 10
			// sets debugTag; the search stops at the first UUID match.
			foreach (var penetraionUser in roomInfo.staffCharacters) {
				if (uuid == penetraionUser.uuid) {

					if (penetraionUser.role == 1) {

						hostTag = true;
						
					}

					if (penetraionUser.role == 2) {

						castTag = true;

					}

					if(penetraionUser.grade == 10) {

						debugTag = true;
						break;

					}

					break;

				}
			}

			// staffInfos is checked as well, and its flags add to those found above.
			foreach (StaffInfo staffInfo in staffInfos) {
				if (uuid == staffInfo.uuid) {

					if(staffInfo.roleId == StaffInfo.RoleId.Host) {

						hostTag = true;

					}

					if(staffInfo.roleId == StaffInfo.RoleId.Cast) {

						castTag = true;
						break;

					}

					break;

				}
			}

			// Priority is Host, then Cast, then Root, then Guest. Example: an entry with role 1
			// and grade 10 yields Host.
			if (hostTag) {

				response = IW_AuthorityType.Host;

			}else if (castTag) {

				response = IW_AuthorityType.Cast;

			} else if(debugTag) {

				response = IW_AuthorityType.Root;

			}
			else{

				response = IW_AuthorityType.Guest;

			}

		}

		return response;

	}
}
