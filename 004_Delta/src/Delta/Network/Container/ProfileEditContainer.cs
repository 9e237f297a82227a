/*
 * Sends a profile edit with a new name, profile and comment, and parses the reply as a bare
 * BaseResponse.
 */
using UnityEngine;

namespace Delta.Network.Container
{
	public class ProfileEditContainer : MonoBehaviour
	{
		public const string URL = "profile/edit";

		public static BaseResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<BaseResponse>(json);
		}

		/// <summary>
		/// The profile and comment default to empty strings, and those empty values are still sent
		/// as fields.
		/// </summary>
		public static BaseRequestData GetRequestData(string changed_name, string changed_profile = "", string changed_comment = "")
		{
			var req = new BaseRequestData();
			req.AddField("changed_name", changed_name);
			req.AddField("changed_profile", changed_profile);
			req.AddField("changed_comment", changed_comment);

			return req;
		}
	}
}
