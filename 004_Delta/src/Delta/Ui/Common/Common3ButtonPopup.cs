/*
 * Shows a popup with a title, a plain body and up to three buttons. Initialize writes the texts
 * and shows each button only when its Param is non-null, setting its label and optionally its
 * width. It then stores the Params. EnterAction binds the three buttons to Event1 through Event3.
 * Each handler plays the Param's sound, then either hands its action to Close or runs it while
 * leaving the popup open. The body text is set exactly as given, without line breaking.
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
    public class Common3ButtonPopup : PopupBase
    {
        [SerializeField] protected UiColliderCallbacker eventButton1;
        [SerializeField] protected UiColliderCallbacker eventButton2;
        [SerializeField] protected UiColliderCallbacker eventButton3;
        [SerializeField]
        private Text mTitle;
        [SerializeField]
        protected Text mBody;
        public class Param
        {
            public string title;
            public string se;
            public System.Action action;
            public bool isClose;
            /// <summary>
            /// Button width; any negative value, including the default -1, leaves the button's
            /// current size untouched.
            /// </summary>
            public float width;

            public Param(string _title, System.Action _action = null, bool close = true, string _se="", float _width = -1)
            {
                title = _title;
                action = _action;
                isClose = close;
                se = _se;
                width = _width;
            }
        }
        private Param mButtonParam1;
        private Param mButtonParam2;
        private Param mButtonParam3;
        [SerializeField, EnumNamedArray(typeof(TEXT_UI_POPUPCOMMON3BUTTON))]
        private Text[] localizeTexts;

        public void Initialize(string title, string body, Param btn1 = null, Param btn2 = null, Param btn3 = null)
        {
            Singleton<LocalizeTextManager>.Instance.SetUITexts(transform, localizeTexts, System.Enum.GetNames(typeof(TEXT_UI_POPUPCOMMON3BUTTON)));

            if (mTitle)
            {
                mTitle.text = title;
            }

            if (mBody)
            {
                // The body is assigned as passed, with no localization or line breaking.
                mBody.text = body;
            }

            // A button is hidden when its Param is null and shown again when one is given, so
            // reusing the popup with fewer buttons hides the extras.
            if (eventButton1)
            {
                if (btn1 != null)
                {
                    eventButton1.gameObject.SetActive(true);
                    eventButton1.SetText = btn1.title;
                    SetWidth(eventButton1, btn1.width);
                }
                else
                {
                    eventButton1.gameObject.SetActive(false);
                }
            }

            if (eventButton2)
            {
                if (btn2 != null)
                {
                    eventButton2.gameObject.SetActive(true);
                    eventButton2.SetText = btn2.title;
                    SetWidth(eventButton2, btn2.width);
                }
                else
                {
                    eventButton2.gameObject.SetActive(false);
                }
            }

            if (eventButton3)
            {
                if (btn3 != null)
                {
                    eventButton3.gameObject.SetActive(true);
                    eventButton3.SetText = btn3.title;
                    SetWidth(eventButton3, btn3.width);
                }
                else
                {
                    eventButton3.gameObject.SetActive(false);
                }
            }

            mButtonParam1 = btn1;
            mButtonParam2 = btn2;
            mButtonParam3 = btn3;
        }

		/// <summary>
		/// Applies a button width to the RectTransform's sizeDelta.x and to LayoutElement.minWidth,
		/// each only if that component is present on the button. A width of 0 is applied as well;
		/// only negative widths are skipped.
		/// </summary>
		void SetWidth(UiColliderCallbacker collider, float width)
		{
            if (width >= 0)
            {
                RectTransform trs;
                if (collider.transform.TryGetComponent(out trs))
                {
                    // sizeDelta is a struct, so it is copied, changed and assigned back for the
                    // change to take effect.
                    var size = trs.sizeDelta;
                    size.x = width;
                    trs.sizeDelta = size;
                }

                LayoutElement layout;
                if ((collider.transform.TryGetComponent(out layout)))
                {
                    // Setting minWidth as well keeps a parent layout group from shrinking the
                    // button below the requested width.
                    layout.minWidth = width;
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
                    // Close receives the action rather than running it here; the lambda looks up
                    // mButtonParam1 when invoked, so a later Initialize would change which action
                    // runs.
                    Close(() => { mButtonParam1.action?.Invoke(); });
                }
                else
                {
                    // With isClose false the popup stays open and the action runs immediately.
                    mButtonParam1.action?.Invoke();
                }
            }
            else
            {
                // A missing Param only closes the popup.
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
            // Each button's callback is cleared and rebound on entry, so all three point at this
            // popup's handlers before the base entry runs. All three button fields must be
            // assigned.
            eventButton1.ClearCallback();
            eventButton1.Callback = new UnityEngine.Events.UnityAction(Event1);

            eventButton2.ClearCallback();
            eventButton2.Callback = new UnityEngine.Events.UnityAction(Event2);

            eventButton3.ClearCallback();
            eventButton3.Callback = new UnityEngine.Events.UnityAction(Event3);

            yield return base.EnterAction();
        }
    }
}
