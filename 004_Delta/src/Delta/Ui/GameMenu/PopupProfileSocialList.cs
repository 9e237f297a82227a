/*
 * Shows a grid of characters related to a target character, filled from one of three server lists
 * chosen by SocialType. Initialize stores the target uuid and an optional callback, empties the
 * grid and starts a request. The response handler turns each returned character into a scroll
 * entry; selecting it closes this popup and the calling profile popup, then opens that character's
 * profile. On the user's own lists, the friend and favorite loaders also refill UserInfo's lookup
 * dictionaries, and OnDisable empties the grid and forgets the uuid.
 */
using System;
using System.Collections.Generic;
using Delta.Avatar;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using UnityEngine;
using UnityEngine.UI;
using Delta.Ui.Common;
using NORMEREL.ReuseScroll;

namespace Delta.Ui.GameMenu
{
    public class PopupProfileSocialList : PopupBase
    {
        [SerializeField] private Text title;                            //ポップアップのタイトル
        [SerializeField] private Transform nodeParent;                  //ノードを置く場所
        [SerializeField] private ProfileSmallGridScrollView gridScroll; //スクロールビュー
        /// <summary>
        /// Index handed to the grid each time it is filled; it is set in the inspector.
        /// </summary>
        [SerializeField] private int selectIndex;

        private Action closeProfilePopup;//プロフィールポップアップを閉じる処理
        private string targetCharacterUuid;//プロフィールで見てるキャラクターuuid

        /// <summary>
        /// The grid is cleared before the request starts, so if the response fails or the type
        /// loads nothing, the grid stays empty rather than showing the previous list.
        /// </summary>
        public void Initialize(string titleName,string characterUuid,SocialType type,ProfilePopup.UserType userType, Action action = null)
        {
            title.text = titleName;
            ClearList();
            targetCharacterUuid = characterUuid;
            closeProfilePopup = action;
            
            switch (type)
            {
                case SocialType.Friend:
                    FriendList(userType);
                    break;
                case SocialType.Favorite:
                    FavoriteList(userType);
                    break;
                // The request list is loaded without the target uuid, unlike the friend and
                // favorite lists.
                case SocialType.Requested:
                    FriendRequestList();
                    break;
                // Blocked and any other value load nothing, which leaves the grid empty.
                case SocialType.Blocked:
                default:
                    break;
            }
        }

        private void FriendRequestList()
        {
            // Fetches the friend list and keeps only entries that are not blocked and whose
            // friendStatus equals 2. The kept count is written to UserInfo.FriendRequestCount, so
            // that counter reflects the filtered list and not the raw response.
            BaseRequestData baseData = FriendListContainer.GetRequestData();
            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("friend/list",
                WebRequestManager.ReceiveType.Json, baseData,
                async () =>
                {
                    List<ProfileSmallGridScrollData> list = new List<ProfileSmallGridScrollData>();
                    CharacterListResponse response = FriendListContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);

                    // On a non-OK result only a log line is written, and the count and the grid
                    // are left untouched.
                    if (response.__bas.result == "OK")
                    {
                        foreach (CharacterData data in response.__dat.characterList)
                        {
                            // Example: three entries with friendStatus 2, one of them blocked,
                            // plus one entry with status 1 give a list and a FriendRequestCount of
                            // 2.
                            if (!data.isBlocked && data.friendStatus == 2)
                            {
                                ProfileSmallGridScrollData scrollData = new ProfileSmallGridScrollData();
                                scrollData.uiInfo = new NodeProfileSmall.ProfileInfo();
                                scrollData.uiInfo.name = data.name;
                                scrollData.uiInfo.uuId = data.characterUuid;
                                scrollData.uiInfo.isOfficial = data.isOfficial;
                                scrollData.uiInfo.isOnline = data.isOnline;
                                scrollData.selectFunc = OnSelect;
                                list.Add(scrollData);
                            }
                        }
                        SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.FriendRequestCount = list.Count;
                        gridScroll.Initialize(list, selectIndex, GridScrollView<ProfileSmallGridScrollCell, ProfileSmallGridScrollData>.SpecifiedPositionType.FIT);
                    }
                    else
                    {
                        Debug.Log("FriendList Response Err");
                    }
                    
                }, null);
        }

