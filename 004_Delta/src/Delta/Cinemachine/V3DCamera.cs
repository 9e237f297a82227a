/*
 * Drives a CinemachineFreeLook found on the same GameObject, acting as the concrete camera that
 * CameraBase users call. Start caches the FreeLook, records its starting field of view and
 * position, and flattens all three orbit heights to zero before running the base start. Until
 * Start has run, the FreeLook reference is null, so most setters return without effect. The other
 * methods forward targets, input axis names and values, axis positions, inversion flags and
 * per-rig sizes straight into the FreeLook. Zooming stores a rate and converts it to a field of
 * view through the inherited CalcFOV.
 */
using Cinemachine;
using Delta.Core.Utility;
using UnityEngine;
using static Cinemachine.AxisState;

namespace Delta.Cinemachine
{
    public class V3DCamera : CameraBase
    {
        /// <summary>
        /// Each value's integer is used directly as an index into m_Orbits: Top 0, Middle 1, Bottom
        /// 2.
        /// </summary>
        public enum RigType
        {
            Top,    // 天井部分
            Middle, // 胴体部分
            Bottom  // 足元部分
        }

        private CinemachineFreeLook virtualCamera;

        private Vector3 prevPos;
        /// <summary>
        /// Backing value for radius; the orbit radii are derived from it, and it is never read back
        /// from them.
        /// </summary>
        float radius_;

        public float radius
        {
            get { return radius_; }
            set
            {
                // Negative values are clamped to zero. The three orbits get 4/8, 7/8 and 8/8 of
                // the radius, so setting 2 gives Top 1, Middle 1.75 and Bottom 2.
                radius_ = Mathf.Max(0f, value);
                float rate_ = 8f;
                virtualCamera.m_Orbits[0].m_Radius = 4f / rate_ * radius_;
                virtualCamera.m_Orbits[1].m_Radius = 7f / rate_ * radius_;
                virtualCamera.m_Orbits[2].m_Radius = 8f / rate_ * radius_;
            }
        }

        protected override void Start()
        {
            Debug.Log("V3DC Start");

            virtualCamera = GetComponent<CinemachineFreeLook>();

            defaultFOV = virtualCamera.m_Lens.FieldOfView;
            prevPos = transform.position;

            // With every height at zero, the three rigs sit in one plane and differ only in radius
            // until SetRigHeight changes them.
            virtualCamera.m_Orbits[0].m_Height = 0.0f;
            virtualCamera.m_Orbits[1].m_Height = 0.0f;
            virtualCamera.m_Orbits[2].m_Height = 0.0f;
            // The FreeLook, defaultFOV and prevPos are all set before the base start runs.
            base.Start();
        }

        public void Initialize(object obj = null)
        {
            if (obj == null) return;

            SetLookAt(((GameObject)obj).transform);
        }

        private void LateUpdate()
        {
            // Records the position after each frame's updates, so SetPrevPos can snap the
            // transform back to where it was at the end of the last frame.
            prevPos = transform.position;
        }

        public override void UpdateCameraState()
        {
            // Asks the FreeLook to recompute its state at once, passing world up and a delta time
            // of 1.
            virtualCamera.UpdateCameraState(Vector3.up, 1f);
        }

        public void SetPrevPos()
        {
            transform.position = prevPos;
        }

        public void SetInputAxisName(string xaxisName, string yaxisName)
        {
            if (virtualCamera == null) return;
            virtualCamera.m_XAxis.m_InputAxisName = xaxisName;
            virtualCamera.m_YAxis.m_InputAxisName = yaxisName;
            // Clears any input left over, so the newly named axes start from zero.
            UpdateInputValue(Vector2.zero);
        }

        public void UpdateInputValue(Vector2 value)
        {
            if (virtualCamera == null) return;
            virtualCamera.m_XAxis.m_InputAxisValue = value.x;
            virtualCamera.m_YAxis.m_InputAxisValue = value.y;
        }

        public override void SetLookAt(Transform lookAtObj)
        {
            if (virtualCamera == null) return;
            virtualCamera.m_LookAt = lookAtObj;
        }

        public override void LookAt(Transform lookAt)
        {
            base.LookAt(lookAt);
            virtualCamera.UpdateCameraState(Vector3.up, 1f);
        }

        public override void SetFollowTarget(Transform followTarget)
        {
            if (virtualCamera == null) return;
            virtualCamera.m_Follow = followTarget;
        }

        public void ResetInputValue()
        {
            if (virtualCamera == null) return;
            // Value is the axis position itself, not the per-frame input. Zeroing it recentres the
            // orbit, unlike UpdateInputValue.
            virtualCamera.m_XAxis.Value = 0.0f;
            virtualCamera.m_YAxis.Value = 0.0f;
        }

        public void ResetInputValueX()
        {
            if (virtualCamera == null) return;
            virtualCamera.m_XAxis.Value = 0.0f;
        }

        public void AddInputValueX(float add)
        {
            if (virtualCamera == null) return;
            virtualCamera.m_XAxis.Value += add;
        }

        public void AddInputValueY(float add)
        {
            if (virtualCamera == null) return;
            virtualCamera.m_YAxis.Value += add;
        }

        public void ResetInputValueY()
        {
            if (virtualCamera == null) return;
            virtualCamera.m_YAxis.Value = 0.0f;
        }

        public void InvertXAxisInput(bool invert)
        {
            if (virtualCamera == null) return;
            virtualCamera.m_XAxis.m_InvertInput = invert;
        }

        public void InvertYAxisInput(bool invert)
        {
            if (virtualCamera == null) return;
            virtualCamera.m_YAxis.m_InvertInput = invert;
        }

        public void SetRigHeight(RigType type, float height)
        {
            if (virtualCamera == null) return;
            // Changes a single orbit only. A later assignment to radius does not touch heights.
            virtualCamera.m_Orbits[(int)type].m_Height = height;
        }

        public void SetRigRadius(RigType type, float radius)
        {
            if (virtualCamera == null) return;
            // Overrides one orbit's radius. The next write to radius recomputes all three orbits
            // and discards this value.
            virtualCamera.m_Orbits[(int)type].m_Radius = radius;
        }

        public override void Zoom(float value)
        {
            zoomRate = value;
            // CalcFOV, inherited from the base class, turns the stored zoomRate into the lens
            // field of view.
            virtualCamera.m_Lens.FieldOfView = CalcFOV();
        }

        public override void ZoomIn()
        {
            // The step scales with frame time, so zoomSpeed is per second. For example, a
            // zoomSpeed of 2 at 0.016 s per frame adds 0.032 to the rate.
            Zoom(zoomRate + Time.deltaTime * zoomSpeed);
        }

        public override void ZoomOut()
        {
            Zoom(zoomRate - Time.deltaTime * zoomSpeed);
        }
    }
}
