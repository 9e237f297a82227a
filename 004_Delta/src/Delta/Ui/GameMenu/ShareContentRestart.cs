using Delta.Core.Language;
using Delta.Core.Utility;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Delta.Ui.Common;
using Delta.Ui.GameMenu.ShareContent;

namespace Delta.Ui.GameMenu
{
    /**
     * \~japanese
     * @brief %共有を再開するかどうかの確認ポップアップ
     * @ingroup Delta_Ui_GameMenu 
     *
     * @class Delta::Ui::GameMenu::ShareContentRestart
     * @extends Delta::Ui::Common::MenuBase
     */
    public class ShareContentRestart : MenuBase
    {
        [SerializeField, EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_SHARERESTARTINFO))]
        private Text[] localizeTexts = null;
        [SerializeField]
        private Button restartBtn = null;
        [SerializeField] Animator animator = null;
        private bool isView = false;

        /**
         * \~japanese
         * @brief コンテンツ再開確認の表示状態を取得
         * @param なし
         * @return 表示状態
         */
        public bool isView_
        {
            get { return isView; }
        }

        /**
         * \~japanese
         * @brief ポップアップを初期化する
         * @param なし
         * @return なし
         */
        public override void Initialize(string option = null)
        {
            // Binds the serialized texts to localized strings by the enum names, so the array
            // order must follow the enum.
            Singleton<LocalizeTextManager>.Instance.SetUITexts(this.transform, localizeTexts, Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_SHARERESTARTINFO)));
            // Stretches the parent rect to fill its own parent. This requires the popup to have a
            // parent with a RectTransform.
            RectTransform rectTransform = this.transform.parent.GetComponent<RectTransform>();
            rectTransform.anchorMin = new Vector2(0, 0);
            rectTransform.anchorMax = new Vector2(1, 1);
            rectTransform.offsetMin = new Vector2(0, 0);
            rectTransform.offsetMax = new Vector2(0, 0);
            animator.Play("Idle");
        }

        /**
         * \~japanese
         * @brief ポップアップを開く
         * @param なし
         * @return なし
         */
        public void Open()
        {
            animator.Play("In");
            // isView turns true as soon as the In animation starts, not when it finishes.
            isView = true;
        }

        /**
         * \~japanese
         * @brief ポップアップを閉じる
         * @param なし
         * @return なし
         */
        public override void Close()
        {
            animator.Play("Out");
            isView = false;
        }

        /**
         * \~japanese
         * @brief ポップアップを閉じ、コンテンツ確認を開く
         * @param [in] contentParam 共有コンテンツ情報
         * @param [in] closeAction 閉じた時に実行する処理
         * @return なし
         */
        public void CloseToContentView(ShareContentManager.ContentParam contentParam, Action closeAction = null)
        {
            animator.Play("Out");
            // isView is cleared right away, while the coroutine keeps running until the Out
            // animation ends.
            StartCoroutine(this.WaitAnimEnd(contentParam, closeAction));
            isView = false;
        }

        /**
         * \~japanese
         * @brief ポップアップが閉じきるまで待ち、コンテンツ確認を開く
         * @param [in] contentParam 共有コンテンツ情報
         * @param [in] closeAction 閉じた時に実行する処理
         * @return なし
         */
        IEnumerator WaitAnimEnd(ShareContentManager.ContentParam contentParam, Action closeAction = null)
        {
            // Waits a frame so the Animator has switched to the Out state before normalizedTime is
            // read. Otherwise the old state's time could end the wait early.
            yield return new WaitForEndOfFrame();
            // normalizedTime reaches 1 at the end of one pass of the state on layer 0.
            yield return new WaitWhile(() => animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f);
            // The content view always opens as Sharing, whatever uiType the caller passed in. The
            // caller's object is changed.
            contentParam.uiType = PdfContentViewer.uiType.Sharing;
            SingletonMonoBehaviour<ShareContentManager>.Instance.CreateShareContentPopup(contentParam, closeAction);
        }

        /**
         * \~japanese
         * @brief ポップアップ閉じる前に実行する処理を設定
         * @param [in] action 実行する処理
         * @return なし
         */
        public void SetRestartAction(UnityAction action)
        {
            // Clears earlier listeners so that only one restart action fires per click, even when
            // this is called again.
            restartBtn.onClick.RemoveAllListeners();
            restartBtn.onClick.AddListener(action);
        }
    }
}
