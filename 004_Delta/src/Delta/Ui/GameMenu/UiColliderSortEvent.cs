/*
 * Makes a toggle-backed collider act as one filter option in the room search popup. A click flips
 * the Toggle on the same object. Each change to on passes the filter value matching the inspector
 * State to roomSearchPopup; for Custom it calls customAction with isNo instead. Changes to off are
 * ignored, so only the option being switched on reports.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Delta.Ui.Common;

namespace Delta.Ui.GameMenu
{
	public class UiColliderSortEvent : UiColliderBase
	{
		/// <summary>
		/// Stored by its integer value, so inserting or reordering members changes the option that
		/// already saved buttons select.
		/// </summary>
		public enum State
		{
			None = 0,
			EventTimeAll,
			EventTimeOpened,
			EventTimeClose,
			TicketAll,
			TicketAvailable,
			ticketNone,
			GradeAll,
			GradeInvite,
			GradeInvitePlus,
			GradeFriend,
			GradeFriendPlus,
			GradeCircle,
			GradeCirclePlus,
			Custom,
			MAX
		}

		/// <summary>
		/// Setting this goes through Toggle.isOn, so a real change fires OnToggleValueChanged just
		/// as a click does.
		/// </summary>
		public bool isToggleOn
		{
			set
			{
				toggle.isOn = value;
			}
		}

		/// <summary>
		/// Passed unchanged to customAction when a Custom option turns on.
		/// </summary>
		public int isNo { get; set; }

		public Action<int> customAction
		{
			private get;
			set;
		}

		[SerializeField]
		private State buttonState;

		[SerializeField]
		private RoomSearchPopup roomSearchPopup;

		private UnityEngine.UI.Toggle toggle;

		/// <summary>
		/// Calling Initialize from Start registers the toggle listener without any outside call.
		/// </summary>
		private void Start()
		{
			Initialize();
		}

		public override bool Initialize()
		{
			// When the base setup fails, toggle stays unset and no listener is added.
			if (!base.Initialize())
			{
				return false;
			}

            toggle = GetComponent<UnityEngine.UI.Toggle>();
			if (toggle != null)
			{
                toggle.onValueChanged.AddListener(OnToggleValueChanged);
			}

			return true;
		}

		public override void ButtonAction_play(Transform t = null)
		{
			base.ButtonAction_play(t);
			// Flipping isOn fires onValueChanged, which runs OnToggleValueChanged with the new
			// state.
			toggle.isOn = !toggle.isOn;
		}

		private void OnToggleValueChanged(bool isOn)
		{
			if (!isOn)
			{
				return;
			}
			switch (buttonState)
			{
			case State.EventTimeAll:
				roomSearchPopup.SetEventOpenTimeInfo(RoomGridScrollView.EventOpenTime.All);
				return;
			case State.EventTimeOpened:
				roomSearchPopup.SetEventOpenTimeInfo(RoomGridScrollView.EventOpenTime.Opened);
				return;
			case State.EventTimeClose:
				roomSearchPopup.SetEventOpenTimeInfo(RoomGridScrollView.EventOpenTime.Close);
				return;
			case State.TicketAll:
				roomSearchPopup.SetTicketInfo(RoomGridScrollView.Ticket.All);
				return;
			case State.TicketAvailable:
				roomSearchPopup.SetTicketInfo(RoomGridScrollView.Ticket.Available);
				return;
			case State.ticketNone:
				roomSearchPopup.SetTicketInfo(RoomGridScrollView.Ticket.None);
				return;
			case State.GradeAll:
				roomSearchPopup.SetPublicGradeInfo(RoomGridScrollView.PublishingSettings.All);
				return;
			case State.GradeInvite:
				roomSearchPopup.SetPublicGradeInfo(RoomGridScrollView.PublishingSettings.Invite);
				return;
			case State.GradeInvitePlus:
				roomSearchPopup.SetPublicGradeInfo(RoomGridScrollView.PublishingSettings.InvitePlus);
				return;
			case State.GradeFriend:
				roomSearchPopup.SetPublicGradeInfo(RoomGridScrollView.PublishingSettings.Friend);
				return;
			case State.GradeFriendPlus:
				roomSearchPopup.SetPublicGradeInfo(RoomGridScrollView.PublishingSettings.FriendPlus);
				return;
			case State.GradeCircle:
				roomSearchPopup.SetPublicGradeInfo(RoomGridScrollView.PublishingSettings.Circle);
				return;
			case State.GradeCirclePlus:
				roomSearchPopup.SetPublicGradeInfo(RoomGridScrollView.PublishingSettings.CirclePlus);
				return;
			// If customAction is null, a Custom option does nothing and also skips the warning.
			case State.Custom:
				if (customAction != null)
				{
					customAction(isNo);
				}
				return;
			case State.None:
				// None, and any value the switch does not list, such as MAX, falls through to the
				// warning.
				break;
			}

            Debug.LogWarning("Not Set Button State : " + base.name);
        }
    }
}
