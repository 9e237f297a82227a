/*
 * Builds the form for the ticket event info endpoint from an event id and parses the JSON reply.
 * The reply data adds editable event ticket info to the same ticket-held flag and URL that the
 * ticket check reply carries.
 */
using System;

using UnityEngine;
using UnityEngine.Networking;
using Delta.Network.Container;

namespace Delta.Network.WebRequest
{
	public class TicketEventInfoContainer : MonoBehaviour
	{
		public const string URL = "ticket/event_info";


		public static TicketEventInfoResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<TicketEventInfoResponse>(json);
		}

		public static BaseRequestData GetRequestData(int event_id)
		{
			BaseRequestData data = new BaseRequestData();
			data.AddField("event_id", event_id);

			return data;
		}
	}




	[Serializable]
	public class TicketEventInfoResponse : BaseResponse
	{
		/// <summary>
		/// JsonUtility fills this field from the JSON key of the same name.
		/// </summary>
		public TicketEventInfoData __dat;
	}

	[Serializable]
	public class TicketEventInfoData
	{
		//ユーザーがリクエストパラメータで指定されたイベントのチケットを所持しているか否か
		public bool haveTicket;
		//ユーザーがリクエストパラメータで指定されたイベントのチケットを所持している場合、チケットのURL
		public string ticketURL;

		//編集可能な情報
		public EventTicketInfo eventTicketInfo;
	}
}
