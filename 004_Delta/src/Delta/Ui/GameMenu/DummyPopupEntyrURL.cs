/*
 * Shows a URL in an input field so it can be copied to the system clipboard. Tapping outside or
 * pressing Cancel closes the popup.
 */
using System;
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

using Delta.Ui.Common;
using Delta.Core.Utility;

namespace Delta.Ui.GameMenu
{
    public class DummyPopupEntyrURL : PopupBase
    {
        [SerializeField]
        private InputField urlInput = null;

        protected override IEnumerator Init()
        {
            // The cancel screen closes the popup, so tapping outside behaves like Cancel.
            PopupManager.Instance.CreateCancelScreen(transform, () =>
            {
                Close();
            });
            yield return null;
        }

        public void SetURL(string url, Action closeAction)
        {
            urlInput.text = url;
            // Stored in the inherited afterCloseAnimationCallback field.
            afterCloseAnimationCallback = closeAction;
        }

        public void Copy()
        {
            // Copies the field's current text, including any edits the user made.
            GUIUtility.systemCopyBuffer = urlInput.text;
            
        }
        public void Cancel()
        {
            Close();
        }

    }
}
