/*
 * Static helpers that send the game menu's friend, favorite, block, cast and user-authority
 * actions to the server through WebRequestManager. Each method builds a request container from the
 * target's character uuid and starts a JSON request on its own endpoint. Where local state is
 * kept, the success callback first updates the cached dictionaries on UserInfoManager's UserInfo,
 * then runs the caller's success action, then opens a localized OK popup. Most methods hand
 * failures to ErrorHandling, which sends the listed social error codes to an error popup with a
 * continue choice and all other codes to the default failure handling. The two authority methods
 * use their own inline failure handler instead.
 */
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using Delta.Ui.Common;
using System;
using System.Collections.Generic;
using Delta.Avatar;
using UnityEngine;

namespace Delta.Ui.GameMenu
{
    public class SocialManager
    {
        /// <summary>
        /// Server error codes that ErrorHandling casts to int and compares with the received code.
        /// WRITE_DB_ERR, READ_DB_ERR and ADD_DB_ERR are not among its cases, so they reach the
        /// default handling.
        /// </summary>
        private enum SocialErrorCode
        {
            //各系統共通
            WRITE_DB_ERR = -13000,
            READ_DB_ERR = -13001,
            ADD_DB_ERR = -13002,

            //各系統個別
            APPLICATION_ERR = -19000,
            NOT_REGISTERED = -19100,            //対象ユーザーが友達/ファボに登録していない
            APPROVAL_ERR = -19001,
            DELETED_ERR = -19101,               //対象のユーザーが退会している
            UPPER_LIMIT_FAV = -19102,           //相手のファボ上限
            REMOVE_ERR = -19003,
            BLOCKED_FAV = -19103,               //対象のユーザーにファボを拒否されている
            FRIEND_PRIVATE = -19005,
            UPPER_LIMIT_FRIEND = -19006,        //相手の友達上限
            BLOCKED_FRIEND = -19008,            //対象のユーザーに拒否されている
            NO_EXIST = -30000,                  //対象のユーザーが存在しない
            MYSELF = -30001                     //自分を対象にリクエストした
        }

        public const int PLUS = 1;
        public const int MINUS = -1;

        /// <summary>
        /// Sends a friend request to the given uuid. No local cache changes here: the success
        /// action runs and then a fixed localized confirmation popup opens. Failures go to
        /// ErrorHandling.
        /// </summary>
        public static void FriendRequest(string uuid, Action success = null, Action failed = null)
        {
            var container = FriendRequestContainer.GetRequestData(uuid);
            WebRequestManager.Instance.StartRequest("friend/request", WebRequestManager.ReceiveType.Json, container,
                async () =>
                {
                    success?.Invoke();

                    // ポップアップ表示開始
                    var popup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false);
                    popup.Initialize(
                        ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_socialmanager_1_1"),
                        ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_socialmanager_1_2")
                    );
                }, ErrorHandling);
        }

        /// <summary>
        /// Removes a friend on the server. title and text are passed as format arguments into the
        /// two localized popup strings, so the caller decides what the message names.
        /// </summary>
        public static void FriendRemove(CharacterData info, string title, string text, ProfilePopup.ProfileButtonType buttonType = ProfilePopup.ProfileButtonType.MAX, Action success = null)

