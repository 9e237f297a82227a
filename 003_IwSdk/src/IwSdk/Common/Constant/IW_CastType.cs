//! シーン遷移時に行うリストメンバーへのキャスト種類
/*!
*! 自分から何人以内にいるユーザーにシーン情報を送付するのかを定義
*! 
*! 2019/06/11 初版
*/

namespace IwSdk.Common.Constant
{
	/// <summary>
	/// Values are implicit, so the order must stay fixed.
	/// </summary>
	public enum IW_CastType
	{
		// 近距離
		NearCast = 0,

		//! 自分に送る
		Local,

		// 全員
		BroadCast,

		// The same casts under the names the app uses.
		LOCAL = Local, OTHER = Local, Private = Local, Broadcast = BroadCast, BROADCAST = BroadCast, CAST_BROADCAST = BroadCast, DEFAULT = BroadCast,
		MASTER_ONLY = BroadCast, Only = BroadCast, WorldRent = BroadCast, CLUSTER = BroadCast,
	}
}
