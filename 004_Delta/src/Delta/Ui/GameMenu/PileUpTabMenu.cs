/*
 * Switches the chat pile-up panel between tabs and reconfigures its input area for each tab. A tab
 * is chosen either through Initialize, which picks the start tab from the open-message level, or
 * through OnPressTab. OnPressTab records the current tab and calls wakeupContent to show the
 * matching content and set button states. It then sets the input field, send button,
 * scroll-to-latest object and frame offsets on MainMenu.Instance.PileUp according to the tab kind
 * and the open-message level. The Private tab also marks direct messages as read.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Delta.Ui.Common;
using Delta.Core.Utility;
using Delta.Device;

namespace Delta.Ui.GameMenu
{
    public class PileupTabMenu : MenuBase
    {
        /// <summary>
        /// Tabs are matched by pileupTabFlag, not by reference. This class only reads the list; it
        /// is exposed through pileupTabs.
        /// </summary>
        private List<UiPileupTab> pileupTabs_ = new List<UiPileupTab>();

        [SerializeField]
        private UiPileupTab startTab;

        [SerializeField]
        private UiPileupTab secondaryStartTab;

        private UiPileupTab currentTab_;
        public UiPileupTab currentTab
        {
            get
            {
                return currentTab_;
            }
            private set
            {
                currentTab_ = value;
            }
        }
        public List<UiPileupTab> pileupTabs
        {
            get
            {
                return pileupTabs_;
            }
        }

        /// <summary>
        /// Level -1 opens secondaryStartTab and any other level opens startTab. If the chosen field
        /// is null, no tab is selected at all.
        /// </summary>
        public override void Initialize(string option = null)
        {
            if (MainMenu.Instance.PileUp.GetOpenMessageUsageEnabledLevel() == -1)
            {
                if (secondaryStartTab != null)
                {
                    OnPressTab(secondaryStartTab, true);
                }
            }
            else if (startTab != null)
            {
                OnPressTab(startTab, true);
            }
        }

        /// <summary>
        /// contentTab picks which content is shown. buttonTab picks which tab button looks
        /// selected; null leaves every button's state unchanged.
        /// </summary>
        public void OnPressTab(UiPileupTab contentTab, UiPileupTab buttonTab)
        {
            if (contentTab != null)
            {
                currentTab = contentTab;
                wakeupContent(contentTab, buttonTab);

                //プルアップを制御するのはここでやる
                //ログ以外は入力可能にする
                MainMenu.Instance.PileUp.inputField.interactable = true;
                MainMenu.Instance.PileUp.sendButton.interactable = true;
                // RTLog skips the whole visibility block, so the input area keeps whatever shown
                // or hidden state the previous tab left.
                if (contentTab.pileupTabFlag != PileupTabFlag.RTLog)
                {
                    var offsetMax = MainMenu.Instance.PileUp.frameAreaPileupContentsOffsetMax;
                    var offsetMin = MainMenu.Instance.PileUp.frameAreaPileupContentsOffsetMin;
                    // Area first restores the stored default offsets. Mode 0 may then override the
                    // bottom offset below.
                    if (contentTab.pileupTabFlag == PileupTabFlag.Area)
                    {
                        MainMenu.Instance.PileUp.frameAreaPileupContents.offsetMax = offsetMax;
                        MainMenu.Instance.PileUp.frameAreaPileupContents.offsetMin = offsetMin;
                    }
                    // User-list tabs never show input. Example: AreaUserList in mode 1 gives
                    // enabled false, so the input field and send button are hidden.
                    var enabled = contentTab.pileupTabFlag != PileupTabFlag.AreaUserList && contentTab.pileupTabFlag != PileupTabFlag.PrivateUserList;

                    var openMessageUsageMode = MainMenu.Instance.PileUp.GetOpenMessageUsageEnabledLevel();
                    if (openMessageUsageMode == -1)
                    {
                        // At level -1 the Area tab also loses its input.
                        if (contentTab.pileupTabFlag == PileupTabFlag.Area)
                        {
                            enabled = false;
                        }
                        MainMenu.Instance.PileUp.inputField.gameObject.SetActive(enabled);
                        MainMenu.Instance.PileUp.sendButton.gameObject.SetActive(enabled);
                        MainMenu.Instance.PileUp.toLastest1.SetActive(false);
                        MainMenu.Instance.PileUp.toLastest2.SetActive(false);
                        // toLastest selects which of the two objects acts as the scroll-to-latest
                        // control; both start hidden.
                        MainMenu.Instance.PileUp.toLastest = MainMenu.Instance.PileUp.toLastest1;
                    }
                    else if (openMessageUsageMode == 0)
                    {
                        // At level 0 the Area tab hides input, uses toLastest2 and sets the
                        // frame's bottom offset to 20 with the top offset unchanged.
                        if (contentTab.pileupTabFlag == PileupTabFlag.Area)
                        {
                            MainMenu.Instance.PileUp.inputField.gameObject.SetActive(false);
                            MainMenu.Instance.PileUp.sendButton.gameObject.SetActive(false);
                            MainMenu.Instance.PileUp.toLastest1.SetActive(false);
                            MainMenu.Instance.PileUp.toLastest2.SetActive(false);
                            MainMenu.Instance.PileUp.toLastest = MainMenu.Instance.PileUp.toLastest2;
                            MainMenu.Instance.PileUp.frameAreaPileupContents.offsetMax = new Vector2(offsetMax.x, offsetMax.y);
                            MainMenu.Instance.PileUp.frameAreaPileupContents.offsetMin = new Vector2(offsetMin.x, 20.0f);
                        }
                        else
                        {
                            MainMenu.Instance.PileUp.inputField.gameObject.SetActive(enabled);
                            MainMenu.Instance.PileUp.sendButton.gameObject.SetActive(enabled);
                            MainMenu.Instance.PileUp.toLastest1.SetActive(false);
                            MainMenu.Instance.PileUp.toLastest2.SetActive(false);
                            MainMenu.Instance.PileUp.toLastest = MainMenu.Instance.PileUp.toLastest1;
                        }
                    }
                    else if (openMessageUsageMode == 1)
                    {
                        MainMenu.Instance.PileUp.inputField.gameObject.SetActive(enabled);
                        MainMenu.Instance.PileUp.sendButton.gameObject.SetActive(enabled);
                        MainMenu.Instance.PileUp.toLastest1.SetActive(false);
                        MainMenu.Instance.PileUp.toLastest2.SetActive(false);
                        MainMenu.Instance.PileUp.toLastest = MainMenu.Instance.PileUp.toLastest1;
                    }
                }

                // Only the Private case has an effect; the other cases do nothing.
                switch (contentTab.pileupTabFlag)
                {
                    case PileupTabFlag.Area:
                    case PileupTabFlag.AreaUserList:

                        break;
                    case PileupTabFlag.RTLog:
                    case PileupTabFlag.RoomUserList:
                        break;
                    case PileupTabFlag.PrivateUserList:
                        break;
                    case PileupTabFlag.Private:
                        //未読を既読にする
                        SingletonMonoBehaviour<UiRTDirectTextChatLog>.Instance.AllRead();
                        break;
                }
            }

        }

        //見た目の動きが無い場合は無視して良い
        public void OnPressTab(UiPileupTab tab, bool enabledChangeTab = true)
        {
            if (enabledChangeTab)
            {
                this.OnPressTab(tab, tab);
            }
            else
            {
                this.OnPressTab(tab, null);
            }
        }


        /// <summary>
        /// コンテンツを起床させる
        /// </summary>
        /// <param name="contentTab"></param>
        /// <param name="buttonTab"></param>
        private void wakeupContent(UiPileupTab contentTab, UiPileupTab buttonTab)
        {
            if (contentTab != null)
            {
                // Content is active only on tabs whose flag matches contentTab; all others are
                // deactivated.
                foreach (UiPileupTab tab in pileupTabs)
                {
                    bool isSame = tab.pileupTabFlag == contentTab.pileupTabFlag;

                    tab.content.SetActive(isSame);

                    if (buttonTab != null)
                    {
                        bool isButtonSame = tab.pileupTabFlag == buttonTab.pileupTabFlag;
                        Button button = tab.gameObject.GetComponent<Button>();
                        if (button != null)
                        {
                            // The selected button becomes non-interactable with its disabled
                            // trigger set to "Highlighted", so it shows the highlighted look and
                            // cannot be pressed again. All other buttons get the normal "Disabled"
                            // trigger and stay pressable.
                            if (isButtonSame)
                            {
                                button.animationTriggers.disabledTrigger = "Highlighted";
                                button.interactable = false;
                            }
                            else
                            {
                                button.animationTriggers.disabledTrigger = "Disabled";
                                button.interactable = true;
                            }
                        }
                    }
                }
            }
        }

    }
}
