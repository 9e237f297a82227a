/*
 * Runs a first-person Cinemachine virtual camera found on the same object: it forwards follow and
 * look-at targets and turns the shared zoom rate into the lens field of view. Start must cache the
 * camera and read its FOV before base Start computes the zoom range. Until Start has run, the
 * setters and Zoom return without effect.
 */
using Cinemachine;
using UnityEngine;

namespace Delta.Cinemachine
{
    public class FPSCamera : CameraBase
    {
        CinemachineVirtualCamera virtualCamera;

        protected override void Start()
        {
            virtualCamera = GetComponent<CinemachineVirtualCamera>();
            defaultFOV = virtualCamera.m_Lens.FieldOfView;           

            base.Start();
        }

        public override void UpdateCameraState()
        {
            virtualCamera.UpdateCameraState(Vector3.up, 1.0f);
        }


        public override void SetFollowTarget(Transform followTarget)
        {
            if (virtualCamera == null)
            {
                return;
            }

            virtualCamera.Follow = followTarget;
        }

        public override void SetLookAt(Transform lookAtObj)
        {
            if (virtualCamera == null)
            {
                return;
            }

            virtualCamera.LookAt = lookAtObj;
        }

        public override void Zoom(float value)
        {
            if (virtualCamera == null)
            {
                return;
            }

            zoomRate = Mathf.Clamp01(value);
            virtualCamera.m_Lens.FieldOfView = CalcFOV();
        }

        public override void ZoomIn()
        {
            // Adds zoomSpeed per second of frame time, so with zoomSpeed 2 a held zoom goes from 0
            // to 1 in half a second; Zoom clamps any overshoot.
            Zoom(zoomRate + (Time.deltaTime * zoomSpeed));
        }

        public override void ZoomOut()
        {
            Zoom(zoomRate - (Time.deltaTime * zoomSpeed));
        }
    }
}
