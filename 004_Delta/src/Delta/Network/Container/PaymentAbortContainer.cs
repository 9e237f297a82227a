/*
 * Reports an aborted store payment. GetRequestData packs the platform, product and transaction
 * identifiers into a request. ParseResponse parses the reply, keeps it in PaymentAbortResponse and
 * returns whether the server result is exactly "OK".
 */
using UniRx;
using UniRx.Triggers;
using UnityEngine;

namespace Delta.Network.Container
{
	/// <summary>
	/// 支払い　中止
	/// </summary>
	public class PaymentAbortContainer
	{
		public APIPaymentAbortResponse PaymentAbortResponse {
			private set;
			get;
		}

		[System.Serializable]
		public class APIPaymentAbortResponse : BaseResponse {
			/// <summary>
			/// 成功したか
			/// </summary>
			/// <returns><c>true</c>, if success was ised, <c>false</c> otherwise.</returns>
			public bool IsSuccess() {
				return "OK" == __bas.result;
			}
		}

		public static BaseRequestData GetRequestData(int device_platform, string product_id, string transaction_id) {
			var req = new BaseRequestData();
			req.AddField("device_platform", device_platform);
			req.AddField("product_id", product_id);
			req.AddField("transaction_id", transaction_id);

			return req;
		}

		/// <summary>
		/// Overwrites PaymentAbortResponse on every call, so the property reflects only the latest
		/// reply.
		/// </summary>
		public bool ParseResponse(string json) {
			PaymentAbortResponse = JsonUtility.FromJson<APIPaymentAbortResponse>(json);
			var result = PaymentAbortResponse.IsSuccess();
			return result;
		}
	}
}