        //フレンドリスト読み込み
        private void FriendList(ProfilePopup.UserType userType)
        {
            // The own friend dictionary is emptied before the request is sent, so it stays empty
            // if the request fails or returns a non-OK result.
            if (userType == ProfilePopup.UserType.User)
            {
                SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.FriendUserDic.Clear();
            }
            
            BaseRequestData baseData = FriendListTargetContainer.GetRequestData(targetCharacterUuid);
            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("friend/list/target",
                WebRequestManager.ReceiveType.Json, baseData,
                async () =>
                {
                    List<ProfileSmallGridScrollData> list = new List<ProfileSmallGridScrollData>();
                    CharacterListResponse response = FriendListTargetContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);

                    if (response.__bas.result == "OK")
                    {
                        foreach (CharacterData data in response.__dat.characterList)
                        {
                            ProfileSmallGridScrollData scrollData = new ProfileSmallGridScrollData();
                            scrollData.uiInfo = new NodeProfileSmall.ProfileInfo();
                            scrollData.uiInfo.name = data.name;
                            scrollData.uiInfo.uuId = data.characterUuid;
                            scrollData.uiInfo.isOfficial = data.isOfficial;
                            scrollData.uiInfo.isOnline = data.isOnline;
                            scrollData.selectFunc = OnSelect;
                            list.Add(scrollData);

                            // Only when the user views their own list does each friend also go
                            // into FriendUserDic, keyed by characterUuid. The dictionary was
                            // emptied beforehand, so it mirrors this response.
                            if (userType == ProfilePopup.UserType.User)
                            {
                                SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.FriendUserDic.Add(data.characterUuid, data);
                            }
                        }
                        gridScroll.Initialize(list, selectIndex, GridScrollView<ProfileSmallGridScrollCell, ProfileSmallGridScrollData>.SpecifiedPositionType.FIT);
                    }
                    else
                    {
                        Debug.Log("FriendList Response Err");
                    }
                    
                }, null);
        }

        //お気に入りリスト
        private void FavoriteList(ProfilePopup.UserType userType)
        {
            BaseRequestData baseData = UserFavoriteListContainer.GetRequestData(targetCharacterUuid);
            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("user_favorite/list",
                WebRequestManager.ReceiveType.Json, baseData,
                async () =>
                {
                    List<ProfileSmallGridScrollData> list = new List<ProfileSmallGridScrollData>();
                    UserFavoriteListContainer.FavoriteListResponse response = UserFavoriteListContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);

                    if (response.__bas.result == "OK")
                    {
                        // Unlike the friend list, the favorite dictionary is cleared only after an
                        // OK result, so a failed request leaves the previous entries in place.
                        if (userType == ProfilePopup.UserType.User)
                        {
                            SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.FavoriteUserDic.Clear();
                        }
                        
                        // Entries come from favoriteCharacterList with no blocked or status
                        // filter.
                        foreach (CharacterData data in response.__dat.favoriteCharacterList)
                        {
                            ProfileSmallGridScrollData scrollData = new ProfileSmallGridScrollData();
                            scrollData.uiInfo = new NodeProfileSmall.ProfileInfo();
                            scrollData.uiInfo.name = data.name;
                            scrollData.uiInfo.uuId = data.characterUuid;
                            scrollData.uiInfo.isOfficial = data.isOfficial;
                            scrollData.uiInfo.isOnline = data.isOnline;
                            scrollData.selectFunc = OnSelect;
                            list.Add(scrollData);

                            if (userType == ProfilePopup.UserType.User)
                            {
                                SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.FavoriteUserDic.Add(data.characterUuid, data);
                            }
                        }
                        gridScroll.Initialize(list, selectIndex, GridScrollView<ProfileSmallGridScrollCell, ProfileSmallGridScrollData>.SpecifiedPositionType.FIT);
                    }
                    else
                    {
                        Debug.Log("FavoriteList Response Err");
                    }
                    
                }, null);
        }
        
        /// <summary>
        /// The order matters: the caller's profile popup and this popup are both closed before the
        /// selected character's profile opens, so only the new profile remains shown. Only the uuid
        /// of the selected entry is used.
        /// </summary>
        public void OnSelect(ProfileSmallGridScrollData data)
        {
           closeProfilePopup?.Invoke();
           Close(null);

           var popup = (ProfilePopup) PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/Profile_user", false);
           popup.Initialize(data.uiInfo.uuId, ProfilePopup.Mode.Normal);
        }

        //スクロールリストを消す処理
        private void ClearList()
        {
            // Resetting with an empty list and index -1 removes all rows without selecting any.
            // The null check lets this run even when no scroll view is assigned.
            if (gridScroll != null)
            {
                List<ProfileSmallGridScrollData> addScrollDataList = new List<ProfileSmallGridScrollData>();
                gridScroll.ResetListView(addScrollDataList, -1, GridScrollView<ProfileSmallGridScrollCell, ProfileSmallGridScrollData>.SpecifiedPositionType.FIT);
            }
        }

        /// <summary>
        /// Emptying the list and uuid here means a popup reused after being hidden shows nothing
        /// stale until the next Initialize fills it.
        /// </summary>
        private void OnDisable()
        {
            ClearList();
            targetCharacterUuid = null;
        }
    }
}
