/*
 * Base for the profile edit popups: it fills the shared input field and hooks a per-character
 * filter so the field accepts only characters WordChecker.IsDisplayable allows.
 */
using Delta.Core.Utility;
using Delta.Ui.Common;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu
{
    public class PopupProfileEdit : Common2ButtonPopup
    {
        [SerializeField] protected InputField input;
        
        //文字制限取得
        protected void InitInputField(string str)
        {
            input.onValidateInput = ValidateInput;
            input.text = str;
        }
        
        protected char ValidateInput(string text, int index, char addedChar)
        {
            if (!WordChecker.IsDisplayable(addedChar))
            {
                // Returning '\0' makes the InputField drop the typed character instead of
                // inserting it.
                return '\0';
            }
            return addedChar;
        }
    }
}
