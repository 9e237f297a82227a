/*
 * Fetches the list of consumable products for an in-app shop. The request has no fields.
 * ParseResponse stores the parsed reply and returns whether its result is exactly "OK", and
 * consumableList then reads the array from that stored reply.
 */
using UniRx;
using UniRx.Triggers;
using UnityEngine;

namespace Delta.Network.Container
{
	/// <summary>
	/// 内購ボタン　商品レスト取得
	/// </summary>
	public class ProductListContainer
	{
		[System.Serializable]
		public struct Consumable
		{
			public string productId;		// 商品ID
			public string thumbnailPath;	// サムネイルパス
			public long? publicEnded;		// 公開終了日時
			public int maxCount;			// 最大購入数
			public int buyCount;			// 現在の購入数
			public int sortNo;				// 表示順
			public int volume;				// アイテム容量(byte単位)
			public bool isHighlighted;		// ハイライト表示
			public int itemSetId;			// アイテムセットID
		}

		/// <summary>
		/// Throws a NullReferenceException if read before ParseResponse, because
		/// ProductListResponse starts out null.
		/// </summary>
		public Consumable[] consumableList {
			get {
				return ProductListResponse.__dat.consumableList;
			}
		}

		public APIProductListResponse ProductListResponse {
			private set;
			get;
		}

		[System.Serializable]
		public class APIProductListResponse : BaseResponse {
			[System.Serializable]
			public class ProductListDat {
				public Consumable[] consumableList;
			}

			public ProductListDat __dat;

			/// <summary>
			/// 成功したか
			/// </summary>
			/// <returns><c>true</c>, if success was ised, <c>false</c> otherwise.</returns>
			public bool IsSuccess() {
				return "OK" == __bas.result;
			}
		}

		public static BaseRequestData GetRequestData() {
			var req = new BaseRequestData();
			return req;
		}

		public bool ParseResponse(string json) {
			// Each call replaces the stored reply, so consumableList reflects the latest fetch.
			ProductListResponse = JsonUtility.FromJson<APIProductListResponse>(json);
			return ProductListResponse.IsSuccess();
		}
	}
}
