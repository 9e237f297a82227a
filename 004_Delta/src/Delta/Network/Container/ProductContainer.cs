/*
 * Handles two server replies about a single in-app product: its details and the result of buying
 * it. GetRequestData sends the account, device, character, world and trade code. ParseResponse
 * fills ProductInfoResponse and ParseBuyProductResponse fills BuyProductResponse, and each returns
 * true only when the result is exactly "OK". Info reads the product from the stored details reply,
 * so it works only after ParseResponse.
 */
using UniRx;
using UniRx.Triggers;
using UnityEngine;

namespace Delta.Network.Container
{
	/// <summary>
	/// 内購ボタン　商品情報
	/// </summary>
	public class ProductContainer
	{
		[System.Serializable]
		public struct ProductInfo
		{
			public string name;
			public string profile;
			public string binaryCode;	// バイナリコード
			public string tradeCode;	// 交換コード(null or 値)
			public int eventId;			// イベントID(0以上 or null)
			public int price;
			public int publicGrade;
			public string publicStarted;
			public string publicEnded;
			public int volume;
			public bool isBought;
		}

		/// <summary>
		/// ProductInfo is a struct, so Info hands back a copy; changing its fields does not alter
		/// the stored reply.
		/// </summary>
		public ProductInfo Info {
			get {
				return ProductInfoResponse.__dat.product;
			}
		}

		public APIProductInfoResponse ProductInfoResponse {
			private set;
			get;
		}

		[System.Serializable]
		public class APIProductInfoResponse : BaseResponse {
			[System.Serializable]
			public class ProductInfoDat {
				public ProductInfo product;
			}

			public ProductInfoDat __dat;

			/// <summary>
			/// 成功したか
			/// </summary>
			/// <returns><c>true</c>, if success was ised, <c>false</c> otherwise.</returns>
			public bool IsSuccess() {
				return "OK" == __bas.result;
			}
		}


		public APIBuyProductResponse BuyProductResponse {
			private set;
			get;
		}

		[System.Serializable]
		public class APIBuyProductResponse : BaseResponse {
			[System.Serializable]
			public class BuyProductDat {
				public int payPoint;
				public int freePoint;
			}

			public BuyProductDat __dat;

			/// <summary>
			/// 成功したか
			/// </summary>
			/// <returns><c>true</c>, if success was ised, <c>false</c> otherwise.</returns>
			public bool IsSuccess() {
				return "OK" == __bas.result;
			}
		}

		public static BaseRequestData GetRequestData(
			string account_token, string device_uuid,
			string character_uuid, int world_id, string trade_code
		) {
			var req = new BaseRequestData();
			req.AddField("account_token", account_token);
			req.AddField("device_uuid", device_uuid);
			req.AddField("character_uuid", character_uuid);
			req.AddField("world_id", world_id);
			req.AddField("trade_code", trade_code);

			return req;
		}

		/// <summary>
		/// Stores the reply even on failure, so callers can still inspect __bas after a false
		/// return.
		/// </summary>
		public bool ParseResponse(string json) {
			ProductInfoResponse = JsonUtility.FromJson<APIProductInfoResponse>(json);
			if ("OK" != ProductInfoResponse.__bas.result) {
				return false;
			}
			return true;
		}

		public bool ParseBuyProductResponse(string json)
		{
			// Kept separate from ProductInfoResponse, so parsing a purchase reply leaves the
			// earlier product details in place.
			BuyProductResponse = JsonUtility.FromJson<APIBuyProductResponse> (json);
			if ("OK" != BuyProductResponse.__bas.result) {
				return false;
			}

			return true;

		}
	}
}
