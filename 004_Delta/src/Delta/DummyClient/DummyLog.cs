/*
 * Mirrors Unity log messages into a UI Text, skipping warnings and empty messages. OnLogMessage
 * cuts each message to TEXT_LENGTH_MAX, adds the stack trace and a red color tag for non-Log
 * types, keeps the newest LOG_MAX entries in a queue and rebuilds builder_. Update copies builder_
 * into the Text once and then clears it, so the Text is reassigned only after a new message;
 * Update also handles auto-scrolling from the scroll bar state.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Delta.DummyClient
{
    public class DummyLog : MonoBehaviour
    {
        [SerializeField]
        private Text textUI = null;

        [SerializeField]
        private ScrollRect scrollRect = null;
        [SerializeField]
        private Scrollbar scrollbar = null;

        //ログの行数の最大値。
        public int LOG_MAX = 50;
        //ログ１行の文字数の最大値。
        public int TEXT_LENGTH_MAX = 200;

        private Queue<string> logs = new Queue<string>();
        /// <summary>
        /// Null means nothing new to show; OnLogMessage creates a fresh one and Update consumes it.
        /// </summary>
        private StringBuilder builder_ = new StringBuilder();

        public bool autoScrollFlag = true;

        void Awake()
        {
            // Subscribed here and removed in OnDestroy, so a destroyed instance stops receiving
            // messages.
            Application.logMessageReceived += OnLogMessage;
        }

        void Update()
        {
            // スクロールバーを一番下に持ってきた場合、自動スクロールモードを有効化する。
            if (scrollbar)
            {
                // Auto-scroll stays on only while the left mouse button is up and the bar value is
                // exactly 0; holding the button anywhere turns it off.
                if (!Input.GetMouseButton(0) && scrollbar.value == 0)
                {
                    // スクロールバーを操作していない場合
                    autoScrollFlag = true;
                }
                else
                {
                    // スクロールバーを操作している場合
                    autoScrollFlag = false;
                }
            }

            // 自動スクロールを有効化した場合、スクロールバーが一番下に位置するよう移動させる。
            if (autoScrollFlag && scrollRect)
            {
                // A normalized position of 0 is the bottom of a ScrollRect.
                scrollRect.verticalNormalizedPosition = 0;
            }

            // 保存したログをUIのログ表示オブジェクト設定する。
            if ((textUI != null) && (builder_ != null))
            {
                textUI.text = builder_.ToString();
                // Clearing it keeps the Text from being reassigned every frame.
                builder_ = null;
            }
        }

        // ログメッセージが発生した際に呼ぶコールバック関数。
        void OnLogMessage(string logText, string stackTrace, LogType type)
        {
            // 安全性のためnull参照チェックを行う。
            if ((!textUI) || string.IsNullOrEmpty(logText) || type == LogType.Warning)
            {
                // Without a Text target nothing is queued at all.
                return;
            }

            // ログ文が長すぎた場合は丸める。
            if (logText.Length > TEXT_LENGTH_MAX)
            {
                //文末に『...』も追加したい場合はここに文言を入れる。
                logText = logText.Substring(0, TEXT_LENGTH_MAX);
            }

            if (type == LogType.Log)
            {
                // 文末に追加する文言を決める。
                if (logText.Length > TEXT_LENGTH_MAX)
                {
                    //文末に『...』も追加したい場合はここに文言を入れる。
                    logText = logText.Substring(0, TEXT_LENGTH_MAX);
                }
            }
            else
            {
                // エラー、何かしらの問題が起きて出ていると思われるのでデバッグに役立つ情報を付与
                logText = logText + Environment.NewLine + stackTrace;

                // 文末に追加する文言を決める。
                if (logText.Length > TEXT_LENGTH_MAX)
                {
                    //文末に『...』も追加したい場合はここに文言を入れる。
                    logText = logText.Substring(0, TEXT_LENGTH_MAX);
                }

                // 文字色を赤くします
                logText = string.Format("<color=red>{0}</color>", logText);
            }


            // 文字数に上限を付けて、ログ履歴にログを追加。
            logs.Enqueue(logText + Environment.NewLine);

            // ログ履歴が上限をオーバーしていた場合は、上限を突破した分を古いものから順に削除していく。
            if (logs.Count > LOG_MAX)
            {
                logs.Dequeue();
            }

            // UIへ設定した際に、文字列結合のボトルネックにならないよう配列で保存。
            builder_ = new StringBuilder();
            foreach (string l in logs)
            {
                builder_.Append(l);
            }
        }

        private void OnDestroy()
        {
            Application.logMessageReceived -= OnLogMessage;
        }
    }
}
