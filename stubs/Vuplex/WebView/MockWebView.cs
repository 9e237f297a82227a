// Stands in for Vuplex 3D WebView's MockWebView: a web view that draws nothing and loads no page; it
// keeps its URL history and size, raises the URL and progress events of each navigation, and logs
// the input it is given.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Vuplex.WebView
{
    public class MockWebView : IWebView
    {
        public event EventHandler<ProgressChangedEventArgs> LoadProgressChanged;
        /// <summary>
        /// Nothing in this stub ever raises MessageEmitted or FocusedInputFieldChanged, because no
        /// page runs in it; a real web view raises them from its page.
        /// </summary>
        public event EventHandler<EventArgs<string>> MessageEmitted;
        public event EventHandler<FocusedInputFieldChangedEventArgs> FocusedInputFieldChanged;
        public event EventHandler<UrlChangedEventArgs> UrlChanged;

        private readonly List<string> history = new List<string>();
        private int current = -1;

        public Vector2 Size { get; private set; } = new Vector2(0.6f, 0.3f);
        public string Url { get { return current < 0 ? null : history[current]; } }
        public bool RenderingEnabled { get; private set; } = true;
        public float Zoom { get; private set; } = 1f;

        public void LoadUrl(string url)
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

        public void CanGoBack(Action<bool> callback)
        {
            callback(current > 0);
        }

        public void CanGoForward(Action<bool> callback)
        {
            callback(current < history.Count - 1);
        }

        public void GoBack()
        {
            if (current <= 0) return;
            current--;
            Navigate();
        }

        public void GoForward()
        {
            if (current >= history.Count - 1) return;
            current++;
            Navigate();
        }

        /// <summary>
        /// Navigate raises UrlChanged and then both progress events, Started and Finished, within
        /// the same call, so every handler has run before LoadUrl, Reload, GoBack or GoForward
        /// returns; a real web view reports them later, as the page loads.
        /// </summary>
        private void Navigate()
        {
            UrlChanged?.Invoke(this, new UrlChangedEventArgs(Url, "Load"));
            LoadProgressChanged?.Invoke(this, new ProgressChangedEventArgs(ProgressChangeType.Started, 0f));
            LoadProgressChanged?.Invoke(this, new ProgressChangedEventArgs(ProgressChangeType.Finished, 1f));
        }

        public void Resize(float width, float height)
        {
            Size = new Vector2(width, height);
        }

        public void SetRenderingEnabled(bool enabled)
        {
            RenderingEnabled = enabled;
        }

        public void ZoomIn()
        {
            Zoom *= 1.25f;
        }

        public void ZoomOut()
        {
            Zoom /= 1.25f;
        }

        public void HandleKeyboardInput(string key) { Log("HandleKeyboardInput(" + key + ")"); }
        public void Click(Vector2 normalizedPoint) { Log("Click(" + normalizedPoint + ")"); }
        public void Scroll(Vector2 scrollDelta) { Log("Scroll(" + scrollDelta + ")"); }
        public void SelectAll() { Log("SelectAll()"); }
        public void Copy() { Log("Copy()"); }
        public void Cut() { Log("Cut()"); }

        private void Log(string call)
        {
            Debug.Log("[MockWebView] " + call + " on " + Url);
        }
    }
}
