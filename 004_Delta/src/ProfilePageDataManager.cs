/*
 * Caches the logged-in character's profile, the last fetched other character's profile and the
 * pending friend requests, all filled by WebRequestManager JSON requests. Each success callback
 * writes into MyData, OtherData or FriendRequestList and then fires the matching delegate so
 * listeners can refresh. NeedUpdate flags make UpdateProfileDetail and UpdateFriendRequest fetch
 * only once until ResetData sets the flags again. Error codes from a fixed list show a continuable
 * popup, and all other codes go to the default failure handling.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Delta.Core.Utility;
using Delta.Avatar;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using Delta.Ui.Common;

public class ProfilePageDataManager : Singleton<ProfilePageDataManager>
{
    public class ProfilePageData
    {
        public CharacterData Character { get; set; }
        public int FriendCount { get; set; }
        public int FriendRequestCount { get; set; }
        public int CircleRequestCount { get; set; }
        public bool PostExist { get; set; }
    }

    /// <summary>
    /// MyData is for the logged-in character and OtherData for whichever other character was
    /// fetched last; RequestProfile decides which one a response fills.
    /// </summary>
    public ProfilePageData MyData { get; private set; } = new ProfilePageData();
    public ProfilePageData OtherData { get; private set; } = new ProfilePageData();

    public string RequestUUID { get; set; }

    public List<CharacterData> FriendRequestList { get; private set; }
    public List<CharacterData> CircleRequestList { get; private set; }

    /// <summary>
    /// These flags are cleared before the request is sent, so a failed fetch is not retried until
    /// ResetData runs.
    /// </summary>
    private bool NeedUpdateProfile = true;
    private bool NeedUpdateFriend = true;
    private bool NeedUpdateCircle = true;

    public delegate void ProfileActionDelegate();
    public ProfileActionDelegate OnProfileUpdate;
    public ProfileActionDelegate OnFriendRequestUpdate;
    public ProfileActionDelegate OnCircleRequestUpdate;

    public void UpdateProfileDetail()
    {
        if (!NeedUpdateProfile)
        {
            return;
        }

        NeedUpdateProfile = false;

        // Fetches the logged-in character's own uuid, so the response lands in MyData.
        RequestProfile(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid);
    }

    public void RequestProfile(string uuid)
    {
        var body = ProfileDetailContainer.GetRequestData(uuid);

        WebRequestManager.Instance.StartRequest(ProfileDetailContainer.URL, WebRequestManager.ReceiveType.Json, body,
        () =>
        {
            // The success callback reads the manager's shared JsonText, which holds the body of
            // the request that just completed.
            var res = ProfileDetailContainer.GetResponse(WebRequestManager.Instance.JsonText);
            if (res.__bas.result == "OK")
            {
                // Routing uses the uuid in the response, not the requested one. Any uuid other
                // than the logged-in character's overwrites OtherData, so opening a second profile
                // replaces the first.
                ProfilePageData target = res.__dat.character.characterUuid == UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid ? MyData : OtherData;

                target.Character = res.__dat.character;
                target.FriendCount = res.__dat.friendCount;
                target.FriendRequestCount = res.__dat.friendPendingCount;
                target.CircleRequestCount = res.__dat.circlePendingCount;
                target.PostExist = res.__dat.postExist;

                OnProfileUpdate?.Invoke();
            }
        }, ErrorHandling);
    }

    /// <summary>
    /// MyData.Character must already be loaded by a profile fetch, because the callback writes into
    /// it. Profile and comment default to empty, so a call that passes only a name sets both cached
    /// fields to "".
    /// </summary>
    public void ProfileNameApi(string changed_name, string changed_profile = "", string changed_comment = "")
    {
        var body = ProfileEditContainer.GetRequestData(changed_name, changed_profile, changed_comment);

        WebRequestManager.Instance.StartRequest(ProfileEditContainer.URL, WebRequestManager.ReceiveType.Json, body,
        () =>
        {
            var res = ProfileEditContainer.GetResponse(WebRequestManager.Instance.JsonText);

            if (res.__bas.result == "OK")
            {
                MyData.Character.name = changed_name;
                MyData.Character.profile = changed_profile;
                MyData.Character.comment = changed_comment;

                OnProfileUpdate?.Invoke();
            }
        }, ErrorHandling);
    }
    
    // ----------------- Friend ------------------
    public void UpdateFriendRequest()
    {
        if (!NeedUpdateFriend)
        {
            return;
        }

        NeedUpdateFriend = false;

        var body = FriendPendingListContainer.GetRequestData();

        WebRequestManager.Instance.StartRequest(FriendPendingListContainer.URL, WebRequestManager.ReceiveType.Json, body,
        () =>
        {
            var res = FriendPendingListContainer.GetResponse(WebRequestManager.Instance.JsonText);

            // The list replaces any earlier one, and its length overrides the pending count that
            // the profile response stored.
            FriendRequestList = res.__dat.characterList.ToList();
            MyData.FriendRequestCount = FriendRequestList.Count;

            OnFriendRequestUpdate?.Invoke();
        }, ErrorHandling);
    }

    public void FriendRequestAccept(string character_uuid)
    {
        // The uuid must be in the cached list; if the list is not fetched yet or the uuid is
        // unknown, the method returns without sending anything.
        var freind = FriendRequestList?.FirstOrDefault((CharacterData f) => f.characterUuid == character_uuid);
        if (freind == null)
        {
            return;
        }

        var body = FriendAcceptContainer.GetRequestData(character_uuid);
        WebRequestManager.Instance.StartRequest(FriendAcceptContainer.URL, WebRequestManager.ReceiveType.Json, body,
        () =>
        {
            // Counts are adjusted locally instead of refetched. For example, 5 friends with 2
            // requests becomes 6 friends with 1 request.
            MyData.FriendCount++;
            FriendRequestList.Remove(freind);
            MyData.FriendRequestCount = FriendRequestList.Count;

            OnFriendRequestUpdate?.Invoke();
            OnProfileUpdate?.Invoke();
        }, ErrorHandling);

    }

    public void FriendRequestReject(string character_uuid)
    {
        var freind = FriendRequestList?.FirstOrDefault((CharacterData f) => f.characterUuid == character_uuid);
        if (freind == null)
        {
            return;
        }

        // Rejecting uses the remove endpoint and only shrinks the request list; the friend count
        // is left unchanged.
        var body = FriendRemoveContainer.GetRequestData(character_uuid);
        WebRequestManager.Instance.StartRequest(FriendRemoveContainer.URL, WebRequestManager.ReceiveType.Json, body,
        () =>
        {
            FriendRequestList.Remove(freind);
            MyData.FriendRequestCount = FriendRequestList.Count;

            OnFriendRequestUpdate?.Invoke();
            OnProfileUpdate?.Invoke();
        }, ErrorHandling);
    }

    // ----------------- Block & Mute -----------------
    public void BlockAdd(string character_uuid, System.Action success = null)
    {
        var body = BlockAddContainer.GetRequestData(character_uuid);
        WebRequestManager.Instance.StartRequest(BlockAddContainer.URL, WebRequestManager.ReceiveType.Json, body,
        () =>
        {
            // The flag is written to OtherData.Character whatever character_uuid was sent, so it
            // assumes OtherData holds that character and is loaded.
            OtherData.Character.isBlocked = true;
            success?.Invoke();
        }, ErrorHandling);
    }

    public void BlockRelease(string character_uuid, System.Action success = null)
    {
        var body = BlockReleaseContainer.GetRequestData(character_uuid);
        WebRequestManager.Instance.StartRequest(BlockReleaseContainer.URL, WebRequestManager.ReceiveType.Json, body,
        () =>
        {
            OtherData.Character.isBlocked = false;
            success?.Invoke();
        }, ErrorHandling);
    }

    public void MuteAdd(string character_uuid, System.Action success = null)
    {
        var body = MuteAddContainer.GetRequestData(character_uuid);
        WebRequestManager.Instance.StartRequest(MuteAddContainer.URL, WebRequestManager.ReceiveType.Json, body,
        () =>
        {
            OtherData.Character.isMuted = true;
            success?.Invoke();
        }, ErrorHandling);
    }

    public void MuteRelease(string character_uuid, System.Action success = null)
    {
        var body = MuteReleaseContainer.GetRequestData(character_uuid);
        WebRequestManager.Instance.StartRequest(MuteReleaseContainer.URL, WebRequestManager.ReceiveType.Json, body,
        () =>
        {
            OtherData.Character.isMuted = false;
            success?.Invoke();
        }, ErrorHandling);
    }

    /// <summary>
    /// Only the fetch flags and RequestUUID are reset; cached MyData, OtherData and lists keep
    /// their values until the next fetch overwrites them.
    /// </summary>
    public void ResetData()
    {
        NeedUpdateProfile = true;
        NeedUpdateFriend = true;
        NeedUpdateCircle = true;

        RequestUUID = "";
    }

    private void ErrorHandling(int errCode, ErrorContainer container)
    {
        //正常に通信できた際のエラーは、ポップアップを出して、処理を止めないようにする
        if (errCode == -30000 || errCode == -30001
            || errCode == -25005
            || errCode == -16000 || errCode == -13000 || errCode == -13001
            || errCode == -19003
            || errCode == -19404 || errCode == -19405 || errCode == -19406 || errCode == -19407
            || errCode == -19001
            || errCode == -19005
            || errCode == -19006
            || errCode == -19007
            || errCode == -19401 || errCode == -19402)
        {
            // Codes not in the list, positive ones included, fall through to the default handling
            // below.
            ErrorContinue(errCode, container);
            return;
        }

        //通信失敗はデフォルトに
        WebRequestManager.DefaultFailureHandling(errCode, container);
    }

    /// <summary>
    /// 継続可能なエラーのポップアップを表示
    /// </summary>
    /// <param name="api"></param>
    /// <param name="err"></param>
    private static void ErrorContinue(int api, ErrorContainer err)
    {
        // The popup shows the server's own message and code taken from the error container.
        var popup = ErrorPopup.CreateTypeAPI(err.errMsg, err.errCode);
        
        popup.ContinueButtonSetting(
            _continue =>
            {
                // Continue tells the manager to move on to the next queued request and closes the
                // popup, while the title action clears the whole request queue instead.
                WebRequestManager.Instance.FailedNextRequest();
                popup.Close();
            },
            title =>
            {
                WebRequestManager.Instance.ClearRequests();
            });
    }
}
