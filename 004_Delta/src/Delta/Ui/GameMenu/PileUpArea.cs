/*
 * Drives the game menu's chat box and its stacked side panels. Panels are registered by Type and
 * SubType in pileUpLeftUis. OpenPileUpLeft shows the panels of one type, lights the matching
 * footer button and initializes those panels. The drawer and chat-box handlers resize or swap
 * frame objects and save the choice in AppConfig. Initialize must run first, because it records
 * the base sizes of the message box, input field and content areas that ResizeMessageBox later
 * offsets as the typed message grows to two lines. Several methods reach panels through
 * MainMenu.Instance.PileUp rather than this instance, so they act on whatever component that
 * property returns.
 */
namespace Delta.Ui.GameMenu
{
    using Delta.Avatar;
    using Delta.Core.Language;
    using Delta.Core.Utility;
    using Delta.Network.Container;
    using Delta.Network.RealTime;
    using Delta.Ui.Common;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.UI;

    public class PileUpArea : MonoBehaviour
    {
        [System.Serializable]
        public enum Type
        {
            None,
            ChatLog,
            UserList,
            SideTabMenu,
        }

        public enum SubType
        {
            None,
            Area,
            Private,
        }

        public enum UserListMode
        {
            Normal,
            NameCard,
            PrivateChat,
        }
        [System.Serializable]
        public class ContentSize
        {
            public float left = 0.0f;
            public float right = 0.0f;
            public float top = 0.0f;
            public float bottom = 0.0f;
        }

        public enum BadgeId
        {
            None = -1,
            Open = 0,
            Private = 0,
            Icon = 0,
        }

        /// <summary>
        /// Set on every OpenPileUpLeft call, including for ChatLog, where the mode does not change
        /// which footer button is used.
        /// </summary>
        UserListMode userListMode_ = UserListMode.Normal;
        public UserListMode userListMode { get { return userListMode_; } private set { userListMode_ = value; } }

        [System.Serializable]
        public struct PileUpLeftUI
        {
            public Type type;
            public SubType subType;
            public GameObject ui;
        }

        [SerializeField] private GameObject pileUpLeftParent;
        [SerializeField] private Animator pileUpLeftAnimator;
        [SerializeField] private GameObject pileUpFullParent;

        /// <summary>
        /// GetPileUpLeftUI matches both type and subType, but PileUpLeftUiActive and OpenPileUpLeft
        /// match type alone and dereference ui without a null check, so every entry here needs a ui
        /// object.
        /// </summary>
        [SerializeField] private PileUpLeftUI[] pileUpLeftUis;
        private PileUpLeftUI[] pileUpFullUis;

        [SerializeField] private Transform pileUpFullIn;

        /// <summary>
        /// Each entry's bottom offset is raised by ResizeMessageBox, and entry 0 also supplies the
        /// frameAreaPileupContents offsets.
        /// </summary>
        [SerializeField] private RectTransform[] pileUpContents;
        [SerializeField] private ContentSize[] contentSize;

        private SimpleOtherPlayerController simpleOtherPlayer_;
        public SimpleOtherPlayerController simpleOtherPlayer
        {
            get
            {
                return simpleOtherPlayer_;
            }
            set
            {
                simpleOtherPlayer_ = value;
            }
        }
        /// <summary>
        /// Backing field for useTipController. OpenThrowMoney and CloseThrowMoney return early when
        /// Unity's bool conversion reports it null or destroyed.
        /// </summary>
        UseTipController throwMoney;
        public UseTipController useTipController
        {
            get { return throwMoney; }
        }

        [SerializeField] SideTabMenu sideTabMenu;
        public SideTabMenu sideTabMenuController
        {
            get { return sideTabMenu; }
        }

        [SerializeField] public NodeTextChatInput nodeTextChatInput;

        [SerializeField] public InputField inputField;
        [SerializeField] public Button sendButton;
        [SerializeField] private GameObject[] frameParents;
        [SerializeField] private GameObject frameParent;

        [SerializeField] public RectTransform frameAreaPileupContents;
        [SerializeField] public GameObject toLastest1;
        [SerializeField] public GameObject toLastest2;
        public GameObject toLastest = null;
        
