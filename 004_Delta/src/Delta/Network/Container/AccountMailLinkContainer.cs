/*
 * Wraps the mail resend call: GetRequestData sends mail and password, and GetResponse parses reply
 * text supplied by the caller. The payload type under __dat has no fields, so only the base
 * response sections, such as __err and __bas, carry information.
 */
using System;
using UnityEngine;
using Delta.Network.WebRequest;


namespace Delta.Network.Container
{
	/// <summary>
	/// メール再送
	/// </summary>
	public class AccountMailLinkContainer : MonoBehaviour
	{

		public const string URL = "account/mail_link";

		public static AccountMailLinkResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<AccountMailLinkResponse>(json);
		}

        /// <summary>
        /// AccountMailLinkContainerのGetRequestData.
        /// </summary>
        /// <returns>string:リクエストデータ</returns>
        public static BaseRequestData GetRequestData(string mail, string password)
        {
			var request = new BaseRequestData();
			request.AddField("mail", mail);
			request.AddField("password", password);
			return request;
        }
	}

	[Serializable]
	public class AccountMailLinkResponse
		: BaseResponse
	{
		public AccountMailLinkData __dat;
	}

	[Serializable]
	public class AccountMailLinkData
	{
	}
}
