/*
 * Shows the friend, favorite or block list selected by a side tab in a profile grid. UpdateList
 * records the chosen type and starts the matching fetch; each fetch calls CreateList when its data
 * is ready. The friend and favorite fetches ask the server at most once per 30 game-time units.
 * Between server queries they rebuild characterInfoList from dictionaries cached in
 * UserInfoManager. A server reply that arrives after the tab has changed updates the cache but not
 * the visible list.
 */
using UnityEngine;
using UnityEngine.UI;
using Delta.Core;
using Delta.Core.Utility;
using Delta.Network;
using Delta.Network.RealTime;
using Delta.Ui.Common;
using Delta.Network.Container;
using Delta.Core.FileStream;
using Delta.Config;
using Delta.Avatar;
using System;
using System.Collections.Generic;
using NORMEREL.ReuseScroll;

namespace Delta.Ui.GameMenu
{
public class SocialUserList : MenuBase
{
	[SerializeField] private Text     headerNumInfo = null;
	[SerializeField] private Text     listName      = null;
	[SerializeField] private ProfileSmallGridScrollView gridScroll = null;
	[SerializeField] private Transform                  listParent = null;

	/// <summary>
	/// Holds the current tab. Fetch callbacks compare against it to discard replies meant for
	/// another tab, and CreateList uses it to decide whether blocked characters are shown.
	/// </summary>
	private UiColliderSideTabButton.Type            userListType      = UiColliderSideTabButton.Type.Friend;
	/// <summary>
	/// Holds the characters for the current tab. Each fetch replaces it with a fresh copy of the
	/// cached dictionary values, never a live view of them.
	/// </summary>
	private List<CharacterData>                     characterInfoList = new List<CharacterData>();
	
	public void UpdateList(UiColliderSideTabButton.Type type)
	{
        DeleteContent(listParent);
		Open();

		// The type is stored before the fetch, so callbacks compare against the new tab.
		userListType = type;
		
		switch (type)
		{
		case UiColliderSideTabButton.Type.Friend:
			listName.text = "フレンド一覧";
			FriendListAPI(() => CreateList());
			break;
			
		case UiColliderSideTabButton.Type.Favorite:
			listName.text = "お気に入り一覧";
			FavoriteListAPI(() => CreateList());
			break;
			
		case UiColliderSideTabButton.Type.Block:
			listName.text = "ブロック一覧";
			BlockListAPI(() => CreateList());
			break;
		}
	}

	/// <summary>
	/// Each holds the earliest game Unix time at which that list may query the server again; 0 lets
	/// the first call always query.
	/// </summary>
	private long friendCanNextWebQueryTime   = 0;
	private long favoriteCanNextWebQueryTime = 0;
	private long blockCanNextWebQueryTime    = 0;
	
	private void CreateList()
	{
		ClearList();

		// ヘッダー最大人数表示
		headerNumInfo.text = characterInfoList.Count.ToString() + "/" + "10000";	// 10000はカンスト、最大値数として

		List<ProfileSmallGridScrollData> nodeList = new List<ProfileSmallGridScrollData>();

		foreach (CharacterData character in characterInfoList)
		{
			// ブロック一覧以外でブロック中のキャラクターを除外
			if (userListType == UiColliderSideTabButton.Type.Block || character.isBlocked == false)
			{
				ProfileSmallGridScrollData nodeData = new ProfileSmallGridScrollData();
				nodeData.uiInfo = new NodeProfileSmall.ProfileInfo();
				nodeData.uiInfo.name = character.name;
				nodeData.uiInfo.uuId = character.characterUuid;
				nodeData.uiInfo.isOfficial = character.isOfficial;
				nodeData.uiInfo.isOnline = character.isOnline;
				nodeData.selectFunc  = OnSelect;

				nodeList.Add(nodeData);
			}
		}
		
		if (gridScroll != null)
		{
			gridScroll.Initialize(nodeList, 0, GridScrollView<ProfileSmallGridScrollCell,ProfileSmallGridScrollData>.SpecifiedPositionType.FIT);
		}
	}

	private void ClearList()
	{
		if (gridScroll != null)
		{
			List<ProfileSmallGridScrollData> nodeList = new List<ProfileSmallGridScrollData>();
			// Resets the grid to an empty list before new nodes are added.
			gridScroll.ResetListView(nodeList, -1, GridScrollView<ProfileSmallGridScrollCell,ProfileSmallGridScrollData>.SpecifiedPositionType.FIT);
		}
	}


