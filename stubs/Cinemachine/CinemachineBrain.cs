// Stands in for Cinemachine's CinemachineBrain: each frame puts its camera on the live virtual camera (the one last
// enabled), whose state it updates first, then raises CinemachineCore.CameraUpdatedEvent; blends none (a cut).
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
            var live = CinemachineVirtualCameraBase.Enabled.FindLast(c => c != null && c.isActiveAndEnabled);
            if (live != null)
            {
                live.UpdateCameraState(Vector3.up, Time.deltaTime);
                transform.position = live.transform.position;
                transform.rotation = live.transform.rotation;
            }
            CinemachineCore.CameraUpdatedEvent.Invoke(this);
        }

        [Serializable]
        public class BrainEvent : UnityEvent<CinemachineBrain>
        {
        }
    }
}
