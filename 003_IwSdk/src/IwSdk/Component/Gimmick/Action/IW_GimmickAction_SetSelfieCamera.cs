/*
 * Selfie-camera action that stores a camera, two avatar bones, an offset and an IW_StreamingOBS
 * link. Reset clears the camera and the offset and sets both bones to Head. It also registers the
 * owning gimmick's GameObject as a receiver when this action belongs to a trigger that belongs to
 * a gimmick.
 */
using UnityEngine;

using IwSdk.Component.Gimmick.Base;
using IwSdk.Component.Gimmick.Gadget;
using IwSdk.Common.Constant;

namespace IwSdk.Component.Gimmick.Action
{
	//+-------------------------------------------------------------------
	//
	//  @class       IW_GimmickAction_SetSelfieCamera
	//
	//  @brief       ギミックアクション群の「selfieカメラ操作」操作コンポーネント
	//				　＊セルフィ用カメラの設定

	public class IW_GimmickAction_SetSelfieCamera : IW_GimmickActionCluster
	{
		[ SerializeField ]	public Camera		actSelfieCamera_ = null;
		[ SerializeField ]	public HumanBodyBones actAttachAvatarBone_ = HumanBodyBones.Hips;
		[ SerializeField ]	public HumanBodyBones actLockAtAvatarBone_ = HumanBodyBones.Hips;
		[ SerializeField ]	public float		actCameraOffset_ = 0.0f;
		[ SerializeField ]	IW_StreamingOBS	selfieStreamingOBS_ = null;

		//-------------------------------------------------------------------
		// プロパティ
		//-------------------------------------------------------------------
		public IW_StreamingOBS SelfieStreamingOBS {
			get{ return selfieStreamingOBS_; }
			set{ selfieStreamingOBS_ = value; }
		}

		//-------------------------------------------------------------------
		public override IW_GimmickActionType GetActionType()
		{
			return IW_GimmickActionType.SelfieCamera;
		}
		protected override void OnReset()
		{
			base.OnReset();

			actSelfieCamera_ = null;
			// Reset picks Head, although the field initializers pick Hips, so a reset component
			// differs from a freshly constructed one.
			actAttachAvatarBone_ = HumanBodyBones.Head;
			actLockAtAvatarBone_ = HumanBodyBones.Head;
			actCameraOffset_	 = 0.0f;

			// Either link in this chain may be missing; then no receiver is added and the rest of
			// the reset still stands.
			IW_GimmickTriggerCluster trigger = GetBelongTrigger();
			if ( trigger != null ) {
				IW_GimmickBase gimmick = trigger.GetBelongGimmick();
				if ( gimmick != null ) {
					AddReceiver( gimmick.gameObject );
				}
			}
		}
	}
}
