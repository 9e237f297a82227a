// Stands in for Cinemachine's AxisState: an input axis value and its settings.
namespace Cinemachine
{
    public struct AxisState
    {
        public float Value;
        public string m_InputAxisName;
        public float m_InputAxisValue;
        public bool m_InvertInput;
    }
}
