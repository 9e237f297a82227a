// Stands in for Cinemachine's CinemachineVirtualCameraBase: keeps its targets and pose; the enabled ones in the order
// they were enabled, the last the live one (all of one priority), whose pose the brain's camera takes.
using System.Collections.Generic;
using UnityEngine;

namespace Cinemachine
{
    public abstract class CinemachineVirtualCameraBase : MonoBehaviour
    {
        public abstract Transform LookAt { get; set; }
        public abstract Transform Follow { get; set; }

        internal static readonly List<CinemachineVirtualCameraBase> Enabled = new List<CinemachineVirtualCameraBase>();

        void OnEnable()
        {
            Enabled.Remove(this);
            Enabled.Add(this);
        }

        void OnDisable()
        {
            Enabled.Remove(this);
        }

        /// <summary>Puts the camera on its Follow target, turned toward its LookAt target.</summary>
        public virtual void UpdateCameraState(Vector3 worldUp, float deltaTime)
        {
            if (Follow != null) transform.position = Follow.position;
            if (LookAt != null && LookAt.position != transform.position)
                transform.rotation = Quaternion.LookRotation(LookAt.position - transform.position, worldUp);
        }

        public virtual void ForceCameraPosition(Vector3 pos, Quaternion rot)
        {
            transform.position = pos;
            transform.rotation = rot;
        }
    }
}
