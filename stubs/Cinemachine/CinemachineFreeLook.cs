// Stands in for Cinemachine's CinemachineFreeLook: keeps its lens, axes, orbits and targets; its camera state is its place on
// the orbits around its Follow target.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineFreeLook : CinemachineVirtualCameraBase
    {
        public Transform m_LookAt;
        public Transform m_Follow;
        public LensSettings m_Lens = LensSettings.Default;
        public AxisState m_XAxis;
        public AxisState m_YAxis = new AxisState { Value = 0.5f };
        public Orbit[] m_Orbits = { new Orbit(4.5f, 1.75f), new Orbit(2.5f, 3f), new Orbit(0.4f, 1.3f) };

        public override Transform LookAt { get { return m_LookAt; } set { m_LookAt = value; } }
        public override Transform Follow { get { return m_Follow; } set { m_Follow = value; } }

        /// <summary>
        /// Puts the camera on its orbit around its Follow target (the Y axis goes from the bottom rig (0) through the middle (0.5)
        /// to the top (1), the X axis turns it from behind the target), turned toward its LookAt target.
        /// </summary>
        public override void UpdateCameraState(Vector3 worldUp, float deltaTime)
        {
            if (m_Follow != null)
            {
                float y = Mathf.Clamp01(m_YAxis.Value), t = y < 0.5f ? y * 2f : y * 2f - 1f;
                Orbit a = y < 0.5f ? m_Orbits[2] : m_Orbits[1], b = y < 0.5f ? m_Orbits[1] : m_Orbits[0];
                var offset = new Vector3(0f, Mathf.Lerp(a.m_Height, b.m_Height, t), -Mathf.Lerp(a.m_Radius, b.m_Radius, t));
                transform.position = m_Follow.position + Quaternion.Euler(0f, m_Follow.eulerAngles.y + m_XAxis.Value, 0f) * offset;
            }
            if (m_LookAt != null && m_LookAt.position != transform.position)
                transform.rotation = Quaternion.LookRotation(m_LookAt.position - transform.position, worldUp);
        }

        public struct Orbit
        {
            public float m_Height;
            public float m_Radius;

            public Orbit(float h, float r)
            {
                m_Height = h;
                m_Radius = r;
            }
        }
    }
}
