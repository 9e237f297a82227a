/*
 * Builds the empty request for the option load endpoint and turns its JSON reply into an
 * OptionLoadResponse with JsonUtility.
 */
using UniRx;
using UnityEngine;

namespace Delta.Network.Container {
	public class OptionLoadContainer {
		public const string URL = "option/load";

		public static OptionLoadResponse GetResponse(string json) {
			return JsonUtility.FromJson<OptionLoadResponse>(json);
		}

		public static BaseRequestData GetRequestData() {
			return new BaseRequestData();
		}
	}
}
