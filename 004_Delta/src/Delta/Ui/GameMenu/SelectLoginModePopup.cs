/*
 * Two-button popup whose behaviour comes from the Param objects given to Initialize. EnterAction
 * binds the two collider buttons to Event1 and Event2 before the base entry runs. Each handler
 * plays the Param's sound if one is set. It then either closes and runs the action from the close
 * callback, or runs the action and leaves the popup open. A null Param just closes. On VR-class
 * devices without 3D UI, Initialize also adds a cancel screen that closes the popup.
 */
using Delta.Core.Utility;
using Delta.Device;
using Delta.Sound;
using Delta.Ui.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu
{
    public class SelectLoginModePopup : PopupBase
    {
        [SerializeField]
        protected UiColliderCallbacker eventButton1;

        [SerializeField]
        protected UiColliderCallbacker eventButton2;

        [SerializeField]
        private Text title;

        [SerializeField]
        protected Text body1;

        [SerializeField]
        protected Text body2;

        [SerializeField]
        protected Text body3;

        private Param mButtonParam1 = null;
        private Param mButtonParam2 = null;

        /// <summary>
        /// 表示時に呼ばれる
        /// </summary>
        public void Initialize(Param btn1 = null, Param btn2 = null)
        {
            mButtonParam1 = btn1;
            mButtonParam2 = btn2;
            // This relies on enum order, so VR and every member declared after it qualify.
            if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device >= DeviceTypeManager.Device.VR)
            {
                if (!SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D)
                {
                    PopupManager.Instance.CreateCancelScreen(transform, () =>
                    {
                        Close();
                    });
                }
            }
        }

        public void Event1()
        {
            if (mButtonParam1 != null)
            {
                if (!string.IsNullOrEmpty(mButtonParam1.se))
                {
                    IWAudioManager.Instance.PlaySound(mButtonParam1.se);
                }
                if (mButtonParam1.isClose)
                {
                    // The action is handed to Close as its callback rather than run here.
                    Close(() =>
                    {
                        if (mButtonParam1.action != null)
                        {
                            mButtonParam1.action();
                        }
                    });
                }
                else
                {
                    if (mButtonParam1.action != null)
                    {
                        mButtonParam1.action();
                    }
                }
            }
            else {
                Close();
            }
        }

        public void Event2()
        {
            if (mButtonParam2 != null)
            {
                if (!string.IsNullOrEmpty(mButtonParam2.se))
                {
                    IWAudioManager.Instance.PlaySound(mButtonParam2.se);
                }
                if (mButtonParam2.isClose)
                {
                    Close(() =>
                    {
                        if (mButtonParam2.action != null)
                        {
                            mButtonParam2.action();
                        }
                    });
                }
                else
                {
                    if (mButtonParam2.action != null)
                    {
                        mButtonParam2.action();
                    }
                }
            }
            else
            {
                Close();
            }
        }

        protected override IEnumerator EnterAction()
        {
            // 返し
            eventButton1.ClearCallback();
            eventButton1.Callback = Event1;

            eventButton2.ClearCallback();
            eventButton2.Callback = Event2;

            yield return base.EnterAction();
        }

        public class Param
        {
            public string se;
            public Action action;

            public bool isClose;

            /// <summary>
            /// By default there is no action and the button closes on click. The empty sound string
            /// is skipped by the IsNullOrEmpty checks in Event1/Event2.
            /// </summary>
            public Param(Action _action = null, bool close = true, string _se = "")
            {
                action = _action;
                isClose = close;
                se = _se;
            }
        }
    }
}
