using UnityEngine;
using UnityStandardAssets.CrossPlatformInput;

namespace Delta.Device
{
    /// <summary>
    /// On-screen stick: the offset of the drag point from startPos, over movementRange pixels,
    /// feeds the "Horizontal" and "Vertical" cross-platform axes (each -1..1) that the move
    /// controllers read. While insideJoystick is false a drag keeps the previous direction.
    /// </summary>
    public class SmartphoneJoystick : MonoBehaviour
    {
        [SerializeField]
        private float movementRange = 100f;
        [SerializeField]
        private string horizontalAxisName = "Horizontal";
        [SerializeField]
        private string verticalAxisName = "Vertical";

        /// <summary>Screen point the stick is centred on; moved to each new touch by the controllers.</summary>
        public Vector2 startPos;
        /// <summary>The stick's resting screen point, where startPos goes back on release.</summary>
        public Vector2 initPos;
        public bool insideJoystick;

        private CrossPlatformInputManager.VirtualAxis horizontalAxis;
        private CrossPlatformInputManager.VirtualAxis verticalAxis;

        void Awake()
        {
            initPos = startPos = transform.position;
        }

        void OnEnable()
        {
            horizontalAxis = new CrossPlatformInputManager.VirtualAxis(horizontalAxisName);
            CrossPlatformInputManager.RegisterVirtualAxis(horizontalAxis);
            verticalAxis = new CrossPlatformInputManager.VirtualAxis(verticalAxisName);
            CrossPlatformInputManager.RegisterVirtualAxis(verticalAxis);
        }

        void OnDisable()
        {
            horizontalAxis.Remove();
            verticalAxis.Remove();
        }

        public void OnPointerDown()
        {
            UpdateAxes(Vector2.zero);
        }

        public void OnDrag(Vector2 position)
        {
            if (!insideJoystick)
            {
                return;
            }
            var offset = Vector2.ClampMagnitude(position - startPos, movementRange);
            transform.position = startPos + offset;
            UpdateAxes(offset / movementRange);
        }

        public void OnPointerUp()
        {
            transform.position = startPos = initPos;
            UpdateAxes(Vector2.zero);
        }

        private void UpdateAxes(Vector2 value)
        {
            horizontalAxis.Update(value.x);
            verticalAxis.Update(value.y);
        }
    }
}
