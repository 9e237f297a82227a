/*
 * Declares the endpoint path and reply shape for profile exchange details: exchangeInfo as a
 * string, alongside the result and the server time.
 */
using UnityEngine;

namespace Delta.Network.Container
{
	public class ProfileExchangeContainer
	{
		public const string URL = "/profile/exchange/detail";

		[System.Serializable]
		public class ResponseElement
		{
			public string exchangeInfo;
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
