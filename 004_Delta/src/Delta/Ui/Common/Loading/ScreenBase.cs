/*
 * Base for full-screen fades: subclasses supply FadeIn and FadeOut coroutines and maintain
 * isFading, and StartFadeIn and StartFadeOut activate the object, run the coroutine and then the
 * caller's callback.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.Common.Loading
{

public abstract class ScreenBase : MonoBehaviour
{
    protected enum State
    {
        Non,        // どちらでもない状態
        FadeIn,     // フェードイン中の状態
        FadeOut,    // フェードアウト中の状態
    }

    protected float fadeTime = 0.5f;

    protected bool isFading = false;        // フェード中かどうか
    public bool GetIsFading() { return isFading; }
    protected Color fadeColor = new Color(0.01f, 0.01f, 0.01f, 1);      // フェード色(暗めの黒)

    protected State state = State.Non;

    protected abstract IEnumerator FadeIn();    // フェードインのコルーチン

    protected abstract IEnumerator FadeOut();   // フェードアウトのコルーチン

    /// <summary>
    /// The callback runs only after the wrapped fade coroutine has finished.
    /// </summary>
    public IEnumerator WrapCoroutine(IEnumerator coroutine, System.Action callback) {
        yield return StartCoroutine(coroutine);
        callback?.Invoke();
    }

    public void StartFadeIn(System.Action callback = null) {
        gameObject.SetActive(true);
        // state is assigned after StartCoroutine, which runs the fade up to its first yield, so a
        // subclass's check sees the previous direction. state never returns to Non here.
        StartCoroutine(WrapCoroutine(FadeIn(), callback));
        state = State.FadeIn;
    }

    public void StartFadeOut(System.Action callback = null) {
        gameObject.SetActive(true);
        StartCoroutine(WrapCoroutine(FadeOut(), callback));
        state = State.FadeOut;
    }
}

}
