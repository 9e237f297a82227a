// Stands in for ZenFulcrum Embedded Browser's Browser component: draws nothing and loads no page; it
// keeps its URL history, size and the text typed into the focused field, and raises onLoad for
// each navigation.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace ZenFulcrum.EmbeddedBrowser
{
    public class Browser : MonoBehaviour
    {
        public event Action<JSONNode> onLoad;

        private readonly List<string> history = new List<string>();
        private int current = -1;
        private readonly StringBuilder input = new StringBuilder();
        private int lastTyped;

        public Vector2 Size { get; private set; } = new Vector2(512, 512);
        public bool KeyboardHasFocus { get; private set; }
        public string InputText { get { return input.ToString(); } }
        public string CopiedText { get; private set; }

        /// <summary>
        /// Setting Url raises onLoad at once, within the same call; the real Browser loads the page
        /// in the background and raises onLoad later.
        /// </summary>
        public string Url
        {
            get { return current < 0 ? "" : history[current]; }
            set
            {
                history.RemoveRange(current + 1, history.Count - current - 1);
                history.Add(value);
                current++;
                Loaded();
            }
        }

        private void Loaded()
        {
            input.Clear();
            onLoad?.Invoke(new JSONNode(new Dictionary<string, JSONNode> { { "url", new JSONNode(Url) } }));
        }

        public void Reload(bool force = false)
        {
            if (current >= 0) Loaded();
        }

        public void GoBack()
        {
            if (current <= 0) return;
            current--;
            Loaded();
        }

        public void GoForward()
        {
            if (current >= history.Count - 1) return;
            current++;
            Loaded();
        }

        public void Resize(int width, int height)
        {
            Size = new Vector2(width, height);
        }

        public void ForceKeyboardHasFocus(bool focus)
        {
            KeyboardHasFocus = focus;
        }

        public void TypeText(string text)
        {
            input.Append(text);
            lastTyped = text.Length;
        }

        /// <summary>Removes the text the last TypeText typed.</summary>
        public void DeleteInputNum()
        {
            input.Remove(input.Length - lastTyped, lastTyped);
            lastTyped = 0;
        }

        public void PressKey(KeyCode key, KeyAction action = KeyAction.PressAndRelease)
        {
            if (key == KeyCode.Backspace && action != KeyAction.UP && input.Length > 0) input.Length--;
            else Debug.Log("[Browser] PressKey(" + key + ", " + action + ") on " + Url);
        }

        /// <summary>
        /// Copy and Cut take all the typed text rather than the page's selection, and other
        /// commands do nothing here.
        /// </summary>
        public void SendFrameCommand(BrowserNative.FrameCommand command)
        {
            if (command == BrowserNative.FrameCommand.Cut || command == BrowserNative.FrameCommand.Copy) CopiedText = InputText;
            if (command == BrowserNative.FrameCommand.Cut) input.Clear();
        }

        /// <summary>Input is taken as it comes, so nothing waits here.</summary>
        public void UpdateHandleInput()
        {
            lastTyped = Math.Min(lastTyped, input.Length);
        }
    }
}
