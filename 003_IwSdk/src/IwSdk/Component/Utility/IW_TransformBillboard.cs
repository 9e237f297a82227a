using System;
using UnityEngine;

namespace IwSdk.Component.Utility
{
    /// <summary>
    /// Turns the object to face the camera the app names through getCameraFunction_; with
    /// keepUpright_ it only turns about the vertical axis.
    /// </summary>
    public class IW_TransformBillboard : MonoBehaviour
    {
        public Func<Camera> getCameraFunction_;

        [SerializeField] private bool keepUpright_ = true;

        private void LateUpdate()
        {
            Camera camera = getCameraFunction_ != null ? getCameraFunction_() : null;
            if (camera == null)
            {
                return;
            }
            Vector3 dir = transform.position - camera.transform.position;
            if (keepUpright_)
            {
                dir.y = 0f;
            }
            if (dir.sqrMagnitude > 0f)
            {
                transform.rotation = Quaternion.LookRotation(dir, Vector3.up);
            }
        }
    }
}
