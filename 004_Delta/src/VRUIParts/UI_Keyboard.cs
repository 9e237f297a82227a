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
    /// opened for the web view, which reads the keys itself), and its keys edit that text.
    /// </summary>
    public class UI_Keyboard : SingletonMonoBehaviour<UI_Keyboard> {
        private InputField target_;

        public void Activate(InputField field, bool forWebview) {
            target_ = field;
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

        public void Backspace() {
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
            gameObject.SetActive(false);
        }
    }
}
