/*
 * Shows on-screen notices in a set of nodes indexed by TextId, each pairing a Text with a
 * countdown timer. The System entry sends its text to a scrolling display, while the other entries
 * write to their own Text. SetText makes a node visible, and Update counts its timer down and
 * hides it when the time runs out, but only while the player is inside a room. The contents root
 * stays visible only while at least one node is active. The last system message is kept in
 * keepAllMsg_. While that message is non-empty, a new system message is shown after a short delay,
 * and WorldJoinSetUp leaves the display as it is.
 */
using Delta.Core.Utility;
using Delta.Utility;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// アテンション管理.
    /// </summary>
    public class AttentionManager : SingletonMonoBehaviour<AttentionManager>
    {
        #region inspector

        /// <summary>
        /// コンテンツ.
        /// </summary>
        [SerializeField]
        GameObject contents = null;

        /// <summary>
        /// ノード配列.
        /// </summary>
        [SerializeField]
        Node[] nodes;

        /// <summary>
        /// システムメッセージのスクロール表示.
        /// </summary>
        [SerializeField]
        TextAutoScroll textSystemAttention = null;

        #endregion

        #region typedef

        /// <summary>
        /// テキスト識別子.
        /// </summary>
        public enum TextId
        {
            /// <summary>
            /// システムメッセージ.
            /// </summary>
            System = 0,

            /// <summary>
            /// カウントダウン.
            /// </summary>
            CountDown,
        }

        /// <summary>
        /// ノード.
        /// </summary>
        [System.Serializable]
        class Node
        {
            /// <summary>
            /// タイマー.
            /// </summary>
            public float timer;

            /// <summary>
            /// 表示するテキスト.
            /// </summary>
            public Text attentionText;
        }

        #endregion

        /// <summary>
        /// トーストをスキップするかどうか.
        /// </summary>
        private bool noToastCheck_ = false;

        /// <summary>
        /// トーストをスキップするかどうか.
        /// </summary>
        public bool noToastCheck
        {
            get
            {
                return noToastCheck_;
            }
            set
            {
                noToastCheck_ = value;
            }
        }

        /// <summary>
        /// 残す文字列.
        /// </summary>
        public string keepAllMsg
        {
            get
            {
                return keepAllMsg_;
            }
            set
            {
                keepAllMsg_ = value;
            }
        }

        /// <summary>
        /// "残す文字列".
        /// </summary>
        private string keepAllMsg_ = "";

        /// <summary>
        /// Start.
        /// </summary>
        void Start()
        { 
            Clear();
        }

        /// <summary>
        /// Update.
        /// </summary>
        void Update()
        {
            // ワールドにログインして入る
            if (SingletonMonoBehaviour<RoomInfoManager>.HasInstance && SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom)
            {
                // Counts the nodes that are visible this frame, and hides expired ones.
                int num = 0;
                foreach (var node in nodes)
                {
                    // A node counts as visible when the parent object of its Text is active.
                    if (node.attentionText.transform.parent.gameObject.activeSelf)
                    {
                        num++;
                        // 有効時間.
                        if (node.timer > 0.0f)
                        {
                            node.timer -= Time.deltaTime;
                            if (node.timer <= 0)
                            {
                                node.attentionText.transform.parent.gameObject.SetActive(false);
                            }
                        }
                    }
                }
                // The contents root is shown exactly when at least one node was active this frame;
                // an expired node hidden in this pass still counts until the next frame.
                if (0 < num)
                {
                    if (!contents.activeSelf)
                    {
                        contents.SetActive(true);
                    }
                }
                else
                {
                    if (contents.activeSelf)
                    {
                        contents.SetActive(false);
                    }
                }
            }
        }

        #region public

        /// <summary>
        /// クリアする.
        /// </summary>
        public void Clear()
        {
            // The null checks let Clear run even when the inspector fields have not been assigned.
            if(nodes!=null)
            {
                foreach (var node in nodes)
                {
                    node.attentionText.transform.parent.gameObject.SetActive(false);
                }
            }
            if (contents != null)
            {
                contents.SetActive(false);
            }
        }

        public void WorldJoinSetUp(bool reconnect = false)
        {
            // A reconnect keeps whatever is on screen.
            if(reconnect)
            {
                return;
            }
            // A non-empty retained system message also blocks the clear.
            if (this.keepAllMsg != "")
            {
                return;
            }
            Clear();
        }

        /// <summary>
        /// メッセージ一行表示
        /// </summary>
        /// <param name="node">ノード</param>
        private async void ChangeAllMessage(Node node)
        {
            // The method is async void and SetText does not await it. After the delay it checks
            // only the parent's active state, not any other calls made during the wait.
            await System.Threading.Tasks.Task.Delay(500);//意図的に0.5秒ログの出現をずらす事によりネットワークゆらぎの順序逆転問題を防止する
            if (!node.attentionText.transform.parent.gameObject.activeSelf)
            {
                node.attentionText.transform.parent.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// 文言を書き込む.
        /// </summary>
        /// <param name="id">ID</param>
        /// <param name="text">テキスト</param>
        /// <param name="timer">表示時間</param>
        public void SetText(TextId id, string text, float timer = -1.0f)
        {
            // Every line break becomes a space, so "a\r\nb" is shown as "a b" on one line.
            text = Regex.Replace(text, @"\r\n|\n|\r", " ");
            // For ids outside the node array nothing is shown, but the text is still stored in
            // keepAllMsg_ below.
            if (0 <= (int)id && (int)id < nodes.Length)
            {
                Node node = nodes[(int)id];
                if (!string.IsNullOrWhiteSpace(text))
                {
                    // System text goes to the scroller, and the node's own Text is left as it was.
                    if ((int)id == 0) { textSystemAttention.SetMessage(text); }
                    else
                    {
                        node.attentionText.text = text;
                        node.timer = timer;
                        if (!node.attentionText.transform.parent.gameObject.activeSelf)
                        {
                            node.attentionText.transform.parent.gameObject.SetActive(true);
                        }
                        // This return skips the keepAllMsg_ update, so countdown text never
                        // becomes the retained message.
                        return;
                    }
                    node.timer = timer;
                    // When an earlier system message is retained, the node is hidden now and shown
                    // again after the delay; when none is, it is shown at once.
                    if (!string.IsNullOrEmpty(keepAllMsg_))//ログが消えなかった場合、下
                    {
                        node.attentionText.transform.parent.gameObject.SetActive(false);
                        ChangeAllMessage(node);
                    }
                    else//ログが消えていた場合、即
                    {
                        if (!node.attentionText.transform.parent.gameObject.activeSelf)
                        {
                            node.attentionText.transform.parent.gameObject.SetActive(true);
                        }
                    }
                }
                else
                {
                    // Blank text stops the scroller for System, or clears the Text for other ids.
                    // In both cases the timer is zeroed and the node hidden.
                    if ((int)id == 0) { textSystemAttention.StopScroll(text); }
                    else
                    {
                        node.attentionText.text = text;
                    }
                    node.timer = 0.0f;
                    node.attentionText.transform.parent.gameObject.SetActive(false);
                }
            }
            // After blank input this holds the whitespace-only text, which is empty only for an
            // empty input. So a later system message is delayed unless the previous call passed an
            // empty string.
            keepAllMsg_ = text;
        }

        /// <summary>
        /// 表示の有効化.
        /// </summary>
        /// <param name="id">ID</param>
        /// <param name="valve">有効フラグ</param>
        public void SetActive(TextId id, bool valve)
        {
            if (0 <= (int)id && (int)id < nodes.Length)
            {
                var node = nodes[(int)id];
                // The object is touched only when its state actually changes.
                if(node.attentionText.transform.parent.gameObject.activeSelf!=valve)
                {
                    node.attentionText.transform.parent.gameObject.SetActive(valve);
                }
            }
        }

        #endregion


    }
}
