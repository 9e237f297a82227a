/*
 * Shows a player's points for one ranking: title, total, optional banner, and one row per point
 * entry built from a prefab under content. Initialize writes the header texts and banner, rebuilds
 * the rows through ConstructString, then wires the close button and, only when a rule texture is
 * given, the rule button. Both button callbacks check and clear active_, so after one of them acts
 * neither does anything more on this instance. The rule button opens a GimmickRuleWindow and
 * passes it the rule texture, the title and the same ranking record. LocalizeTexts is separate and
 * fills the labelled texts from the TEXT_UI_MOVEBOOTHWINDOW enum.
 */
using Delta;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.VtClient;
using IwSdk.Component.SaveData;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Delta.Ui.Common
{
    /// <summary>
    /// CAMPでギミック（正確にはギミックから呼び出されるイベント）を踏んだ時に表示されるウィンドウ
    /// </summary>
    public class GimmickPointWindow : PopupBase
    {
        /// <summary>
        /// 各ポイントアイコンが並ぶフォーマットとなるPrefab
        /// </summary>
        [UnityEngine.Header("使用するランキングアイコンPrefab")]
        [SerializeField]
        public GameObject rankingIcon;

        /// <summary>
        /// このウィンドウを閉じるコライダーボタン
        /// </summary>
        [UnityEngine.Header("閉じるボタン")]
        [SerializeField]
        public UiColliderCallbacker closeButton;

        /// <summary>
        /// ルール説明窓を開くボタン
        /// </summary>
        [UnityEngine.Header("ルールボタン")]
        [SerializeField]
        public UiColliderCallbacker ruleButton;

        /// <summary>
        /// 各ポイントアイコンの親オブジェクト
        /// </summary>
        [UnityEngine.Header("各ポイント表示アイコンの親")]
        [SerializeField]
        public Transform content;

        /// <summary>
        /// アイコン部分の背景にある任意で設定できる背景画像
        /// </summary>
        [UnityEngine.Header("差し替え画像の親フレーム")]
        [SerializeField]
        public GameObject backGroundImageParent;

        /// <summary>
        /// アイコン部分の背景にある任意で設定できる背景画像
        /// </summary>
        [UnityEngine.Header("差し替えバナー画像")]
        [SerializeField]
        public Image bannerImage;

        /// <summary>
        /// ランキングタイトルに使う文字列
        /// </summary>
        [UnityEngine.Header("タイトル表示")]
        [SerializeField]
        public Text titleText;

        /// <summary>
        /// 総得点に使う文字列
        /// </summary>
        [UnityEngine.Header("総得点表示文字列")]
        [SerializeField]
        public Text pointText;

        /// <summary>
        /// 獲得得点がリリースされているかどうかの文字列
        /// </summary>
        [UnityEngine.Header("獲得得点に応じた文字列")]
        [SerializeField]
        public Text earnedPointsReleaseText;

        /// <summary>
        /// 情報取得を拒否されて，ただ表示されているだけの時はアクティブではないと判定させたかった
        /// </summary>
        private bool active_ = false;

        /// <summary>
        /// Text components in the order of the TEXT_UI_MOVEBOOTHWINDOW enum names, filled by
        /// LocalizeTexts.
        /// </summary>
        [SerializeField]
        [EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_MOVEBOOTHWINDOW))]
        Text[] localizeTexts = null;

        /// <summary>
        /// テキストを代入したりしてウィンドウ初期化
        /// </summary>
        /// <param name="disp"> いろんなポイントの説明文字列 </param>
        /// <param name="point"> 各自のポイント </param>
        /// <param name="icons"> 各ポイントのアイコン texture であり，生成時には sprite として切り出して変換します</param>
        /// <param name="bannerTex"> ランキングバナー texture </param>
        /// <param name="ruleTex"> ランキングルール texture </param>
        /// <param name="total"> プレイヤー合計ポイント </param>
        /// <param name="releaseText"> リリースされてるかどうかのリリース文字列 </param>
        public void Initialize(string[] disp, string[] point, Texture[] icons, Texture bannerTex, Texture ruleTex, string total, string releaseText, IW_SaveRanking refRank)
        {

            // Arms the button callbacks; the first callback that fires disarms them.
            active_ = true;

            // タイトルの設定
            string titleString = string.IsNullOrEmpty(refRank.MenuTitle) ? refRank.RankingKey : refRank.MenuTitle;
            // Uses MenuTitle, or RankingKey when MenuTitle is null or empty. The same string goes
            // on to the rule window.
            if (titleText != null)
            {
                titleText.text = titleString;
            }

            // 合計ポイントの設定
            if (pointText != null)
            {
                pointText.text = total;
            }

            if (bannerImage != null)
            {
                if (bannerTex != null)
                {
                    // Crops the banner texture from its bottom-left corner to the size of the
                    // sprite already on bannerImage. For example, an existing 800x200 sprite takes
                    // the 800x200 region at the origin. This needs an existing sprite and a
                    // Texture2D.
                    bannerImage.sprite = Sprite.Create((Texture2D)bannerTex, new Rect(0.0f, 0.0f, bannerImage.sprite.rect.width, bannerImage.sprite.rect.height), Vector2.zero);
                }
                else
                {
                    // With no banner texture the image object is hidden rather than left with its
                    // old sprite.
                    bannerImage.gameObject.SetActive(false);
                }
            }

            // これで表示用データは一切変更等しなくて，生成すると引数のデータを並べるだけで終われます
            ConstructString(disp, point, icons);

            // 閉じるボタンも同様で，正直ここにイベントをべた書きすればいよいよ上の「関数の分割」要素が崩壊しますが，わかりやすく…
            if (closeButton != null)
            {
                // The first press closes the window; later presses find active_ false and do
                // nothing.
                closeButton.Callback = () => {
                    if (active_)
                    {
                        active_ = false;
                        Close();
                    }
                };
            }

            // The rule button is set up only when both buttons and ruleTex exist. Otherwise the
            // close button stays where the prefab placed it.
            if (ruleButton != null && closeButton != null && ruleTex != null)
            {
                if (closeButton.gameObject.TryGetComponent<RectTransform>(out RectTransform closeTransform))
                {
                    // Moves the close button 236 units left of its current position. The move is
                    // relative, so it adds up if Initialize runs again on the same instance.
                    closeTransform.anchoredPosition = new Vector2(closeTransform.anchoredPosition.x - 236, closeTransform.anchoredPosition.y);
                }
                if (ruleButton.gameObject.TryGetComponent<RectTransform>(out RectTransform ruleTransform))
                {
                    ruleTransform.anchoredPosition = new Vector2(ruleTransform.anchoredPosition.x + 236, ruleTransform.anchoredPosition.y);
                    // The rule button is shown only when it has a RectTransform.
                    ruleButton.gameObject.SetActive(true);
                }

                // Opening the rules clears active_, so this window's close button stops
                // responding. This callback does not close the window.
                ruleButton.Callback = () =>
                {
                    if (active_)
                    {
                        active_ = false;
                        // Passes the title and ranking record so the rule window can display them
                        // and hand the ranking back through its back button.
                        GimmickRuleWindow window = (GimmickRuleWindow)PopupManager.Instance.OpenPopup("Prefab/Menu/Ranking/GimmickRuleWindow", false, false);
                        window.Initialize(ruleTex, titleString, refRank);
                    }
                };
            }
        }

        /// <summary>
        /// コンテンツ内を文字列といろんな画像からRanking Iconインスタンスを生成して，生成した Ranking Icon の内容を設定する
        /// </summary>
        /// <param name="infoStringArray"> いろんなポイントの説明を行う文章たち</param>
        /// <param name="pointStringArray"> プレイヤーのポイントが文字列の形で入っているもの</param>
        public void ConstructString(string[] infoStringArray, string[] pointStringArray, Texture[] icons)
        {
            // null check
            if (rankingIcon == null || infoStringArray == null || icons == null)
            {
                // Returns before touching content, so rows from an earlier call remain.
                // pointStringArray is not part of this check.
                return;
            }

            // 配列の長さが違う
            if (infoStringArray.Length != icons.Length)
            {
                // A text without a matching icon slot makes the method return early, and the old
                // rows stay.
                return;
            }

            // リセット
            foreach (Transform t in content.transform)
            {
                // Destroy takes effect at the end of the frame, so the old children still exist
                // while the new rows are added below.
                Destroy(t.gameObject);
            }

            for (int i = 0; i < infoStringArray.Length; i++)
            {
                // Each row is a child of content, placed at content's position and rotation. A
                // prefab without GimmickPointIcon leaves an unfilled row. Point texts are read by
                // the same index i.
                if (Instantiate(rankingIcon, content.position, content.rotation, content).gameObject.TryGetComponent<GimmickPointIcon>(out GimmickPointIcon icon))
                {
                    if (icon.infoText != null)
                    {
                        icon.infoText.text = infoStringArray[i];
                    }
                    if (icon.pointText != null)
                    {
                        icon.pointText.text = pointStringArray[i];
                    }

                    // アイコンの設定
                    if (icon.icon != null && icons[i] != null)
                    {
                        if (icon.icon.gameObject.TryGetComponent<RectTransform>(out RectTransform transform))
                        {
                            // The sprite covers the whole icon texture, for example 128x128 for a
                            // 128x128 texture. It is set only when the icon object has a
                            // RectTransform.
                            icon.icon.sprite = Sprite.Create((Texture2D)icons[i], new Rect(0.0f, 0.0f, icons[i].width, icons[i].height), Vector2.zero);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills localizeTexts through LocalizeTextManager, using the TEXT_UI_MOVEBOOTHWINDOW enum
        /// names as labels.
        /// </summary>
        public void LocalizeTexts()
        {
            Singleton<LocalizeTextManager>.Instance.SetUITexts(transform, localizeTexts, System.Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_MOVEBOOTHWINDOW)));
        }
    }
}
