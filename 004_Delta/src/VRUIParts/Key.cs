#region

using UnityEngine;

#endregion

namespace VRUIParts {
    /// <summary>
    /// A key of the VR keyboard: a hand's trigger on it calls HandleTriggerEnter.
    /// </summary>
    public abstract class Key : MonoBehaviour {
        public abstract void HandleTriggerEnter();
    }
}