        {
            var container = FriendRemoveContainer.GetRequestData(info.characterUuid);
            WebRequestManager.Instance.StartRequest("friend/remove", WebRequestManager.ReceiveType.Json, container,
                async () =>
                {
                    // Only a removal made from the Cancel profile button drops the uuid from the
                    // local FriendUserDic. With the default MAX, or any other button type, the
                    // cache is left unchanged.
                    if (buttonType == ProfilePopup.ProfileButtonType.Cancel)
                    {
                        if (SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.FriendUserDic.ContainsKey(info.characterUuid))
                        {
                            SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.FriendUserDic.Remove(info.characterUuid);
                        }
                    }

                    // The success action runs after the cache update, so in the Cancel case it
                    // already sees the friend removed.
                    success?.Invoke();

                    // ポップアップ表示開始
                    var popup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false);
                    popup.Initialize(
                        ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_socialmanager_2_1", new object[] { title }),
                        ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_socialmanager_2_2", new object[] { text })
                    );
                }, ErrorHandling);
        }

        public static void FriendAccept(CharacterData info, Action success = null, Action failed = null)
        {
            // Accepts a friend request from the user described by info and caches that user as a
            // friend.
            var container = FriendAcceptContainer.GetRequestData(info.characterUuid);
            WebRequestManager.Instance.StartRequest("friend/accept", WebRequestManager.ReceiveType.Json, container,
                async () =>
                {
                    // Any existing entry for the uuid is removed first, so the Add below replaces
                    // it instead of meeting a duplicate key.
                    if (SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.FriendUserDic.ContainsKey(info.characterUuid))
                    {
                        SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.FriendUserDic.Remove(info.characterUuid);
                    }

                    // The whole CharacterData passed in becomes the cached friend record.
                    SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.FriendUserDic.Add(info.characterUuid, info);

                    success?.Invoke();

                    // ポップアップ表示開始
                    var popup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false);
                    popup.Initialize(
                        ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_socialmanager_3_1"),
                        ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_socialmanager_3_2")
                    );
                }, ErrorHandling);
        }

        public static void FavoriteRegistration(CharacterData info, Action success = null, Action failed = null)
        {
            var container = UserFavoriteAddContainer.GetRequestData(info.characterUuid);
            WebRequestManager.Instance.StartRequest("user_favorite/add", WebRequestManager.ReceiveType.Json, container,
                async () =>
                {
                    // Caches the new favorite under its uuid before the success action runs.
                    SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.FavoriteUserDic.Add(info.characterUuid, info);

                    success?.Invoke();

                    // ポップアップ表示開始
                    var popup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false);
                    popup.Initialize(
                        ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_socialmanager_4_1"),
                        ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_socialmanager_4_2")
                        );
                }, ErrorHandling);
        }

        public static void FavoriteCancel(CharacterData info, Action success = null, Action failed = null)
        {
            var container = UserFavoriteDeleteContainer.GetRequestData(info.characterUuid);
            WebRequestManager.Instance.StartRequest("user_favorite/delete", WebRequestManager.ReceiveType.Json, container,
                async () =>
                {
                    // Guarded by ContainsKey, so a favorite missing from the local cache is still
                    // reported as cancelled in the popup.
                    if (SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.FavoriteUserDic.ContainsKey(info.characterUuid))
                    {
                        SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.FavoriteUserDic.Remove(info.characterUuid);
                    }

                    success?.Invoke();

                    // ポップアップ表示開始
                    var popup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false);
                    popup.Initialize(
                        ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_socialmanager_5_1"),
                        ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_socialmanager_5_2"));
                }, ErrorHandling);
        }

        /// <summary>
        /// Appoints the target as room staff, but only when that user is currently present in the
        /// player's space.
        /// </summary>
        public static void CastAppointment(CharacterData info, Action success = null, Action failed = null)
        {
            // 同時進行ユーザーチェック
            var list = SingletonMonoBehaviour<OtherAvatarManager>.Instance?.OtherList?.transform;
            var isJoinEndUser = false;
            if (list != null)
            {
                foreach (Transform t in list)
                {
                    // A child matches when its MunObjSync CharacterID equals the target's uuid.
                    // The loop stops at the first match.
                    if (t.GetComponent<Network.RealTime.MunObjSync>().CharacterID == info.characterUuid)
                    {
                        isJoinEndUser = true;
                        break;
                    }
                }
            }

            // When the user is absent, a confirmation popup explains this and the method returns
            // without sending a request or running either action.
            if (!isJoinEndUser)
            {
                var popup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok");
                popup.Initialize(
                    ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                    ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_socialmanager_6_1")
                    );

                return;
            }

            // リクエスト
            var container = RoomEditStaffAddContainer.GetRequestData((int)SingletonMonoBehaviour<RoomInfoManager>.Instance.roomInfo.roomId, info.characterUuid);
            WebRequestManager.Instance.StartRequest("room/edit/staff/add", WebRequestManager.ReceiveType.Json, container,
                async () =>
                {
                    success?.Invoke();

                    // ポップアップ表示開始
                    var popup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok");
                    popup.Initialize(
                        ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_socialmanager_7_1"),
                        ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_socialmanager_7_2")
                        );
                }, ErrorHandling);
        }

        public static void CastDismissal(CharacterData info, Action success = null, Action failed = null)
        {
            // Dismissal sends the same room id and uuid to the delete endpoint, with no presence
            // check and no local cache change.
            var container = RoomEditStaffDeleteContainer.GetRequestData((int)SingletonMonoBehaviour<RoomInfoManager>.Instance.roomInfo.roomId, info.characterUuid);
            WebRequestManager.Instance.StartRequest("room/edit/staff/delete", WebRequestManager.ReceiveType.Json, container,
                async () =>
                {
                    success?.Invoke();

                    // ポップアップ表示開始
                    var popup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok");
                    popup.Initialize(
                        ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_socialmanager_8_1"),
                        ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_socialmanager_8_2"));
                }, ErrorHandling);
        }

        public static void BlockRegistration(CharacterData info, Action success = null, Action failed = null)
        {
            var container = BlockAddContainer.GetRequestData(info.characterUuid);
            WebRequestManager.Instance.StartRequest("block/add", WebRequestManager.ReceiveType.Json, container,
                async () =>
                {
                    // Block state is updated through UserInfo.AddBlockUser rather than by writing
                    // BlockUserDic directly.
                    SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.AddBlockUser(info);

                    success?.Invoke();

                    // ポップアップ表示開始
                    var popup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false);
                    popup.Initialize(
                        ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_socialmanager_9_1"),
                        ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_socialmanager_9_2")
                        );
                }, ErrorHandling);
        }

        public static void BlockCancel(CharacterData info, Action success = null, Action failed = null)
        {
            var container = BlockReleaseContainer.GetRequestData(info.characterUuid);
            WebRequestManager.Instance.StartRequest("block/release", WebRequestManager.ReceiveType.Json, container,
                async () =>
                {
                    // RemoveBlockUser is called only when BlockUserDic holds the uuid. The popup
                    // reports success either way.
                    if (SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.BlockUserDic.ContainsKey(info.characterUuid))
                    {
                        SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.RemoveBlockUser(info);
                    }

                    success?.Invoke();

                    // ポップアップ表示開始
                    var popup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false);
                    popup.Initialize(
                        ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_socialmanager_10_1"),
                        ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_socialmanager_10_2")
                        );
                }, ErrorHandling);
        }

        /// <summary>
        /// Grants authority to a room user. The room id is the joined room's id as text, read from
        /// UserInfoManager's JoinRoomInfo rather than from RoomInfoManager.
        /// </summary>
        public static void ChangeAuthorityAdd(string uuid, string userName, Action success = null, Action failed = null)
        {
            var roomId = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.JoinRoomInfo.roomId.ToString();
            // With an empty uuid or room id string the method returns silently: no request is
            // sent, no popup opens and neither action runs.
            if (string.IsNullOrEmpty(uuid)
                || string.IsNullOrEmpty(roomId))
            {
                return;
            }
            var container = AddUserAuthorityContainer.GetRequestData(roomId, uuid);
            WebRequestManager.Instance.StartRequest(
                "room/edit/user_internal/create",
                WebRequestManager.ReceiveType.Json,
                container,
                () =>
                {
                    // The success callback reads the raw JSON from WebRequestManager.JsonText and
                    // parses it itself. Only a __bas.result of exactly "OK" runs success and opens
                    // the AddResult popup with userName. Any other value only logs a warning and
                    // runs neither action.
                    var res = AddUserAuthorityContainer.GetResponse(WebRequestManager.Instance.JsonText);
                    if (res.__bas.result == "OK")
                    {
                        success?.Invoke();
                        PopupAuthority.OpenCommonOK(PopupAuthority.CheckType.AddResult, userName);
                    }
                    else
                    {
                        UnityEngine.Debug.LogWarning("ChangeAuthorityAdd Response Err");
                    }
                },
                (errorCode, errorContainer) =>
                {
                    switch (errorCode)
                    {
                        // Error code -25014 clears all queued requests and opens the authority
                        // Error popup in place of the default handling.
                        case -25014:
                            {
                                SingletonMonoBehaviour<WebRequestManager>.Instance.ClearRequests();
                                PopupAuthority.OpenCommonOK(PopupAuthority.CheckType.Error);
                                UnityEngine.Debug.LogWarning("Failed to change user authority 'add'. Api result error.");
                            }
                            break;

                        default:
                            {
                                WebRequestManager.DefaultFailureHandling(errorCode, errorContainer);
                            }
                            break;
                    }

                    // failed runs after either branch, so the caller is told about every error
                    // code.
                    failed?.Invoke();
                });
        }

        /// <summary>
        /// Revokes a room user's authority. It uses the same guards and the same -25014 branch as
        /// ChangeAuthorityAdd, but calls the delete endpoint and shows the DeleteResult popup.
        /// </summary>
        public static void ChangeAuthorityDelete(string uuid, string userName, Action success = null, Action failed = null)
        {
            var roomId = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.JoinRoomInfo.roomId.ToString();
            if (string.IsNullOrEmpty(uuid)
                || string.IsNullOrEmpty(roomId))
            {
                return;
            }
            var container = DeleteUserAuthorityContainer.GetRequestData(roomId, uuid);
            WebRequestManager.Instance.StartRequest(
                "room/edit/user_internal/delete",
                WebRequestManager.ReceiveType.Json,
                container,
                () =>
                {
                    var res = DeleteUserAuthorityContainer.GetResponse(WebRequestManager.Instance.JsonText);
                    if (res.__bas.result == "OK")
                    {
                        success?.Invoke();
                        PopupAuthority.OpenCommonOK(PopupAuthority.CheckType.DeleteResult, userName);
                    }
                    else
                    {
                        UnityEngine.Debug.LogWarning("ChangeAuthorityDelete Response Err");
                    }
                },
                (errorCode, errorContainer) =>
                {
                    switch (errorCode)
                    {
                        case -25014:
                            {
                                SingletonMonoBehaviour<WebRequestManager>.Instance.ClearRequests();
                                PopupAuthority.OpenCommonOK(PopupAuthority.CheckType.Error);
                                UnityEngine.Debug.LogWarning("Failed to change user authority 'delete'. Api result error.");
                            }
                            break;

                        default:
                            {
                                WebRequestManager.DefaultFailureHandling(errorCode, errorContainer);
                            }
                            break;
                    }

                    failed?.Invoke();
                });
        }

        public static void MuteRegistration(string uuid)
        {
            // 現状未使用機能
        }

        public static void MuteCancel(string uuid)
        {
            // 現状未使用機能
        }

        /// <summary>
        /// Shared failure callback for the social requests. The listed codes open an error popup
        /// that lets the user continue; any other code goes to
        /// WebRequestManager.DefaultFailureHandling. For example, -19006 (UPPER_LIMIT_FRIEND) takes
        /// the continue path, while -13000 (WRITE_DB_ERR) takes the default one.
        /// </summary>
        private static void ErrorHandling(int errCode, ErrorContainer container)
        {
            switch (errCode)
            {
                case (int)SocialErrorCode.APPLICATION_ERR:
                case (int)SocialErrorCode.NOT_REGISTERED:
                case (int)SocialErrorCode.APPROVAL_ERR:
                case (int)SocialErrorCode.REMOVE_ERR:
                case (int)SocialErrorCode.DELETED_ERR:
                case (int)SocialErrorCode.UPPER_LIMIT_FAV:
                case (int)SocialErrorCode.BLOCKED_FAV:
                case (int)SocialErrorCode.FRIEND_PRIVATE:
                case (int)SocialErrorCode.UPPER_LIMIT_FRIEND:
                case (int)SocialErrorCode.BLOCKED_FRIEND:
                case (int)SocialErrorCode.NO_EXIST:
                case (int)SocialErrorCode.MYSELF:
                    ErrorContinue(errCode, container);
                    break;

                default:
                    WebRequestManager.DefaultFailureHandling(errCode, container);
                    break;
            }
        }

        private static void ErrorContinue(int api, ErrorContainer err)
        {
            // Builds an API error popup from the container's message and code.
            var popup = Ui.Common.ErrorPopup.CreateTypeAPI(err.errMsg, err.errCode);
            popup.ContinueButtonSetting((_continue) =>
            {
                // Continue tells WebRequestManager to move past the failed request, then closes
                // the popup.
                SingletonMonoBehaviour<WebRequestManager>.Instance.FailedNextRequest();
                popup.Close(null);
            }, (title) =>
            {
                // The second handler given to ContinueButtonSetting clears every pending request
                // instead.
                SingletonMonoBehaviour<WebRequestManager>.Instance.ClearRequests();
            });
        }
    }
}
