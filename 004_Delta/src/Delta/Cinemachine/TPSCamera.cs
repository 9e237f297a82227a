/*
 * Wraps a Cinemachine FreeLook orbit camera on the same object for a third-person view, exposing
 * its two input axes, rig heights and radii, lens field of view and the shared zoom mapping.
 * LateUpdate records the position every frame so SetPrevPos and CopyFrom can return a camera to
 * where it ended the last frame. Start must run first: it caches the FreeLook, reads its FOV for
 * the zoom range and sets the three orbit heights. Most members return early, or return 0, while
 * the FreeLook has not yet been cached.
 */
using Cinemachine;
using UnityEngine;

namespace Delta.Cinemachine
{
    public class TPSCamera : CameraBase
    {
        /// <summary>
        /// Values match indices into m_Orbits, so SetRigHeight and SetRigRadius cast them directly:
        /// Top 0, Middle 1, Bottom 2.
        /// </summary>
        public enum RigType
        {
            Top = 0,
            Middle,
            Bottom
        }

        CinemachineFreeLook virtualCamera;

        /// <summary>
        /// Position as of the last LateUpdate, or as of Start before the first frame.
        /// </summary>
        private Vector3 prevPos;

        protected override void Start()
        {
            virtualCamera = GetComponent<CinemachineFreeLook>();
            defaultFOV = virtualCamera.m_Lens.FieldOfView;

            prevPos = this.transform.position;

            // Overwrites the inspector's orbit heights on each start: top 6, middle 1.5, bottom
            // -4.
            virtualCamera.m_Orbits[0].m_Height = 6;
            virtualCamera.m_Orbits[1].m_Height = 1.5f;
            virtualCamera.m_Orbits[2].m_Height = -4;

            base.Start();
        }

        private void LateUpdate()
        {
            // LateUpdate runs after every Update of the frame, so this keeps the final position
            // from that frame.
            prevPos = this.transform.position;
        }

        public override void UpdateCameraState()
        {
            virtualCamera.UpdateCameraState(Vector3.up, 1.0f);
        }

        public void SetPrevPos()
        {
            this.transform.position = prevPos;
        }

        public void SetInputAxisName(string xaxisName, string yaxisName)
        {
            if (virtualCamera == null)
            {
                return;
            }
            
            virtualCamera.m_XAxis.m_InputAxisName = xaxisName;
            virtualCamera.m_YAxis.m_InputAxisName = yaxisName;
            // Clears any value left from the old axis names so it does not keep turning the
            // camera.
            UpdateInputValue(Vector2.zero);
        }

        /// <summary>
        /// 입력 방식에 따라 반대로 해야하는 경우가 존재할 수 있음.
        /// </summary>
        public void UpdateInputValue(Vector2 value)
        {
            if (virtualCamera == null)
            {
                return;
            }

            virtualCamera.m_XAxis.m_InputAxisValue = value.x;
            virtualCamera.m_YAxis.m_InputAxisValue = value.y;

        }

        public override void SetLookAt(Transform lookAtObj)
        {
            if (virtualCamera == null)
            {
                return;
            }

            virtualCamera.m_LookAt = lookAtObj;
        }

        public override void LookAt(Transform lookAt)
        {
            base.LookAt(lookAt);
            // After rotating the transform, forces the FreeLook to recompute its state at once,
            // with world up and a delta time of 1.
            virtualCamera.UpdateCameraState(Vector3.up, 1.0f);
        }

        public override void SetFollowTarget(Transform followTarget)
        {
            if (virtualCamera == null)
            {
                return;
            }

            virtualCamera.m_Follow = followTarget;
        }

        public void ResetInputValue()
        {
            if (virtualCamera == null)
            {
                return;
            }

            virtualCamera.m_XAxis.Value = 0;
            // A FreeLook Y value of 0.5 sits halfway between the bottom (0) and top (1) rigs, that
            // is on the middle rig.
            virtualCamera.m_YAxis.Value = 0.5f;
        }

        public void ResetInputValueX()
        {
            if (virtualCamera == null)
            {
                return;
            }

            virtualCamera.m_XAxis.Value = 0;
        }

        public void AddInputValueX(float add)
        {
            if (virtualCamera == null)
            {
                return;
            }

            virtualCamera.m_XAxis.Value += add;
        }

        public float GetInputValueX()
        {
            if (virtualCamera == null)
            {
                return 0.0f;
            }

            return virtualCamera.m_XAxis.Value;
        }

        public void AddInputValueY(float add)
        {
            if (virtualCamera == null)
            {
                return;
            }

            virtualCamera.m_YAxis.Value += add;
        }

        public float GetInputValueY()
        {
            if (virtualCamera == null)
            {
                return 0.0f;
            }

            return virtualCamera.m_YAxis.Value;
        }

        public void ResetInputValueY()
        {
            if (virtualCamera == null)
            {
                return;
            }
            
            virtualCamera.m_YAxis.Value = 0.5f;
        }

        public void InvertXAxisInput(bool invert)
        {
            if (virtualCamera == null)
            {
                return;
            }

            virtualCamera.m_XAxis.m_InvertInput = invert;
        }

        public void InvertYAxisInput(bool invert)
        {
            if (virtualCamera == null)
            {
                return;
            }

            virtualCamera.m_YAxis.m_InvertInput = invert;
        }

        public void SetRigHeight(RigType type, float height)
        {
            if (virtualCamera == null)
            {
                return;
            }

            virtualCamera.m_Orbits[(int)type].m_Height = height;
        }

        public void SetRigRadius(RigType type, float radius)
        {
            if (virtualCamera == null)
            {
                return;
            }

            virtualCamera.m_Orbits[(int)type].m_Radius = radius;
        }

        public float GetFieldOfView()
        {
            if (virtualCamera == null)
            {
                return 0.0f;
            }

            return virtualCamera.m_Lens.FieldOfView;
        }

        public void SetFieldOfView(float value)
        {
            if (virtualCamera == null)
            {
                return;
            }

            // Writes the lens directly without touching zoomRate, so ZoomLevel still reports from
            // CalcFOV and the next Zoom call replaces this value.
            virtualCamera.m_Lens.FieldOfView = value;
        }

        public override void Zoom(float value)
        {
            zoomRate = Mathf.Clamp01(value);
            virtualCamera.m_Lens.FieldOfView = CalcFOV();
        }

        public override void ZoomIn()
        {
            // The rate changes by zoomSpeed per second of frame time, and Zoom clamps the result
            // to 0..1.
            Zoom(zoomRate + (Time.deltaTime * zoomSpeed));
        }

        public override void ZoomOut()
        {
            Zoom(zoomRate - (Time.deltaTime * zoomSpeed));
        }

        public void SetPositionForce(Vector3 position)
        {
            if (virtualCamera == null)
            {
                return;
            }

            // Moves the camera to the given point while keeping its current rotation.
            virtualCamera.ForceCameraPosition(position, this.transform.rotation);
        }

        public void CopyFrom(TPSCamera old)
        {
            // Both cameras must have run Start, or nothing is copied.
            if (virtualCamera == null || old.virtualCamera == null)
            {
                return;
            }

            // Takes the old camera's position from its last LateUpdate, then copies both axis
            // values so this camera continues at the same orbit angle and rig height.
            this.transform.position = old.prevPos;

            virtualCamera.m_XAxis.Value = old.virtualCamera.m_XAxis.Value;
            virtualCamera.m_YAxis.Value = old.virtualCamera.m_YAxis.Value;
        }
    }
}
