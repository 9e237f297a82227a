/*
 * Message popup with a title, a body and a single OK collider. Initialize must run before the
 * popup enters. It sets the localized and given texts, stores the OK action and the after-close
 * callback, and can hide the button. EnterAction then binds the collider to Decision. Decision
 * runs the OK action and closes the popup, but only while it is still opening or showing.
 */
using System;
using System.Collections;
using Delta.Core.Language;
using Delta.Core.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.Common
{
    public class PopupCommonOk : PopupBase
    {
        [SerializeField]
        private Text titleText;

        [SerializeField]
        private Text bodyText;

        [SerializeField]
        private UiColliderCallbacker callbacker;
        private Action onOkFunc;
        [SerializeField, EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_POPUPCOMMONOK))] private Text[] localizeTexts;

        /// <summary>What a caller gathers before opening the popup.</summary>
        public class Param
        {
            public string title;
            public string message;
            public string imagePath;
            public Action callback;
        }

        public void Initialize(string title, string body, Action onOk = null, Action afterClose = null, bool buttonActive = true)
        {
            Singleton<LocalizeTextManager>.Instance.SetUITexts(this.transform, this.localizeTexts, Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_POPUPCOMMONOK)));
            this.titleText.text = title;
            this.bodyText.text = body;
            this.onOkFunc = onOk;

            // Replaces, rather than adds to, whatever AfterCloseAnimationCallback collected;
            // PopupBase.Close later appends it to the close callback.
            this.afterCloseAnimationCallback = afterClose;

            if (!buttonActive)
            {
                callbacker.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// 閉じるボタンを押された時
        /// </summary>
        public void Decision()
        {
            // Once Close has set CloseSetup, further taps fall through, so repeated taps while
            // closing do not run onOk again.
            if (this.phase == Phase.Open || this.phase == Phase.View)
            {
                // onOk runs before Close, so it still sees the phase as Open or View.
                this.onOkFunc?.Invoke();
                this.Close();
            }
        }

        protected override IEnumerator EnterAction()
        {

            callbacker.Callback = this.Decision;
            yield return base.EnterAction();
        }

        protected override IEnumerator LeaveAction()
        {
            yield return base.LeaveAction();
        }
    }
}
