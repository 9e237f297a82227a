#region

using Delta.Core.Utility;
using Delta.Webview;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace VRUIParts {
    /// <summary>
    /// The VR keyboard. Keys type into the input field it was opened for, or into the web view when
    /// it was opened for one. What was typed since the last conversion or enter is the composition,
    /// which the conversion key looks up candidates for and a chosen candidate replaces.
    /// </summary>
    public class UI_Keyboard : SingletonMonoBehaviour<UI_Keyboard> {
        public float frontDistance = 0.6f;

        private InputField target;
        private bool forWebView;

        public string Composition { get; private set; } = "";

        public void Activate(InputField field, bool webView) {
            target = field;
            forWebView = webView;
            Composition = "";
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Places the keyboard in front of the main camera, facing the same way.
        /// </summary>
        public void SetVRKeyboardFront() {
            Camera cam = Camera.main;
            if (cam == null) return;
            transform.position = cam.transform.position + cam.transform.forward * frontDistance;
            transform.rotation = Quaternion.LookRotation(cam.transform.forward);
        }

        public void Input(string key) {
            Composition += key;
            if (forWebView) SingletonMonoBehaviour<WebviewControl>.Instance.InputAction(key);
            else if (target != null) target.text += key;
        }

        public void Backspace() {
            if (Composition.Length > 0) Composition = Composition.Substring(0, Composition.Length - 1);
            if (forWebView) SingletonMonoBehaviour<WebviewControl>.Instance.BackSpaceAction();
            else if (target != null && target.text.Length > 0) target.text = target.text.Substring(0, target.text.Length - 1);
        }

        /// <summary>
        /// Sends enter to the web view; an input field's text is submitted and the keyboard closes.
        /// </summary>
        public void Enter() {
            Composition = "";
            if (forWebView) {
                SingletonMonoBehaviour<WebviewControl>.Instance.InputAction("\n");
                return;
            }
            if (target == null) return;
            target.onSubmit.Invoke(target.text);
            target.onEndEdit.Invoke(target.text);
            InactiveKeyboard();
        }

        /// <summary>
        /// Replaces the composition with the chosen candidate.
        /// </summary>
        public void Convert(string candidate) {
            int typed = Composition.Length;
            for (int i = 0; i < typed; i++) Backspace();
            Input(candidate);
            Composition = "";
        }

        public void InactiveKeyboard() {
            target = null;
            forWebView = false;
            Composition = "";
            gameObject.SetActive(false);
        }
    }
}
