/*
 * Reports a completed store purchase to the server and exposes the result. GetRequestData sends
 * the receipt and, when one is given, the transaction id. ParseResponse stores the parsed reply
 * and returns whether its result is exactly "OK". PaymentCompleteDat and items read straight from
 * that stored reply, so they need ParseResponse to have run first.
 */
using UniRx;
using UniRx.Triggers;
using UnityEngine;

namespace Delta.Network.Container
{
	/// <summary>
	/// 内購ボタン　ストアから支払い完了
	/// </summary>
	public class PaymentCompleteContainer
	{
		public APIPaymentCompleteResponse.PaymentCompleteDat PaymentCompleteDat {
			get {
				return PaymentCompleteResponse.__dat;
			}
		}

		[System.Serializable]
		public struct Item
		{
			public int itemNum;	// インベントリー数
			public BinaryInfoContainer.BinaryInfo binaryInfo; // バイナリ情報
		}

		/// <summary>
		/// Returns the stored itemList array itself, not a copy of it.
		/// </summary>
		public Item[] items {
			get {
				return PaymentCompleteResponse.__dat.itemList;
			}
		}

		public APIPaymentCompleteResponse PaymentCompleteResponse {
			private set;
			get;
		}

		[System.Serializable]
		public class APIPaymentCompleteResponse : BaseResponse {
			[System.Serializable]
			public class PaymentCompleteDat {
				public int pointB;
				public string productId;	// 商品ID
				public int buyCount;		// 購入数
				public Item[] itemList;		// インベントリー更新リスト/新規追加リスト
			}

			public PaymentCompleteDat __dat;

			/// <summary>
			/// 成功したか
			/// </summary>
			/// <returns><c>true</c>, if success was ised, <c>false</c> otherwise.</returns>
			public bool IsSuccess() {
				return "OK" == __bas.result;
			}
		}
			

		public static BaseRequestData GetRequestData(string receipt, string transaction_id = null) {
			var req = new BaseRequestData();
			req.AddField("receipt", receipt);
			// A null or empty transaction id leaves the field out entirely rather than sending an
			// empty value.
			if (!string.IsNullOrEmpty (transaction_id)) {
				req.AddField ("transaction_id", transaction_id);
			}
			return req;
		}

		public bool ParseResponse(string json) {
			PaymentCompleteResponse = JsonUtility.FromJson<APIPaymentCompleteResponse>(json);
			var result = PaymentCompleteResponse.IsSuccess();
			return result;
		}
	}
}
