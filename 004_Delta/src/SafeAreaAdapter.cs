/*
 * Fits this RectTransform to Screen.safeArea by setting its anchors to the safe area's edges as
 * fractions of the screen size, on the enabled axes. Start zeroes sizeDelta and applies the fit.
 * Update compares the cached safe area and screen size with the current ones each frame and refits
 * on any change.
 */
using UnityEngine;

//--------------------------------------------
// セーフゾーンのスケーリング対応
//--------------------------------------------
public class SafeAreaAdapter : MonoBehaviour
{
    //--------------------------------------------
    // メンバ変数
    //--------------------------------------------
    [SerializeField]
    bool widthEnabled_ = true;

    [SerializeField]
    bool heightEnabled_ = true;

    //--------------------------------------------
    // 宣言
    //--------------------------------------------
    RectTransform rectTransform_;   // 自分のコンポーネント

    /// <summary>
    /// These cached values are what Update compares against; they change only when a fit is
    /// applied.
    /// </summary>
    Rect screenSafeArea_;           // 最後に保管した画面サイズ
    int screenWidth_;
    int screenHeight_;

    //--------------------------------------------
    // 起動処理　　基礎
    //--------------------------------------------
    private void Start()
    {
        rectTransform_ = GetComponent<RectTransform>();
        // A zero sizeDelta makes the rect match its anchors exactly, so the anchors alone decide
        // its bounds.
        rectTransform_.sizeDelta = Vector2.zero;

        UpdateRectTransform();
    }

    //--------------------------------------------
    // 更新処理
    //--------------------------------------------
    private void Update()
    {
        // 座標、縦横サイズが前回から変わったら更新を掛ける
        if (!screenSafeArea_.Equals(Screen.safeArea) || screenWidth_ != Screen.width || screenHeight_ != Screen.height)
        {
            UpdateRectTransform();
        }
    }

    //--------------------------------------------
    // 座標を更新する
    //--------------------------------------------
    private void UpdateRectTransform()
    {
        // Without a RectTransform nothing is cached, so Update finds a difference and calls this
        // again every frame.
        if (rectTransform_ != null)
        {
            //最後に保管したデータを更新
            screenWidth_ = Screen.width;
            screenHeight_ = Screen.height;
            screenSafeArea_ = Screen.safeArea;

            // seve area の座標の割合を
            if (widthEnabled_ && heightEnabled_)
            {
                // On a 1000x2000 screen with a safe area spanning y from 60 to 1900 and the full
                // width, the anchors become (0, 0.03) to (1, 0.95).
                rectTransform_.anchorMax = new Vector2(screenSafeArea_.xMax / screenWidth_, screenSafeArea_.yMax / screenHeight_);
                rectTransform_.anchorMin = new Vector2(screenSafeArea_.xMin / screenWidth_, screenSafeArea_.yMin / screenHeight_);
            }
            else if (widthEnabled_)
            {
                // Only the horizontal anchors follow the safe area; the vertical anchors keep
                // their current values.
                rectTransform_.anchorMax = new Vector2(screenSafeArea_.xMax / screenWidth_, rectTransform_.anchorMax.y);
                rectTransform_.anchorMin = new Vector2(screenSafeArea_.xMin / screenWidth_, rectTransform_.anchorMin.y);
            }
            else if (heightEnabled_)
            {
                rectTransform_.anchorMax = new Vector2(rectTransform_.anchorMax.x, screenSafeArea_.yMax / screenHeight_);
                // With both flags off, neither branch runs, but the cache above is still
                // refreshed.
                rectTransform_.anchorMin = new Vector2(rectTransform_.anchorMin.x, screenSafeArea_.yMin / screenHeight_);
            }
        }
    }
}
