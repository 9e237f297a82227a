using UnityEngine;

namespace IwSdk.Component
{
    /// <summary>
    /// Keeps this object at an attach point, pushed out along the direction object's forward by an offset,
    /// facing a look-at point.
    /// </summary>
    public class IW_AttachTransform : MonoBehaviour
    {
        public Transform transDirObj;

        private Transform attach_;
        private Transform lookat_;
        private Transform up_;
        private float offset_;

        public void SetAttachData(Transform attach, Transform lookat, float offset, Transform up)
        {
            attach_ = attach;
            lookat_ = lookat;
            offset_ = offset;
            up_ = up;
        }

        public bool IsAttachEnable()
        {
            return attach_ != null;
        }

        private void LateUpdate()
        {
            if (attach_ == null)
            {
                return;
            }
            Vector3 dir = transDirObj != null ? transDirObj.forward : attach_.forward;
            transform.position = attach_.position + dir * offset_;
            if (lookat_ != null)
            {
                transform.LookAt(lookat_.position, up_ != null ? up_.up : Vector3.up);
            }
        }
    }
}
