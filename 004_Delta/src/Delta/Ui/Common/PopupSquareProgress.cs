/*
 * A progress popup whose title and body change only when non-blank text is passed, so blank
 * arguments keep the prefab's text. The cancel button can be hidden, and cancelling runs the
 * stored callback before closing. afterClose is handed to the base class to run after the closing
 * animation.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.Common
{
    //プログレッシブバーのポップアップに関するクラス
    public class PopupSquareProgress : PopupBase
    {
        [SerializeField] UiColliderCallbacker callbackerCancel;      // 解除ボタン
        [SerializeField] Text titleText;
        [SerializeField] Text bodyText;
        private Action onCancelFunc;

        // 初期化処理
        public void Initialize(string title, string body, bool isCloseDisp = true, Action onCancel = null, Action afterClose = null)
        {
            // 入力があったら、
            if (!string.IsNullOrWhiteSpace(title))
            {
                // 更新
                titleText.text = title;
            }
            // 入力があったら、
            if (!string.IsNullOrWhiteSpace(body))
            {
                // 更新
                bodyText.text = body;
            }

            // キャンセル時の処理を保持
            onCancelFunc = onCancel;
            // 閉じた後の処理を引き継ぐ
            afterCloseAnimationCallback = afterClose;
            // 解除ボタンを実装しないロードがあった場合に非表示にする
            callbackerCancel.gameObject.SetActive(isCloseDisp);
        }

        /// <summary>
        /// The callback runs before Close, so it executes while the popup is still shown.
        /// </summary>
        public void OnClickedCancel()
        {
            // キャンセル時の処理を実施する
            onCancelFunc?.Invoke(); 
            // ポップアップを閉じる
            Close();
        }
    }
}