	private void FriendListAPI(Action success = null, Action failed = null)
	{
		// Example: a query at time 1000 sets the next allowed time to 1030, so a call at 1015
		// reuses the cached FriendUserDic and calls success at once without a request.
		if (SingletonMonoBehaviour<Delta.Core.GameTime.GameTimeManager>.Instance.GetGameUnixTime() >= friendCanNextWebQueryTime)
		{
			BaseRequestData request = FriendListContainer.GetRequestData();

			SingletonMonoBehaviour<Delta.Network.WebRequest.WebRequestManager>.Instance.StartRequest( 
				"friend/list",
				Delta.Network.WebRequest.WebRequestManager.ReceiveType.Json,
				request,
				async () => 
				{ 
					CharacterListResponse response = FriendListContainer.GetResponse(SingletonMonoBehaviour<Delta.Network.WebRequest.WebRequestManager>.Instance.JsonText);

					if (response.__bas.result == "OK")
					{
						// The cache is rebuilt from scratch on every OK reply. Dictionary.Add
						// throws on a repeated key, so each characterUuid in the reply must be
						// unique.
						SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.FriendUserDic.Clear();

						foreach (CharacterData character in response.__dat.characterList)
						{
							if (character.isBlocked == false && character.friendStatus == 0) // 0:友達
							{
								SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.FriendUserDic.Add(character.characterUuid, character);
							}
						}
						
						// The cache is refreshed regardless, but if the user switched tabs while
						// waiting, the visible list and success are skipped.
						if (userListType != UiColliderSideTabButton.Type.Friend)
						{
							return;
						}
						this.characterInfoList.Clear();
						this.characterInfoList = new List<CharacterData>(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.FriendUserDic.Values);
						if(success != null)
                        {
							success();
                        }
					}
					else
					{
						if(failed != null)
                        {
							failed();
                        }
					}
				},
				(Action<int, ErrorContainer>)null
				);

			// The next allowed time is set when the request is started, not when it succeeds, so a
			// failed request also blocks new queries for 30 units.
			friendCanNextWebQueryTime = SingletonMonoBehaviour<Delta.Core.GameTime.GameTimeManager>.Instance.GetGameUnixTime() + 30;
		}
		else
		{
			this.characterInfoList.Clear();
			// Inside the cooldown window the list is rebuilt from the cache, which may be empty if
			// no reply has arrived yet.
			this.characterInfoList = new List<CharacterData>(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.FriendUserDic.Values);
			if(success != null)
            {
				success();
            }
		}
	}

	private void FavoriteListAPI(Action success = null, Action failed = null)
	{
		if (SingletonMonoBehaviour<Delta.Core.GameTime.GameTimeManager>.Instance.GetGameUnixTime() >= favoriteCanNextWebQueryTime)
		{
			BaseRequestData request = UserFavoriteListContainer.GetRequestData();

			SingletonMonoBehaviour<Delta.Network.WebRequest.WebRequestManager>.Instance.StartRequest( 
				"user_favorite/list",
				Delta.Network.WebRequest.WebRequestManager.ReceiveType.Json,
				request,
				async () => 
				{ 
					UserFavoriteListContainer.FavoriteListResponse response = UserFavoriteListContainer.GetResponse(SingletonMonoBehaviour<Delta.Network.WebRequest.WebRequestManager>.Instance.JsonText);

					if (response.__bas.result == "OK")
					{
						// Favorites apply the same rules as friends but keep any character that is
						// not blocked, with no status check.
						SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.FavoriteUserDic.Clear();

						foreach (CharacterData character in response.__dat.favoriteCharacterList)
						{
							if (character.isBlocked == false)
							{
								SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.FavoriteUserDic.Add(character.characterUuid, character);
							}
						}
						
						if (userListType != UiColliderSideTabButton.Type.Favorite)
						{
							return;
						}
						this.characterInfoList.Clear();
						this.characterInfoList = new List<CharacterData>(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.FavoriteUserDic.Values);
						if(success != null)
                        {
							success();
                        }
					}
					else
					{
                        if (failed != null)
                        {
							failed();
                        }
					}
				},
				(Action<int, ErrorContainer>)null
				);

			// Uses its own timestamp, so querying favorites does not delay a friend query.
			favoriteCanNextWebQueryTime = SingletonMonoBehaviour<Delta.Core.GameTime.GameTimeManager>.Instance.GetGameUnixTime() + 30;
		}
		else
		{
			this.characterInfoList.Clear();
			this.characterInfoList = new List<CharacterData>(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.FavoriteUserDic.Values);
			if(success != null)
            {
				success();
            }
		}
	}

	private void BlockListAPI(Action success = null, Action failed = null)
	{
	}
	
	public void OnSelect(ProfileSmallGridScrollData data)
	{
		// プロフィール
		ProfilePopup p = PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/Profile_user", false) as ProfilePopup;
		p.Initialize(data.uiInfo.uuId, ProfilePopup.Mode.Normal);
	}

	/// <summary>
	/// Refetches the current tab without clearing content or changing the title; the cooldown still
	/// applies.
	/// </summary>
	public void SetUserList()
    {
        switch (userListType)
        {
			case UiColliderSideTabButton.Type.Friend:
				FriendListAPI(() => CreateList());
				break;

			case UiColliderSideTabButton.Type.Favorite:
				FavoriteListAPI(() => CreateList());
				break;

			case UiColliderSideTabButton.Type.Block:
				BlockListAPI(() => CreateList());
				break;
		}

	}

	void OnDisable()
    {
		// Clears both the listParent content and the grid whenever the menu is hidden.
		DeleteContent(listParent);
		gridScroll.ClearListView();
	}

}

}
