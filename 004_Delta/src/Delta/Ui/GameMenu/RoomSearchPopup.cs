/*
 * Search popup for the world list. Its handlers write straight into the MenuWorlds object the
 * opener assigns, so menuWorlds must be set before any handler or TrySort runs. Initialize shows
 * or hides the event-time tag group according to the menu state and pre-checks the toggle for the
 * current open time. TrySort stores the typed search text, then runs the Sort callback and closes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Delta.Ui.Common;

namespace Delta.Ui.GameMenu
{
	public class RoomSearchPopup: PopupBase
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

		//表示するタグの初期化
		public void Initialize(MenuWorlds.MenuState state, RoomGridScrollView.EventOpenTime eventOpen, RoomGridScrollView.Ticket ticketSelect, RoomGridScrollView.PublishingSettings publishingSettings)
		{
			switch(state)
			{
				// For All, the event group keeps whatever active state the prefab or an earlier
				// call gave it.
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

		public void TrySort()
		{
			menuWorlds.SearchName = inputField.text;
			// SearchName is assigned first, so the Sort callback already sees the new text.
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

		//タグのイベントボタンのレクタングル設定
		private void SetEventToggle(RoomGridScrollView.EventOpenTime eventOpenTime)
		{
			// The loop only covers indices 0 to 2. For example, an open time whose int value is 1
			// checks eventOpenObjs[1], and a value of 3 or more checks nothing. Other toggles are
			// not switched off here.
			for (int i = 0; i < 3; i++)
			{
				if (i == (int)eventOpenTime)
				{
					eventOpenObjs[i].isOn = true;
				}
			}
		}

		//タグのチケットボタンのレクタングル設定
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

		//タグの公開範囲のボタンのレクタングル設定
		private void SetPublicGradeToggle(RoomGridScrollView.PublishingSettings publicGrade)
		{
			// The loop steps i through 10, 15, …, 40 and maps each grade to the index (i-10)/5. A
			// grade of 25 checks index 3. Invite checks index 0 on the first pass. A value not on
			// that 5-step grid checks nothing.
			for (int i = 10; i < 45; i = i + 5)
			{
				//タグのinviteは10以上の数字な為、配列の最後の箇所で判定
				if (publicGrade == RoomGridScrollView.PublishingSettings.Invite)
				{
					publicGradeObjs[0].isOn = true;
					break;
				}
				if (i == (int)publicGrade)
				{
					publicGradeObjs[(i - 10) / 5].isOn = true;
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
