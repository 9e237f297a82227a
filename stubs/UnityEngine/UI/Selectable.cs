// Stand-in for UnityEngine.UI.Selectable: interactable state and transition settings; the pointer and selection
// handlers track the state (highlighted, pressed, selected) and apply the colour tint at once.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }
        protected enum SelectionState { Normal, Highlighted, Pressed, Selected, Disabled }
        private static readonly List<Selectable> all = new List<Selectable>();

        private bool interact = true, pointerInside, pointerDown, hasSelection;
        public Navigation navigation { get; set; } = Navigation.defaultNavigation;
        public Transition transition { get; set; } = Transition.ColorTint;
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
        public AnimationTriggers animationTriggers { get; set; } = new AnimationTriggers();
        public Graphic targetGraphic { get; set; }
        public Image image { get { return targetGraphic as Image; } set { targetGraphic = value; } }
        public Animator animator { get { return GetComponent<Animator>(); } }
        /// <summary>
        /// Turning it off keeps the EventSystem selection here; Unity clears that selection when
        /// this object is the one selected.
        /// </summary>
        public bool interactable { get { return interact; } set { interact = value; Apply(); } }

        protected override void Awake() { if (targetGraphic == null) targetGraphic = GetComponent<Graphic>(); }
        protected override void OnEnable() { if (!all.Contains(this)) all.Add(this); Apply(); }
        /// <summary>
        /// Here hasSelection stays set and the tint is left as it is; Unity's disable also clears
        /// the selection flag and sets the normal state at once.
        /// </summary>
        protected override void OnDisable() { all.Remove(this); pointerInside = pointerDown = false; }

        public virtual bool IsInteractable()
        {
            if (!interact) return false;
            for (var t = transform; t != null; t = t.parent)
            {
                var g = t.GetComponent<CanvasGroup>();
                if (g != null && g.enabled && !g.interactable) return false;
                if (g != null && g.enabled && g.ignoreParentGroups) break;
            }
            return true;
        }
        protected SelectionState currentSelectionState
        {
            get
            {
                if (!IsInteractable()) return SelectionState.Disabled;
                if (pointerDown) return SelectionState.Pressed;
                if (hasSelection) return SelectionState.Selected;
                return pointerInside ? SelectionState.Highlighted : SelectionState.Normal;
            }
        }
        protected bool IsHighlighted() { return IsInteractable() && pointerInside && !pointerDown; }
        protected bool IsPressed() { return IsInteractable() && pointerInside && pointerDown; }
        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
            // SpriteSwap and Animation do nothing here; for them Unity swaps the Image's sprite or
            // sets the animator trigger.
            if (transition != Transition.ColorTint || targetGraphic == null) return;
            var c = colors;
            Color tint = state == SelectionState.Disabled ? c.disabledColor : state == SelectionState.Pressed ? c.pressedColor
                : state == SelectionState.Selected ? c.selectedColor : state == SelectionState.Highlighted ? c.highlightedColor : c.normalColor;
            targetGraphic.CrossFadeColor(tint * c.colorMultiplier, instant ? 0f : c.fadeDuration, true, true);
        }
        /// <summary>
        /// Unity fades pointer and selection changes over fadeDuration and switches instantly only
        /// on enable; here every change is instant.
        /// </summary>
        private void Apply() { if (gameObject != null && gameObject.activeInHierarchy) DoStateTransition(currentSelectionState, true); }

        public virtual void Select()
        {
            if (EventSystem.current == null || EventSystem.current.alreadySelecting) return;
            EventSystem.current.SetSelectedGameObject(gameObject);
        }
        /// <summary>
        /// These return the explicit targets in any mode; Unity returns them only in Explicit mode
        /// and otherwise searches the selectables by direction, so the default Automatic mode finds
        /// nothing here.
        /// </summary>
        public virtual Selectable FindSelectableOnLeft() { return navigation.selectOnLeft; }
        public virtual Selectable FindSelectableOnRight() { return navigation.selectOnRight; }
        public virtual Selectable FindSelectableOnUp() { return navigation.selectOnUp; }
        public virtual Selectable FindSelectableOnDown() { return navigation.selectOnDown; }
        public virtual void OnMove(AxisEventData eventData)
        {
            var next = eventData.moveDir == MoveDirection.Left ? FindSelectableOnLeft() : eventData.moveDir == MoveDirection.Right ? FindSelectableOnRight()
                : eventData.moveDir == MoveDirection.Up ? FindSelectableOnUp() : eventData.moveDir == MoveDirection.Down ? FindSelectableOnDown() : null;
            if (next != null && next.IsActive()) { eventData.selectedObject = next.gameObject; eventData.Use(); }
        }
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable() && navigation.mode != Navigation.Mode.None && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            pointerDown = true; Apply();
        }
        public virtual void OnPointerUp(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) { pointerDown = false; Apply(); } }
        public virtual void OnPointerEnter(PointerEventData eventData) { pointerInside = true; Apply(); }
        public virtual void OnPointerExit(PointerEventData eventData) { pointerInside = false; Apply(); }
        public virtual void OnSelect(BaseEventData eventData) { hasSelection = true; Apply(); }
        public virtual void OnDeselect(BaseEventData eventData) { hasSelection = false; Apply(); }
    }

    [System.Serializable]
    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color selectedColor { get; set; }
        public Color disabledColor { get; set; }
        public float colorMultiplier { get; set; }
        public float fadeDuration { get; set; }
        public static ColorBlock defaultColorBlock
        {
            get
            {
                return new ColorBlock
                {
                    normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f), pressedColor = new Color(0.78f, 0.78f, 0.78f, 1f),
                    selectedColor = new Color(0.96f, 0.96f, 0.96f, 1f), disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f), colorMultiplier = 1f, fadeDuration = 0.1f
                };
            }
        }
    }

    [System.Serializable]
    public struct Navigation
    {
        [System.Flags] public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode { get; set; }
        public Selectable selectOnUp { get; set; }
        public Selectable selectOnDown { get; set; }
        public Selectable selectOnLeft { get; set; }
        public Selectable selectOnRight { get; set; }
        public static Navigation defaultNavigation { get { return new Navigation { mode = Mode.Automatic }; } }
    }

    [System.Serializable]
    public class AnimationTriggers
    {
        public string normalTrigger { get; set; } = "Normal";
        public string highlightedTrigger { get; set; } = "Highlighted";
        public string pressedTrigger { get; set; } = "Pressed";
        public string disabledTrigger { get; set; } = "Disabled";
    }
}
