// Stands in for Cinemachine's CinemachineBlendDefinition (how a camera change blends).
namespace Cinemachine
{
    public struct CinemachineBlendDefinition
    {
        /// <summary>Seconds a blend lasts.</summary>
        public float m_Time;
    }
}
