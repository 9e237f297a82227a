/*
 * Builds the account-link request and parses its reply. GetRequestData sends mail, password and
 * the integer create as is_entry. GetResponse takes the reply text from the caller rather than
 * reading it from the manager. The nested response types place a validateUrl under __dat.
 */
using System;
using UnityEngine;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Network.WebRequest;

namespace Delta.Network.Container
{
	/// <summary>
	/// アカウントリンク
	/// </summary>
	public class AccountLinkContainer : MonoBehaviour
	{

		public const string URL = "account/link";

		public static AccountLinkResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<AccountLinkResponse>(json);
		}

        /// <summary>
        /// AccountLinkContainerのGetRequestData.
        /// </summary>
        /// <returns>string:リクエストデータ</returns>
        public static BaseRequestData GetRequestData(string mail, string password, int create)
        {
			var request = new BaseRequestData();
			request.AddField("mail", mail);
			request.AddField("password", password);
			request.AddField("is_entry", create);
			return request;
        }

		[Serializable]
		public class AccountLinkResponse
			: BaseResponse
		{
			public AccountLinkData __dat;
		}

		[Serializable]
		public class AccountLinkData
		{
			public string validateUrl = "";
		}
	}
}
