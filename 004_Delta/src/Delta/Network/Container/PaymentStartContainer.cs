/*
 * Opens a store payment with the server. GetRequestData sends the product id and currency code,
 * and ParseResponse stores the parsed reply and reports whether its result is exactly "OK".
 * TransactionId reads from that stored reply, so it is only usable after ParseResponse.
 */
using UniRx;
using UniRx.Triggers;
using UnityEngine;

namespace Delta.Network.Container
{
	/// <summary>
	/// 支払い　状態生成
	/// </summary>
	public class PaymentStartContainer
	{
		/// <summary>
		/// Throws a NullReferenceException if read before ParseResponse, since PaymentStartResponse
		/// is still null then.
		/// </summary>
		public string TransactionId {
			get {
				return PaymentStartResponse.__dat.transactionId;
			}
		}

		public APIPaymentStartResponse PaymentStartResponse {
			private set;
			get;
		}

		[System.Serializable]
		public class APIPaymentStartResponse : BaseResponse {
			[System.Serializable]
			public class PaymentStartDat {
				public string transactionId;
			}

			public PaymentStartDat __dat;

			/// <summary>
			/// 成功したか
			/// </summary>
			/// <returns><c>true</c>, if success was ised, <c>false</c> otherwise.</returns>
			public bool IsSuccess() {
				return "OK" == __bas.result;
			}
		}
			

		public static BaseRequestData GetRequestData(string product_id, string currencyCode) {
			var req = new BaseRequestData();
			req.AddField("product_id", product_id);
			req.AddField("currency", currencyCode);

			return req;
		}

		public bool ParseResponse(string json) {
			PaymentStartResponse = JsonUtility.FromJson<APIPaymentStartResponse>(json);
			var result = PaymentStartResponse.IsSuccess();
			return result;
		}
	}
}
