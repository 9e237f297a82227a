/*
 * Adds Tab and Shift+Tab cycling and Enter handling across the InputFields under a GameObject.
 * Initialize attaches or reuses the component and calls FindInputField, which collects the active
 * fields depth-first and subscribes each to InputTabCheck. Each frame, Update tracks which listed
 * field is focused and saves its text through ChangeTextCheck. It moves focus on Tab and on Enter
 * re-activates the last focused field and invokes the callback. InputTabCheck strips tab
 * characters the field itself received, using the text saved by ChangeTextCheck as a fallback.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Delta.Ui.Common
{
    public class InputFocusController : MonoBehaviour
    {
        public class InputFocusData
        {
            public InputField inputField;   // 対象入力フィールド
            /// <summary>
            /// Only multi-line fields get this seeded from their initial text. For single-line
            /// fields it is filled by ChangeTextCheck while they are focused.
            /// </summary>
            public string inputSaveText = "";	// 最後にチェックした時の文字列（変更を調べる時に使用）
        }

        List<InputFocusData> inputFocusDataList_ = new List<InputFocusData>();
        int focusInputNumber_ = -1;

        UnityAction<InputField> enterCallback;

        /// <summary>
        /// The list is never cleared, so each call appends the hierarchy's fields and listeners
        /// again.
        /// </summary>
        public static void Initialize( GameObject obj ,UnityAction<InputField> action = null)
        {
            if (obj != null)
            {
                InputFocusController inputFocusController = obj.GetComponent<InputFocusController>();
                if (inputFocusController == null)
                {
                    inputFocusController = obj.AddComponent<InputFocusController>();
                }
                inputFocusController.FindInputField(obj);
                inputFocusController.enterCallback = action;
            }
        }

        void Update()
        {
            bool focusFlag = false;
            for (int i = 0; i < inputFocusDataList_.Count; i++)
            {
                // When a listed field is focused, its text is saved and Tab moves to the
                // neighbour, wrapping at both ends. For example, with 3 fields, Shift+Tab on index
                // 0 goes to 2 and Tab on index 2 goes to 0.
                if (inputFocusDataList_[i].inputField.isFocused)
                {
                    ChangeTextCheck(i);
                    int focusNumber = i;
                    if (Input.GetKeyDown(KeyCode.Tab))
                    {
                        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                        {
                            if (focusNumber < 0) break;
                            if (--focusNumber < 0)
                            {
                                focusNumber = inputFocusDataList_.Count - 1;
                            }
                            inputFocusDataList_[focusNumber].inputField.ActivateInputField();
                        }
                        else if(i < inputFocusDataList_.Count)
                        {
                            if (++focusNumber >= inputFocusDataList_.Count)
                            {
                                focusNumber = 0;
                            }
                            inputFocusDataList_[focusNumber].inputField.ActivateInputField();
                        }
                    }
                    // Records the target index after a Tab, not the field that had focus.
                    focusInputNumber_ = focusNumber;
                    focusFlag = true;
                }
                else if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
                {
                    if (focusInputNumber_ >= 0)
                    {
                        inputFocusDataList_[focusInputNumber_].inputField.ActivateInputField();
                        enterCallback?.Invoke(inputFocusDataList_[focusInputNumber_].inputField);
                        break;
                    }
                }
            }
            // If no field reports focus this frame, Tab focuses the first field when nothing was
            // recorded. Any other frame clears the recorded index to -1.
            if (!focusFlag)
            {
                if(Input.GetKeyDown(KeyCode.Tab))
                {
                    if(focusInputNumber_ < 0 && inputFocusDataList_.Count > 0)
                    {
                        inputFocusDataList_[0].inputField.ActivateInputField();
                        focusInputNumber_ = 0;
                    }
                }
                else
                {
                    focusInputNumber_ = -1;
                }
            }
        }

        // 初期化(enable前に)
        public void FindInputField(GameObject obj)
        {
            // The value-changed listener is added even for inactive objects, but only objects that
            // are themselves active (activeSelf) join the focus list. Children are searched
            // regardless of their own state.
            var inputField = obj.GetComponent<InputField>();
            if (inputField != null)
            {
                inputField.onValueChanged.AddListener(InputTabCheck);
                if (obj.activeSelf)
                {
                    InputFocusData data = new InputFocusData();
                    data.inputField = inputField;
                    if(inputField.lineType != InputField.LineType.SingleLine) data.inputSaveText = inputField.text;
                    inputFocusDataList_.Add(data);
                }
            }
            foreach (Transform child in obj.transform)
            {
                FindInputField(child.gameObject);
            }
        }

        /// <summary>
        /// Multi-line fields keep their saved text when the text is unchanged or is just a lone
        /// tab, so the saved value is the last text that was not only "\t". Single-line fields
        /// always copy their current text.
        /// </summary>
        private void ChangeTextCheck(int no)
        {
            if(inputFocusDataList_[no].inputField.lineType != InputField.LineType.SingleLine)
            {
                if(inputFocusDataList_[no].inputField.text == inputFocusDataList_[no].inputSaveText)
                {
                    return;
                }
                if(inputFocusDataList_[no].inputField.text == "\t")
                {
                    return;
                }
            }
            inputFocusDataList_[no].inputSaveText = inputFocusDataList_[no].inputField.text;
        }

        // UnityAction用
        public void InputTabCheck(string value)
        {
            // Uses the recorded focused field rather than the value argument. For example, "ab\t"
            // becomes "ab", and a lone "\t" becomes empty and is replaced by the saved text.
            // Writing the text back raises onValueChanged again, but with no tab left it makes no
            // further change.
            if(focusInputNumber_ >= 0)
            {
                var v = inputFocusDataList_[focusInputNumber_].inputField.text;
                if (v.IndexOf("\t") != -1)
                {
                    v = v.Replace("\t", "");
                    if (v == "")
                    {
                        v = inputFocusDataList_[focusInputNumber_].inputSaveText;
                    }
                    inputFocusDataList_[focusInputNumber_].inputField.text = v;
                }
            }
        }
    }
}
