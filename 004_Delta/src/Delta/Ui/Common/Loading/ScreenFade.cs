/*
 * Implements the 2D fade with a full-screen Image. Create instantiates the persistent LoadScreen
 * prefab and adopts its serialized colour. FadeOut raises alpha from 0 to 1 over fadeTime while
 * blocking raycasts, and FadeIn lowers it back and lets input through.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Delta.Core.Utility;
using Delta.Device;

namespace Delta.Ui.Common.Loading
{

public class ScreenFade : ScreenBase
{
    [SerializeField] private UnityEngine.UI.Image screenImage;    // フェード用の画像
    [SerializeField] private Color screenFadeColor = Color.black;
    public GameObject nowLoading;

    // 生成処理
    public static ScreenFade Create() {
        // Returns null when no DeviceTypeManager exists.
        if (!DeviceTypeManager.getInstance) {
            return null;
        }

        var obj = (GameObject)(Instantiate((GameObject)Resources.Load("Prefab/Menu/_Main/LoadScreen")));
        DontDestroyOnLoad(obj);

        var ScreenFade = obj.GetComponent<ScreenFade>();
        ScreenFade.fadeColor = ScreenFade.screenFadeColor;
        return ScreenFade;
    }

    protected override IEnumerator FadeIn() {
        // A fade-in requested while the last started fade was also a fade-in ends at once; the
        // wrapper still runs the callback.
        if (state == State.FadeIn) {
            yield break;
        }
        var elapsedTime = 0f;
        fadeColor.a = 1;
        var col = screenImage.color = fadeColor;
        isFading = true;
        while (elapsedTime < fadeTime) {
            yield return new WaitForEndOfFrame();
            elapsedTime += Time.deltaTime;
            // Alpha falls linearly, so at 0.25 s into the default 0.5 s fade it is 0.5.
            col.a = 1f - Mathf.Clamp01(elapsedTime / fadeTime);
            screenImage.color = col;
        }

        // Input is passed through only after fade-in. Fade-out sets raycastTarget back to true so
        // the overlay blocks input again.
        screenImage.raycastTarget = false;
        isFading = false;
    }

    protected override IEnumerator FadeOut() {
        if (state == State.FadeOut) {
            yield break;
        }

        var elapsedTime = 0f;
        fadeColor.a = 0;
        var col = screenImage.color = fadeColor;
        // Raycasts are blocked before darkening starts, so input is stopped for the whole
        // fade-out.
        screenImage.raycastTarget = true;
        isFading = true;
        while (elapsedTime < fadeTime) {
            yield return new WaitForEndOfFrame();
            elapsedTime += Time.deltaTime;
            col.a = 0f + Mathf.Clamp01(elapsedTime / fadeTime);
            screenImage.color = col;
        }

        isFading = false;
    }
}

}
