/*
 * Requests room presets for a device platform and parses the reply with JsonUtility; an error code
 * constant sits beside the endpoint path.
 */
using UnityEngine;

namespace Delta.Network.Container
{
	public class RoomPresetContainer
	{
		public const int ERROR_DB_PARAMETER_LOAD = -13001;
		public const string URL = "room/preset";

		public static RoomPresetResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<RoomPresetResponse>(json);
		}

		public static BaseRequestData GetRequestData(int device_platform = 7)
		{
			var req = new BaseRequestData();
			req.AddField("device_platform", device_platform);
			return req;
		}
	}
}
