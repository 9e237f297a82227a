/*
 * A full-screen image popup with a single button. Initialize localizes the texts and stores the OK
 * and after-close callbacks, and it can hide the button. EnterAction binds the button to Decision,
 * which runs the OK callback and then closes.
 */
using Delta.Core.Language;
using Delta.Core.Utility;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Delta.Sound;

namespace Delta.Ui.Common
{
    public class Popup_FullScreenTexture : PopupBase
    {
        [SerializeField] UiColliderCallbacker callbacker;               // ボタン
        [SerializeField]
        [EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_POPUPFULLSCREENTEXTURE))]
        private Text[] localizeTexts;

        public Image Replace;

        public Action<bool> OnUpdate;
        private Action onOkFunc;

        public void Initialize(
            int bankId,
            Action onOk = null,
            Action afterClose = null, bool buttonActive = true)
        {
            Singleton<LocalizeTextManager>.Instance.SetUITexts
    (transform, localizeTexts, Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_POPUPFULLSCREENTEXTURE)));
            onOkFunc = onOk;
            afterCloseAnimationCallback = afterClose;

            // With the button hidden, this code offers no way to close the popup.
            if (!buttonActive)
            {
                callbacker.gameObject.SetActive(false);
            }
        }
        /// <summary>
        /// The OK callback runs before Close, while the popup is still shown.
        /// </summary>
        public void Decision()
        {
            if (onOkFunc != null)
            {
                onOkFunc();
            }
            Close();
        }

        protected override IEnumerator EnterAction()
        {
            // Bound on every entry, so the button always calls Decision.
            callbacker.Callback = Decision;

            yield return base.EnterAction();
        }
        protected override IEnumerator LeaveAction()
        {
            yield return base.LeaveAction();
        }
    }
}
