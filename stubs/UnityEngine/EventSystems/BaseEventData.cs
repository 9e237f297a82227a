// Stand-in for UnityEngine.EventSystems.BaseEventData / AbstractEventData / AxisEventData.
namespace UnityEngine.EventSystems
{
    public abstract class AbstractEventData
    {
        protected bool m_Used;
        public virtual bool used { get { return m_Used; } }
        public virtual void Use() { m_Used = true; }
        public virtual void Reset() { m_Used = false; }
    }

    public class BaseEventData : AbstractEventData
    {
        private readonly EventSystem system;
        public BaseEventData(EventSystem eventSystem) { system = eventSystem; }
        /// <summary>
        /// With a null EventSystem these give null and setting does nothing, unlike Unity, which
        /// throws.
        /// </summary>
        public BaseInputModule currentInputModule { get { return system != null ? system.currentInputModule : null; } }
        public GameObject selectedObject { get { return system != null ? system.currentSelectedGameObject : null; } set { system?.SetSelectedGameObject(value, this); } }
    }

    public class AxisEventData : BaseEventData
    {
        public AxisEventData(EventSystem eventSystem) : base(eventSystem) { }
        public MoveDirection moveDir { get; set; }
    }

    public enum MoveDirection { Left, Up, Right, Down, None }
}
