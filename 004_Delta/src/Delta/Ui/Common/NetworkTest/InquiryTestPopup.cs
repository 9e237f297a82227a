/*
 * Shows a popup with an editable address field, a message text and two buttons. Each button is
 * driven by a Param that supplies its label, sound and action, and says whether the popup closes
 * first. Initialize fills the fields and stores both Params. EnterAction then binds the buttons to
 * Event1 and Event2, which read the stored Params when a button is pressed. A null Param makes its
 * button simply close the popup.
 */
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Sound;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.Common.NetworkTest
{
    public class InquiryTestPopup : PopupBase
    {
        //パラメータクラス作成
        public class Param
        {
            public string title;
            public string se;
            public Action action;
            public bool isClose;

            /// <summary>
            /// Copy of the close flag given to the three-argument constructor, which also sets isClose.
            /// </summary>
            private bool close;

            /// <summary>
            /// タイトルとアクション、クローズ処置
            /// </summary>
            public Param(string title, Action action, bool close)
            {
                // A call with exactly three arguments picks this overload over the four-parameter
                // one, so se stays null. Event1 and Event2 treat a null sound name the same as an
                // empty one.
                this.title = title;
                this.action = action;
                this.close = close;
                this.isClose = close;
            }

            /// <summary>
            /// コンストラクタ.
            /// </summary>
            public Param(string _title, Action _action = null, bool close = true, string _se = "")
            {
                title = _title;
                action = _action;
                isClose = close;

                se = _se;
            }
        }

        [SerializeField]
        private InputField mailAddress_;

        [SerializeField]
        private Text errorLog_;

        [SerializeField]
        protected UiColliderCallbacker eventButton1;

        [SerializeField]
        protected UiColliderCallbacker eventButton2;

        private Param buttonParam1_;
        private Param buttonParam2_;

        public InputField mailAddress
        {
            get { return mailAddress_; }
        }

        public UiColliderCallbacker eventbtn
        {
            get { return eventButton1; }
        }

        public Param buttonParam1
        {
            get { return buttonParam1_; }
        }

        public Param buttonParam2
        {
            get { return buttonParam2_; }
        }

        public void Initialize(string name,string profileText, Param btn1 = null, Param btn2 = null)
        {

            // A null or empty name leaves the field's current text in place.
            if (string.IsNullOrEmpty(name) == false)
            {
                mailAddress_.text = name;
            }

            if (errorLog_.gameObject.activeSelf == false)
            {
                //エラーコメントはじめから入ってるとき(500Auth済み)
                errorLog_.text = profileText;
            }
            else
            {
                errorLog_.text = profileText;
            }

            // A button's label is written only when both its Param and its serialized button
            // reference exist. The Param itself is stored either way.
            if ((btn1 != null) && eventButton1)
            {
                eventButton1.SetText = btn1.title;
            }
            if ((btn2 != null) && eventButton2)
            {
                eventButton2.SetText = btn2.title;
            }
            // Storing a null Param turns the matching button into a plain close in Event1 or
            // Event2.
            buttonParam1_ = btn1;
            buttonParam2_ = btn2;
        }

        /// <summary>
        /// Has the shape of InputField.OnValidateInput. Returning '\0' rejects a character that
        /// WordChecker reports as not displayable; any other character is kept as typed.
        /// </summary>
        private char ValidateInput(string text, int index, char addedChar)
        {
            if (WordChecker.IsDisplayable(addedChar) == false)
            {
                return '\0';
            }
            return addedChar;
        }

        /// <summary>
        /// Closes with no follow-up action, whatever the stored Params hold.
        /// </summary>
        public void Cancel()
        {
            Close(null);
        }

        /// <summary>
        /// Plays the optional sound first. Then, depending on isClose, it either closes and runs
        /// the action from the close callback, or runs the action at once and leaves the popup
        /// open.
        /// </summary>
        public void Event1()
        {
            if (buttonParam1_ != null)
            {
                if (string.IsNullOrEmpty(buttonParam1_.se) == false)
                {
                    IWAudioManager.Instance.PlaySound(buttonParam1_.se);
                }
                if (buttonParam1_.isClose)
                {
                    Close(() =>
                    {
                        buttonParam1_.action?.Invoke();
                    });
                }
                else
                {
                    buttonParam1_.action?.Invoke();
                }
            }
            else
            {
                Close(null);
            }
        }

        /// <summary>
        /// Same flow as Event1, for the second button and buttonParam2_.
        /// </summary>
        public void Event2()
        {
            if (buttonParam2_ != null)
            {
                if (string.IsNullOrEmpty(buttonParam2_.se) == false)
                {
                    IWAudioManager.Instance.PlaySound(buttonParam2_.se);
                }
                if (buttonParam2_.isClose)
                {
                    Close(() =>
                    {
                        buttonParam2_.action?.Invoke();
                    });
                }
                else
                {
                    buttonParam2_.action?.Invoke();
                }
            }
            else
            {
                Close(null);
            }
        }

        #region PopupBase
        /// <summary>
        /// メニュー項目選択時アクション.
        /// </summary>
        protected override IEnumerator EnterAction()
        {
            // Each button's earlier callback is cleared before binding, so re-entering does not
            // keep an older handler.
            eventButton1.ClearCallback();
            eventButton1.Callback = Event1;
            eventButton2.ClearCallback();
            eventButton2.Callback = Event2;
            yield return base.EnterAction();
        }

        #endregion
    }
}
