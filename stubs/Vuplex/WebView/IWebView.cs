// Stands in for Vuplex 3D WebView's IWebView (the members the code calls).
using System;
using UnityEngine;

namespace Vuplex.WebView
{
    public interface IWebView
    {
        event EventHandler<ProgressChangedEventArgs> LoadProgressChanged;
        event EventHandler<EventArgs<string>> MessageEmitted;
        event EventHandler<FocusedInputFieldChangedEventArgs> FocusedInputFieldChanged;
        event EventHandler<UrlChangedEventArgs> UrlChanged;

        Vector2 Size { get; }
        string Url { get; }

        void LoadUrl(string url);
        void Reload();
        void CanGoBack(Action<bool> callback);
        void CanGoForward(Action<bool> callback);
        void GoBack();
        void GoForward();
        void Resize(float width, float height);
        void SetRenderingEnabled(bool enabled);
        void HandleKeyboardInput(string key);
        void Click(Vector2 normalizedPoint);
        void Scroll(Vector2 scrollDelta);
        void SelectAll();
        void Copy();
        void Cut();
        void ZoomIn();
        void ZoomOut();
    }
}
