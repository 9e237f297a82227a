// Stands in for Cinemachine's CinemachineFreeLook: keeps its lens, axes, orbits and targets.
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
