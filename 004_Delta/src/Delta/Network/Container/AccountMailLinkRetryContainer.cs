/*
 * Wraps the link retry call, sending mail and password and parsing reply text supplied by the
 * caller. Its request form and its empty __dat payload have the same shape as the mail-link call,
 * so a reply is judged only through the base response's error and common sections.
 */
using System;
using UnityEngine;
using Delta.Network.WebRequest;

namespace Delta.Network.Container
{
	/// <summary>
	/// 紐づけリトライ
	/// </summary>
	public class AccountMailLinkRetryContainer : MonoBehaviour
	{

		public const string URL = "account/mail_link_retry";

		public static AccountMailLinkRetryResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<AccountMailLinkRetryResponse>(json);
		}

        /// <summary>
        /// AccountMailLinkRetryContainerのGetRequestData.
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
	public class AccountMailLinkRetryResponse
		: BaseResponse
	{
		public AccountMailLinkRetryData __dat;
	}

	[Serializable]
	public class AccountMailLinkRetryData
	{
	}
}
