/*
 * Popup for filtering the worlds list. Each option setter writes the chosen event-open time,
 * ticket or public grade straight into the linked MenuWorlds. TrySort copies the search text, runs
 * the Sort callback and closes the popup. menuWorlds must be set before any setter or TrySort
 * runs. Initialize shows the event-open group for the Event and Ticket states, hides it for World,
 * and checks the toggle that matches the current event-open value.
 */
using Delta.Core.gpsinfo;
using Delta.Core.Utility;
using Delta.Network;
using Delta.Network.Api;
using Delta.Network.Container;
using Delta.Network.RealTime;
using Delta.Ui.Common;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu
{
	public class TicketSortPopup : PopupBase
	{
		[SerializeField]
		private InputField inputField = null;

		[SerializeField]
		private GameObject eventOpenParentObj = null;

		[SerializeField]
		private GameObject ticketParentObj = null;

		[SerializeField]
		private GameObject publicGradeParentObj = null;

		[SerializeField]
		private Toggle[] eventOpenObjs = null;

		[SerializeField]
		private Toggle[] ticketObjs = null;

		[SerializeField]
		private Toggle[] publicGradeObjs = null;

		private MenuWorlds menuWorlds_ = null;

		public Action Sort { get; set; }

		public MenuWorlds menuWorlds
		{
			get
			{
				return menuWorlds_;
			}
			set
			{
				menuWorlds_ = value;
			}
		}

		public void Initialize(MenuWorlds.MenuState state, RoomGridScrollView.EventOpenTime eventOpen, RoomGridScrollView.Ticket ticketSelect, RoomGridScrollView.PublishingSettings publishingSettings)
		{
			switch (state)
			{
			case MenuWorlds.MenuState.Event:
				eventOpenParentObj.SetActive(value: true);
				SetEventToggle(eventOpen);
				break;
			case MenuWorlds.MenuState.World:
				eventOpenParentObj.SetActive(value: false);
				break;
			case MenuWorlds.MenuState.Ticket:
				eventOpenParentObj.SetActive(value: true);
				SetEventToggle(eventOpen);
				break;
			}
		}

		/// <summary>
		/// Sort runs after SearchName is set, so it sees the new text. With a null Sort the popup
		/// just closes.
		/// </summary>
		public void TrySort()
		{
			menuWorlds.SearchName = inputField.text;
			Sort?.Invoke();
			Close();
		}

		public void SetEventOpenTimeInfo(RoomGridScrollView.EventOpenTime buttonInfo)
		{
			menuWorlds.OpenTime = buttonInfo;
		}

		public void SetTicketInfo(RoomGridScrollView.Ticket buttonInfo)
		{
			menuWorlds.Ticket = buttonInfo;
		}

		public void SetPublicGradeInfo(RoomGridScrollView.PublishingSettings buttonInfo)
		{
			menuWorlds.PublicGrade = buttonInfo;
		}

		private void SetEventToggle(RoomGridScrollView.EventOpenTime eventOpenTime)
		{
			// Checks only the toggle whose index equals the enum value; for example, a value of 2
			// turns on eventOpenObjs[2]. Values outside 0 to 2 check none, and the other toggles
			// are left as they are.
			int num = 0;
			while (num < 3)
			{
				if (num == (int)eventOpenTime)
				{
					eventOpenObjs[num].isOn = true;
				}
				num++;
			}
		}

		private void SetTicketToggle(RoomGridScrollView.Ticket ticket)
		{
			int num = 0;
			while (num < 3)
			{
				if (num == (int)ticket)
				{
					ticketObjs[num].isOn = true;
				}
				num++;
			}
		}

		private void SetPublicGradeToggle(RoomGridScrollView.PublishingSettings publicGrade)
		{
			int num = 10;
			while (num < 45)
			{
				if (publicGrade == RoomGridScrollView.PublishingSettings.Invite)
				{
					publicGradeObjs[0].isOn = true;
				}
				else if (num == (int)publicGrade)
				{
					publicGradeObjs[(num - 10) / 5].isOn = true;
				}
				num += 5;
			}
		}

		public void Cancel()
		{
			Close();
		}
	}
}
