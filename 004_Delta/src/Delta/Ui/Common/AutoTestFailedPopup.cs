/*
 * Shows a titled popup with up to three buttons, each driven by an optional Param. Initialize
 * writes the title and button labels and stores the three Params. EnterAction then binds each
 * button to Event1, Event2 or Event3. Each event reads its stored Param: it plays the Param's
 * sound if one is set, then either closes the popup and hands the Param's action to Close, or runs
 * the action and leaves the popup open. A button with no Param only closes the popup.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using Delta.Sound;
using Delta.Device;
using Delta.Ui;

namespace Delta.Ui.Common
{
    public class AutoTestFailedPopup : PopupBase
    {
        [SerializeField] private Text titleText;
        public GameObject contentObj;
        [SerializeField] protected UiColliderCallbacker eventButton1 = null;
        [SerializeField] protected UiColliderCallbacker eventButton2 = null;
        [SerializeField] protected UiColliderCallbacker eventButton3 = null;

        /// <summary>
        /// One entry per button. A null entry makes the matching EventN simply close the popup.
        /// </summary>
        private Param mButtonParam1 = null;
        private Param mButtonParam2 = null;
        private Param mButtonParam3 = null;

        // クローズ後の動画再生イベント
        private System.Action onOkFunc;
        public void Initialize(string title, 
                                Param btn1 = null,
                                Param btn2 = null,
                                Param btn3 = null)
        {
            titleText.text = title;

            // A label is written only when both the Param and the button exist, so a null Param
            // leaves that button's current label in place.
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

            // The Params are stored even when null, so calling Initialize again with fewer Params
            // clears the earlier ones.
            mButtonParam1 = btn1;
            mButtonParam2 = btn2;
            mButtonParam3 = btn3;
        }

        public void Event1()
        {
            if (mButtonParam1 != null)
            {
                if (!string.IsNullOrEmpty(mButtonParam1.se))
                    IWAudioManager.Instance.PlaySound(mButtonParam1.se);
                // With isClose the action is passed to Close as its callback instead of being run
                // here. With isClose false the popup stays open and the action runs at once.
                if (mButtonParam1.isClose)
                    Close( () =>
                    {
                        mButtonParam1.action?.Invoke();
                    });
                else
                    mButtonParam1.action?.Invoke();
            }
            else
                Close();
        }

        public void Event2()
        {
            if (mButtonParam2 != null)
            {
                if (!string.IsNullOrEmpty(mButtonParam2.se))
                    IWAudioManager.Instance.PlaySound(mButtonParam2.se);
                if (mButtonParam2.isClose)
                    Close( () =>
                    {
                        mButtonParam2.action?.Invoke();
                    });
                else
                    mButtonParam2.action?.Invoke();
            }
            else
                Close();
        }

        public void Event3()
        {
            if (mButtonParam3 != null)
            {
                if (!string.IsNullOrEmpty(mButtonParam3.se))
                    IWAudioManager.Instance.PlaySound(mButtonParam3.se);
                if (mButtonParam3.isClose)
                    Close( () =>
                    {
                        mButtonParam3.action?.Invoke();
                    });
                else
                    mButtonParam3.action?.Invoke();
            }
            else
                Close();
        }

		protected override IEnumerator EnterAction()
		{
            // Each button's registered callback is cleared before its event is assigned, so
            // re-entering the popup rebinds the same three handlers.
            eventButton1.ClearCallback();
            eventButton1.Callback = Event1;
            eventButton2.ClearCallback();
            eventButton2.Callback = Event2;
            eventButton3.ClearCallback();
            eventButton3.Callback = Event3;
            yield return base.EnterAction();
		}

        /// <summary>
        /// With the constructor defaults a button has no action, closes the popup, and plays no
        /// sound, because an empty se skips PlaySound.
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
    }
}
