/*
 * Backspace key: triggering it runs Keyboard.Backspace through the shared Key trigger handler.
 */
#region

using UnityEngine;

#endregion

namespace VRUIParts {
    public class BackspaceKey : Key {
        public override void HandleTriggerEnter() {
            Keyboard.Backspace();
        }
    }
}
