/*
 * Registers a push token with the server by sending it as iid_token. The reply is parsed into a
 * response whose payload type is empty, so only the BaseResponse members carry meaning.
 */
using UnityEngine;

namespace Delta.Network.Container
{
	public class PushRegisterIidTokenContainer : MonoBehaviour
	{
		public const string URL = "push/register_iid_token";

		[System.Serializable]
		public class PushRegisterIidTokenResponse : BaseResponse
		{
			public PushRegisterIidTokenData __dat;
		}

		[System.Serializable]
		public class PushRegisterIidTokenData
		{
		}

		public static PushRegisterIidTokenResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<PushRegisterIidTokenResponse>(json);
		}

		public static BaseRequestData GetRequestData(string iid_token)
		{
			var req = new BaseRequestData();
			req.AddField("iid_token", iid_token);
			return req;
		}
	}
}
