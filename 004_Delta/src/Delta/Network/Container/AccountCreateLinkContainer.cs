/*
 * Describes the create-link call. GetRequestData sends device credentials together with the
 * account name and password. GetResponse takes no argument and parses whatever reply text
 * WebRequestManager stored last, so it must be read after this request finishes and before another
 * one overwrites JsonText. The parsed __dat holds character identifiers, access credentials and a
 * validateUrl.
 */
using System;
using UnityEngine;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Network.WebRequest;

namespace Delta.Network.Container
{
	/// <summary>
	/// アカウント仮登録リンク
	/// </summary>
	public class AccountCreateLinkContainer
	{

		public const string URL = "account/create_link";

		public static AccountCreateLinkResponse GetResponse()
		{
			// WebRequest writes JsonText for every finished request, so this is the most recent
			// reply, not necessarily one from this endpoint.
			string json = WebRequestManager.Instance.JsonText;
			return JsonUtility.FromJson<AccountCreateLinkResponse>(json);
		}

        /// <summary>
        /// AccountCreateLinkContainerのGetRequestData.
        /// </summary>
        /// <returns>string:リクエストデータ</returns>
        public static BaseRequestData GetRequestData(string devicePassword, string deviceLocation, string mailAddress,
                                                        string password, int isEntry)
        {
            var request = new BaseRequestData();
            request.AddField("device_password", devicePassword);
            request.AddField("device_location", deviceLocation);
            // The mailAddress parameter is sent under the account_name key.
            request.AddField("account_name", mailAddress);
            request.AddField("account_password", password);
            request.AddField("is_entry", isEntry);
            return request;
        }
	}

    [Serializable]
    public class AccountCreateLinkResponse:BaseResponse
    {
        public AccountCreateLinkData __dat;
    }

    [Serializable]
    public class AccountCreateLinkData
    {
		public string characterUuid = "";
        public string accessToken = "";
        public string characterId = "";
        public string accessKey = "";
		public string validateUrl = "";
    }

}
