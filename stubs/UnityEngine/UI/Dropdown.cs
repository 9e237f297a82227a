// Stand-in for UnityEngine.UI.Dropdown: a list of options (m_Options, as a prefab sets them) and the chosen index, raising onValueChanged; the caption
// shows the chosen option. Show/Hide only keep whether the list is open.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Dropdown : Selectable, IPointerClickHandler, ISubmitHandler, ICancelHandler
    {
        [System.Serializable]
        public class OptionData
        {
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public OptionData(Sprite image) { this.image = image; }
            public OptionData(string text, Sprite image) { this.text = text; this.image = image; }
            public string text { get; set; }
            public Sprite image { get; set; }
        }
        [System.Serializable] public class DropdownEvent : UnityEvent<int> { }

        private List<OptionData> m_Options = new List<OptionData>();
        private int v;
        public RectTransform template { get; set; }
        public Text captionText { get; set; }
        public Image captionImage { get; set; }
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public bool IsExpanded { get; private set; }
        public List<OptionData> options { get { return m_Options; } set { m_Options = value ?? new List<OptionData>(); RefreshShownValue(); } }
        public int value { get { return v; } set { Set(value, true); } }
        public void SetValueWithoutNotify(int input) { Set(input, false); }
        private void Set(int input, bool sendCallback)
        {
            if (m_Options.Count == 0 || input == v) return;
            v = Mathf.Clamp(input, 0, m_Options.Count - 1);
            RefreshShownValue();
            if (sendCallback) onValueChanged.Invoke(v);
        }
        public void RefreshShownValue()
        {
            // An index past the options (left when the options setter shrinks the list) gives a
            // blank caption; Unity clamps it to the last option.
            var d = v >= 0 && v < m_Options.Count ? m_Options[v] : new OptionData();
            if (captionText != null) captionText.text = d.text ?? "";
            if (captionImage != null) { captionImage.sprite = d.image; captionImage.enabled = d.image != null; }
        }
        public void AddOptions(List<OptionData> options) { m_Options.AddRange(options); RefreshShownValue(); }
        public void AddOptions(List<string> options) { foreach (var s in options) m_Options.Add(new OptionData(s)); RefreshShownValue(); }
        public void AddOptions(List<Sprite> options) { foreach (var s in options) m_Options.Add(new OptionData(s)); RefreshShownValue(); }
        public void ClearOptions() { m_Options.Clear(); v = 0; RefreshShownValue(); }
        public void Show() { if (IsActive() && IsInteractable()) IsExpanded = true; }
        public void Hide() { IsExpanded = false; }
        public virtual void OnPointerClick(PointerEventData eventData) { Show(); }
        public virtual void OnSubmit(BaseEventData eventData) { Show(); }
        public virtual void OnCancel(BaseEventData eventData) { Hide(); }
    }
}
