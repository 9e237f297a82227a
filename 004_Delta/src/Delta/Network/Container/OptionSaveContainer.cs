/*
 * Sends a user's visibility and notification settings to the option save endpoint. GetRequestData
 * turns each boolean in an OptionSaveRequestParam into an integer field. The two visibility flags
 * become STATUS_PUBLIC or STATUS_PRIVATE, and the nine receive flags become ENABLE or DISABLE.
 * GetDefaultRequestParam supplies a parameter with every flag set to true. The reply is parsed
 * with JsonUtility into OptionSaveResponse, whose payload type has no fields.
 */
using UnityEngine;

namespace Delta.Network.Container
{
	/// <summary>
	/// Has no fields, so a parsed save reply yields nothing to read from __dat.
	/// </summary>
	[System.Serializable]
	public class OptionSaveDat
	{
	};

	[System.Serializable]
	public class OptionSaveResponse : BaseResponse
	{
		public OptionSaveDat __dat;
	}

	public class OptionSaveContainer
	{
		public const string URL = "option/save";
		public const int ENABLE = 1;
		public const int DISABLE = 0;
		/// <summary>
		/// Visibility codes are 1 and 2, not 1 and 0, so they cannot be swapped for ENABLE and
		/// DISABLE.
		/// </summary>
		public const int STATUS_PUBLIC = 1;
		public const int STATUS_PRIVATE = 2;

		public static OptionSaveResponse GetResponse(string json) {
			return JsonUtility.FromJson<OptionSaveResponse>(json);
		}

		public static BaseRequestData GetRequestData(OptionSaveRequestParam param) {
			// Example: onlinePublicStatus false is sent as online_public_status = 2, while
			// receiveToAll false is sent as receive_to_all = 0.
			var onlinePublicStatus = param.onlinePublicStatus ? STATUS_PUBLIC : STATUS_PRIVATE;
			var friendPublicStatus = param.friendPublicStatus ? STATUS_PUBLIC : STATUS_PRIVATE;
			var receiveToAll = param.receiveToAll ? ENABLE : DISABLE;
			var receiveOpenRoom = param.receiveOpenRoom ? ENABLE : DISABLE;
			var receiveOpenTicketRoom = param.receiveOpenTicketRoom ? ENABLE : DISABLE;
			var receiveDirectMessage = param.receiveDirectMessage ? ENABLE : DISABLE;
			var receiveFriendRequest = param.receiveFriendRequest ? ENABLE : DISABLE;
			var receiveInviteRoom = param.receiveInviteRoom ? ENABLE : DISABLE;
			var receiveTicketLottery = param.receiveTicketLottery ? ENABLE : DISABLE;
			var receiveInviteCircle = param.receiveInviteCircle ? ENABLE : DISABLE;
			var receiveCircleRequest = param.receiveCircleRequest ? ENABLE : DISABLE;

			var request = new BaseRequestData();
			request.AddField("online_public_status", onlinePublicStatus);
			request.AddField("friend_public_status", friendPublicStatus);
			request.AddField("receive_to_all", receiveToAll);
			request.AddField("receive_open_room", receiveOpenRoom);
			request.AddField("receive_open_ticket_room", receiveOpenTicketRoom);
			request.AddField("receive_direct_message", receiveDirectMessage);
			request.AddField("receive_friend_request", receiveFriendRequest);
			request.AddField("receive_invite_room", receiveInviteRoom);
			request.AddField("receive_ticket_lottery", receiveTicketLottery);
			request.AddField("receive_invite_circle", receiveInviteCircle);
			request.AddField("receive_circle_request", receiveCircleRequest);
			return request;
		}

		public static OptionSaveRequestParam GetDefaultRequestParam() {
			return new OptionSaveRequestParam{
				onlinePublicStatus = true,
				friendPublicStatus = true,
				receiveToAll = true,
				receiveOpenRoom = true,
				receiveOpenTicketRoom = true,
				receiveDirectMessage = true,
				receiveFriendRequest = true,
				receiveInviteRoom = true,
				receiveTicketLottery = true,
				receiveInviteCircle = true,
				receiveCircleRequest = true
			};
		}
	}
}
