/*
 * Filter popup for the world list that writes each tag choice into the MenuWorlds object the
 * opener assigns. menuWorlds and Sort must be set before the handlers or TryFilter run. Initialize
 * shows or hides the event-time group by menu state and pre-checks the current open time's toggle.
 * TryFilter saves the typed text, runs Sort and closes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Delta.Ui.Common;

namespace Delta.Ui.GameMenu
{
	public class TicketFilterPopup: PopupBase
	{
		[SerializeField]
		private InputField inputField;

		[SerializeField]
		private GameObject eventOpenParentObj;

		[SerializeField]
		private GameObject ticketParentObj;

		[SerializeField]
		private GameObject publicGradeParentObj;

		[SerializeField]
		private Toggle[] eventOpenObjs;

		[SerializeField]
		private Toggle[] ticketObjs;

		[SerializeField]
		private Toggle[] publicGradeObjs;

		private MenuWorlds menuWorlds_;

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
			switch(state)
			{
				// For All, the group's active state is left as the prefab or an earlier call left
				// it.
				case MenuWorlds.MenuState.All:
					break;
				case MenuWorlds.MenuState.Event:
					eventOpenParentObj.SetActive(true);
					SetEventToggle(eventOpen);
					break;
				case MenuWorlds.MenuState.World:
					eventOpenParentObj.SetActive(false);
					break;
				case MenuWorlds.MenuState.Ticket:
					eventOpenParentObj.SetActive(true);
					SetEventToggle(eventOpen);
					break;
			}
		}

		public void TryFilter()
		{
			menuWorlds.SearchName = inputField.text;
			// SearchName is written first, so the callback filters with the current text.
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
			// Only indices 0 to 2 are checked. For example, an open time of 2 turns on
			// eventOpenObjs[2], and larger values check nothing. No toggle is switched off.
			for (int i = 0; i < 3; i++)
			{
				if (i == (int)eventOpenTime)
				{
					eventOpenObjs[i].isOn = true;
				}
			}
		}

		private void SetTicketToggle(RoomGridScrollView.Ticket ticket)
		{
			for (int i = 0; i < 3; i++)
			{
				if (i == (int)ticket)
				{
					ticketObjs[i].isOn = true;
				}
			}
		}

		private void SetPublicGradeToggle(RoomGridScrollView.PublishingSettings publicGrade)
		{
			// The loop steps i through 10 to 40 in fives and maps each to (i-10)/5. A grade of 40
			// checks index 6. Invite checks index 0 on the first pass. A value off that grid
			// checks nothing.
			for (int i = 10; i < 45; i = i + 5)
			{
				if(publicGrade == RoomGridScrollView.PublishingSettings.Invite)
				{
					publicGradeObjs[0].isOn = true;
					break;
				}
				if (i == (int)publicGrade)
				{
					publicGradeObjs[(i-10)/5].isOn = true;
					break;
				}
			}
		}

		public void Cancel()
		{
			Close();
		}
	}
}
