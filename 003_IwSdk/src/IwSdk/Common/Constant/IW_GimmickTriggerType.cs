//! ギミックトリガー
/*!
*! 実行する条件となるギミックのトリガーの種類
*! ギミックトリガーを追加する際はここに記載してください
*!
*/

namespace IwSdk.Common.Constant
{
	/// <summary>
	/// Values are implicit, so adding a trigger anywhere but just before Dummy renumbers the later
	/// ones.
	/// </summary>
	public enum IW_GimmickTriggerType
	{
		None = 0,     // トリガーなし
		OnInteract,    // トリガー：クリック時
		OnEnterCollider,    // トリガー：ギミックのColliderにアバターかオブジェクトが侵入した時
		OnTimer,    // トリガー：毎フレーム
		OnPickUp,    // トリガー：アバターがオブジェクト掴んだ時
		OnDropOff,    // トリガー：アバターがオブジェクト離した時
		OnEnterColliderAvatar,    // トリガー：ギミックのColliderにアバターが侵入した時
		OnExitCollider,    // トリガー：ギミックのColliderからオブジェクトが退出した時
		OnExitColliderAvatar,    // トリガー：ギミックのColliderからアバターが退出した時
		OnKeyUp,    // トリガー：クリック離した時
		OnKeyDown,    // トリガー：クリック押し込んだ時
		OnSchedule,    // トリガー：SDK用のトリガー
		OnValue,    // トリガー：ギミックからのトリガー
		OnGimmickEnable,    // トリガー：ギミックが有効化した時
		OnAuto,    // トリガー：自動的に起こる
		OnCameraFrustum,    // トリガー：CameraのFrustumに存在するか？
		OnCreate,    // トリガー；生成情報で発生する
		Dummy,

		// The same triggers under the names the app uses.
		INTERACT_TRG = OnInteract, AVATAR_HIT = OnInteract, manualOrScript = OnInteract, INTERVAL = OnTimer, Grab = OnPickUp, Release = OnDropOff, BehaviorOnKeyUp = OnKeyUp, BehaviorOnKeyDown = OnKeyDown,
		ON_VALUE_ENTER = OnEnterColliderAvatar, ON_VALUE_EXIT = OnExitColliderAvatar, Raycast_Off = OnExitColliderAvatar, ON_START = OnGimmickEnable, TRIGGER_ACTION = None, TRIGGER_CONNECTION = None,
	}
}
