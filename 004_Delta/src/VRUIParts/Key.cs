#region

using UnityEngine;

#endregion

namespace VRUIParts {
    /// <summary>
    /// A key of the VR keyboard; a hand's ray releasing its trigger on the key calls
    /// HandleTriggerEnter (UI3DColChecker.ActionUp).
    /// </summary>
    public abstract class Key : MonoBehaviour {
        public abstract void HandleTriggerEnter();
    }
}
