/*
 * Base for popups, tracking each one's Phase from Open through View and CloseSetup to Close.
 * EnterAction and LeaveAction start the open or close animation and wait in CheckAnimationEnd for
 * it to end. The handler added to OnOpen moves the phase to View and runs
 * afterOpenAnimationCallback. The OnClose handler removes the page from PopupManager and destroys
 * the object. Close only marks CloseSetup and hands the close to PopupManager, with
 * afterCloseAnimationCallback attached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Delta.Core.Utility;
using UnityEngine;

namespace Delta.Ui.Common
{
    // 表示中のPopObjectを管轄
    // ポップアッククラスはPopupBaseを継承して、Iniにクラスの処理を書く
    public abstract class PopupBase : PageBase
    {
        /// <summary>ポップアップの状態</summary>
        public enum Phase
        {
            Open,
            View,
            CloseSetup,
            Close,
            End,
        }
        /// <summary>ポップアップの状態</summary>
        public Phase phase
        {
            get
            {
                return phase_;
            }
            private set
            {
                phase_ = value;
            }
        }
        [NonSerialized]
        protected Action afterOpenAnimationCallback;
        [NonSerialized]
        protected Action afterCloseAnimationCallback;

        private Phase phase_;

        /// <summary>
        /// The setter adds to the callback chain, while subclass Initialize methods assign the
        /// field directly and drop anything added earlier. Use it after Initialize when both are
        /// needed.
        /// </summary>
        public Action AfterCloseAnimationCallback
        {
            set { afterCloseAnimationCallback += value; }
        }

        /// <summary>
        ///  ポップアップを閉じる
        /// </summary>
        /// <param name="onClose"></param>
        public void Close(Action onClose = null)
        {
            this.phase = Phase.CloseSetup;
            // Combining puts the caller's onClose first and afterCloseAnimationCallback after it.
            // If PopupManager has no instance, ClosePopup is never called and neither callback
            // runs.
            onClose +=  this.afterCloseAnimationCallback;
            PopupManager.Instance?.ClosePopup(onClose);
        }

        /// <summary>
        /// ポップアップのを開くアニメーション
        /// </summary>
        public override void OpenAnimation()
        {
            this.phase = Phase.Open;

            PopupManager.Instance?.SetPopupMask();

            // OnOpen gets one more handler on every OpenAnimation call. The handler resets
            // isAniamtionEnded, and it is what moves the phase from Open to View.
            this.OnOpen += () =>
            {
                this.isAniamtionEnded = false;
                this.afterOpenAnimationCallback?.Invoke();
                this.phase = Phase.View;
            };

            // アニメーション開始
            this.PlayAnimation(OPEN_TRIGGER);
        }

        /// <summary>
        /// ページを閉じるアニメーション
        /// </summary>
        public override void CloseAnimation()
        {
            this.phase = Phase.Close;

            this.OnClose += () =>
            {
                // The page is removed from PopupManager by keyName first. The gameObject check
                // skips Destroy when Unity has already destroyed the object.
                PopupManager.Instance.RemovePage(keyName);
                if (gameObject)
                {
                    Destroy(gameObject);
                }
            };
            this.PlayAnimation(CLOSE_TRIGGER);
        }

        protected override IEnumerator EnterAction()
        {
            //アニメーションを開始
            this.OpenAnimation();
            //アニメーションが終わるまで待機
            yield return StartCoroutine(CheckAnimationEnd());
        }

        protected override IEnumerator LeaveAction()
        {
            //アニメーションを開始
            this.CloseAnimation();
            //アニメーションが終わるまで待機
            yield return StartCoroutine(CheckAnimationEnd());            
        }
    }
}
