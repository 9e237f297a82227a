/*
 * Builds the request form for the create-link retry endpoint and parses its JSON reply.
 * GetRequestData packs mail, password and an integer entry flag into a BaseRequestData, and
 * GetResponse turns reply text supplied by the caller into a response whose __dat carries one
 * validateUrl string.
 */
using System;
using UnityEngine;
using Delta.Network.WebRequest;

namespace Delta.Network.Container
{
	/// <summary>
	/// アカウント仮登録リンクリトライ
	/// </summary>
	public class AccounCreatetLinkRetryContainer : MonoBehaviour
	{

		public const string URL = "account/create_link_retry";

		public static AccounCreatetLinkRetryResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<AccounCreatetLinkRetryResponse>(json);
		}

        /// <summary>
        /// AccounCreatetLinkRetryContainerのGetRequestData.
        /// </summary>
        /// <returns>string:リクエストデータ</returns>
        public static BaseRequestData GetRequestData(string mail, string password, int create)
        {
			var request = new BaseRequestData();
			request.AddField("mail", mail);
			request.AddField("password", password);
			// The int parameter create is sent under the is_entry key, not under its own name.
			request.AddField("is_entry", create);
			return request;
        }

		[Serializable]
		public class AccounCreatetLinkRetryResponse
			: BaseResponse
		{
			public AccounCreatetLinkRetryData __dat;
		}

		[Serializable]
		public class AccounCreatetLinkRetryData
		{
			public string validateUrl = "";
		}
	}
}
