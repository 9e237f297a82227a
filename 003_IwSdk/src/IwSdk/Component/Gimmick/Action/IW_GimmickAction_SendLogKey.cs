/*
 * Log-sending action that stores a log key, a memo and a flag. Log exposes the key, and
 * ComponentInfomation joins the key and the memo into one display string.
 */
using UnityEngine;

using IwSdk.Component.Gimmick.Base;
using IwSdk.Common.Constant;

namespace IwSdk.Component.Gimmick.Action
{
	//+-------------------------------------------------------------------
	//
	//  @class       IW_GimmickAction_SendLogKey
	//
	//  @brief       ギミックアクション群の「ログ送信」操作コンポーネント
	//				　ログを送信する

	public class IW_GimmickAction_SendLogKey : IW_GimmickActionCluster
	{
		[SerializeField] string		log_ = "";		// 送信するログ
		[SerializeField] string		memo_ = "";		// コメント
		/// <summary>
		/// This can only be set in the inspector, and no member here reads it.
		/// </summary>
		[SerializeField] bool		notAuto_ = false;

		//-------------------------------------------------------------------
		public string Log {
			get { return log_; }
		}

		//-------------------------------------------------------------------
		public override IW_GimmickActionType GetActionType()
		{
			return IW_GimmickActionType.SendLogKey;
		}
		protected override void OnReset()
		{
			base.OnReset();
		}

		//=============================================================================
		//	説明表現（実装機能の説明）
		//=============================================================================
		public string ComponentInfomation()
		{
			// Joined with a colon: a log of "a" and a memo of "b" give "a:b", and with both empty
			// the result is ":".
			return log_ + ":" + memo_;
		}
	}
}
