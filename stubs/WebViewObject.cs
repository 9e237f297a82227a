// Stands in for unity-webview's WebViewObject: draws nothing and loads no page; it keeps its URL
// history, margins and visibility, and calls its started and loaded callbacks for each navigation.
using System.Collections.Generic;
using UnityEngine;

public class WebViewObject : MonoBehaviour
{
    public delegate void Callback(string msg);

    private Callback onStarted, onLoaded;
    private readonly List<string> history = new List<string>();
    private int current = -1;

    public bool Visibility { get; private set; }
    public Vector4 Margins { get; private set; }

    /// <summary>
    /// Only ld and started are kept; cb, err and httpErr are never called, unlike unity-webview,
    /// which calls them on messages and errors.
    /// </summary>
    public void Init(Callback cb = null, bool transparent = false, bool zoom = true, string ua = "", Callback err = null, Callback httpErr = null,
        Callback ld = null, int androidForceDarkMode = 0, bool enableWKWebView = true, int wkContentMode = 0, Callback started = null)
    {
        onLoaded = ld;
        onStarted = started;
    }

    public void SetMargins(int left, int top, int right, int bottom, bool relative = false)
    {
        Margins = new Vector4(left, top, right, bottom);
    }

    public void SetVisibility(bool v)
    {
        Visibility = v;
    }

    public void LoadURL(string url)
    {
        history.RemoveRange(current + 1, history.Count - current - 1);
        history.Add(url);
        current++;
        Navigate();
    }

    public void Reload()
    {
        if (current >= 0) Navigate();
    }

    public bool CanGoBack()
    {
        return current > 0;
    }

    public bool CanGoForward()
    {
        return current < history.Count - 1;
    }

    public void GoBack()
    {
        if (!CanGoBack()) return;
        current--;
        Navigate();
    }

    public void GoForward()
    {
        if (!CanGoForward()) return;
        current++;
        Navigate();
    }

    private void Navigate()
    {
        onStarted?.Invoke(history[current]);
        onLoaded?.Invoke(history[current]);
    }
}