        /// <summary>
        /// Captured from frameAreaPileupContents in Initialize, then replaced by ResizeMessageBox
        /// with the offsets of pileUpContents[0].
        /// </summary>
        public Vector2 frameAreaPileupContentsOffsetMax = Vector2.zero;
        public Vector2 frameAreaPileupContentsOffsetMin = Vector2.zero;

        [SerializeField] GameObject drawerOpen;
        [SerializeField] GameObject drawerClose;
        [SerializeField] GameObject chatBoxClose;
        [SerializeField] Text sendText;
        [SerializeField] Text openText;
        [SerializeField] Text privateText;
        [SerializeField] Text newPriveteMsgText;
        [SerializeField] TMPro.TextMeshProUGUI chatOpenText;

        [SerializeField, Delta.Core.Utility.EnumNamedArray(typeof(BadgeId))]
        public Text[] badgeTexts = null;

        [SerializeField]
        private RectTransform messageBox = null;

        /// <summary>
        /// Recorded once in Initialize. ResizeMessageBox adds its offset to this value, so the box
        /// always grows from the same starting height instead of compounding.
        /// </summary>
        private float baseMessageBoxHeight;
        /// <summary>
        /// Usable width per line (the box width less 40), which GetLine uses to count wrapped
        /// lines.
        /// </summary>
        private float baseMessageBoxWidth;

        [SerializeField]
        private RectTransform ChatInputField = null;
        private float baseChatInputFieldHeitht;

        /// <summary>
        /// Bottom offset (offsetMin.y) of each pileUpContents entry at the same index, captured
        /// once so every resize is relative to it.
        /// </summary>
        private float[] basePileUpContensHeight = null;

        /// <summary>
        /// Line count last applied to the layout: 0 until the first text change, then 1 or 2.
        /// </summary>
        private int currentLineCount;

        /// <summary>
        /// Sets up texts, panel states, drawer size and base layout sizes. It needs a
        /// UserList/Private panel in pileUpLeftUis, since GetPileUpLeftUI returns null otherwise
        /// and the following lines throw. messageBox, ChatInputField and inputField must also be
        /// assigned.
        /// </summary>
        public void Initialize()
        {
            this.nodeTextChatInput.withChatBox = true;

            Localizer localizer = Delta.Core.Utility.Singleton<ApplicationLanguage>.Instance.Localiz;
            this.sendText.text = localizer.GetUIText("text_ui_custom_chatbox_1");
            this.newPriveteMsgText.text = localizer.GetUIText("text_ui_custom_chatbox_2");
            this.privateText.text = localizer.GetUIText("text_ui_custom_chatbox_3");
            this.openText.text = localizer.GetUIText("text_ui_custom_chatbox_4");
            this.chatOpenText.text = localizer.GetUIText("text_ui_custom_chatbox_5");

            // The full pile-up list gets one empty slot whose ui is null, which PileUpFullUiActive
            // skips until the slot is filled.
            this.pileUpFullUis = new PileUpLeftUI[1];
            // Switching the private user-list panel and its parent on and then off puts it through
            // one activation, which in Unity runs Awake and OnEnable the first time, and leaves
            // both hidden.
            GameObject privateChatPileUp = MainMenu.Instance.PileUp.GetPileUpLeftUI(Type.UserList, SubType.Private);
            privateChatPileUp.transform.parent.gameObject.SetActive(true);
            privateChatPileUp.SetActive(true);
            privateChatPileUp.transform.parent.gameObject.SetActive(false);
            privateChatPileUp.SetActive(false);

            frameAreaPileupContentsOffsetMax = frameAreaPileupContents.offsetMax;
            frameAreaPileupContentsOffsetMin = frameAreaPileupContents.offsetMin;

            toLastest = null;

            // The coroutine waits a frame, so the frameParents visibility is applied after this
            // method has returned.
            StartCoroutine(this.InitVisibleChatBox());
            // Restores the saved drawer height. Both handlers write the same value back to
            // AppConfig, and neither does anything if frameParent is unset.
            if (AppConfig.Instance.chatBoxSize)
            {
                MainMenu.Instance.PileUp.OnClickDrawerOpen();
            }
            else
            {
                MainMenu.Instance.PileUp.OnClickDrawerClose();
            }
            this.ClosePileUpLeft();

            if (null != this.simpleOtherPlayer)
            {
                this.simpleOtherPlayer.Initialize();
                this.simpleOtherPlayer.Close();
            }

            if (null != this.throwMoney)
            {
                this.CloseThrowMoney();
            }

            // Base sizes must be read before the listener below is added, because ResizeMessageBox
            // offsets from them.
            this.baseMessageBoxHeight = this.messageBox.sizeDelta.y;
            this.baseMessageBoxWidth = this.messageBox.sizeDelta.x - 40;

            this.baseChatInputFieldHeitht = this.ChatInputField.sizeDelta.y;

            this.basePileUpContensHeight = new float[pileUpContents.Length];
            for (int i = 0; i < pileUpContents.Length; i++)
            {
                this.basePileUpContensHeight[i] = this.pileUpContents[i].offsetMin.y;
            }
            // Each text change re-counts lines. Calling Initialize again adds a second listener,
            // since AddListener keeps duplicates.
            this.inputField.onValueChanged.AddListener(this.ChangeMessageBoxSize);

        }
        /// <summary>
        /// Shows frameParents[0] when the chat box is hidden and entries 1 and 2 when it is
        /// visible, the same split used by the close and open handlers. With fewer than three
        /// entries nothing changes.
        /// </summary>
        public IEnumerator InitVisibleChatBox()
        {
            // シーン再読み込みタイミングを考慮して1Frame待つ
            yield return null;

            if (this.frameParents != null && 3 <=  this.frameParents.Length)
            {
                bool visibleChatBox = AppConfig.Instance.visibleChatBox;
                this.frameParents[0].SetActive(!visibleChatBox);
                this.frameParents[1].SetActive(visibleChatBox);
                this.frameParents[2].SetActive(visibleChatBox);
            }
        }
        public void Close()
        {
        }

