// Stands in for Cinemachine's CinemachineBrain: raises CinemachineCore.CameraUpdatedEvent after each
// frame's camera update; blends none.
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Cinemachine
{
    public class CinemachineBrain : MonoBehaviour
    {
        public CinemachineBlendDefinition m_DefaultBlend = new CinemachineBlendDefinition { m_Time = 2f };
        public BrainEvent m_CameraCutEvent = new BrainEvent();

        public bool IsBlending
        {
            get { return false; }
        }

        private void LateUpdate()
        {
            CinemachineCore.CameraUpdatedEvent.Invoke(this);
        }

        [Serializable]
        public class BrainEvent : UnityEvent<CinemachineBrain>
        {
        }
    }
}
