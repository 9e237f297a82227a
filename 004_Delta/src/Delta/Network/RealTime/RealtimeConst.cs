using UnityEngine ;

namespace Delta.Network.RealTime
{
	/// <summary>
	/// RealtimeConstクラス
	/// 通信に使用する各定数のパラメータを纏めた定義クラス
	/// </summary>
	public class RealtimeConst
	{
		/// <summary>
		/// 接続状態
		/// </summary>
		public enum CONNECTION_STATE
		{
			/// <summary>
			/// 接続中
			/// </summary>
			CONNECTING      =0,
			/// <summary>
			/// 接続成功
			/// </summary>
			SUCCEEDED       =1,
			/// <summary>
			/// 接続失敗
			/// </summary>
			FAILED          =2,
		};

		/// <summary>
		/// 接続タイプ
		/// </summary>
		public enum CONNECTION_TYPE
		{
			/// <summary>
			/// Connection modes. MAX counts the real entries, so it must stay last.
			/// </summary>
			Normal			,
			Step1			,
			Step2			,

			MAX
		};

		/// <summary>
		/// RPC compatible ID
		/// ゲームニーズ側からエミュレータ側に送る際はMN_Realtime > MUN_REALTIMECONST
		/// と変換する必要があるため、途中でIDが変わっても良いように列挙型で管理しておく
		/// </summary>
		public enum CUSTOM_RPC_ID {
			/// <summary>
			/// From EMOTE_ACTION onward the IDs are fixed starting at 128, and CHARACTER_INFO
			/// follows as 129. Inserting a member before CHARACTER_INFO changes its value.
			/// </summary>
			BEGIN,			// start id

			EMOTE_ACTION = 128,	// emote player action
			CHARACTER_INFO,		// appearance data etc ...
		};

		public enum ENTITYTYPE
		{
			ET_AVATAR = 1,
			ET_OBJECT = 2,
		};

		/// <summary>
		/// Realtimied Objectタイプ
		/// </summary>
		public enum ENTITY_OBJ_TYPE {
			MyPlayerCharacter,		// ユーザー自身のプレイヤーキャラクター
			OtherPlayerCharacter,	// 他人のプレイヤーキャラクター
			EmoteObject,			// エモートオブジェクト
			Unknown,
		}

	}


}
