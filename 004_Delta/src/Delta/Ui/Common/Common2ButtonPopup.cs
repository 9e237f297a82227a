/*
 * Shows a popup with a title, a line-broken body and up to two buttons, each driven by an optional
 * Param. Initialize fills the texts and stores the two Params. EnterAction then binds each button
 * to Event1 or Event2. When clicked, those handlers read the stored Param to play a sound, run an
 * action and decide whether to close. A button whose Param is null keeps its existing label and
 * simply closes the popup. Because Initialize resets the body width, SetBodyWidth must be called
 * after it to pin a width.
 */
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Sound;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using static Delta.Core.Language.LocalizeTextLabel;

namespace Delta.Ui.Common
{
    public class Common2ButtonPopup : PopupBase
    {
        /// <summary>
        /// Exposes the first button only; the second has no accessor.
        /// </summary>
        public UiColliderCallbacker eventbtn
        {
            get
            {
                return eventButton1;
            }
        }
        [SerializeField] protected UiColliderCallbacker eventButton1;
        [SerializeField] protected UiColliderCallbacker eventButton2;
        [SerializeField]
        private Text mTitle;
        [SerializeField]
        protected Text mBody;
        [SerializeField]
        private LayoutElement mBodyLayoutElement;
        /// <summary>
        /// Per-button settings: the label text, an optional sound name played on click, the click
        /// action, and whether the click closes the popup.
        /// </summary>
        public class Param
        {
            public string title;
            public string se;
            public System.Action action;
            public bool isClose;

            public Param(string _title, System.Action _action = null, bool close = true, string _se="")
            {
                title = _title;
                action = _action;
                isClose = close;
                se = _se;
            }
        }
        private Param mButtonParam1;
        private Param mButtonParam2;
        [SerializeField, EnumNamedArray(typeof(TEXT_UI_POPUPCOMMON2BUTTON))]
        private Text[] localizeTexts;

        public void Initialize(string title, string body, Param btn1 = null, Param btn2 = null, int maxWord = 1000)
        {
            Singleton<LocalizeTextManager>.Instance.SetUITexts(transform, localizeTexts, System.Enum.GetNames(typeof(TEXT_UI_POPUPCOMMON2BUTTON)));

            // Resets the body to its free width on every Initialize, so a width set for an earlier
            // use of this popup does not carry over.
            SetBodyWidth(0);

            if (mTitle)
            {
                mTitle.text = title;
            }

            if (mBody)
            {
                // Keeps the line-break limit between 1000 and 2000: 500 becomes 1000, 3000 becomes
                // 2000, and the default 1000 is unchanged.
                maxWord = Mathf.Clamp(maxWord, 1000, 2000);
                mBody.text = Singleton<LocalizeTextManager>.Instance.LineBreakText(body, mBody, maxWord);
            }

            if (btn1 != null && eventButton1)
            {
                eventButton1.SetText = btn1.title;
            }

            if (btn2 != null && eventButton2)
            {
                eventButton2.SetText = btn2.title;
            }

            mButtonParam1 = btn1;
            mButtonParam2 = btn2;
        }

        public void Event1()
        {
            if (mButtonParam1 != null)
            {
                if (string.IsNullOrEmpty(mButtonParam1.se) == false)
                {
                    IWAudioManager.Instance.PlaySound(mButtonParam1.se);
                }

                if (mButtonParam1.isClose)
                {
                    // The action goes to Close instead of running here; the lambda reads
                    // mButtonParam1 when it is invoked, not when the button was clicked.
                    Close(() => { mButtonParam1.action?.Invoke(); });
                }
                else
                {
                    mButtonParam1.action?.Invoke();
                }
            }
            else
            {
                // With no Param the button just closes, with no sound or action.
                Close();
            }
        }

        public void Event2()
        {
            if (mButtonParam2 != null)
            {
                if (string.IsNullOrEmpty(mButtonParam2.se) == false)
                {
                    IWAudioManager.Instance.PlaySound(mButtonParam2.se);
                }

                if (mButtonParam2.isClose)
                {
                    Close(() => { mButtonParam2.action?.Invoke(); });
                }
                else
                {
                    mButtonParam2.action?.Invoke();
                }
            }
            else
            {
                Close();
            }
        }

        protected override IEnumerator EnterAction()
        {
            // Callbacks are cleared and rebound on each entry, so both buttons call this popup's
            // handlers before the base entry continues.
            eventButton1.ClearCallback();
            eventButton1.Callback = new UnityEngine.Events.UnityAction(Event1);

            eventButton2.ClearCallback();
            eventButton2.Callback = new UnityEngine.Events.UnityAction(Event2);

            yield return base.EnterAction();
        }

        public void SetBodyWidth(int width)
        {
            if (mBodyLayoutElement != null)
            {
                // A positive width fixes both minimum and preferred width, so 400 gives a 400-wide
                // body; zero or negative disables the layout element so the body sizes freely.
                if (width > 0)
                {
                    mBodyLayoutElement.enabled = true;
                    mBodyLayoutElement.minWidth = width;
                    mBodyLayoutElement.preferredWidth = width;
                }
                else
                {
                    mBodyLayoutElement.enabled = false;
                }
            }
        }
    }
}
