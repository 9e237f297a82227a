/*
 * Turns its object each LateUpdate to face the camera from IW_Bridge.GetCurrentCamera, doing
 * nothing while that is null.
 */
using Delta.VtClient;
using UnityEngine;

namespace Delta.Avatar
{
    public class AvatarModelBillboard : MonoBehaviour
    {
        /// <summary>
        /// 現在のカメラに向いてるように描画する。
        /// </summary>
        void LateUpdate()
        {
            var cam = IW_Bridge.GetCurrentCamera();
            if (cam != null)
            {
                transform.LookAt(cam.transform);
            }
        }
    }
}
