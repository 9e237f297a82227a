/*
 * Shows a popup reporting a failed inquiry, with title, body and address texts and up to two
 * buttons. Initialize writes the three texts, labels the buttons that have a Param and stores the
 * Params. EnterAction binds the buttons to Event1 and Event2. These play the Param's sound and
 * then pass its action to Close or run it with the popup left open. A button with no Param keeps
 * its label and just closes.
 */
using Delta.Sound;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.Common
{
    public class InquiryFailedPopup : PopupBase
    {
        /// <summary>
        /// Returns the first button only.
        /// </summary>
        public UiColliderCallbacker eventbtn
        {
            get
            {
                return eventButton1;
            }
        }
        [SerializeField] private Text titleText;
        [SerializeField] private Text bodyText;
        [SerializeField] private Text addressText;
        [SerializeField] protected UiColliderCallbacker eventButton1;
        [SerializeField] protected UiColliderCallbacker eventButton2;
        public class Param
        {
            public string title;
            public string se;
            public System.Action action;
            public bool isClose;

            public Param(string _title, System.Action _action = null, bool close = true, string _se = "")
            {
                title = _title;
                action = _action;
                isClose = close;
                se = _se;
            }
        }
        private Param mButtonParam1;
        private Param mButtonParam2;
        private System.Action onOkFunc;
        /// <summary>
        /// The three texts are written without presence checks, so all three fields must be
        /// assigned, and no localization is applied to them.
        /// </summary>
        public void Initialize(string title, string body,string address, Param btn1 = null, Param btn2 = null)
        {
            titleText.text = title;
            bodyText.text = body;
            addressText.text = address;

            // A button whose Param is null is left visible with its current label.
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
                    // Close gets the action; the lambda reads mButtonParam1 when it runs.
                    Close(() => { mButtonParam1.action?.Invoke(); });
                }
                else
                {
                    mButtonParam1.action?.Invoke();
                }
            }
            else
            {
                // No Param: just close.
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
            // Both callbacks are cleared and rebound on entry, before the base entry runs.
            eventButton1.ClearCallback();
            eventButton1.Callback = new UnityEngine.Events.UnityAction(Event1);

            eventButton2.ClearCallback();
            eventButton2.Callback = new UnityEngine.Events.UnityAction(Event2);

            yield return base.EnterAction();
        }
    }
}
