/*
 * Places a webview panel in front of a given transform and then keeps it fixed relative to the
 * MoveController's transform. SetMoveFront sets the panel's position and yaw, then calls
 * SetPosition to record its offset from the controller. After that, each UpdatePosition call
 * reapplies the stored offset to the controller's current pose.
 */
using UnityEngine;

using Delta.Ui.Common;
using Delta.Device;

namespace Delta.Webview
{
	//画角の内側にWebviewメニューが入らないように移動する
	public class HeadFrontMoveWebview : MonoBehaviour
	{
		private MoveManager moveMgr;

		Vector3 _deltaPosition;
		Quaternion _deltaRotation;
		Quaternion _initialRotation;

		bool move;
		float seppd = 0.1f;
		float range = 0.001f;

		private void Start(){
			moveMgr = Core.Utility.SingletonMonoBehaviour<Device.MoveManager>.Instance;
		}

		public void SetMoveFront(Transform t, float distance = 1.0f, float height = 1.5f)
		{
            moveMgr = Core.Utility.SingletonMonoBehaviour<Device.MoveManager>.Instance;
            if ( null == t || moveMgr == null )
                return;

            // The forward vector is flattened to the horizontal plane, so head pitch does not
            // raise or lower the panel. For example, distance 1 with CameraRigScale 2 puts the
            // panel 2 units ahead.
            Vector3 forward = new Vector3(t.forward.x, 0f, t.forward.z).normalized;
			Vector3 nextPos = t.position + forward * distance * Delta.Core.Utility.SingletonMonoBehaviour<Device.MoveController>.Instance.CameraRigScale;
			// The height is an absolute world Y and replaces the computed Y.
			nextPos.y = height;
			transform.position = nextPos;
			transform.eulerAngles = new Vector3 (0, t.eulerAngles.y, 0);

			// This must run after the new pose is set so that the stored offset matches it.
			SetPosition ();

			if (MenuSingleton<CommonMenu>.Instance) {//メインメニューが開いていたら場所を合わせる
				MenuSingleton<CommonMenu>.Instance.SetCommonMenueFront ();
			}
			if (PopupManager.Instance) {//共通メニューが開いていたら場所を合わせる
				PopupManager.Instance.SetPopupMenueFront ();
			}
		}

		//Webviewを開いた時点でのHMD位置からのオフセット値を保存
		public void SetPosition(){
			Transform cont = Core.Utility.SingletonMonoBehaviour<Device.MoveController>.Instance.transform;
			_deltaPosition = transform.position - cont.position;
			// Storing the inverse lets UpdatePosition turn the world offset back into the
			// controller's local frame.
			_deltaRotation = Quaternion.Inverse(cont.rotation);
			_initialRotation = transform.rotation *  _deltaRotation;
		}
		//移動処理中のHMDとのオフセット値を取得、画面に反映する
		public void UpdatePosition(){
			Transform cont = Core.Utility.SingletonMonoBehaviour<Device.MoveController>.Instance.transform;
			// The offset is un-rotated by the captured controller rotation and re-rotated by the
			// current one, so the panel orbits with the controller.
			transform.position = cont.position + cont.rotation * _deltaRotation * _deltaPosition;
			transform.rotation = _initialRotation * cont.rotation;
		}
	}
}
