/*
 * Walks the game menu through its ticket screen on the player's behalf over several frames, once
 * Setup has chosen a TransitionType. Each Update polls initialization flags on MainMenu's
 * MenuTicket. In the first phase it waits for the ticket list, then simulates the clicks. In the
 * second phase it waits for the next list to finish, then removes this component. Until Setup is
 * called, type stays Invalid and Update does nothing.
 */
using Delta.Avatar;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Ui.GameMenu;
using Delta.Ui.Common;
using System;

using UnityEngine;

public class AutoTransition : MonoBehaviour
{
	/// <summary>
	/// Chooses which per-frame routine Update runs; Invalid (-1) matches no case, so nothing
	/// happens.
	/// </summary>
	public enum TransitionType
	{
		AgeLimitCancel,
		ParallelAreaFailedEnter,
		Invalid = -1,
	}

	/// <summary>
	/// The two phases each routine steps through; Invalid (-1) stops all further work.
	/// </summary>
	private enum MenuTransition
	{
		TransitioningTicket,
		EndInitTicket,
		Invalid = -1,
	}

	private System.Action successCallback = null;

	private TransitionType type = TransitionType.Invalid;

	private MenuTransition phase = MenuTransition.Invalid;

	/// <summary>
	/// Both known types start in the TransitioningTicket phase; any other value leaves phase as it
	/// was.
	/// </summary>
	public void Setup(TransitionType transitionType, Action action = null) {
		type = transitionType;
		successCallback = action;

		switch (type) {
		case TransitionType.AgeLimitCancel:
			phase = MenuTransition.TransitioningTicket;
			break;
		case TransitionType.ParallelAreaFailedEnter:
			phase = MenuTransition.TransitioningTicket;
			break;
		}
	}

	private void Update() {
		switch (type) {
		case TransitionType.AgeLimitCancel:
			UpdateAgeLimitCancel();
			break;
		case TransitionType.ParallelAreaFailedEnter:
			UpdateParallelAreaFailedEnter();
			break;
		}
	}

	private void UpdateAgeLimitCancel() {
		MenuTicket menuTicket = MainMenu.Instance.GameMenu.menuTicketIns;
		switch (phase) {
		case MenuTransition.TransitioningTicket:
			if (menuTicket.isEndInitTicketList_) {
				// The ticket to open is found by the event ID held in UserInfoManager's
				// eventTicketInfo.
				var data = menuTicket.ticketContentInfo.gridScroll.GetTargetNodeTicketGridScrollData(SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo.eventId);
				menuTicket.OnClickNodeTicket((int)data.id, data);
				phase = MenuTransition.EndInitTicket;
			}
			break;
		case MenuTransition.EndInitTicket:
			if (menuTicket.isEndInitAreaList_) {
				// Removing this component stops further Updates; phase is also set to Invalid so
				// no more steps run before the removal takes effect.
				Destroy(gameObject.GetComponent<AutoTransition>());
				phase = MenuTransition.Invalid;
			}
			break;
		}
	}

	private void UpdateParallelAreaFailedEnter() {
		MenuTicket menuTicket = MainMenu.Instance.GameMenu.menuTicketIns;
		DirectLinkAllowResourceData directLinkAllowEventData = SingletonMonoBehaviour<UniversalDeepLinkManager>.Instance.GetDirectLinkAllowEventData;
		// Both lookups run every frame, before the phase check, so they also run while waiting in
		// EndInitTicket.
		var ticketData = menuTicket.ticketContentInfo.gridScroll.GetTargetNodeTicketGridScrollData(directLinkAllowEventData.eventId);
		var areaData = menuTicket.areaContentInfo.gridScroll.GetTargetNodeAreaGridScrollData(directLinkAllowEventData.roomUuid);

		switch (phase) {
		case MenuTransition.TransitioningTicket:
			if (menuTicket.isEndInitTicketList_) {
				// The ticket is clicked before the area in the same frame, and the area click
				// reuses the ticket's id.
				menuTicket.OnClickNodeTicket((int)ticketData.id, ticketData);
				menuTicket.OnClickNodeArea((int)ticketData.id, areaData);
				phase = MenuTransition.EndInitTicket;
			}
			break;
		case MenuTransition.EndInitTicket:
			if (menuTicket.isEndInitParallelList_) {
				// successCallback is invoked only on this path; the AgeLimitCancel path never
				// calls it.
				successCallback?.Invoke();

				Destroy(gameObject.GetComponent<AutoTransition>());
				phase = MenuTransition.Invalid;
			}
			break;
		}
	}
}
