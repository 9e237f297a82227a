/*
 * Shows the rule banner and title for a ranking, opened from GimmickPointWindow's rule button.
 * Initialize resizes the banner's layout element so the texture fits between minimum and maximum
 * bounds, then wires the close and back buttons. The back button asks the bridge gimmick to reopen
 * its window with the stored ranking. As in the points window, active_ lets the first acting
 * callback disable later ones.
 */
using Delta;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.VtClient;
using IwSdk.Component.SaveData;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.Common
{
    /// <summary>
    /// ギミックルールのウィンドウ
    /// ギミック情報ウィンドウからルールボタンで来た時を想定
    /// </summary>
    public class GimmickRuleWindow : PopupBase
    {
        /// <summary>
        /// このウィンドウを閉じるコライダーボタン
        /// </summary>
        [UnityEngine.Header("閉じるボタン")]
        [SerializeField]
        public UiColliderCallbacker closeButton;

        /// <summary>
        /// ランキングポイントを確認するウィンドウに戻るボタン
        /// </summary>
        [UnityEngine.Header("戻るボタン")]
        [SerializeField]
        public UiColliderCallbacker backButton;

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

        // バナー画像の最低サイズと最大サイズ
        private const int BANNERMIN_WIDTH = 512;
        /// <summary>
        /// The bounds are applied in a fixed order: minimum height, minimum width, maximum height,
        /// then maximum width.
        /// </summary>
        private const int BANNERMIN_HEIGHT = 256;
        private const int BANNERMAX_WIDTH = 1200;
        private const int BANNERMAX_HEIGHT = 640;

        //ギミック情報からルールボタン押下時引数
        IW_SaveRanking saveRanking_;

        /// <summary>
        /// 情報取得を拒否されて，ただ表示されているだけの時はアクティブではないと判定させたかった
        /// </summary>
        private bool active_ = false;

        [SerializeField]
        [EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_MOVEBOOTHWINDOW))]
        Text[] localizeTexts = null;

        /// <summary>
        /// テキストを代入したりしてウィンドウ初期化
        /// </summary>
        /// <param name="bannerTex"> ランキングバナー texture </param>
        /// <param name="titleTextString"> タイトル文字列 </param>
        /// <param name="saveRanking"> 戻るボタン押下時に使うランキング情報 </param>
        public void Initialize(Texture bannerTex, string titleTextString, IW_SaveRanking saveRanking)
        {

            // Arms the close and back callbacks.
            active_ = true;

            // タイトル表示
            if (titleText != null)
            {
                titleText.text = titleTextString;
            }

            // 背景画像設定
            if(bannerImage != null && bannerTex != null && bannerImage.gameObject.TryGetComponent<LayoutElement>(out LayoutElement bannerLayout))
            {
                // ここで画像サイズを更新
                float fWidth = bannerTex.width;
                // Example: a 256x128 texture is scaled by 2 for the minimum height and gives
                // 512x256, which then passes every other check. A 2400x400 texture is scaled by
                // 0.5 at the maximum width and gives 1200x200.
                float fHeight = bannerTex.height;
                // 縦が最小サイズ以下だったら設定サイズにする
                if (fHeight < BANNERMIN_HEIGHT)
                {
                    // Each step scales the other side by the same factor, so the aspect ratio is
                    // kept.
                    var fRespective = BANNERMIN_HEIGHT / fHeight;
                    fHeight = BANNERMIN_HEIGHT;
                    fWidth *= fRespective;
                }
                // 横が最小サイズ以下だったら設定サイズにする
                if (fWidth < BANNERMIN_WIDTH)
                {
                    var fRespective = BANNERMIN_WIDTH / fWidth;
                    fWidth = BANNERMIN_WIDTH;
                    fHeight *= fRespective;
                }
                // 縦が最大サイズ以上だったら設定サイズにする
                if (fHeight > BANNERMAX_HEIGHT)
                {
                    // The maximum bounds run last and win. For example, 100x600 goes to 512x3072
                    // at the minimum width, then to about 106.7x640, which ends narrower than the
                    // minimum.
                    var fRespective = BANNERMAX_HEIGHT / fHeight;
                    fHeight = BANNERMAX_HEIGHT;
                    fWidth *= fRespective;
                }
                // 横が最大サイズ以上だったら設定サイズにする
                if (fWidth > BANNERMAX_WIDTH)
                {
                    var fRespective = BANNERMAX_WIDTH / fWidth;
                    fWidth = BANNERMAX_WIDTH;
                    fHeight *= fRespective;
                }
                // バナー画像生成
                bannerImage.sprite = Sprite.Create((Texture2D)bannerTex, new Rect(0.0f, 0.0f, bannerTex.width, bannerTex.height), Vector2.zero);
                bannerLayout.preferredWidth = fWidth;
                bannerLayout.preferredHeight = fHeight;
            }

            if (closeButton != null)
            {
                // 閉じたら終わり
                closeButton.Callback = () => {
                    // The first effective press closes the window and disarms both callbacks.
                    if (active_)
                    {
                        active_ = false;
                        Close();
                    }
                };
            }
            // Stored here so the back callback can use it each time it fires.
            saveRanking_ = saveRanking;
            if (backButton != null)
            {
                // 戻るボタン押下でギミック情報へ戻る
                backButton.Callback = () =>
                {
                    if (active_)
                    {
                        //ギミック情報へ戻る
                        if (SingletonMonoBehaviour<IW_Bridge>.HasInstance && SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick != null)
                        {
                            // Cleared only when returning, so otherwise the close button still works.
                            active_ = false;
                            // Hands the stored ranking to the bridge gimmick. This callback does
                            // not close the rule window.
                            SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.CallMyselfWindow(saveRanking_);
                        }
                    }
                };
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
