/*
 * Base class of room-creation popups. Each virtual hook is empty, so a subclass such as
 * RoomCreatePopup supplies the behaviour, and a hook it leaves out does nothing when called.
 */
using UnityEngine;
using UnityEngine.UI;

using Delta.Core.Utility;
using Delta.Core.Language;
using Delta.Core.GameTime;
using Delta.Avatar;
using Delta.Device;
using Delta.VtClient;
using Delta.Ui.Common;
using Delta.Network.Container;
using Delta.Network.Thumbnail;
using Delta.Network.WebRequest;
using Delta.Sound;
using Delta.SubScene;

namespace Delta.Ui.GameMenu
{
	/// <summary>
	/// Every button action of the popup is declared here as an empty virtual method.
	/// </summary>
	public class RoomCreatePopupBase: PopupBase
    {
        public virtual void SelectWorld()
        {
        }

        public virtual void ShowDetail()
        {
        }

        public virtual void AddGuest()
        {
        }

        public virtual void OpenFixedPhraseList()
        {
        }

        public virtual void EasyCreatePrivateRoom()
        {
        }

        public virtual void EasyCreatePublicRoom()
        {
        }

        public virtual void NormalCreateRoom()
        {
        }
		
        public virtual void SelectPublicStartTime()
        {
        }

        public virtual void SelectTicketLotteryResultTime()
        {
        }

        public virtual void SelectCategory(){
        }

        public virtual void SwitchSettingUseTicket()
        {
        }

        public virtual void SwitchSettingUseTicketLottery()
        {
        }

        public virtual void SelectAvatar()
        {
        }

    }
}
