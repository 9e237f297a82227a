/*
 * Lists private-chat participants in a grid scroll view and opens a profile popup for the chosen
 * row. CreateMenu rebuilds the whole list from PrivateTextChatManager's participants, preferring
 * current room user info and falling back to the stored name. The list is rebuilt on Initialize,
 * each time the object is enabled, and half a second after UpdateList. Close only empties the
 * grid.
 */
namespace Delta.Ui.GameMenu
{
    using System.Collections;
    using System.Collections.Generic;
    using Delta.Core.Api;
    using Delta.Core.Utility;
    using Delta.Network.Container;
    using Delta.Ui.Common;
    using UnityEngine;

    public class PrivateTextChatUserList : MenuBase
    {
        [SerializeField] private PrivateTextChatUserGridScrollView gridScroll;

        private void Start()
        {
        }

        public override void Initialize(string option = null)
        {
            this.CreateMenu();
        }
        /// <summary>
        /// Rebuilds each time the panel is shown, so the list reflects the participants at that
        /// moment.
        /// </summary>
        private void OnEnable()
        {
            this.CreateMenu();
        }

        private void OnDisable() { }

        public override void Close() 
        {
            this.ClearData();
        }

        /// <summary>
        /// Starts the delayed rebuild only while active in the hierarchy, because Unity cannot
        /// start a coroutine on an inactive object. If the object is disabled before the half
        /// second passes, the coroutine stops, and OnEnable rebuilds the list the next time it is
        /// shown.
        /// </summary>
        public void UpdateList()
        {
            if(this.gameObject.activeInHierarchy) {
                StartCoroutine(this.DelayInvoke(this.CreateMenu, 0.5f));
            }
        }

        public void UpdateName(string character_uuid, string character_name)
        {
            if (this.gridScroll != null){
                this.gridScroll.UpdateName(character_uuid, character_name);
            }
        }

        public void UpdateUserBaseInfoDisplay(string uuid = null)
        {
            if (this.gridScroll != null){
                this.gridScroll.UpdateUserBaseInfoDisplay(uuid);
            }
        }

        private void CreateHeader() { }

        /// <summary>
        /// Waits the given number of seconds of scaled time, then calls action.
        /// </summary>
        private IEnumerator DelayInvoke(System.Action action, float seconds)
        {
            yield return new WaitForSeconds(seconds);
            action();
        }

        private void CreateMenu()
        {
            // Clears first so no old rows remain when the new list is set.
            this.ClearData();

            List<PrivateTextChatUserGridScrollData> dataList = new List<PrivateTextChatUserGridScrollData>();

            List<PrivateTextChatManager.ParticipationInfo> participationInfos = PrivateTextChatManager.Instance.participationInfos;
            // A null participant list leaves the grid initialized with an empty list.
            if (null != participationInfos){
                foreach (PrivateTextChatManager.ParticipationInfo participationInfo in participationInfos)
                {
                    RoomUserinfo roomUserInfo = RoomInfoManager.Instance.GetRoomUserinfo(participationInfo.uuid);
                    if (roomUserInfo != null) {
                        PrivateTextChatUserGridScrollData scrollData = new PrivateTextChatUserGridScrollData();
                        // Blocked users get no row. For everyone else, the participant's stored
                        // name is overwritten with the room name, so the fallback branch shows the
                        // latest name once the user is no longer in the room info.
                        if (roomUserInfo.isBlocked == false) {
                            participationInfo.name = roomUserInfo.name;
                            scrollData.uiInfo = new NodePrivateTextChatUser.ProfileInfo();
                            scrollData.uiInfo.name = roomUserInfo.name;
                            scrollData.uiInfo.uuId = roomUserInfo.characterUuid;
                            scrollData.uiInfo.isOfficial = roomUserInfo.isOfficial;
                            scrollData.uiInfo.isOnline = roomUserInfo.isOnline;
                            scrollData.selectFunc = this.OnSelect;
                            dataList.Add(scrollData);
                        }
                    }
                    else if (!string.IsNullOrEmpty(participationInfo.name)){
                        PrivateTextChatUserGridScrollData scrollData = new PrivateTextChatUserGridScrollData();
                        scrollData.uiInfo = new NodePrivateTextChatUser.ProfileInfo();
                        scrollData.uiInfo.name = participationInfo.name;
                        scrollData.uiInfo.uuId = participationInfo.uuid;
                        scrollData.uiInfo.isOfficial = false;
                        scrollData.uiInfo.isOnline = false;
                        scrollData.selectFunc = this.OnSelect;
                        dataList.Add(scrollData);
                    }
                }
            }

            if (this.gridScroll != null){
                this.gridScroll.Initialize(dataList, 0, NORMEREL.ReuseScroll.GridScrollView<PrivateTextChatUserGridScrollCell, PrivateTextChatUserGridScrollData>.SpecifiedPositionType.FIT);
            }
        }

        private void ClearData()
        {
            if (this.gridScroll != null){
                this.gridScroll.ClearListView();
            }
        }

        /// <summary>
        /// Rows with an empty uuid do nothing. Otherwise the returned popup is cast to
        /// ProfilePopup, which throws if the prefab yields a different type.
        /// </summary>
        public void OnSelect(PrivateTextChatUserGridScrollData data)
        {
            if (false == string.IsNullOrEmpty(data.uiInfo.uuId))
            {
                var popup = (ProfilePopup)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/Profile_user", false, false);
                popup.Initialize(data.uiInfo.uuId, ProfilePopup.Mode.Normal);
            }
        }

        /// <summary>
        /// Opens the area member popup in RequestPrivateTextChat mode to pick someone to add.
        /// </summary>
        public void OnClickAddUser()
        {
            var popup = (PopupAreaMember)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/AreaMember", false, false);
            popup.Initialize(ProfilePopup.Mode.RequestPrivateTextChat);
        }
    }
}
