/*
 * Triggering this key calls Keyboard.Enter through the shared Key trigger handler.
 */
#region

using UnityEngine;

#endregion

namespace VRUIParts {
    public class EnterKey : Key {
        public override void HandleTriggerEnter() {
            Keyboard.Enter();
        }
    }
}
