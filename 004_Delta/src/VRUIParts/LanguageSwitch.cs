#region

using UnityEngine;

#endregion

namespace VRUIParts {
    /// <summary>
    /// Switches the keyboard between its key layouts (one per language), showing one at a time.
    /// </summary>
    public class LanguageSwitch : MonoBehaviour {
        public GameObject[] layouts;
        public int current;

        public void onChangeLanguage() {
            if (layouts == null || layouts.Length == 0) return;
            current = (current + 1) % layouts.Length;
            for (int i = 0; i < layouts.Length; i++) layouts[i].SetActive(i == current);
        }
    }
}
