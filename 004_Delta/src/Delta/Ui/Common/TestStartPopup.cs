/*
 * A two-button popup. Initialize writes the title, the two body texts and the button labels, and
 * keeps the button Param objects. EnterAction binds the two collider buttons to Event1 and Event2
 * before the base entry runs. On a press, the handler plays the Param's sound if one is set. It
 * then either hands the action to Close or runs it with the popup left open. A button with no
 * Param only closes the popup.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Delta;
using Delta.Sound;
using Delta.JigGraphUi;

namespace Delta.Ui.Common
{

    public class TestStartPopup : PopupBase
    {
        [SerializeField] protected UiColliderCallbacker eventButton1;
        [SerializeField] protected UiColliderCallbacker eventButton2;

        /// <summary>
        /// Only the first button is exposed; the second stays internal.
        /// </summary>
        public UiColliderCallbacker eventbtn { get { return eventButton1; } }

        [SerializeField] private Text mTitle;
        [SerializeField] protected Text mBody1;
        [SerializeField] protected Text mBody2;

        public class Param
        {
            public string title;
            public string se;
            public Action action;
            public bool isClose;
            /// <summary>
            /// The defaults close the popup on press and play no sound, because an empty se is
            /// skipped in Event1 and Event2.
            /// </summary>
            public Param(string _title, Action _action = null, bool close = true, string _se = "")
            {
                title = _title;
                action = _action;
                isClose = close;
                se = _se;
            }
        }

        private Param mButtonParam1;
        private Param mButtonParam2;

        public void Initialize(string title , string body1, string body2, Param btn1 = null, Param btn2 = null)
        {

            // The title Text is optional and is checked with Unity's object test; the body Texts
            // are written without a check, so both must be assigned.
            if (mTitle)
            {
                mTitle.text = title;
            }
            mBody1.text = body1;
            mBody2.text = body2;

            if (btn1 != null && eventButton1)
            {
                eventButton1.SetText = btn1.title;
            }
            if (btn2 != null && eventButton2)
            {
                eventButton2.SetText = btn2.title;
            }

            // Null is stored too, and a null Param later makes its button just close the popup.
            mButtonParam1 = btn1;
            mButtonParam2 = btn2;
        }

        public void Event1()
        {
            if (mButtonParam1 != null)
            {

                if ( !String.IsNullOrEmpty(mButtonParam1.se))
                {
                    IWAudioManager.Instance.PlaySound(mButtonParam1.se);
                }

                if (mButtonParam1.isClose)
                {
                    // The action is passed to Close as its callback rather than invoked here, so
                    // it is tied to the closing sequence of PopupBase.
                    Close( () => { mButtonParam1.action?.Invoke(); });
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
                if (!String.IsNullOrEmpty(mButtonParam2.se))
                {
                    IWAudioManager.Instance.PlaySound(mButtonParam2.se);
                }

                if (mButtonParam2.isClose)
                {
                    // Same ordering as Event1: the sound is played first, then the action goes
                    // into the Close callback.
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
            // The callbacks are rebound on every entry, before base.EnterAction runs, so each
            // button points at its own handler.
            eventButton1.ClearCallback();
            eventButton1.Callback = Event1;
            eventButton2.ClearCallback();
            eventButton2.Callback = Event2;

            yield return base.EnterAction();
        }
    }
}
