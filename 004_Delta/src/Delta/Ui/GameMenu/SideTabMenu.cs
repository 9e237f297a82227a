/*
 * Runs a side panel of tabs, each pairing a button with an optional menu, plus a pulldown whose
 * visibility a trigger toggles. Initialize wires every button and the pulldown trigger to
 * handlers, then applies the stored selection. Clicking a tab hides the pulldown, copies the tab's
 * icon onto the pulldown icon and calls ChangeStyleTabs. That method masks the unselected buttons,
 * shows only the selected menu and refreshes its list. Disabling the component hides the pulldown
 * and closes every tab menu.
 */
using UnityEngine;
using UnityEngine.UI;
using Delta.Ui.Common;

namespace Delta.Ui.GameMenu
{
    public class SideTabMenu : MenuBase
    {
        [System.Serializable]
        public struct Tab
        {
            public MenuBase obj;
            public UiColliderSideTabButton btn;
        }
        [SerializeField] UiColliderCallbacker triggerPulldown = null;
        [SerializeField] Image iconPulldown = null;
        [SerializeField] GameObject objPulldown = null;

        [SerializeField] Tab[] tabs = null;
        /// <summary>
        /// Starts at the enum's default value, so the first Initialize selects whichever tab type
        /// has value zero.
        /// </summary>
        UiColliderSideTabButton.Type currentTab;

        public override void Initialize(string option = null)
        {
            for (int i = 0; i < tabs.Length; ++i) {
                tabs[i].btn?.Initialize();
                tabs[i].btn.ButtonAction = OnClickTab;
            }
            triggerPulldown.ButtonAction = OnSelectPulldown;
            ChangeStyleTabs(currentTab);
        }

        void OnSelectPulldown(UiColliderBase ui)
        {
            objPulldown?.SetActive(!objPulldown.activeSelf);
        }

        public void OnClickTab(UiColliderBase ui)
        {
            // Assumes ui is a UiColliderSideTabButton. The pulldown icon takes that button's
            // sprite and color.
            UiColliderSideTabButton btn = ui as UiColliderSideTabButton;

            objPulldown.SetActive(false);
            iconPulldown.sprite = btn.imgIcon.sprite;
            iconPulldown.color = btn.imgIcon.color;
            ChangeStyleTabs(btn.type);
        }

        public void ChangeStyleTabs(UiColliderSideTabButton.Type selectedType)
        {
            for (int i = 0; i < tabs.Length; ++i) {
                bool mask = false;
                bool opened = true;
                if (selectedType != tabs[i].btn.type) {
                    mask = true;
                    opened = false;
                }
                tabs[i].btn.Mask(mask);
                if (tabs[i].obj != null) {
                    tabs[i].obj.gameObject.SetActive(opened);
                }
            }

            // 更新先見
            currentTab = selectedType;
            // The refresh indexes tabs by the enum value, so the array must be ordered to match
            // the button types. The User slot must hold a RoomUserList and the social slots a
            // SocialUserList. Other types skip the refresh.
            switch( currentTab) {
            case UiColliderSideTabButton.Type.User:
                (tabs[(int)currentTab].obj as RoomUserList).UpdateList();
                break;
            case UiColliderSideTabButton.Type.Friend:
            case UiColliderSideTabButton.Type.Favorite:
            case UiColliderSideTabButton.Type.Block:
                (tabs[(int)currentTab].obj as SocialUserList).UpdateList(currentTab);
                break;
            }
        }

        public void OnDisable() {
            objPulldown?.SetActive(false);
            for (int i = 0; i < tabs.Length; ++i) {
                tabs[i].obj?.Close();
            }
        }

        /// <summary>
        /// Returns the menu of the first tab whose button has the given type, or null if none
        /// matches.
        /// </summary>
        public MenuBase GetSideTab(UiColliderSideTabButton.Type type) {
            for (int i = 0; i < tabs.Length; ++i) {
                if (tabs[i].btn.type == type) {
                    return tabs[i].obj;
                }
            }
            return null;
        }
    }
}
