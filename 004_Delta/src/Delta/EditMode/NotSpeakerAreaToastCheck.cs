/*
 * Gives a no-speaking area a short armed window during which entering or leaving it shows one
 * localized toast. Initialize arms it for toastMessageCheckTime seconds, and Update counts that
 * down by frame time and disarms at zero. HitNotSpeakerArea or ExitNotSpeakerArea show a toast for
 * toastMessageActiveTime seconds and then disarm through CheckClose, so one Initialize yields at
 * most one toast.
 */
using UnityEngine;
using Delta.Core.Utility;
using Delta.Ui.Common;
using Delta.Core.Language;

namespace Delta.EditMode
{
    public class NotSpeakerAreaToastCheck : MonoBehaviour
    {
        [Header("トーストメッセージ表示可能時間")]
        [SerializeField] private float toastMessageCntTime = toastMessageCheckTime;

        private static readonly float toastMessageActiveTime = 3.5f;

        private static readonly float toastMessageCheckTime = 0.25f;

        [Header("スクリプトの有効フラグ")]
        [SerializeField] private bool scriptFlag = false;

        /// <summary>
        /// 初期化
        /// </summary>
        public void Initialize()
        {
            //有効
            scriptFlag = true;
            toastMessageCntTime = toastMessageCheckTime;
        }

        /// <summary>
        /// 閉じる
        /// </summary>
        public void CheckClose()
        {
            scriptFlag = false;
            toastMessageCntTime = 0;
        }

        // Update is called once per frame
        void Update()
        {
            if (!scriptFlag)
            {
                return;
            }

            // At 60 frames per second about 15 frames pass before 0.25 seconds run out.
            toastMessageCntTime -= Time.deltaTime;
            if (toastMessageCntTime <= 0)
            {
                scriptFlag = false;
            }
        }

        /// <summary>
        /// 発言禁止エリアに入った際に使う関数
        /// </summary>
        public void HitNotSpeakerArea()
        {
            if (!scriptFlag)
            {
                return;
            }

            SingletonMonoBehaviour<ToastMessageManager>.Instance.Show(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_notspeakerareatoastcheck_1_1"), toastMessageActiveTime);
            CheckClose();
        }

        /// <summary>
        /// 発言禁止エリアから出たら実行する
        /// </summary>
        public void ExitNotSpeakerArea()
        {
            if (!scriptFlag)
            {
                return;
            }

            SingletonMonoBehaviour<ToastMessageManager>.Instance.Show(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_notspeakerareatoastcheck_1_2"), toastMessageActiveTime);
            CheckClose();
        }
    }
}
