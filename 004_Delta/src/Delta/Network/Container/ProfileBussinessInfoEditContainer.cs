/*
 * Declares the endpoint path and reply shape for editing profile business info; the payload holds
 * a result string and the server time.
 */
using UnityEngine;

namespace Delta.Network.Container
{
	public class ProfileBussinessInfoEditContainer
	{
		public const string URL = "/profile/business_info/edit";

		[System.Serializable]
		public class ResponseElement
		{
			public string result;
			public long serverTime;
		}

		[System.Serializable]
		public class LoadResponse : BaseResponse
		{
			public ResponseElement __dat;
		}
	}
}
