// Stand-in for UnityEngine.UI.InputField: holds its text under the content rules; setting text raises
// onValueChanged; focus is kept (ActivateInputField / selection), and losing it raises onEndEdit. Typed
// characters go through onValidateInput and the character limit (AppendText, used by drivers to type).
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class InputField : Selectable, ILayoutElement, IUpdateSelectedHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler, ISubmitHandler, ICanvasElement
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum InputType { Standard, AutoCorrect, Password }
        public enum CharacterValidation { None, Integer, Decimal, Alphanumeric, Name, EmailAddress }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);
        [System.Serializable] public class SubmitEvent : UnityEvent<string> { }
        [System.Serializable] public class OnChangeEvent : UnityEvent<string> { }

        private string value = "";
        private bool focused;
        private int limit;
        public Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
        public ContentType contentType { get; set; }
        public InputType inputType { get; set; }
        public CharacterValidation characterValidation { get; set; }
        public LineType lineType { get; set; }
        public TouchScreenKeyboardType keyboardType { get; set; }
        public int characterLimit { get { return limit; } set { limit = Mathf.Max(0, value); if (limit > 0 && this.value.Length > limit) text = this.value.Substring(0, limit); } }
        public bool readOnly { get; set; }
        public bool shouldActivateOnSelect { get; set; } = true;
        public char asteriskChar { get; set; } = '*';
        public Color selectionColor { get; set; } = new Color(168f / 255f, 206f / 255f, 1f, 192f / 255f);
        public int caretPosition { get; set; }
        public int selectionAnchorPosition { get; set; }
        public int selectionFocusPosition { get; set; }
        public bool isFocused { get { return focused; } }
        public bool wasCanceled { get; private set; }
        public TouchScreenKeyboard touchScreenKeyboard { get { return null; } }
        public OnValidateInput onValidateInput { get; set; }
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

        public string text { get { return value; } set { SetText(value, true); } }
        private void SetText(string input, bool sendCallback)
        {
            // In this stub assigned text skips character validation, while Unity filters each
            // assigned character through it and strips null characters.
            input = input ?? "";
            if (lineType == LineType.SingleLine) input = input.Replace("\n", "").Replace("\t", "");
            if (limit > 0 && input.Length > limit) input = input.Substring(0, limit);
            if (value == input) return;
            value = input;
            caretPosition = selectionAnchorPosition = selectionFocusPosition = Mathf.Min(caretPosition, value.Length);
            if (textComponent != null) textComponent.text = contentType == ContentType.Password || inputType == InputType.Password ? new string(asteriskChar, value.Length) : value;
            if (placeholder != null) placeholder.enabled = value.Length == 0;
            if (sendCallback) onValueChanged.Invoke(value);
        }

        // A typed character, as the engine handles a key press while focused.
        public void AppendText(string input)
        {
            if (readOnly || !focused) return;
            foreach (char ch in input ?? "")
            {
                if (ch == '\n' && lineType != LineType.MultiLineNewline) { OnSubmit(null); return; }
                if (limit > 0 && value.Length >= limit) return;
                char c = onValidateInput != null ? onValidateInput(value, value.Length, ch) : Validate(ch);
                if (c == 0) continue;
                // This stub always adds characters at the end, while Unity inserts them at the
                // caret and replaces any selection.
                caretPosition = value.Length + 1;
                text = value + c;
            }
        }
        private char Validate(char c)
        {
            var v = contentType == ContentType.IntegerNumber || contentType == ContentType.Pin ? CharacterValidation.Integer
                : contentType == ContentType.DecimalNumber ? CharacterValidation.Decimal
                : contentType == ContentType.Alphanumeric ? CharacterValidation.Alphanumeric : characterValidation;
            switch (v)
            {
                // In this stub char.IsDigit also accepts non-ASCII digits, while Unity accepts
                // only '0' to '9'.
                case CharacterValidation.Integer: return char.IsDigit(c) || c == '-' && value.Length == 0 ? c : (char)0;
                case CharacterValidation.Decimal: return char.IsDigit(c) || c == '.' && !value.Contains(".") || c == '-' && value.Length == 0 ? c : (char)0;
                case CharacterValidation.Alphanumeric: return c < 128 && char.IsLetterOrDigit(c) ? c : (char)0;
                // In this stub Name and EmailAddress validation let every character through, while
                // Unity capitalises names and limits email addresses to certain characters.
                default: return c;
            }
        }

        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable()) return;
            focused = true; wasCanceled = false;
            // In this stub focus starts at once with nothing selected, while Unity activates on
            // the next LateUpdate and by default selects all the text.
            caretPosition = selectionAnchorPosition = selectionFocusPosition = value.Length;
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != gameObject) EventSystem.current.SetSelectedGameObject(gameObject);
        }
        public void DeactivateInputField()
        {
            if (!focused) return;
            focused = false;
            onEndEdit.Invoke(value);
        }
        public virtual float preferredWidth { get { return textComponent != null ? textComponent.preferredWidth : 0f; } }
        public virtual float preferredHeight { get { return textComponent != null ? textComponent.preferredHeight : 0f; } }
        public virtual float minWidth { get { return 0f; } }
        public virtual float minHeight { get { return 0f; } }
        public virtual float flexibleWidth { get { return -1f; } }
        public virtual float flexibleHeight { get { return -1f; } }
        public virtual int layoutPriority { get { return 1; } }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public void MoveTextEnd(bool shift) { caretPosition = value.Length; }
        public override void OnSelect(BaseEventData eventData) { base.OnSelect(eventData); if (shouldActivateOnSelect) ActivateInputField(); }
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); base.OnDeselect(eventData); }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) ActivateInputField(); }
        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            if (focused) { string v = value; DeactivateInputField(); onSubmit.Invoke(v); }
            else ActivateInputField();
        }
        public virtual void OnUpdateSelected(BaseEventData eventData)
        {
            if (!focused) return;
            // In this stub Escape keeps the edited text, while Unity by default restores the text
            // the field held when focus began.
            if (Input.GetKeyDown(KeyCode.Escape)) { wasCanceled = true; DeactivateInputField(); return; }
            if (!string.IsNullOrEmpty(Input.inputString)) AppendText(Input.inputString);
            // In this stub Backspace removes the last character, while Unity deletes the selection
            // or the character before the caret.
            if (Input.GetKeyDown(KeyCode.Backspace) && value.Length > 0 && !readOnly) text = value.Substring(0, value.Length - 1);
            if ((Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) && lineType != LineType.MultiLineNewline) OnSubmit(eventData);
        }
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }
        public virtual void Rebuild(CanvasUpdate update) { }
        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }
        /// <summary>
        /// This stub drops focus without raising onEndEdit, while Unity deactivates the field,
        /// which raises it.
        /// </summary>
        protected override void OnDisable() { focused = false; base.OnDisable(); }
        // Nothing scrolls out of view: the first drawn character is always the first one.
        protected int m_DrawStart;
        protected Vector2 ScreenToLocal(Vector2 screen)
        {
            if (textComponent == null) return screen;
            var c = textComponent.canvas;
            var cam = c == null || c.renderMode == RenderMode.ScreenSpaceOverlay ? null : c.worldCamera;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(textComponent.rectTransform, screen, cam, out Vector2 local);
            return local;
        }
        // The index under a local point, by the stand-in Text's metrics (0.6 em a character, 1.15 lines).
        protected int GetCharacterIndexFromPosition(Vector2 pos)
        {
            if (textComponent == null || value.Length == 0) return 0;
            Rect r = textComponent.rectTransform.rect;
            float size = textComponent.fontSize, lineH = size * textComponent.lineSpacing * 1.15f;
            string[] lines = value.Split('\n');
            int row = Mathf.Clamp((int)((r.yMax - pos.y) / lineH), 0, lines.Length - 1), start = 0;
            for (int i = 0; i < row; i++) start += lines[i].Length + 1;
            return start + Mathf.Clamp(Mathf.RoundToInt((pos.x - r.xMin) / (size * 0.6f)), 0, lines[row].Length);
        }
    }
}