        public MenuOption InEvent { get; private set; }
        public MenuOption InNews { get; private set; }

        /// <summary>
        /// Shows the left panels of one type. The footer button depends on the type and, for
        /// UserList, on the mode; other types leave the footer alone. Every panel of the type is
        /// activated whatever its subType, and each has its MenuBase initialized before the parent
        /// is shown.
        /// </summary>
        public void OpenPileUpLeft(Type type, UserListMode userListMode = UserListMode.Normal)
        {
            this.userListMode = userListMode;
            switch (type)
            {
                case Type.ChatLog:
                    MainMenu.Instance.Bottom.SwitchButtonEnabled(HUDBottom.FooterType.ChatLog, true);
                    break;
                case Type.UserList:
                    if (userListMode == UserListMode.Normal) {
                        MainMenu.Instance.Bottom.SwitchButtonEnabled(HUDBottom.FooterType.UserList, true);
                    }
                    else if (userListMode == UserListMode.NameCard) {
                        MainMenu.Instance.Bottom.SwitchButtonEnabled(HUDBottom.FooterType.NameCard, true);
                    }
                    else if (userListMode == UserListMode.PrivateChat) {
                        MainMenu.Instance.Bottom.SwitchButtonEnabled(HUDBottom.FooterType.PrivateChat, true);
                    }
                    break;
            }

            this.PileUpLeftUiActive(type);
            foreach (PileUpLeftUI pileupLeftUi in pileUpLeftUis)
            {
                if (pileupLeftUi.type == type)
                {
                    pileupLeftUi.ui.GetComponent<Common.MenuBase>()?.Initialize();
                }
            }

            // In NameCard and PrivateChat modes, tabs of the UserList/None panel whose content is
            // hidden have their buttons made non-interactable, so only the tab already showing can
            // be used.
            if (userListMode == UserListMode.NameCard || userListMode == UserListMode.PrivateChat) {
                foreach (PileUpLeftUI pileupLeftUi in pileUpLeftUis) {
                    if (pileupLeftUi.type == Type.UserList && pileupLeftUi.subType == SubType.None) {
                        PileupTabMenu userListMenu = pileupLeftUi.ui.GetComponent<PileupTabMenu>();
                        foreach (UiPileupTab pileupTab in userListMenu.pileupTabs) {
                            if (!pileupTab.content.activeSelf) {
                                pileupTab.GetComponent<Button>().interactable = false;
                            }
                        }
                    }
                }
            }

            this.pileUpLeftParent.SetActive(true);
        }

        public void ClosePileUpLeft(bool moveboothskip = false)
        {
        }
        /// <summary>
        /// Reads activeSelf, so this is true while pileUpLeftParent itself is on, even if an
        /// ancestor is hidden.
        /// </summary>
        public bool IsLeftUiActive
        {
            get { return pileUpLeftParent.activeSelf; }
        }

