/*
 * Shows a title-only popup with up to four buttons and no body text. Initialize localizes the
 * fixed labels and writes the title. It shows each button whose Param is given, hides the rest,
 * then stores the four Params. EnterAction binds the buttons to Event1 through Event4. A click
 * plays the Param's sound, then passes its action to Close or runs it with the popup left open. A
 * button with no Param just closes.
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
    public class Common4ButtonPopup: PopupBase
    {
    	/// <summary>
    	/// Labels localized in Initialize from the names of the enum given in the attribute.
    	/// </summary>
    	[SerializeField, EnumNamedArray(typeof(TEXT_UI_POPUPCOMMON3BUTTON))]
    	private Text[] localizeTexts;
        [SerializeField]
        private Text mTitle;
        [SerializeField] protected UiColliderCallbacker eventButton1;
        [SerializeField] protected UiColliderCallbacker eventButton2;
        [SerializeField] protected UiColliderCallbacker eventButton3;
        [SerializeField] protected UiColliderCallbacker eventButton4;
        /// <summary>
        /// Settings for one button: label, optional sound name, click action and whether clicking
        /// closes the popup. This popup has no width option.
        /// </summary>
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
        private Param mButtonParam3;
        private Param mButtonParam4;

        public void Initialize(string title, Param btn1 = null, Param btn2 = null, Param btn3 = null, Param btn4 = null)
        {
            // The fixed labels are localized before the title and button texts are set.
            Singleton<LocalizeTextManager>.Instance.SetUITexts(transform, localizeTexts, System.Enum.GetNames(typeof(TEXT_UI_POPUPCOMMON3BUTTON)));
        	if (mTitle)
            {
                mTitle.text = title;
            }
			// Each button is shown with its label when it has a Param, otherwise hidden, so a
			// reused popup drops any buttons the new call does not supply.
			if (btn1 != null && eventButton1)
            {
                eventButton1.gameObject.SetActive(true);
                eventButton1.SetText = btn1.title;
            }
            else
            {
                eventButton1.gameObject.SetActive(false);
            }

            if (btn2 != null && eventButton2)
            {
                eventButton2.gameObject.SetActive(true);
                eventButton2.SetText = btn2.title;
            }
            else
            {
                eventButton2.gameObject.SetActive(false);
            }

            if (btn3 != null && eventButton3)
            {
                eventButton3.gameObject.SetActive(true);
                eventButton3.SetText = btn3.title;
            }
            else
            {
                eventButton3.gameObject.SetActive(false);
            }

            if (btn4 != null && eventButton4)
            {
                eventButton4.gameObject.SetActive(true);
                eventButton4.SetText = btn4.title;
            }
            else
            {
                eventButton4.gameObject.SetActive(false);
            }

            // Params are stored even when null; the matching Event method then falls back to a
            // plain close.
            mButtonParam1 = btn1;
            mButtonParam2 = btn2;
            mButtonParam3 = btn3;
            mButtonParam4 = btn4;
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
                    // The action is handed to Close; the lambda reads mButtonParam1 when it is
                    // invoked, not when the button is clicked.
                    Close(() => { mButtonParam1.action?.Invoke(); });
                }
                else
                {
                    // isClose false leaves the popup open and runs the action at once, so the
                    // button can be pressed again.
                    mButtonParam1.action?.Invoke();
                }
            }
            else
            {
                // No Param: close with no sound and no action.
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

        public void Event4()
        {
            if (mButtonParam4 != null)
            {
                if (string.IsNullOrEmpty(mButtonParam4.se) == false)
                {
                    IWAudioManager.Instance.PlaySound(mButtonParam4.se);
                }

                if (mButtonParam4.isClose)
                {
                    // As in the other handlers, the fourth button's action is passed to Close when
                    // isClose is true.
                    Close(() => { mButtonParam4.action?.Invoke(); });
                }
                else
                {
                    mButtonParam4.action?.Invoke();
                }
            }
            else
            {
                Close();
            }
        }

        protected override IEnumerator EnterAction()
        {
            // All four callbacks are cleared and rebound on every entry, so the bindings are set
            // before the base entry continues. Every button field must be assigned.
            eventButton1.ClearCallback();
            eventButton1.Callback = new UnityEngine.Events.UnityAction(Event1);

            eventButton2.ClearCallback();
            eventButton2.Callback = new UnityEngine.Events.UnityAction(Event2);

            eventButton3.ClearCallback();
            eventButton3.Callback = new UnityEngine.Events.UnityAction(Event3);

            eventButton4.ClearCallback();
            eventButton4.Callback = new UnityEngine.Events.UnityAction(Event4);

            yield return base.EnterAction();
        }
    }
}
