#region

using UnityEngine;

#endregion

namespace VRUIParts {
    /// <summary>
    /// A key of the VR keyboard: a hand's trigger on it calls HandleTriggerEnter.
    /// </summary>
    public abstract class Key : MonoBehaviour {
        /// <summary>The keyboard this key belongs to.</summary>
        protected UI_Keyboard Keyboard {
            get { return Delta.Core.Utility.SingletonMonoBehaviour<UI_Keyboard>.Instance; }
        }

        public abstract void HandleTriggerEnter();
    }
}
