using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.Common
{
    /// <summary>
    /// リストに並んでいるアイコンが持つべきスクリプト
    /// </summary>
    public class GimmickPointIcon : MonoBehaviour
    {
        /// <summary>
        /// 情報を表示するテキスト
        /// </summary>
        [UnityEngine.Header("情報テキスト")]
        public Text infoText;

        /// <summary>
        /// 得点が表示されるテキスト
        /// </summary>
        [UnityEngine.Header("得点テキスト")]
        public Text pointText;

        /// <summary>
        /// 情報サムネイル
        /// </summary>
        [UnityEngine.Header("情報サムネイル")]
        public Image thumbnail;

        /// <summary>
        /// 取得したものを表現するアイコン
        /// </summary>
        [UnityEngine.Header("取得物アイコン")]
        public Image icon;
    }
}
