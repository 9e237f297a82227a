/*
 * Removes newline characters from the InputField on the same GameObject whenever OnValueChanged is
 * called, unless nouseCollectNewLine_ is set.
 */
using Ookii.Dialogs;
using UnityEngine;
using IwSdk.Component;
using System;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Ui;


namespace Delta.Ui.Common
{
    public class MacInputCorrecter : MonoBehaviour
    {
        [SerializeField] private bool nouseCollectNewLine_;
        private string backupText_;

        public void OnValueChanged()
        {
            if (!nouseCollectNewLine_)
            {
                var text = GetComponent<UnityEngine.UI.InputField>().text;
                if (text.IndexOf("\n") != -1)
                {
                    // Writing the text back raises the change event again, but the new text has no
                    // newline, so the second pass changes nothing.
                    GetComponent<UnityEngine.UI.InputField>().text = text.Replace("\n", "");
                }
            }
        }

        private void Update()
        {
        }
    }
}
