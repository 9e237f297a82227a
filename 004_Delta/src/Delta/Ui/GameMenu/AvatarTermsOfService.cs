/*
 * Shows an avatar terms-of-use popup whose first button stays disabled until the user ticks a
 * checkbox. Initialize sets localized texts, optional button titles and the stored button
 * settings. It also hides every NG/OK/OK2 marker and the check mark. EnterAction then binds the
 * two collider buttons to Event1 and Event2. Each event plays the optional sound and runs the
 * caller's action, either right away or after the popup closes.
 */
using System;
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

using Delta.Ui.Common;
using Delta.Core.Utility;
using Delta.Core.Language;
using Delta.Sound;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// アバターの利用条件ポップアップ
    /// </summary>
    public class AvatarTermsOfService : PopupBase
    {
        /// <summary>
        /// Names the terms-of-use items; the enum is also handed to EnumNamedArray on
        /// termsOfUseInfos.
        /// </summary>
        public enum TermsOfUseId
        {
            Avatar = 0,
            Violence,
            Sexual,
            Corporate,
            Individual,
            Modification,
            Redistribute,
            CreditNotation,
        }

        /// <summary>
        /// Display objects for one terms item. Nothing in this class turns them back on after Reset
        /// hides them.
        /// </summary>
        [Serializable]
        public class TermsOfUseInfo
        {
            public GameObject NG;
            public GameObject OK;
            public GameObject OK2;

            /// <summary>
            /// 表示初期化
            /// </summary>
            public void Reset()
            {
                if (NG) NG.SetActive(false);
                if (OK) OK.SetActive(false);
                if (OK2) OK2.SetActive(false);
            }
        }


        /// <summary>
        /// Marker sets for the terms items; Initialize resets every entry in order.
        /// </summary>
        [SerializeField]
        [EnumNamedArray(typeof(TermsOfUseId))]
        private TermsOfUseInfo[] termsOfUseInfos = default;

        /// <summary>
        /// Toggled by OnClickCheckBox. Its active state decides whether eventButton1 can be
        /// pressed.
        /// </summary>
        [SerializeField]
        private Image checkMark = default;

        /// <summary>
        /// Text components filled by SetUITexts, which is given the names of
        /// TEXT_UI_AVATARTERMSOFSERVICE alongside this array.
        /// </summary>
        [SerializeField]
        [EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_AVATARTERMSOFSERVICE))]
        private UnityEngine.UI.Text[] localizeTexts = default;

        [SerializeField] protected UiColliderCallbacker eventButton1 = default;
        [SerializeField] protected UiColliderCallbacker eventButton2 = default;

        /// <summary>
        /// Settings kept from Initialize and read on each press. Null means the button only closes
        /// the popup.
        /// </summary>
        Param mButtonParam1;
        Param mButtonParam2;


        /// <summary>
        /// ポップアップの初期化
        /// </summary>
        /// <param name="btn1"></param>
        /// <param name="btn2"></param>
        public void Initialize(Param btn1 = null, Param btn2 = null)
        {
            // The keys passed are the enum's member names, so they line up with localizeTexts by
            // position.
            Singleton<LocalizeTextManager>.Instance.SetUITexts(transform, localizeTexts, System.Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_AVATARTERMSOFSERVICE)));

            // A null Param or null title leaves the button's existing label in place.
            if(btn1 != null && btn1.title != null && eventButton1)
            {
                eventButton1.SetText = btn1.title;
            }
            if(btn2 != null && btn2.title != null && eventButton2)
            {
                eventButton2.SetText = btn2.title;
            }
            mButtonParam1 = btn1;
            mButtonParam2 = btn2;

            // Hides every marker so a reused popup does not show the previous state.
            foreach(var info in termsOfUseInfos)
            {
                info.Reset();
            }

            checkMark.gameObject.SetActive(false);

            // Starts locked; only OnClickCheckBox can make it pressable again, so agreement must
            // be ticked before Event1 can fire.
            eventButton1.ColliderButton.interactable = false;
        }

        /// <summary>
        /// 押された時の処理
        /// </summary>
        public void Event1()
        {
            // Three outcomes: no Param closes with no callback; isClose true closes and runs the
            // action after closing; isClose false runs the action and leaves the popup open.
            if (mButtonParam1 != null)
            {
                // An empty se (the Param default) plays no sound.
                if(!string.IsNullOrEmpty(mButtonParam1.se)) IWAudioManager.Instance.PlaySound(mButtonParam1.se);

                if (mButtonParam1.isClose)
                {
                    Close(() => mButtonParam1.action?.Invoke());
                }
                else
                {
                    mButtonParam1.action?.Invoke();
                }
            }
            else
            {
                Close(null);
            }
        }

        /// <summary>
        /// 押された時の処理
        /// </summary>
        public void Event2()
        {
            // Same three outcomes as Event1, driven by mButtonParam2.
            if (mButtonParam2 != null)
            {
                if (!string.IsNullOrEmpty(mButtonParam2.se)) IWAudioManager.Instance.PlaySound(mButtonParam2.se);
                
                if (mButtonParam2.isClose)
                {
                    Close(() => mButtonParam2.action?.Invoke());
                }
                else
                {
                    mButtonParam2.action?.Invoke();
                }
            }
            else
            {
                Close(null);
            }
        }

        /// <summary>
        /// Clears old callbacks before binding, so repeated entries do not stack handlers on the
        /// buttons.
        /// </summary>
        protected override IEnumerator EnterAction()
        {
            eventButton1.ClearCallback();
            eventButton1.Callback = Event1;
            eventButton2.ClearCallback();
            eventButton2.Callback = Event2;

            yield return base.EnterAction();
        }

        /// <summary>
        /// Flips the check mark and mirrors the new state onto eventButton1. Unticking locks the
        /// button again.
        /// </summary>
        public void OnClickCheckBox()
        {
            checkMark.gameObject.SetActive(!checkMark.gameObject.activeSelf);
            eventButton1.ColliderButton.interactable = checkMark.gameObject.activeSelf;
        }


        /// <summary>
        /// Per-button settings. Constructor defaults are no action, close on press (close = true)
        /// and no sound.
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
