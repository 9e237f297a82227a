using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Ui.Common;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// The main menu's HUD: its Top, Middle and Bottom parts, the pages it holds, and the chat's
    /// unread badges.
    /// </summary>
    public partial class MainMenu
    {
        /// <summary>The chat badges that have a key of their own.</summary>
        public enum BadgeId
        {
            Open,
            Private,
        }

        /// <summary>The ticket whose areas the ticket menu lists, while a world names one.</summary>
        public static EventTicketInfo ReferenceTicketInfo;

        [SerializeField]
        public HUDTop Top;

        [SerializeField]
        public HUDMiddle Middle;

        [SerializeField]
        public MenuEmote Emote;

        [SerializeField]
        public MenuCamera Camera;

        [SerializeField]
        public MenuPurchaseHistory purchaseHistory;

        [SerializeField]
        public SimpleOtherPlayerController SimpleOtherPlayerController;

        [SerializeField]
        public GameObject HudArea;

        [SerializeField]
        public HUDMoveButton MoveButton;

        /// <summary>Where invitation bars (private chat, voice chat, name card trade) are put.</summary>
        [SerializeField]
        private Transform receiveInviteRequestPos;

        public Transform getReceiveInviteRequestPos
        {
            get { return receiveInviteRequestPos; }
        }

        public BadgeManager badgeManager = new BadgeManager();

        public bool IsInitialized { get; private set; }

        /// <summary>
        /// Sets up the HUD parts, the game menu and the chat panel once; IsInitialized tells the
        /// main scene it may go on.
        /// </summary>
        public void Initialize()
        {
            if (IsInitialized)
            {
                return;
            }
            foreach (var part in new MenuBase[] { Top, Middle, Bottom, Emote, Camera })
            {
                if (part != null)
                {
                    part.Initialize();
                }
            }
            if (GameMenu != null)
            {
                GameMenu.Initialize();
            }
            if (PileUp != null)
            {
                // The chat panel opens the menu's other-player panel (the avatar's small profile tapped).
                PileUp.simpleOtherPlayer = SimpleOtherPlayerController;
                PileUp.Initialize();
            }
            IsInitialized = true;
        }

        public void HUDOpen()
        {
            foreach (var part in new MenuBase[] { Top, Middle, Bottom })
            {
                if (part != null)
                {
                    part.gameObject.SetActive(true);
                    part.Open();
                }
            }
        }

        public void HUDClose()
        {
            foreach (var part in new MenuBase[] { Top, Middle, Bottom })
            {
                if (part != null)
                {
                    part.Close();
                }
            }
        }

        public void ShowTopUIs()
        {
            if (Top != null) Top.gameObject.SetActive(true);
        }

        public void HideTopUIs()
        {
            if (Top != null) Top.gameObject.SetActive(false);
        }

        public void ShowBottomUIs()
        {
            if (Bottom != null) Bottom.gameObject.SetActive(true);
        }

        public void HideBottomUIs()
        {
            if (Bottom != null) Bottom.gameObject.SetActive(false);
        }

        /// <summary>Lets the menu's canvases take pointer input, or not.</summary>
        public void GraphicRaycasterEnabled(bool enabled)
        {
            foreach (var raycaster in GetComponentsInChildren<GraphicRaycaster>(true))
            {
                raycaster.enabled = enabled;
            }
        }

        /// <summary>A user's new name shows in the chat panel's lists.</summary>
        public void UpdateName(string uuid, string name)
        {
            if (PileUp != null)
            {
                PileUp.UpdateName(uuid, name);
            }
        }

        /// <summary>Asks the user for a name card trade.</summary>
        public void ProfileTrade(string uuid, string name, bool isStack)
        {
            SingletonMonoBehaviour<NameCardTradeManager>.Instance.SendProfileTradeApp(uuid, name, isStack);
        }
    }
}
