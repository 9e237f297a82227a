/*
 * URL-sending action that links itself to an IW_StreamingOBS. Setting GimmickOBS first unlinks any
 * previous OBS, then stores the new one and writes this action into its obsSendURL_ slot, so each
 * side points at the other. Reset stores a self reference and links the nearest IW_StreamingOBS on
 * this object or its parents, inactive ones included. It then adds the owning gimmick as a
 * receiver.
 */
using UnityEngine;

using IwSdk.Common.Constant;

using IwSdk.Component.Gimmick.Base;
using IwSdk.Component.Gimmick.Gadget;

namespace IwSdk.Component.Gimmick.Action
{
	//+-------------------------------------------------------------------
	//
	//  @class       IW_GimmickAction_SetURL
	//
	//  @brief       ギミックアクション群操作「sendURL操作」コンポーネント
	//				　paramToolのparamのコンポーネント設定

	public class IW_GimmickAction_SetURL : IW_GimmickActionCluster
	{
		[SerializeField]	public IW_StreamingOBS					gmkOBS_;			// 配信ギミック
		[SerializeField]	public string							sendURL_;			// sendURL送信文字列
		[SerializeField]	IW_GimmickAction_SetURL					refSelf_	= null;	// 自身の参照

		//-------------------------------------------------------------------
		// プロパティ
		//-------------------------------------------------------------------
		public IW_StreamingOBS GimmickOBS
		{
			set {
				// Clearing first means the old OBS no longer points here; assigning null only
				// unlinks.
				SendGimmickReset( true );
				gmkOBS_ = value;
				if ( gmkOBS_ != null ) {
					gmkOBS_.obsSendURL_ = this;
				}
			}
		}

		//-------------------------------------------------------------------
		public override IW_GimmickActionType GetActionType()
		{
			return IW_GimmickActionType.SetURL;
		}
		protected override void OnReset()
		{
			base.OnReset();

			refSelf_ = this;

			// 親を遡ってScriptがついている場合は自動設定
			IW_StreamingOBS parent = GetComponentInParent<IW_StreamingOBS>( true );
			if ( parent != null ) {
				GimmickOBS = parent;
			}

			// 自分自身が所属しているギミックを登録
			IW_GimmickTriggerCluster trigger = GetBelongTrigger();
			if ( trigger != null ) {
				IW_GimmickBase gimmick = trigger.GetBelongGimmick();
				if ( gimmick != null ) {
					AddReceiver( gimmick.gameObject );
				}
			}
		}
		//=============================================================================
		//	gmkOBSのリセットメソッド
		//=============================================================================
		public void SendGimmickReset( bool isListRemove = true )
		{
			// Passing false drops only this side of the link and leaves the OBS's obsSendURL_ as
			// it was.
			if ( isListRemove && gmkOBS_ != null ) {
				gmkOBS_.obsSendURL_ = null;
			}
			gmkOBS_ = null;
		}
	}
}
