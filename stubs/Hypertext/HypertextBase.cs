// Stand-in for uGUI-Hypertext's HypertextBase: a Text whose character ranges call back when clicked. Nothing is
// drawn: the clicked character is found from the pointer's place in the rect, the text laid out from its top left
// as the Text stand-in measures it (0.6 font size a character, 1.15 font size × line spacing a line).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Hypertext
{
    public abstract class HypertextBase : Text, IPointerClickHandler
    {
        private readonly List<(int start, int length, Color color, Action<string> onClick)> spans = new List<(int, int, Color, Action<string>)>();

        protected abstract void AddListeners();
        public virtual void RemoveListeners() { spans.Clear(); }

        protected void OnClick(int startIndex, int wordLength, Color color, Action<string> onClick)
        {
            if (onClick == null || startIndex < 0 || wordLength <= 0 || startIndex + wordLength > text.Length) return;
            spans.Add((startIndex, wordLength, color, onClick));
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            spans.Clear();
            AddListeners();
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, eventData.position, eventData.pressEventCamera, out Vector2 local)) return;
            Rect r = rectTransform.rect;
            int line = Mathf.FloorToInt((r.yMax - local.y) / (fontSize * lineSpacing * 1.15f));
            int column = Mathf.FloorToInt((local.x - r.xMin) / (fontSize * 0.6f));
            string[] lines = text.Split('\n');
            if (line < 0 || line >= lines.Length || column < 0 || column >= lines[line].Length) return;
            int index = column;
            for (int i = 0; i < line; i++) index += lines[i].Length + 1;
            foreach (var s in spans.ToArray())
                if (index >= s.start && index < s.start + s.length) s.onClick(text.Substring(s.start, s.length));
        }
    }
}
