/*
 * Shows a popup with a title, three text blocks, a scrollable message area and up to three
 * buttons. Initialize writes whichever text fields are assigned and labels the buttons that have a
 * Param. It then stores the Params and hides the third button when it has none. EnterAction binds
 * the buttons to Event1 through Event3, which play the Param's sound and then pass its action to
 * Close or run it while staying open. SetScrollMsgArea and SetButtonParam1 adjust the popup after
 * Initialize without rebuilding it.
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
    public class CommonNameTradeButtonPopup : PopupBase
    {
        [SerializeField] protected UiColliderCallbacker eventButton1;
        [SerializeField] protected UiColliderCallbacker eventButton2;
        [SerializeField] protected UiColliderCallbacker eventButton3;
        [SerializeField]
        private Text mTitle;
        [SerializeField]
        protected Text mBody;
        /// <summary>
        /// Text for the scroll message area; it can be rewritten after Initialize through
        /// SetScrollMsgArea.
        /// </summary>
        [SerializeField]
        protected Text mScrollMsgArea;
        [SerializeField]
        protected Text mBody2;
        [SerializeField]
        protected Text mBody3;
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
        private Param mButtonParam3;
        [SerializeField, EnumNamedArray(typeof(TEXT_UI_POPUPCOMMONNAMETRADEBUTTON))]
        private Text[] localizeTexts;

        /// <summary>
        /// Each text argument goes to its field only if that field is assigned; the arguments are
        /// written as given, including null.
        /// </summary>
        public void Initialize(string title, string body,string scrollmsgarea,string body2,string body3, Param btn1 = null, Param btn2 = null, Param btn3 = null)
        {
            Singleton<LocalizeTextManager>.Instance.SetUITexts(transform, localizeTexts, System.Enum.GetNames(typeof(TEXT_UI_POPUPCOMMONNAMETRADEBUTTON)));

            if (mTitle)
            {
                mTitle.text = title;
            }

            if (mBody)
            {
                mBody.text = body;
            }

            if (mScrollMsgArea)
            {
                mScrollMsgArea.text = scrollmsgarea;
            }

            if (mBody2)
            {
                mBody2.text = body2;
            }

            if (mBody3)
            {
                mBody3.text = body3;
            }

            // Buttons 1 and 2 stay visible even without a Param; they keep their current label and
            // only close the popup when clicked.
            if (btn1 != null && eventButton1)
            {
                eventButton1.SetText = btn1.title;
            }

            if (btn2 != null && eventButton2)
            {
                eventButton2.SetText = btn2.title;
            }

            if (btn3 != null && eventButton3)
            {
                eventButton3.SetText = btn3.title;
            }

            mButtonParam1 = btn1;
            mButtonParam2 = btn2;
            mButtonParam3 = btn3;
            // Only the third button is hidden when its Param is null, and this method never
            // activates it, so a later call that supplies btn3 leaves it hidden.
            if(mButtonParam3 == null)
            {
                if (eventButton3 != null)
                {
                    eventButton3.gameObject.SetActive(false);
                }
            }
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
                    // The action goes to Close; the lambda reads mButtonParam1 when it is invoked
                    // rather than when the button is clicked.
                    Close(() => { mButtonParam1.action?.Invoke(); });
                }
                else
                {
                    mButtonParam1.action?.Invoke();
                }
            }
            else
            {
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

        public void Event3()
        {
            if (mButtonParam3 != null)
            {
                if (string.IsNullOrEmpty(mButtonParam3.se) == false)
                {
                    IWAudioManager.Instance.PlaySound(mButtonParam3.se);
                }

                if (mButtonParam3.isClose)
                {
                    Close(() => { mButtonParam3.action?.Invoke(); });
                }
                else
                {
                    mButtonParam3.action?.Invoke();
                }
            }
            else
            {
                Close();
            }
        }

        protected override IEnumerator EnterAction()
        {
            eventButton1.ClearCallback();
            eventButton1.Callback = new UnityEngine.Events.UnityAction(Event1);

            eventButton2.ClearCallback();
            eventButton2.Callback = new UnityEngine.Events.UnityAction(Event2);

            // The third button is bound even while hidden.
            eventButton3.ClearCallback();
            eventButton3.Callback = new UnityEngine.Events.UnityAction(Event3);

            yield return base.EnterAction();
        }
		/// <summary>
		/// Replaces the scroll area text. mScrollMsgArea must be assigned, as there is no presence
		/// check here.
		/// </summary>
		public void SetScrollMsgArea(string text)
		{
            mScrollMsgArea.text = text;
		}
		/// <summary>
		/// Changes whether the first button closes the popup, which is read on its next click. Call
		/// this only after Initialize received a non-null btn1. The change is made on that Param
		/// object, so the caller's instance changes too.
		/// </summary>
		public void SetButtonParam1(bool isClose)
		{
            mButtonParam1.isClose = isClose;
		}
	}
}
