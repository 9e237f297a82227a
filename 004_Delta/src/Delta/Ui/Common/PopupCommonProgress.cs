/*
 * Progress popup with a title, a fill bar and a percentage label, closed through one collider.
 * Initialize must run before progress is set, because it looks up the bar's Image that the
 * progress setter fills.
 */
using System;
using System.Collections;
using Delta.Core.Language;
using Delta.Core.Utility;
using UnityEngine;
using UnityEngine.UI;
namespace Delta.Ui.Common
{
    public class PopupCommonProgress : PopupBase
    {
        /// <summary>
        ///プロパティ
        /// </summary>
        public float progress
        {
            set
            {
                Ibar.fillAmount = value;
                // The value is truncated to a whole percent: 0.456 gives (int)45.6 = 45 and shows
                // 45%. The escaped percent sign in the format is printed literally and does not
                // scale the number again.
                percent.text = ((int)(value * 100)).ToString("0\\%");
            }
        }
        public Transform bar;
        public Text text;
        public Text percent;
        private Image Ibar;

        [SerializeField]
        private UiColliderCallbacker callbacker;

        [SerializeField, EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_POPUPCOMMONPROGRESS))] private Text[] localizeTexts;
        public void Initialize(string title, Action onOk = null, Action afterClose = null, bool buttonActive = true)
        {
            Singleton<LocalizeTextManager>.Instance.SetUITexts(this.transform, this.localizeTexts, Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_POPUPCOMMONPROGRESS)));
            this.text.text = title;
            Ibar = bar.GetComponent<Image>();
            // Assigning here replaces callbacks added earlier through AfterCloseAnimationCallback.
            this.afterCloseAnimationCallback = afterClose;
        }
        /// <summary>
        /// 閉じるボタンを押された時
        /// </summary>
        public void Decision()
        {
            this.Close();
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
