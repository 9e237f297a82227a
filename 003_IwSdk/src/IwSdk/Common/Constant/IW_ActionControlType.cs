//! ギミック制御の種類
/*!
*! 連続動作時の制御変数の種類は多いので
*!
*/

namespace IwSdk.Common.Constant
{
	/// <summary>
	/// Values are implicit, so inserting a member in the middle shifts every later value.
	/// </summary>
	public enum IW_ActionControlType
	{
		// 何もしない
		None = 0,

		// フレーム数意味
		Frame_Wait,

		// 時間指定
		Time_Wait,

		//　ユーザー入力待ち
		ClickOrKey_Wait,

		//　再度処理が起きるまで待つ
		ReTrigger_Wait,

		// 指定フラグが来ているか
		Flag_Wait,

		// 再生が終わるまで
		Playable_Wait,

		// アイテム所持判定等関数的待機
		Specific_Wait,

		// 指定したFlowControl_Index集合に飛ぶ
		Goto_Flow,

		// 指定したフラグが来ているFlowControl_Index配列に飛ぶ
		Flag_Flow,

		// 指定したフラグ配列が一致しているFlowControl_Index配列に飛ぶ
		Specific_Flow,

	}
}
