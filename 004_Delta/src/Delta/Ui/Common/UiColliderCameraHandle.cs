/*
 * Moves the grabbed object rigidly with a VR hand. Pickup records the object's offset and rotation
 * relative to the hand, and Update reapplies them each frame while it is held.
 */
using UnityEngine;
using Delta.Core.Utility;
using Delta.Device;

namespace Delta.Ui.Common
{
    public class UiColliderCameraHandle : UiColliderHandle
    {
        /// <summary>
        /// 手の回転計算用
        /// </summary>
        private Quaternion _initialRotation;
        
        /// <summary>
        /// 更新
        /// </summary>
        void Update()
        {
            //持っている時に手に追従する
            if (_isHandle && _target)
            {
                //--手の回転,位置に追従させる
                _moveobjectroot.transform.position = _target.position + (_target.rotation * _deltaRotation) * _deltaPosition;
                //--手の回転に原点から割り出した回転を適応する
                _moveobjectroot.transform.rotation = _target.rotation * _initialRotation;
            }
        }
        /// <summary>
        /// クリック時の処理
        /// </summary>
        /// <param name="handtype">手の種類</param>
        public override void ButtonAction_pickedUp(HandControllerBase.HandType handtype)
        {
            //手の情報をもとに計算をする
            _isHandle = true;
            // The hand comes from DeviceTypeManager for the given hand type.
            _target = SingletonMonoBehaviour<DeviceTypeManager>.Instance.GetHand(handtype).transform;
            _deltaPosition = _moveobjectroot.transform.position - _target.position;
            _deltaRotation = Quaternion.Inverse(_target.rotation);
            // At pickup, hand.rotation times its inverse is identity, so the first Update
            // reproduces the object's current position and rotation. Later hand turns rotate both
            // the offset and the object by the same amount.
            _initialRotation = Quaternion.Inverse(_target.rotation) * _moveobjectroot.transform.rotation;
        }
        
    }
}