        /// <summary>
        /// Shows the parent first, then matches the full panels by type. Slots with no ui are
        /// skipped.
        /// </summary>
        public void OpenPileUpFull(Type type)
        {
            this.pileUpFullParent.SetActive(true);

            this.PileUpFullUiActive(type);
        }
        public void ClosePileUpFull()
        {
            this.pileUpFullParent.SetActive(false);
        }

        /// <summary>
        /// Opens the player card only when the mouse is strictly inside the screen. A pointer at x
        /// = 0 or x = Screen.width counts as outside, and the call does nothing. A null or
        /// destroyed controller also returns early.
        /// </summary>
        public void OpenPileSimpleOtherPlayer(string openUserName, string openUserId)
        {
            if (false == (bool)this.simpleOtherPlayer)
            {
                return;
            }

            bool isInsideScreen = false;
            if ((0f < Input.mousePosition.x && Input.mousePosition.x < (float)Screen.width) && (0f < Input.mousePosition.y && Input.mousePosition.y < (float)Screen.height))
            {
                isInsideScreen = true;
            }
            if (false == isInsideScreen)
            {
                return;
            }

            this.simpleOtherPlayer.Open(openUserName, openUserId);
        }
        /// <summary>
        /// Has the same null/destroyed guard as OpenPileSimpleOtherPlayer but no screen check.
        /// </summary>
        public void OpenPileSimpleOtherPlayerTargetObj(MunObjSync targetObj)
        {
            if (false == (bool)this.simpleOtherPlayer)
            {
                return;
            }

            this.simpleOtherPlayer.SetTargetObj(targetObj);
        }
        /// <summary>
        /// Closing the player card also closes the tip panel, and each step is guarded on its own
        /// controller.
        /// </summary>
        public void ClosePileSimpleOtherPlayer()
        {
            if ((bool)this.simpleOtherPlayer)
            {
                this.simpleOtherPlayer.Close();
            }
            this.CloseThrowMoney();
        }

        public void OpenThrowMoney(string targetUuid)
        {
            if (!this.throwMoney)
            {
                return;
            }

            throwMoney.Open(targetUuid);
        }
        public void CloseThrowMoney()
        {
            if (!this.throwMoney)
            {
                return;
            }

            throwMoney.Close();
        }
        /// <summary>
        /// Only entries with a ui that is currently on are switched off.
        /// </summary>
        private void PileUpLeftUiAllDisable()
        {
            foreach (PileUpLeftUI pileUpLeftUi in this.pileUpLeftUis)
            {
                if ((pileUpLeftUi.ui != null) && pileUpLeftUi.ui.activeSelf)
                {
                    pileUpLeftUi.ui.SetActive(false);
                }
            }
        }
        /// <summary>
        /// Each entry is set on when its type equals the argument and off otherwise; SetActive is
        /// called only when the state differs. For example, Type.UserList turns on both the
        /// UserList/None and UserList/Private entries and switches off the ChatLog ones.
        /// </summary>
        public void PileUpLeftUiActive(Type type)
        {
            int pileUpLeftUisLen = this.pileUpLeftUis.Length;
            for (int i = 0; i < pileUpLeftUisLen; i++)
            {
                PileUpLeftUI pileUpLeftUi = this.pileUpLeftUis[i];
                bool isActiveUi = pileUpLeftUi.type == type;
                if (pileUpLeftUi.ui.activeSelf != isActiveUi)
                {
                    pileUpLeftUi.ui.SetActive(isActiveUi);
                }
            }
        }

