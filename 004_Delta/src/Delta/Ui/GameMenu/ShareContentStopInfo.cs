/*
 * Shows a popup telling the user that content sharing has stopped, then hides it on its own.
 * Initialize fills the localized labels and puts the animator in its Idle state. Open picks the
 * title and body text from the stopped content's type, plays In, and starts a coroutine that adds
 * up frame time to two seconds and then calls Close, which plays Out. Between calls, only the
 * animator state and the two text fields carry over.
 */
using Delta.Core.Language;
using Delta.Core.Utility;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Delta.Ui.Common;
using Delta.Ui.GameMenu.ShareContent;

namespace Delta.Ui.GameMenu
{
    /**
     * \~japanese
     * @brief %共有を停止した時のポップアップ
     * @ingroup Delta_Ui_GameMenu 
     *
     * @class Delta::Ui::GameMenu::ShareContentStopInfo
     * @extends Delta::Ui::Common::MenuBase
     */
    public class ShareContentStopInfo : MenuBase
    {
        [SerializeField, EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_SHARESTOPINFO))]
        private Text[] localizeTexts = null;
        [SerializeField] Text title = null;
        [SerializeField] Text body = null;
        [SerializeField] Animator animator = null;


        /**
         * \~japanese
         * @brief ポップアップを初期化する
         * @param なし
         * @return なし
         */
        public override void Initialize(string option = null)
        {
            Singleton<LocalizeTextManager>.Instance.SetUITexts(this.transform, localizeTexts, Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_SHARESTOPINFO)));
            animator.Play("Idle");
        }

        /**
         * \~japanese
         * @brief ポップアップを開く
         * @param [in] contentParam 停止した共有コンテンツ情報
         * @return なし
         */
        public void Open(ShareContentManager.ContentParam contentParam)
        {

            // Only Pdf and ShareCamera content set new texts. Any other content type, or a
            // ShareCamera source that is neither the web camera nor the monitor screen, leaves
            // title and body as the previous Open set them.
            switch (contentParam.contentType)
            {
                case ShareContentManager.ContentType.Pdf:
                    title.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_sharecontentstopinfo1_1");
                    body. text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_sharecontentstopinfo1_2");
                    break;
                case ShareContentManager.ContentType.ShareCamera:
                    // Both camera branches use the same body text and differ only in the title.
                    if (contentParam.liveCameraAndScreenParam.imageSourceType_ == ImageDistribution.ImageDistributionServiceManager.SendAndReceiveInfo.ImageSourceType.WebCameraForShare)
                    {
                        title.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_sharecontentstopinfo1_3");
                        body.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_sharecontentstopinfo1_2");
                    }
                    else if (contentParam.liveCameraAndScreenParam.imageSourceType_ == ImageDistribution.ImageDistributionServiceManager.SendAndReceiveInfo.ImageSourceType.MonitorScreen)
                    {
                        title.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_sharecontentstopinfo1_4");
                        body.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_sharecontentstopinfo1_2");
                    }
                    break;
            }

            animator.Play("In");
            //2秒後に自動で閉じる
            StartCoroutine(WaitStopInfoView(2));
        }

        public override void Close()
        {
            animator.Play("Out");
        }

        private IEnumerator WaitStopInfoView(float waittime)
        {
            var currentTime = 0f;
            // Closes on the first frame where the summed scaled deltaTime reaches waittime, so the
            // wait depends on frame timing rather than a fixed timer. While Time.timeScale is
            // zero, deltaTime adds nothing and the popup stays open.
            while (currentTime < waittime)
            {
                currentTime += Time.deltaTime;
                yield return null;
            }
            Close();
        }
    }
}
