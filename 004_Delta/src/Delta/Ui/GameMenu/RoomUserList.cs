/*
 * Builds the room's user grid from RoomInfoManager data: staff who are present come first, then
 * the remaining non-blocked users, and an optional name search can narrow the list. Initialize
 * fetches room info and then user info before building, while UpdateList and the refresh button
 * fetch only user info. The refresh button goes through a coroutine that fetches once and then
 * keeps the button disabled for 30 seconds. PopupOpen and PopupClose manage that coroutine and
 * clear the search field. Taps either open a profile or hand the chosen uuid to a PopupAreaMember,
 * depending on profilePopupMode.
 */
using UnityEngine;
using UnityEngine.UI;
using NORMEREL.ReuseScroll;

using Delta.Network;
using Delta.Network.Container;
using Delta.Ui.Common;
using Delta.Core;
using Delta.Core.Utility;
using Delta.Core.Language;
using Delta.Device;
using System;
using System.Collections;
using System.Globalization;
using System.Collections.Generic;

namespace Delta.Ui.GameMenu
{
public class RoomUserList : MenuBase
{
	[SerializeField]
	private Text roomJoinNumInfo = null;

	[SerializeField]
	private ProfileSmallGridScrollView gridScroll = null;
	[SerializeField]
	private Button updateBtn = null;

