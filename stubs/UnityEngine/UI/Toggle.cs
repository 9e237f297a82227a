// Stand-in for UnityEngine.UI.Toggle: an on/off value that raises onValueChanged and keeps its group's rule.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler, ICanvasElement
    {
        [System.Serializable] public class ToggleEvent : UnityEvent<bool> { }
        private bool on;
        private ToggleGroup grp;
        public Graphic graphic { get; set; }
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
        public ToggleGroup group
        {
            get { return grp; }
            set { grp?.UnregisterToggle(this); grp = value; if (grp != null && isActiveAndEnabled) { grp.RegisterToggle(this); if (on) grp.NotifyToggleOn(this); } }
        }
        public bool isOn { get { return on; } set { Set(value, true); } }
        public void SetIsOnWithoutNotify(bool value) { Set(value, false); }

        private void Set(bool value, bool sendCallback)
        {
            if (on == value) return;
            on = value;
            if (grp != null && grp.isActiveAndEnabled && IsActive())
            {
                if (on || (!grp.AnyTogglesOn() && !grp.allowSwitchOff)) { on = true; grp.NotifyToggleOn(this, sendCallback); }
            }
            // The graphic's alpha jumps straight to 1 or 0, unlike Unity, which fades it over a
            // short time unless the toggle transition is None.
            if (graphic != null) graphic.canvasRenderer.SetAlpha(on ? 1f : 0f);
            if (sendCallback) onValueChanged.Invoke(on);
        }
        protected override void OnEnable() { base.OnEnable(); if (grp != null) { grp.RegisterToggle(this); if (on) grp.NotifyToggleOn(this); } }
        protected override void OnDisable() { grp?.UnregisterToggle(this); base.OnDisable(); }
        private void InternalToggle() { if (IsActive() && IsInteractable()) isOn = !isOn; }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) InternalToggle(); }
        public virtual void OnSubmit(BaseEventData eventData) { InternalToggle(); }
        public virtual void Rebuild(CanvasUpdate executing) { }
        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }
    }
}
