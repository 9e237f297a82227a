//! 属性フラグ
/*!
* @~japanese
* @brief ワールドの属性フラグのインデックス
* @warning 32で割って桁溢れが起きないようにビット配置すると検索が高速化されます。
* @~english
* @brief WorldAttributeFlag
* @warning If the bit positions are arranged so that overflow does not occur by dividing by 32, the search speed will be increased.
* @~
*/
namespace IwSdk.Common.Constant
{
	/// <summary>
	/// Each value is a bit index. Max must stay past the last flag and below 32 for the external
	/// array size.
	/// </summary>
	public enum IW_WorldAttributeFlag
	{
		//! 年齢制限
		/*!
		*! trueならNFSで18歳以上を対象にする
		*/
		AgeLimit = 0,
		//! 他プレイヤーのカメラ活性化
		AliveAnotherCamera = 1,//3.7.0 追加

		/*!
		* @~english
		* @brief 最大値
		* @warning Adding an element
		* @li NFSAdder.szWorldAttributeFlag[32] size
		* @~
		* @~japanese
		* @brief 最大値
		* @warning 要素を足す場合は以下をやってください
		* @li NFSAdder.szWorldAttributeFlag[32]の要素数
		* @~
		*/
		Max = 2,
		// The same values under the names the app uses.
		AGELIMIT = AgeLimit,
	}
}
