/*
 * Two-page document popup whose page images and paging actions are supplied by the caller through
 * public fields. Initialize sets the title, the OK action and the after-close callback, binds the
 * direction button and starts it in the off state. EnterAction then binds the close collider to
 * Decision and the two page colliders to the paging actions. Toggling the direction button
 * relabels it and reports through OnUpdate.
 */
using Delta.Core.Language;
using Delta.Core.Utility;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.Common
{
    public class PopupCommonPDF : PopupBase
    {
        [SerializeField]
        private Text titleText;

        public Image LeftPage;

        public Image RightPage;

        public Action NextAction;
        public Action PrevAction;
        public Action<bool> OnUpdate;

        [SerializeField]
        private UiColliderCallbacker callbacker;
        [SerializeField]
        private UiColliderCallbacker bookDirectionCallbacker;
        [SerializeField]
        public UiColliderCallbacker LeftPageCallbacker;
        [SerializeField]
        public UiColliderCallbacker RightPageCallbacker;
        [SerializeField]
    	private Text bookDirectionText;
        private Action onOkFunc;
        private bool bookDirectionEnabled_;

        [SerializeField, EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_POPUPCOMMONPDF))] private Text[] localizeTexts;
        /// <summary>
        /// Invoke has no null check, so NextAction and PrevAction have to be assigned before a page
        /// collider is tapped.
        /// </summary>
        public void OnNextAction() => this.NextAction.Invoke();
        public void OnPrevAction() => this.PrevAction.Invoke();
        public void Initialize(string title, Action onOk = null, Action afterClose = null, bool buttonActive = true)
        {
            Singleton<LocalizeTextManager>.Instance.SetUITexts(this.transform, this.localizeTexts, Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_POPUPCOMMONPDF)));
            this.titleText.text = title;
            this.onOkFunc = onOk;

            this.afterCloseAnimationCallback = afterClose;

            if (!buttonActive)
            {
                callbacker.gameObject.SetActive(false);
            }
            bookDirectionCallbacker.Callback = OnClickBookDirection;
            // Starting from false gives the direction button its disabled-state label every time
            // the popup is initialized.
            SetBookDirection(false);
        }

        /// <summary>
        /// 閉じるボタンを押された時
        /// </summary>
        public void Decision()
        {
            // There is no phase check here, so every tap runs onOk and calls Close.
            this.onOkFunc?.Invoke();
            this.Close();
        }

        protected override IEnumerator EnterAction()
        {
            callbacker.Callback = this.Decision;
            // A tap on the left page runs NextAction, and a tap on the right page runs PrevAction.
            LeftPageCallbacker.Callback = this.OnNextAction;
            RightPageCallbacker.Callback = this.OnPrevAction;
            yield return base.EnterAction();
        }

        protected override IEnumerator LeaveAction()
        {
            yield return base.LeaveAction();
        }
    	
        private void OnClickBookDirection()
        {
            SetBookDirection(!bookDirectionEnabled_);

            // After the toggle, OnUpdate receives the negation of the new state, which equals the
            // state held before the tap. Going from false to true passes false.
            OnUpdate?.Invoke(!bookDirectionEnabled_);
        }
        public void SetBookDirection(bool enabled)
        {
            bookDirectionEnabled_ = enabled;
            // The button label follows the state, using one localized string when disabled and the
            // other when enabled.
            bookDirectionCallbacker.SwitchButtonEnabled(enabled,!enabled? Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_popupcommonpdf_1_1"):Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_popupcommonpdf_1_2"));
        }
    }
}
