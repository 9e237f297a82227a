/*
 * Turns its object to face a camera every frame, using Camera.main until one is set through
 * SetCamera or the serialized field.
 */
using Cinemachine;
using Delta.Core;
using Delta.Network.RealTime;
using Delta.Device;
using UnityEngine;

namespace Delta.Avatar
{
    public class DisplayAvatarLookat : MonoBehaviour
    {
        [SerializeField] private Camera mainCamera; 

        void Update()
        {
            // Rechecked each frame, so a camera created later is picked up.
            if (mainCamera == null)
            {
                mainCamera = Camera.main;
            }
            if (mainCamera)
            {
                this.transform.LookAt(mainCamera.transform);
            }

        }

        public void SetCamera(Camera _camera)
        {
            this.mainCamera = _camera;
        }

    }

}
