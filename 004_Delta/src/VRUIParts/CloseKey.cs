/*
 * Triggering this key calls Keyboard.InactiveKeyboard through the shared Key trigger handler.
 */
#region

using UnityEngine;

#endregion

namespace VRUIParts {
    public class CloseKey : Key {
        public override void HandleTriggerEnter() {
            Keyboard.InactiveKeyboard();
        }
    }
}
