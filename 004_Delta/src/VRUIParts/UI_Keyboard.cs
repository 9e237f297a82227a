#region

using Delta.Core.Utility;
using Delta.Device;
using Delta.Ui.Common;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace VRUIParts {
    /// <summary>
    /// The keyboard of the VR hands: it types into the input field it was opened for (none when it is
    /// opened for the web view, which reads the keys itself), and its keys edit that text. What was
    /// typed since the last conversion or enter is the composition, which the conversion key looks up
    /// candidates for and a chosen candidate replaces.
    /// </summary>
    public class UI_Keyboard : SingletonMonoBehaviour<UI_Keyboard> {
        private InputField target_;

        public string Composition { get; private set; } = "";

        public void Activate(InputField field, bool forWebview) {
            target_ = field;
            Composition = "";
            gameObject.SetActive(true);
        }

        /// <summary>Moves the keyboard in front of the head, a little below it.</summary>
        public void SetVRKeyboardFront() {
            HeadFrontMove headFront = GetComponent<HeadFrontMove>();
            if (headFront && SingletonMonoBehaviour<MoveManager>.HasInstance) {
                Transform head = SingletonMonoBehaviour<MoveManager>.Instance.HeadObj;
                headFront.SetMoveFront(head, 0.6f, head.position.y - 0.4f);
            }
        }

        /// <summary>Types a key's text into the field.</summary>
        public void Input(string key) {
            Composition += key;
            if (target_ != null) {
                target_.text += key;
            }
        }

        /// <summary>Replaces the composition with the chosen candidate.</summary>
        public void Convert(string candidate) {
            for (int i = Composition.Length; i > 0; i--) {
                Backspace();
            }
            Input(candidate);
            Composition = "";
        }

        public void Backspace() {
            if (Composition.Length > 0) {
                Composition = Composition.Substring(0, Composition.Length - 1);
            }
            if (target_ != null && target_.text.Length > 0) {
                target_.text = target_.text.Substring(0, target_.text.Length - 1);
            }
        }

        /// <summary>Ends the edit: the field hears its end of edit, and the keyboard closes.</summary>
        public void Enter() {
            if (target_ != null) {
                target_.onEndEdit.Invoke(target_.text);
            }
            InactiveKeyboard();
        }

        public void InactiveKeyboard() {
            target_ = null;
            Composition = "";
            gameObject.SetActive(false);
        }
    }
}
