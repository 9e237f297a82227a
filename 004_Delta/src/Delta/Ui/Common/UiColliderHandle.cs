/*
 * Lets a hand carry a UI object. ButtonAction_pickedUp records the chosen hand's transform and the
 * object's offset from it. Update then moves _moveobjectroot each frame to follow the hand's pose,
 * and turns it on the horizontal plane to face away from the head. ButtonAction_remove stops the
 * following, and MoveobjectrootClear zeroes the local pose.
 */
using UnityEngine;
using Delta.Core.Utility;
using Delta.Device;

namespace Delta.Ui.Common
{
    public class UiColliderHandle : UiColliderBase
    {

        [SerializeField]
        protected GameObject _moveobjectroot = null;

        protected bool _isHandle = false;

        protected HandControllerBase.HandType _hand;
        protected Transform _target;
        protected Vector3 _deltaPosition;
        protected Quaternion _deltaRotation;
        

        //--------------------------------------------------
        //      Unity Methods
        //--------------------------------------------------
        // ------------------------------------------------------------------
        // Description  : 初期化
        // ------------------------------------------------------------------
        protected virtual void Awake()
        {

        }

        // ------------------------------------------------------------------
        // Description  : 毎フレームの処理
        // ------------------------------------------------------------------
        private void Update()
        {
            if (_isHandle && _target)
            {
                // _deltaRotation is the inverse of the hand's rotation at pickup, so
                // target.rotation*_deltaRotation is how far the hand has turned since then. That
                // turn is applied to the stored offset. If the hand has not rotated, the product
                // is the identity and the object keeps its original offset.
                this._moveobjectroot.transform.position = _target.position + _target.rotation*_deltaRotation*_deltaPosition;
                Vector3 temp = _moveobjectroot.transform.position - SingletonMonoBehaviour<MoveManager>.Instance.HeadObj.transform.position;
                // Zeroing y limits the facing to a yaw turn around Vector3.up, so the object never
                // tilts up or down.
                temp.y = 0;
                this._moveobjectroot.transform.rotation = Quaternion.LookRotation(temp,Vector3.up);
            }
        }

        public virtual void ButtonAction_pickedUp(HandControllerBase.HandType handtype)
        {
            this._isHandle = true;
            this._target = SingletonMonoBehaviour<DeviceTypeManager>.Instance.GetHand(handtype).transform;
            // The offset and the inverse rotation are captured in the same call, so the first
            // Update after pickup places the object exactly where it already was.
            this._deltaPosition = this._moveobjectroot.transform.position - this._target.position;
            this._deltaRotation = Quaternion.Inverse(this._target.rotation);
        }

        public virtual void ButtonAction_remove()
        {
            this._isHandle = false;
            _target = null;
        }

        public void MoveobjectrootClear() {
            // The bool cast uses Unity's object-existence check, so a destroyed or unassigned root
            // is skipped.
            if ((bool)this._moveobjectroot)
            {
                this._moveobjectroot.transform.localPosition = new Vector3(0f, 0f, 0f);
                this._moveobjectroot.transform.localRotation = new Quaternion(0f, 0f, 0f, 1f);
            }
        }
    }
}
