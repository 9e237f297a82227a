/*
 * Triggering this key calls onChangeLanguage on its assigned LanguageSwitch.
 */
#region

using UnityEngine;

#endregion

namespace VRUIParts {
    public class ChangeKey : Key {
        /// <summary>
        /// Must be set before the first trigger, or the call throws.
        /// </summary>
        public LanguageSwitch LanguageSwitch;
        public override void HandleTriggerEnter() {
            LanguageSwitch.onChangeLanguage();
        }
    }
}
