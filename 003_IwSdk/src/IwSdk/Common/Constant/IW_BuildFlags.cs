//! フラグインデックス値
/*!
* @~japanese
* @brief フラグを追加する際はここにインデックス値を記載してください。
* @warning 32で割って桁溢れが起きないようにビット配置すると検索が高速化されます。
* @~english
* @brief When adding a flag, describe the index value here.
* @warning By dividing by 32, if the bits are arranged so that overflow does not occur, the search will be faster.
* @~
*/
namespace IwSdk.Common.Constant
{
	/// <summary>
	/// The value is a bit index for GetBuildFlag; indices 0 to 31 live in the first int. Max must
	/// stay past the last flag.
	/// </summary>
	public enum IW_BuildFlags
	{
		// フラグ未使用
		None = 0,

		//チェアはギミックである
		ChairIsGimmick = 1,

		// フラグの最大値
		Max = 2,
	}
}
