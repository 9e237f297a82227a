//! ギミック制御の方針
/*!
*! 連続動作時の動作ポリシー
*! 
*! 2019/07/08 初版
*/

namespace IwSdk.Common.Constant
{
	/// <summary>
	/// Explicit values are given because policies may be stored as numbers.
	/// </summary>
	public enum IW_ActionControlPolicy
	{
		//! 無視
		Ignore = 0,
		//! 再実行
		ReExecute = 1,
		// 累積
		Dupe = 2,
	}
}