	/// <summary>
	/// The array is indexed by the TEXT_UI_ROOMUSERLIST enum, and Start passes the enum's names in
	/// the same order, so entries must stay aligned with that enum.
	/// </summary>
	[SerializeField, EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_ROOMUSERLIST))]
	private Text[] localizeTexts = null;
	/// <summary>
	/// Holds the current cooldown iterator so that PopupClose can stop it and PopupOpen can tell
	/// whether one exists.
	/// </summary>
	private IEnumerator coroutine;

	//EX.0375追加
	private const int DirectAccessUserMax = 10;//1部屋におけるDirectAccessの最大人数
	private const float DirectAccessDistance = 5f; //DirectAccessを取る距離

	[Header("ブース検索テキスト")]
	//EX.0375追加
	[SerializeField]
	private Text boothSearchText = null;

	[Header("検索フォーム格納用")]
	//EX.0375追加
	[SerializeField]
	private InputField ifMessage = null;

	[Header("ユーザー検索ボタン格納用")]
	//EX.0375追加
	[SerializeField]
	private UiColliderCallbacker searchButton = null;

	[Header("ユーザーが0人の際に表示するテキスト")]
	//23.0628.1003追加
	[SerializeField]
	private Text notice = null;

	//EX.0395
	private bool searchflag = false;


	/// <summary>
	/// In the request modes, a tap selects a user for popupAreaMember instead of opening a profile.
	/// </summary>
	private ProfilePopup.Mode profilePopupMode_ = ProfilePopup.Mode.Normal;
	public ProfilePopup.Mode profilePopupMode
	{
		get { return profilePopupMode_; }
		set { profilePopupMode_ = value; }
	}

	private PopupAreaMember popupAreaMember_ = null;
	public PopupAreaMember popupAreaMember
	{
		get { return popupAreaMember_; }
		set { popupAreaMember_ = value; }
	}

	private void Start()
	{
		//23.0922.0924 ローカライズ処理抜け
		Singleton<LocalizeTextManager>.Instance.SetUITexts(transform,localizeTexts
		, System.Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_ROOMUSERLIST)));

		//EX.0375追加
		if (searchButton != null)
		{
			//AddがなくてもonEvent呼ばれる文書より
			searchButton.Callback = OnSearchClick;
		}
		else
		{
			Debug.Log("RoomUserList.cs Start() : searchButtonがNullになっています。");
		}
	}

	void Update()
	{
		// The focus check runs every frame while the object is active. It registers the
		// "UserListSearch" key with MoveController's stacker while the search field has focus and
		// removes it as soon as focus is lost.
		if (ifMessage != null
			&& gameObject.activeSelf
			)
		{

			if (ifMessage.isFocused)
			{
				SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Add("UserListSearch");
			}
			else
			{
				SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Remove("UserListSearch");
			}
		}
		else
		{
			if (ifMessage == null)
			{
				Debug.Log("RoomUserList.cs Update() : ifMessageがNullになっています。");
			}
		}
	}

	/// <summary>
	/// The callbacks chain so CreateMenu runs only after room info and then user info have both
	/// been fetched.
	/// </summary>
	public override void Initialize(string option = null)
	{
		//EX.0343修正 roomUserlistから部屋数を取れるように修正

			SingletonMonoBehaviour<RoomInfoManager>.Instance.GetRoomInfoFromAPI(
				() => SingletonMonoBehaviour<RoomInfoManager>.Instance.GetUserInfoFromAPI(() => CreateMenu())
			);

	}

	//EX.0373追加
	//クイックメニューから開かれたときの処理
	public void PopupOpen()
    {
		// The button is re-enabled first. If a cooldown iterator is still stored, it is started
		// again rather than replaced, so no new fetch is issued. Otherwise a click is simulated,
		// which fetches users and starts a fresh 30 second lock.
		updateBtn.interactable = true;
		if (coroutine != null)
		{
			StartCoroutine(coroutine);
		}
		else
		{
			OnUpdateBtnClick(updateBtn);
		}



		if (ifMessage != null
	&& gameObject.activeSelf
					)
		{
			// Each open starts with an empty search field.
			ifMessage.text = "";
		}
		else
		{
			if (ifMessage == null)
			{
				Debug.Log("RoomUserList.cs OnEnable() : ifMessageがNullになっています。");
			}
		}
	}

	//EX.0373追加
	//クイックメニューから閉じられたときの処理
	public void PopupClose()
    {
		if (coroutine != null)
		{
			// Stopping and nulling the iterator means the next PopupOpen takes the
			// OnUpdateBtnClick path and fetches fresh data.
			StopCoroutine(coroutine);
			coroutine = null;
		}

		if (ifMessage != null
	&& gameObject.activeSelf
					)
		{
			ifMessage.text = "";
		}
		else
		{
			if (ifMessage == null)
			{
				Debug.Log("RoomUserList.cs OnDisable() : ifMessageがNullになっています。");
			}
		}
	}

	public override void Close()
	{
		ClearData();
	}

	public void UpdateList()
	{
		// ルームメニューズは必ず部屋にいるので再チェック処理を超省略
		SingletonMonoBehaviour<RoomInfoManager>.Instance.GetUserInfoFromAPI(() => CreateMenu());
	}

	private void CreateHeader()
	{
		if (roomJoinNumInfo != null && SingletonMonoBehaviour<RoomInfoManager>.Instance.roomInfo != null)
		{
			roomJoinNumInfo.text = SingletonMonoBehaviour<RoomInfoManager>.Instance.roomInfo.roomJoinRealNum.ToString()
				+ "／"
				+ SingletonMonoBehaviour<RoomInfoManager>.Instance.roomInfo.roomJoinMaxNum.ToString();
		}
	}

	//EX.0375追加
	//ユーザー検索ボタンを押した時の処理
	private void OnSearchClick()
	{
		// The flag makes the next CreateMenu apply the search filter once; UserListSearch clears
		// it, so later refreshes show the full list again.
		searchflag = true;
		CreateMenu();
	}

	//EX.0375追加
	//ユーザーリスト置き換え用 
	private void UserListSearch(ref List<ProfileSmallGridScrollData> nodeList)
	{
		if (nodeList == null)
		{
			Debug.Log("RoomUserList.cs UserListSearch() : nodeListがNullになっています。");
			return;
		}

		if (searchflag)
		{
			searchflag = false;
			var DummyList = new List<ProfileSmallGridScrollData>();
			CompareInfo PositioningSymbol = CultureInfo.CurrentCulture.CompareInfo;
			string BoothTextStr = "";
			if (boothSearchText != null)
			{
				// The search text is read from boothSearchText. An empty string keeps every row.
				BoothTextStr = boothSearchText?.text ?? "";
			}
			else
			{
				Debug.Log("RoomUserList.cs UserListSearch() : boothSearchTextがNullになっています。");
			}

			for (int i = 0; i < nodeList.Count; ++i)
			{
				// A row matches if its name contains the text in an ordinal case-sensitive,
				// ordinal case-insensitive or current-culture case-insensitive comparison; for
				// example "abc" matches the name "xABCx" through the case-insensitive checks.
				if (BoothTextStr == "" || nodeList[i].uiInfo.name.Contains(BoothTextStr) || nodeList[i].uiInfo.name.IndexOf(BoothTextStr, StringComparison.OrdinalIgnoreCase) >= 0 || PositioningSymbol.IndexOf(nodeList[i].uiInfo.name, BoothTextStr, CompareOptions.IgnoreCase) >= 0)
				{
					DummyList.Add(nodeList[i]);
				}
			}

			nodeList = DummyList;
		}

		if (notice == null)
		{
			Debug.Log("RoomUserList.cs UserListSearch() : noticeがNullになっています。");
			// Filtering has already happened at this point, so a missing notice only skips the
			// empty-list indicator.
			return;
		}

		// The notice appears for an empty result, whether the room has no users or the search
		// matched none.
		if (nodeList.Count <= 0)
		{
			notice.gameObject.SetActive(true);
		}
		else
		{
			notice.gameObject.SetActive(false);
		}
	}

	private void CreateMenu()
	{
		ClearData();

		List<ProfileSmallGridScrollData> nodeList = new List<ProfileSmallGridScrollData>();

		//EX.0275 ソート最適化のためにコピーを持つ
		List<RoomUserinfo> roomUserList = new List<RoomUserinfo>(SingletonMonoBehaviour<RoomInfoManager>.Instance.joinUserList);

		//EX.0278 14.ルームユーザー一覧で元スタッフがスタッフリストに入る不具合に対処
		//スタッフを一時保管して、ルームユーザーリストから削除する。
		List<RoomUserinfo> staffList = new List<RoomUserinfo>();


		//0211OMG スタッフ一覧メニューを生成
		//EX.0275 このときにジョインリストからとってくるのではなく、キャラクターのリストからとってきてどちらに有無を判定する
		//これをしないと、スタッフアカウントでは遷移を待たずにスタッフ数が下がったように見えてしまう
		int staffCountFromRoomUserList = 0; //EX.0278 ルームユーザー一覧中にスタッフがいた回数記憶する
		// Staff rows are built from staffInfos and matched against the room list by character
		// uuid, so only staff present in the room get a row.
		foreach (StaffInfo staffInfo in SingletonMonoBehaviour<RoomInfoManager>.Instance.staffInfos)
		{
			//EX.0261 消費アバ0の場合はスタッフ部屋の「スタッフ」というジャンルを付けるので対象からはずす
			if (staffInfo.gradeId == StaffInfo.GradeId.Exhibitor)
			{
				foreach (RoomUserinfo roomUserinfo in roomUserList)
				{
					//ジョインリストと同一であるなら、回数に数える
					if (roomUserinfo.characterUuid == staffInfo.uuid)
					{
						staffCountFromRoomUserList++;
                        break;
					}
				}

				//一覧には表示せず次の人へ。
				continue;
			}

			ProfileSmallGridScrollData nodeData = new ProfileSmallGridScrollData();
			nodeData.uiInfo = new NodeProfileSmall.ProfileInfo();
			nodeData.uiInfo.name = staffInfo.name;
			nodeData.uiInfo.uuId = staffInfo.uuid;
			nodeData.uiInfo.isOfficial = false;
			nodeData.uiInfo.isOnline = false;
			nodeData.selectFunc = OnSelect;

			//自分がスタッフルーム入った時専用の分岐、ランドマーク肥大化防止のためColor変数は使用しない
			foreach (RoomUserinfo roomUserinfo in roomUserList)
			{
				if (roomUserinfo.characterUuid == staffInfo.uuid)
				{
					//23.0726.1037修正 消費アバが0以上でなければスタッフと認識しないように修正
					if (staffInfo.gradeId != 0)
					{
						staffCountFromRoomUserList++;
					}

					//EX.0342追加
					//名前の取得方法を修正
					if (roomUserinfo.name != null)
					{
						nodeData.uiInfo.name = roomUserinfo.name;
					}

					staffList.Add(roomUserinfo);
					nodeData.uiInfo.isOnline = true;
					break;
				}
			}

			//ExpoMode0.1.0034 自分がルーム内にいないとき
			if(!nodeData.uiInfo.isOnline)//大きいルーム内でスタッフだけ表示させるの防止
            {
				continue;
            }

			nodeList.Add(nodeData);
		}

		//EX.0275 ヘッダーは実際の数を表示
		if (roomJoinNumInfo != null && SingletonMonoBehaviour<RoomInfoManager>.Instance.roomInfo != null)
		{
			// The header counts every joined user, including staff and blocked users, not the
			// number of rows shown.
			roomJoinNumInfo.text =  
				SingletonMonoBehaviour<RoomInfoManager>.Instance.joinUserList.Count.ToString()
												+ "／"
												+ SingletonMonoBehaviour<RoomInfoManager>.Instance.roomInfo.roomJoinMaxNum.ToString();
		}

		//EX.0281 得られたスタッフリストから、リストから除くべきユーザーを照合する
		foreach (RoomUserinfo staff in staffList)
		{
			// staffList holds the same objects taken from roomUserList, so each removal finds its
			// entry and staff are not listed twice.
			roomUserList.Remove(staff);
		}

		//EX.0275 リストに元スタッフを表示しない
		foreach (RoomUserinfo roomUserinfo in roomUserList)
		{
			ProfileSmallGridScrollData nodeData = new ProfileSmallGridScrollData();
			// Blocked users get no row; the empty node created above is discarded.
			if (!roomUserinfo.isBlocked)
			{
				nodeData.uiInfo = new NodeProfileSmall.ProfileInfo();
				nodeData.uiInfo.name = roomUserinfo.name;
				nodeData.uiInfo.uuId = roomUserinfo.characterUuid;
				nodeData.uiInfo.isOfficial = roomUserinfo.isOfficial;
				nodeData.uiInfo.isOnline = roomUserinfo.isOnline;
				nodeData.selectFunc = OnSelect;

				nodeList.Add(nodeData);
			}
		}

		//EX.0375追加
		//リスト置き換え
		UserListSearch(ref nodeList);

		if (gridScroll != null)
		{
			gridScroll.Initialize(nodeList, 0, GridScrollView<ProfileSmallGridScrollCell,ProfileSmallGridScrollData>.SpecifiedPositionType.FIT);
		}
	}
	
	private void ClearData()
	{
		//EX.0121
		if (gridScroll != null)
		{
			gridScroll.ClearListView();
		}
	}

	public void OnSelect(ProfileSmallGridScrollData data)
	{
		// In the three request modes, the tapped uuid goes to popupAreaMember_ (if it is set) and
		// no profile opens; in any other mode, the profile popup opens with that mode.
		if (profilePopupMode == ProfilePopup.Mode.RequestPrivateTextChat
			|| profilePopupMode == ProfilePopup.Mode.RequestNameCard
			|| profilePopupMode == ProfilePopup.Mode.RequestPrivateVoiceChat
			)
		{
			if (popupAreaMember_ != null)
			{
				popupAreaMember_.ChangeCharacterUUID(data.uiInfo.uuId);
			}
		}
		else
		{
			// プロフィール
			ProfilePopup p = PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/Profile_user", true) as ProfilePopup;
			p.Initialize(data.uiInfo.uuId, profilePopupMode);
		}
	}

	//23.0927.0959 ユーザーリフレッシュの連打を制限する。
	//ボタンの連打制限をかける
	public void OnUpdateBtnClick(Button btn)
    {
		// The iterator is stored before it starts so PopupClose can stop it. Each click replaces
		// the stored iterator.
		coroutine = InvalidButton(btn,30);
		StartCoroutine(coroutine);
	}

	//ボタンを一定時間無効化する
	IEnumerator InvalidButton(Button btn,float waitTime)
	{
		float currentTime = 0;

		// The fetch is issued first, then the button is disabled until about waitTime seconds of
		// frame time have passed; with waitTime 30 at 60 fps that is roughly 1800 frames.
		SingletonMonoBehaviour<RoomInfoManager>.Instance.GetUserInfoFromAPI(() => CreateMenu());
		btn.interactable = false;
		while (currentTime < waitTime)
		{
			currentTime += Time.deltaTime;
			yield return null;
		}

		btn.interactable = true;
	}

	//23.1101.1054
	public void UpdateUserBaseInfoDisplay(string uuid = null)
    {
        if (gridScroll != null)
        {
			gridScroll.UpdateUserBaseInfoDisplay(uuid);
        }
    }
}

}
