/*
 * Reports keyboard-focus changes on Unity InputFields to a cloud-gaming client over a custom data
 * channel, and writes text sent back by that client into the focused field. Update does nothing
 * unless AppConfig.IsCloudGaming is true and Initialize has run, and it compares the EventSystem's
 * current selection with the one seen on the previous frame. Focus moving to an editable field
 * sends OnFocusInputField, or OnFocusInputField_Password for password fields, along with the
 * field's current text. Focus leaving an InputField sends OutOfFocusInputField. InputFieldText
 * fills the remembered field and then clears the selection, so the next Update reports the loss of
 * focus.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Delta.Core.Utility;
using Delta.CloudGaming;
using AOT;

namespace Delta.Core
{
    public class InputFieldFocusObserve : SingletonMonoBehaviour<InputFieldFocusObserve> 
    {
        /// <summary>
        /// Holds the selection seen on the previous frame; messages go out only when the selection
        /// differs from it, so each focus change is sent once.
        /// </summary>
        GameObject lastSelectedObject;
        private string inputFieldText = "";
        bool isInitialized = false;
        private InputField inputFieldComponent; 

        
        public void Initialize()
        {
            this.isInitialized = true;
            DontDestroyOnLoad(this);
        }

        void Update () 
        {
            if (!AppConfig.IsCloudGaming || !this.isInitialized ) {
                return ;
            }

            GameObject currentSelectedObject = EventSystem.current.currentSelectedGameObject;
            
                // Focusしているオブジェクトが変化しているかどうかをチェックする
                if (lastSelectedObject != currentSelectedObject)
                {
                    // True for any InputField, read-only or not, and decides whether leaving the
                    // old selection needs an OutOfFocusInputField message.
                    bool fLastObjectIsInputField = lastSelectedObject != null && lastSelectedObject.GetComponent<InputField>() != null;
                    // 新しいオブジェクトにフォーカスがあたったとき
                    if (currentSelectedObject != null)
                    {
                        // Is the new object a text field?
                        inputFieldComponent = currentSelectedObject.GetComponent<InputField>();

                        // null以外かつ、readOnly(読み取り専用)ではない場合
                         if(inputFieldComponent != null && !inputFieldComponent.readOnly)
                        {
                            if(inputFieldComponent.inputType == InputField.InputType.Password)
                            {
                                TencentCloudGamingUDPController.Instance.CustomDataChanelSendMessage("OnFocusInputField_Password", inputFieldComponent.text);
                            }
                            else{
                                TencentCloudGamingUDPController.Instance.CustomDataChanelSendMessage("OnFocusInputField",  inputFieldComponent.text);
                            }
                        }
                        // 新しいオブジェクトにフォーカスがあたったとき。かつ、前のオブジェクトがInputFieldだったとき
                        else if(fLastObjectIsInputField) {
                            // Reached when the new selection is not an InputField, or is a
                            // read-only one, and the previous selection was an InputField.
                            TencentCloudGamingUDPController.Instance.CustomDataChanelSendMessage("OutOfFocusInputField",  "");
                            inputFieldComponent = null;
                        }
                    }
                    // 新しいオブジェクトにフォーカスがあたっていない。かつ前のオブジェクトがInputFieldだったとき
                    else if(fLastObjectIsInputField) {
                        TencentCloudGamingUDPController.Instance.CustomDataChanelSendMessage("OutOfFocusInputField",  "");
                        inputFieldComponent = null;
                    }
                    lastSelectedObject = currentSelectedObject;
                }
        }
        public void InputFieldText(string message)
        {
            // If no field is remembered the text is dropped, but the selection is still cleared
            // below.
            if (inputFieldComponent != null)
             {
                 inputFieldComponent.text = message;

                Debug.Log("[InputFieldFocusObserve.InputFieldText] message : " + (inputFieldComponent.inputType == InputField.InputType.Password ? "***" : message));
             }

            // Clearing the selection makes the next Update see null after an InputField, so it
            // sends OutOfFocusInputField.
            EventSystem.current.SetSelectedGameObject(null);
            Debug.Log(string.Format("[InputFieldFocusObserve.InputFieldText] EventSystem.current.currentSelectedGameObject is null : {0}", EventSystem.current.currentSelectedGameObject == null));

        }
    }
}
