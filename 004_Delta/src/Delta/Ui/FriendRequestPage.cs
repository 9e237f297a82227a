/*
 * Friend request page: it lists incoming requests in a grid and lets the user approve or reject
 * each one through a confirmation popup. The data comes from ProfilePageDataManager. EnterAction
 * asks it to refresh, and its OnFriendRequestUpdate event rebuilds the grid through UpdateUI,
 * which is subscribed in Init and removed in OnDestroy.
 */
using System.Collections;
using System.Collections.Generic;
using Delta.Core.Asset_Bundle;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;
using UnityEngine;
using UnityEngine.UI;
using static Delta.Ui.GameMenu.MenuMyInfomationPage;
using static ProfilePageDataManager;

namespace Delta.Ui
{
    public class FriendRequestPage : PageBase
    {
        RequestOperatorGridScrollView grid;

        protected override IEnumerator Init()
        {
            // Init expects the grid to be a child of this page.
            grid = GetComponentInChildren<RequestOperatorGridScrollView>();
            grid.ClearListView();

            // Subscribed before the first UpdateUI, so later list changes redraw the grid.
            Singleton<ProfilePageDataManager>.Instance.OnFriendRequestUpdate += UpdateUI;
            UpdateUI();

            yield return null;
        }

        /// <summary>
        /// Rebuilds everything from scratch: the shared list is cleared, refilled with one entry
        /// per request, and the grid is cleared and initialized again. A null request list leaves
        /// the grid empty.
        /// </summary>
        private void UpdateUI()
        {
            gridData.Clear();
            Singleton<ProfilePageDataManager>.Instance.FriendRequestList?.ForEach(d => 
            {
                gridData.Add(new RequestOperatorGridScrollData()
                {
                    Character = d,
                    ApproveAction = ApproveAction,
                    RejectAction = RejectAction,
                    Log = new PageGroup.Log(keyName, BelongGroup, MenuInstance.Instance.MyInfo.Display)
                });
            });

            grid.ClearListView();
            grid.Initialize(gridData, 0, NORMEREL.ReuseScroll.GridScrollView<RequestOperatorGridScrollCell, RequestOperatorGridScrollData>.SpecifiedPositionType.FIT);
            grid.HideEmptyText();
            // The empty text depends on the request count in MyData, not on the number of entries
            // just built.
            if (Singleton<ProfilePageDataManager>.Instance.MyData.FriendRequestCount == 0)
                grid.SetEmptyText(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_profile_text_circle_no_application"));
        }

        protected override IEnumerator EnterAction()
        {
            // Only triggers the refresh; the grid changes when the manager raises
            // OnFriendRequestUpdate.
            Singleton<ProfilePageDataManager>.Instance.UpdateFriendRequest();
            yield return null;
        }


        protected override void BackFunction(params object[] param)
        {
            // 戻り先のページへ
            var prevPage = (DisplayType)param[0];
            MenuInstance.Instance.MyInfo.SetDisplayType(prevPage);
        }

        private void OnDestroy()
        {
            // Unsubscribing stops the manager from calling UpdateUI on a destroyed page.
            Singleton<ProfilePageDataManager>.Instance.OnFriendRequestUpdate -= UpdateUI;
        }

        List<RequestOperatorGridScrollData> gridData = new List<RequestOperatorGridScrollData>();

        /// <summary>
        /// Set in a field initializer, so it uses nothing from this instance; the OK button rejects
        /// by characterUuid, and the Cancel button has no action.
        /// </summary>
        RequestOperatorGridScrollData.RequestButtonDelegate RejectAction = (data) =>
        {
            var popup = PopupManager.Instance.OpenPopup<Common2ButtonPopup>("Prefab/Menu/_Main/PopupCommon_2Button", false, false);
            // The null check covers the case where OpenPopup returns no popup.
            popup?.Initialize("text_ui_profile_friend_request_reject_title".UIText(), "text_ui_profile_friend_request_reject".UIText(data.Character.name),
                new Common2ButtonPopup.Param(
                    "text_system_common_button_ok".SystemText(), () =>
                    {
                        Singleton<ProfilePageDataManager>.Instance.FriendRequestReject(data.Character.characterUuid);
                    },
                    true, "se_common_ok"),
                new Common2ButtonPopup.Param(
                    "text_system_common_button_cancel".SystemText(), null,
                    true, "se_common_cancel"));
        };
        /// <summary>
        /// Same popup flow as RejectAction, but OK accepts the request.
        /// </summary>
        RequestOperatorGridScrollData.RequestButtonDelegate ApproveAction = (data) =>
        {
            var popup = PopupManager.Instance.OpenPopup<Common2ButtonPopup>("Prefab/Menu/_Main/PopupCommon_2Button", false, false);
            popup?.Initialize("text_ui_profile_friend_request_accept_title".UIText(), "text_ui_profile_friend_request_accept".UIText(data.Character.name),
                new Common2ButtonPopup.Param(
                    "text_system_common_button_ok".SystemText(), () =>
                    {
                        Singleton<ProfilePageDataManager>.Instance.FriendRequestAccept(data.Character.characterUuid);
                    },
                    true, "se_common_ok"),
                new Common2ButtonPopup.Param(
                    "text_system_common_button_cancel".SystemText(), null,
                    true, "se_common_cancel"));
        };
    }
}