        private void PileUpFullUiAllDisable()
        {
            foreach (PileUpLeftUI pileUpLeftUi in this.pileUpFullUis)
            {
                if ((pileUpLeftUi.ui != null) && pileUpLeftUi.ui.activeSelf)
                {
                    pileUpLeftUi.ui.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Same rule as PileUpLeftUiActive but over pileUpFullUis, skipping slots whose ui is null,
        /// such as the one Initialize creates.
        /// </summary>
        private void PileUpFullUiActive(Type type)
        {
            int pileUpFullUisLen = this.pileUpFullUis.Length;
            for (int i = 0; i < pileUpFullUisLen; i++)
            {
                PileUpLeftUI pileUpFullUi = this.pileUpFullUis[i];
                bool isActiveUi = pileUpFullUi.type == type;
                if ((pileUpFullUi.ui != null) && pileUpFullUi.ui.activeSelf != isActiveUi)
                {
                    pileUpFullUi.ui.SetActive(isActiveUi);
                }
            }
        }

        /// <summary>
        /// Returns the ui of the first entry matching both type and subType, or null if none
        /// matches.
        /// </summary>
        public GameObject GetPileUpLeftUI(Type type, SubType subType)
        {
            for (int i = 0, max = pileUpLeftUis.Length; i < max; i++)
            {
                PileUpLeftUI p = pileUpLeftUis[i];
                if (p.type == type && p.subType == subType)
                {
                    return p.ui;
                }
            }
            return null;
        }

        /// <summary>
        /// Looks up through MainMenu.Instance.PileUp, not this instance. Returns null when no panel
        /// matches or the panel has no PileupTabMenu.
        /// </summary>
        public PileupTabMenu GetPileupTabMenu(Type type, SubType subType)
        {
            GameObject go = MainMenu.Instance.PileUp.GetPileUpLeftUI(type, subType);
            if (go != null) {
                return go.GetComponent<PileupTabMenu>();
            }
            return null;
        }


        /// <summary>
        /// Spreads a rename. The private chat manager and the direct chat log are told first. Then
        /// every RT log node in the area chat log whose character_uuid matches gets its
        /// account_name replaced and is re-initialized with the edited data so it redraws. Only
        /// tabs flagged RTLog are searched.
        /// </summary>
        public void UpdateName(string character_uuid, string character_name)
        {
            PrivateTextChatManager.Instance.UpdateName(character_uuid, character_name);
            UiRTDirectTextChatLog.Instance.UpdateName(character_uuid, character_name);
            GameObject go = GetPileUpLeftUI(Type.ChatLog, SubType.Area);
            if (go != null) {
                PileupTabMenu tabMenu = go.GetComponent<PileupTabMenu>();
                if (tabMenu != null) {
                    foreach (UiPileupTab tab in tabMenu.pileupTabs) {
                        if (tab.pileupTabFlag == PileupTabFlag.RTLog) {
                            UiRTLog rtLog = tab.content.GetComponent<UiRTLog>();
                            if (rtLog != null) {
                                foreach (UiRTLog.LogSlotParts slotParts in rtLog.logSlotParts) {
                                    UiRTLogNode.UiRTLogNodeData data = slotParts.logNode_.GetLogNodeData();
                                    if (data.character_uuid == character_uuid) {
                                        data.account_name = character_name;
                                        slotParts.logNode_.Initialize(data);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Asks each RT log node in the area chat log's RTLog tabs to refresh its comment text.
        /// Other panels are not touched.
        /// </summary>
        public void UpdateCommentMessage()
        {
            GameObject go = GetPileUpLeftUI(Type.ChatLog, SubType.Area);
            if (go != null) {
                PileupTabMenu tabMenu = go.GetComponent<PileupTabMenu>();
                if (tabMenu != null) {
                    foreach (UiPileupTab tab in tabMenu.pileupTabs) {
                        if (tab.pileupTabFlag == PileupTabFlag.RTLog) {
                            UiRTLog rtLog = tab.content.GetComponent<UiRTLog>();
                            if (rtLog != null) {
                                foreach (UiRTLog.LogSlotParts slotParts in rtLog.logSlotParts) {
                                    slotParts.logNode_.UpdateCommentMessage();
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Asks one visible RT log to reset its scroll view. The area chat log is tried before the
        /// private one. Only a current tab flagged RTLog whose content is active in the hierarchy
        /// qualifies. The method stops at the first match and does nothing if neither log
        /// qualifies.
        /// </summary>
        public void OnClickToLatest()
        {
            PileupTabMenu logArea = MainMenu.Instance.PileUp.GetPileupTabMenu(Type.ChatLog, SubType.Area);
            if (logArea != null && logArea.currentTab != null && logArea.currentTab.pileupTabFlag == PileupTabFlag.RTLog) {
                if (logArea.currentTab.content.activeInHierarchy) {
                    logArea.currentTab.content.GetComponent<UiRTLog>().requestInitScrollView = true;
                    return;
                }
            }

            PileupTabMenu logPrivate = MainMenu.Instance.PileUp.GetPileupTabMenu(Type.ChatLog, SubType.Private);
            if (logPrivate != null && logPrivate.currentTab != null && logPrivate.currentTab.pileupTabFlag == PileupTabFlag.RTLog) {
                if (logPrivate.currentTab.content.activeInHierarchy) {
                    logPrivate.currentTab.content.GetComponent<UiRTLog>().requestInitScrollView = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Sets the frame height to 500 (the closed height is 225), swaps the drawer buttons and
        /// saves the expanded state. With no frameParent nothing changes, not even the saved
        /// setting.
        /// </summary>
        public void OnClickDrawerOpen()
        {
            if (frameParent != null) {
                RectTransform rectTransform = frameParent.GetComponent<RectTransform>();
                rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, 500f);
                drawerOpen.SetActive(false);
                drawerClose.SetActive(true);

                Delta.Core.Utility.AppConfig.Instance.SetChatBoxSize(true);
            }
        }
        /// <summary>
        /// Counterpart of OnClickDrawerOpen, setting the height to 225 and saving the collapsed
        /// state.
        /// </summary>
        public void OnClickDrawerClose()
        {
            if (frameParent != null) {
                RectTransform rectTransform = frameParent.GetComponent<RectTransform>();
                rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, 225f);
                drawerOpen.SetActive(true);
                drawerClose.SetActive(false);

                Delta.Core.Utility.AppConfig.Instance.SetChatBoxSize(false);
            }
        }

        /// <summary>
        /// Hides the chat box, showing only frameParents[0], and saves that choice. Unlike
        /// InitVisibleChatBox it does not check the array length, so three entries are required.
        /// ResetInputAxes clears input for the frame so the click is not also read by other input
        /// handling.
        /// </summary>
        public void OnClickChatBoxClose()
        {
            if (this.frameParents != null) {
                AppConfig.Instance.SetVisibleChatBox(false);
                this.frameParents[0].SetActive(true);
                this.frameParents[1].SetActive(false);
                this.frameParents[2].SetActive(false);
                Input.ResetInputAxes();
            }
        }

        /// <summary>
        /// Mirror of OnClickChatBoxClose: shows entries 1 and 2, hides entry 0 and saves the
        /// visible state.
        /// </summary>
        public void OnClickChatBoxOpen()
        {
            if (this.frameParents != null) {
                AppConfig.Instance.SetVisibleChatBox(true);
                this.frameParents[0].SetActive(false);
                this.frameParents[1].SetActive(true);
                this.frameParents[2].SetActive(true);
                Input.ResetInputAxes();
            }
        }


        /// <summary>
        /// The text argument is ignored. The line count is read from inputField.text, and the
        /// layout is resized only when that count changes.
        /// </summary>
        private void ChangeMessageBoxSize(string text)
        {
            if (this.IsUpdateLine())
            {
                this.ResizeMessageBox();
            }
        }
        /// <summary>
        /// Clamps the count to 2, stores it and returns whether it changed. For example, the first
        /// change to a one-line message moves the count from 0 to 1 and returns true. Typing a
        /// fifth line later leaves it at 2 and returns false.
        /// </summary>
        private bool IsUpdateLine()
        {
            int line = Mathf.Min(this.GetLine(inputField.text), 2);

            bool result = (this.currentLineCount != line);
            this.currentLineCount = line;

            return result;
        }

        /// <summary>
        /// Adds 55% of the base box height for each line beyond the first. With a base height of
        /// 60, one line gives 0 and two lines give 33, so the box becomes 93 high and the input
        /// field and each content area's bottom edge rise by 33. The last two lines need at least
        /// one pileUpContents entry.
        /// </summary>
        private void ResizeMessageBox()
        {
            float heightOffset = (this.baseMessageBoxHeight * 0.55f) * (this.currentLineCount - 1);

            this.messageBox.sizeDelta = new Vector2(this.messageBox.sizeDelta.x, this.baseMessageBoxHeight + heightOffset);
            this.ChatInputField.sizeDelta = new Vector2(this.ChatInputField.sizeDelta.x, this.baseChatInputFieldHeitht + heightOffset);

            for (int i = 0; i < this.pileUpContents.Length; i++)
            {
                this.pileUpContents[i].offsetMin = new Vector2(this.pileUpContents[i].offsetMin.x, this.basePileUpContensHeight[i] + heightOffset);
            }

            MainMenu.Instance.PileUp.frameAreaPileupContentsOffsetMax = this.pileUpContents[0].offsetMax;
            MainMenu.Instance.PileUp.frameAreaPileupContentsOffsetMin = this.pileUpContents[0].offsetMin;
        }

        /// <summary>
        /// Counts newline-separated segments plus the whole number of times the input's preferred
        /// width fits into the usable width. Split always yields at least one segment, so the
        /// result is at least 1. For example, "a\nb" with a preferred width of 700 against a usable
        /// width of 300 gives 2 + 2 = 4, which the caller clamps to 2.
        /// </summary>
        private int GetLine(string str)
        {
            int numLf = str.Split('\n').Length;
            int numWrap = (int)(inputField.preferredWidth / this.baseMessageBoxWidth);

            return numLf + numWrap;
        }

        /// <summary>
        /// Returns the chat log to its private user list. It presses the first tab flagged
        /// PrivateUserList, calls SetUserUUID on the direct chat log with two empty strings and
        /// resets input. A missing ChatLog/None panel makes the lookup throw.
        /// </summary>
        public void OnClickBackPrivateUserList()
        {
           PileupTabMenu chatLogTabMenu = MainMenu.Instance.PileUp.GetPileUpLeftUI(Type.ChatLog, SubType.None).GetComponent<PileupTabMenu>();
            foreach (UiPileupTab tab in chatLogTabMenu.pileupTabs) {
                if (tab.pileupTabFlag == PileupTabFlag.PrivateUserList) {
                    chatLogTabMenu.OnPressTab(tab, true);
                    UiRTDirectTextChatLog.Instance.SetUserUUID("", "");
                    Input.ResetInputAxes();
                    break;
                }
            }
        }

        /// <summary>
        /// Returns 1 when open messages may be sent, 0 when they may not, and -1 while the user's
        /// role cannot yet be known or for any setting other than All and Organizer. Under
        /// Organizer the result depends on whether the room lists the user as staff.
        /// </summary>
        public int GetOpenMessageUsageEnabledLevel()
        {
            if (AppConfig.OpenMessageUsageEnabledId == AppConfig.MessageUsageEnabledId.All) {
                return 1;   // 全体発言
            }
            else if (AppConfig.OpenMessageUsageEnabledId == AppConfig.MessageUsageEnabledId.Organizer) {
                // A missing link anywhere in the chain gives an empty uuid, which is then handled
                // the same way as loading.
                string myUuid = UserInfoManager.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";

                if (!RoomInfoManager.HasInstance || string.IsNullOrEmpty(myUuid)) {
                    return -1;  // ローディング中は発言不可
                }

                if (RoomInfoManager.Instance.GetStaffInfo(myUuid) != null) {
                    return 1;   // スタッフ(以上)ならば全体発言
                }

                return 0;   // スタッフ以外は発言不可
            }
            else {
                return -1;
            }
        }

        /// <summary>
        /// Uses the same search order and conditions as OnClickToLatest, but gives the visible RT
        /// log an object to scroll to instead of resetting it.
        /// </summary>
        public void SetRequestScrollTargetObject(GameObject scrollTargetObject)
        {
            PileupTabMenu logArea = MainMenu.Instance.PileUp.GetPileupTabMenu(Type.ChatLog, SubType.Area);
            if (logArea != null && logArea.currentTab != null && logArea.currentTab.pileupTabFlag == PileupTabFlag.RTLog) {
                if (logArea.currentTab.content.activeInHierarchy) {
                    logArea.currentTab.content.GetComponent<UiRTLog>().requestScrollTargetObject = scrollTargetObject;
                    return;
                }
            }

            PileupTabMenu logPrivate = MainMenu.Instance.PileUp.GetPileupTabMenu(Type.ChatLog, SubType.Private);
            if (logPrivate != null && logPrivate.currentTab != null && logPrivate.currentTab.pileupTabFlag == PileupTabFlag.RTLog) {
                if (logPrivate.currentTab.content.activeInHierarchy) {
                    logPrivate.currentTab.content.GetComponent<UiRTLog>().requestScrollTargetObject = scrollTargetObject;
                    return;
                }
            }
        }
    }

}
