/*
 * A singleton that fills a PointWindow and wires its close button. Initialize writes the point,
 * total, release and title texts, skipping any that are not assigned. When the ranking has a
 * background sprite and the window has an image slot, it also shows that sprite. The image is
 * sized to the sprite, while the surrounding frame is capped at 1024 on each side. Close closes
 * the window and drops the reference.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using Delta.Core.Const;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Ui;
using Delta.Ui.Const;
using IwSdk.Component.SaveData;

namespace Delta.Ui.Common
{
    public class PointUIManager : SingletonMonoBehaviour<PointUIManager>
    {
        IW_SaveRanking referenceRanking_;
        PointWindow rankingWindow_;

        public void Initialize( PointWindow rankwnd,string disp, string total, string releaseText, IW_SaveRanking refRank)
        {
            // Kept so that Close can close this window later.
            rankingWindow_ = rankwnd;

            if (rankingWindow_.pointText != null)
            {
                rankingWindow_.pointText.text = disp;
            }
            if (rankingWindow_.totalText != null)
            {
                rankingWindow_.totalText.text = total;
            }

            if (rankingWindow_.earnedPointsReleaseText != null)
            {
                rankingWindow_.earnedPointsReleaseText.text = releaseText;
            }

            if (rankingWindow_.titleText != null)
            {
                // Falls back to RankingKey when MenuTitle is null or empty.
                rankingWindow_.titleText.text = string.IsNullOrEmpty(refRank.MenuTitle) ? refRank.RankingKey : refRank.MenuTitle;
            }

            if (rankingWindow_.closeButton != null)
            {
                rankingWindow_.closeButton.Callback = () =>
                {
                    Close();
                };
            }
            
            // 初期設定で差し替え画像は表示しない
            rankingWindow_.backGroundImageParent.SetActive(false);

            // 差し替え画像用のテクスチャを保持している場合
            if ( (refRank.BackGround != null) && (rankingWindow_.backGroundImage != null) )
            {
                // 差し替え画像を表示状態にする
                rankingWindow_.backGroundImageParent.SetActive(true);

                // 差し替え画像の表示サイズを、sprite画像のサイズにする
                RectTransform rectTransform;
                if (rankingWindow_.backGroundImage.gameObject.TryGetComponent<RectTransform>(out rectTransform))
                {
                    // The image takes the sprite's full texture-rect size without a cap. Only the
                    // frame below is capped. For example, a 2048×600 sprite gives a 2048×600 image
                    // inside a 1024×600 frame.
                    rectTransform.sizeDelta = new Vector2(refRank.BackGround.textureRect.width, refRank.BackGround.textureRect.height);
                    rankingWindow_.backGroundImage.enabled = true;
                    rankingWindow_.backGroundImage.sprite = refRank.BackGround;
                    
                    // 差し替え画像用フレームを取得
                    RectTransform parentRectTransform;
                    if (rankingWindow_.backGroundImageParent.gameObject.TryGetComponent<RectTransform>(out parentRectTransform))
                    {
                        // 最大で 1024 * 1024 = 1MB * 4byte = 4MB になる
                        float width = refRank.BackGround.textureRect.width >= 1024f ? 1024f : refRank.BackGround.textureRect.width;
                        float height = refRank.BackGround.textureRect.height >= 1024f ? 1024f : refRank.BackGround.textureRect.height;
                        parentRectTransform.sizeDelta = new Vector2(width, height);
                        // The frame is placed 32 units above its anchor.
                        parentRectTransform.anchoredPosition = new Vector3(0, 32, 0);
                    }
                }
            }
        }

        private void Close()
        {
            // The reference is cleared after closing, so a second call does nothing.
            if (rankingWindow_ != null)
            {
                rankingWindow_.Close();
            }
            rankingWindow_ = null;
        }
    }
}
