#region

using UnityEngine;

#endregion

namespace VRUIParts {
    /// <summary>
    /// A key of the VR keyboard: a hand's ray that hits it and lets go of the trigger presses it.
    /// </summary>
    public abstract class Key : MonoBehaviour {
        public abstract void HandleTriggerEnter();
    }
}
