/*
 * Describes the device-transfer call. GetRequestData sends the device password with the account
 * name and password. GetResponse parses the reply text last stored in WebRequestManager.JsonText,
 * so it reflects this call only when read right after it completes. The reply's __dat carries a
 * single validateUrl.
 */
using System;
using UnityEngine;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Network.WebRequest;

namespace Delta.Network.Container
{
	/// <summary>
	/// アカウントデバイス移行
	/// </summary>
	public class AccountDeviceTransferContainer
	{

		public const string URL = "account/device/transfer";

		public static AccountDeviceTransferResponse GetResponse()
		{
			string json = WebRequestManager.Instance.JsonText;
			return JsonUtility.FromJson<AccountDeviceTransferResponse>(json);
		}

        /// <summary>
        /// AccountDeviceTransferContainerのGetRequestData.
        /// </summary>
        /// <returns>string:リクエストデータ</returns>
        public static BaseRequestData GetRequestData(string devicePassword, string mailAddress, string password)
        {
            var request = new BaseRequestData();
            request.AddField("device_password", devicePassword);
            // mailAddress goes out under the account_name key, the same key the create-link
            // request uses.
            request.AddField("account_name", mailAddress);
            request.AddField("account_password", password);
            return request;
        }
	}
	[Serializable]
	public class AccountDeviceTransferResponse : BaseResponse
	{
		public AccountDeviceTransferData __dat;
	}
	[Serializable]
	public class AccountDeviceTransferData
	{
		public string validateUrl = "";
	}
}
