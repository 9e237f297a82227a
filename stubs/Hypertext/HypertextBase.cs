// Stands in for uGUI-Hypertext's HypertextBase: a UI text whose registered character ranges call
// back when clicked. Nothing is drawn, so the text is taken as one line of characters half the font
// size wide, from the left edge of its rectangle.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Hypertext
{
    public abstract class HypertextBase : Text, IPointerClickHandler
    {
        private readonly List<(int start, int length, Color color, Action<string> onClick)> clickables = new List<(int, int, Color, Action<string>)>();

        protected abstract void AddListeners();

        public virtual void RemoveListeners()
        {
            clickables.Clear();
        }

        protected void OnClick(int startIndex, int wordLength, Color color, Action<string> onClick)
        {
            clickables.Add((startIndex, wordLength, color, onClick));
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            clickables.Clear();
            AddListeners();
            float x = eventData.position.x - transform.position.x - rectTransform.rect.xMin;
            int index = (int)(x / (fontSize * 0.5f));
            foreach (var c in clickables)
            {
                if (index >= c.start && index < c.start + c.length)
                {
                    c.onClick(text.Substring(c.start, c.length));
                    return;
                }
            }
        }
    }
}
