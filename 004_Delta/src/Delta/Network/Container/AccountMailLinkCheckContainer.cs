/*
 * Wraps the mail-link status check, which sends an empty form and parses a reply whose __dat holds
 * an integer mailStatus and the mail string. The caller passes the reply text in to GetResponse.
 */
using System;
using UnityEngine;
using Delta.Network.WebRequest;


namespace Delta.Network.Container
{
	/// <summary>
	/// メール紐づけ状態確認
	/// </summary>
	public class AccountMailLinkCheckContainer : MonoBehaviour
	{

		public const string URL = "account/mail_link_check";

		public static AccountMailLinkCheckResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<AccountMailLinkCheckResponse>(json);
		}

        /// <summary>
        /// AccountMailLinkCheckContainerのGetRequestData.
        /// </summary>
        /// <returns>string:リクエストデータ</returns>
        public static BaseRequestData GetRequestData()
        {
			return new BaseRequestData();
        }
	}

	[Serializable]
	public class AccountMailLinkCheckResponse
		: BaseResponse
	{
		public AccountMailLinkCheckData __dat;
	}

	[Serializable]
	public class AccountMailLinkCheckData
	{
		/// <summary>
		/// mailStatus is kept as the raw integer from the reply; nothing here interprets its
		/// values.
		/// </summary>
		public int mailStatus;
		public string mail = "";
	}
}
