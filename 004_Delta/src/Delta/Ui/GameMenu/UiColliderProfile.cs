/*
 * Turns a collider button click into one call on the linked ProfilePopup, chosen by the State set
 * in the inspector. Nothing happens when no popup is linked. Each handled state calls one popup
 * method. The circle, thumbnail and DM states, plus any unlisted value, return without doing
 * anything.
 */
using Delta.Core.Language;
using Delta.Ui.Common;
using UnityEngine;

namespace Delta.Ui.GameMenu
{
	public class UiColliderProfile : UiColliderButton
	{
		public enum State
		{
			/// <summary>
			/// Stored by its integer value, so inserting or reordering members shifts the states
			/// already saved on button instances. None is 0, the value of an unset field.
			/// </summary>
			None = 0,
			CircleInfo,
			CircleSolicitation,
			CircleBanishment,
			CircleSolicitationList,
			ProfileTextEdit,
			ProfileThumbnailEdit,
			AvatarCustom,
			AvatarDetail,
			RoomInvite,
			RoomInviteRequest,
			RoomConfluence,
			Friend,
			Favorite,
			FriendList,
			FavoriteList,
			OpenSettings,
			DM,
			StuffInfo,
			AvatarChange,
			CastAppointment,
			CastDismissal,
			ProfileTrade,
			Report,
			Kick,
			UserIdCopy,
			VoiceChatApply,
			ProfileImageEdit,
			ProfileRegistrationEdit,
			MAX
		}

		[SerializeField]
		private State buttonState;

		[SerializeField]
		private ProfilePopup profile;

		protected override void BtAction()
		{
			// Unity's bool conversion also treats a destroyed popup as missing.
			if (!(bool)profile)
			{
				return;
			}
			switch (buttonState)
			{
			case State.Friend:
				profile.Friend();
				return;
			case State.Favorite:
				profile.Favorite();
				return;
			case State.FriendList:
				profile.FriendList();
				return;
			case State.FavoriteList:
				profile.FavoriteList();
				return;
			case State.OpenSettings:
				// OpenSettings is the one state whose popup method has a different name.
				profile.OpenExpandAction();
				return;
			case State.ProfileTextEdit:
				profile.ProfileTextEdit();
				return;
			case State.ProfileImageEdit:
				profile.ProfileImageEdit();
				return;
			case State.ProfileRegistrationEdit:
				profile.ProfileRegistrationEdit();
				return;
			case State.AvatarCustom:
				profile.AvatarCustom();
				return;
			case State.AvatarChange:
				profile.AvatarChange();
				return;
			case State.AvatarDetail:
				profile.AvatarDetail();
				return;
			case State.RoomConfluence:
				profile.RoomConfluence();
				return;
			case State.RoomInvite:
				profile.RoomInvite();
				return;
			case State.RoomInviteRequest:
				profile.RoomInviteRequest();
				return;
			case State.StuffInfo:
				profile.StuffInfo();
				return;
			case State.CastAppointment:
				profile.CastAppointment();
				return;
			case State.CastDismissal:
				profile.CastDismissal();
				return;
			case State.ProfileTrade:
				profile.ProfileTrade();
				return;
			case State.Report:
				profile.Report();
				return;
			case State.Kick:
				profile.Kick();
				return;
			case State.UserIdCopy:
				profile.UserIdCopy();
				return;
			case State.VoiceChatApply:
				profile.VoiceChatApply();
				return;
			// Only None reaches the warning below, which names the object; every other state,
			// including MAX, returns inside the switch.
			case State.None:
				break;
			case State.CircleInfo:
			case State.CircleSolicitation:
			case State.CircleBanishment:
			case State.CircleSolicitationList:
			case State.ProfileThumbnailEdit:
			case State.DM:
				return;
			default:
				return;
			}

            Debug.LogWarning("Not Set Button State : " + base.name);
        }
    }
}
