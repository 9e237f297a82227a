/*
 * Builds the form for the ticket check endpoint from an event id and parses the JSON reply. The
 * reply's __dat says whether the user holds a ticket for that event and gives the ticket URL.
 */
using System;

using UnityEngine;
using UnityEngine.Networking;

namespace Delta.Network.WebRequest
{
	public class TicketCheckContainer : MonoBehaviour
	{
		public const string URL = "ticket/check";


		public static TicketCheckResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<TicketCheckResponse>(json);
		}

		public static Delta.Network.Container.BaseRequestData GetRequestData(int event_id)
		{
			Delta.Network.Container.BaseRequestData data = new Delta.Network.Container.BaseRequestData();
			data.AddField("event_id", event_id);

			return data;
		}
	}




	[Serializable]
	public class TicketCheckResponse : Delta.Network.Container.BaseResponse
	{
		/// <summary>
		/// JsonUtility matches fields by name, so this field is read from the JSON key __dat.
		/// </summary>
		public TicketCheckData __dat;
	}

	[Serializable]
	public class TicketCheckData
    {
		//ユーザーがリクエストパラメータで指定されたイベントのチケットを所持しているか否か
		public bool haveTicket;
		//ユーザーがリクエストパラメータで指定されたイベントのチケットを所持している場合、チケットのURL
		public string ticketURL;

	}
}
