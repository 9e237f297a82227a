/*
 * Places this object in front of a given transform and then keeps it fixed relative to the camera
 * rig. SetMoveFront puts the object on the transform's horizontal forward line, at a fixed world
 * height and with yaw only. It then calls SetPosition, which records the object's offset and
 * rotation against the rig. A caller must call UpdatePosition to reapply that offset after the rig
 * moves or turns.
 */
using UniRx.Async;
using UnityEngine;
using UnityEngine.UI;

using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Ui;
using Delta.Ui.Common;


namespace Delta.Ui.Common
{
    public class HeadFrontMove : MonoBehaviour
    {
        MoveManager moveMgr;
        private float seppd = 0.1f;
		private float range = 0.001f;
		private Vector3 _deltaPosition;
		private Quaternion _deltaRotation;
		private Quaternion _initialRotation;

        private bool move = false;

        void Start()
        {
            moveMgr = SingletonMonoBehaviour<MoveManager>.Instance;
        }

        public void SetMoveFront(Transform t, float distance = 1f, float height = 1.5f)
        {
            moveMgr = SingletonMonoBehaviour<MoveManager>.Instance;
            if (null == t || moveMgr == null)
                return;

            // Forward is flattened to the horizontal plane, so looking up or down does not change
            // placement. For example, a forward of (0.6, -0.8, 0) becomes (1, 0, 0). With distance
            // 1 and a CameraRigScale of 2, the object lands 2 units ahead, with y forced to
            // height.
            var forward = new Vector3(t.forward.x, 0, t.forward.z).normalized;
            var pos = t.position + forward * distance * SingletonMonoBehaviour<MoveController>.Instance.CameraRigScale;
            pos.y = height;

            transform.position = pos;
            transform.eulerAngles = new Vector3(0, t.eulerAngles.y, 0);

            SetPosition();
        }

        public void SetPosition()
		{
			 var cameraRig = SingletonMonoBehaviour<MoveController>.Instance.transform;
			// Stores the offset in world axes together with the inverse of the rig's rotation at
			// this moment, so UpdatePosition can rotate the offset by however much the rig has
			// turned since.
			_deltaPosition = transform.position - cameraRig.position;
			_deltaRotation = Quaternion.Inverse(cameraRig.rotation);
			_initialRotation = transform.rotation * _deltaRotation;
		}

        public void UpdatePosition()
        {
            var cameraRig = SingletonMonoBehaviour<MoveController>.Instance.transform;
            // Computes the rig's current rotation times its inverse stored rotation, which is the
            // turn since SetPosition. It applies that turn to the stored offset. This only gives
            // the recorded pose once SetPosition has run.
            transform.position = cameraRig.position + cameraRig.rotation * _deltaRotation * _deltaPosition;
            transform.rotation = _initialRotation * cameraRig.rotation;
        }
    }
}
