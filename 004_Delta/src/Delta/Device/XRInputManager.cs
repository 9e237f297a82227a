/*
 * Each Update polls the left- and right-handed devices and keeps one DeviceState per device slot,
 * holding this frame's and last frame's button flags plus stick and motion values. The public
 * getters only read these snapshots. Down and Up come from comparing now with prev, so each stays
 * true from the Update that saw the change until the next Update, and anything read before the
 * first Update gives false or zero.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR;

namespace Delta.Device
{
    /// <summary>
    /// Reads the XR controllers of each hand role once a frame and tells presses (Down: pressed this
    /// frame, Up: released this frame), stick and motion values. index picks one of the devices of
    /// a role. Instance stays null until one is placed in the scene.
    /// </summary>
    public class XRInputManager : MonoBehaviour
    {
        public static XRInputManager Instance { get; private set; }

        private enum Button { Trigger, Menu, Primary, PadStick, Count }

        private class DeviceState
        {
            public bool[] now = new bool[(int)Button.Count];
            public bool[] prev = new bool[(int)Button.Count];
            public Vector2 stick;
            public Vector3 velocity;
            public Vector3 angularVelocity;
        }

        /// <summary>
        /// The order must match the Button enum, because Update indexes this array with the same b
        /// it uses for now and prev: Trigger, Menu, Primary, then PadStick as the primary 2D axis
        /// click.
        /// </summary>
        private static readonly InputFeatureUsage<bool>[] buttonUsages =
        {
            CommonUsages.triggerButton, CommonUsages.menuButton, CommonUsages.primaryButton, CommonUsages.primary2DAxisClick
        };

        private readonly Dictionary<InputDeviceRole, List<DeviceState>> states = new Dictionary<InputDeviceRole, List<DeviceState>>();
        private readonly List<InputDevice> devices = new List<InputDevice>();

        void Awake()
        {
            // The last instance to wake becomes Instance; OnDestroy clears it only if it still
            // points to that object, so destroying an older instance leaves a newer one in place.
            Instance = this;
        }

        void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        void Update()
        {
            foreach (var role in new[] { InputDeviceRole.LeftHanded, InputDeviceRole.RightHanded })
            {
                // The shared devices list is refilled for each role, so inside this loop it only
                // holds the current role's devices.
                InputDevices.GetDevicesWithRole(role, devices);
                if (!states.TryGetValue(role, out var list))
                {
                    states[role] = list = new List<DeviceState>();
                }
                // Slots are added but never removed: when a device goes away its slot stays and
                // reads default(InputDevice), whose feature reads fail, so its buttons drop to
                // false.
                while (list.Count < devices.Count)
                {
                    list.Add(new DeviceState());
                }
                for (int i = 0; i < list.Count; i++)
                {
                    var state = list[i];
                    var device = i < devices.Count ? devices[i] : default(InputDevice);
                    for (int b = 0; b < (int)Button.Count; b++)
                    {
                        // prev is copied before now is overwritten. For example, a trigger held
                        // last frame and released now gives now false and prev true, so
                        // GetTriggerUp is true until the next Update.
                        state.prev[b] = state.now[b];
                        state.now[b] = device.TryGetFeatureValue(buttonUsages[b], out bool pressed) && pressed;
                    }
                    device.TryGetFeatureValue(CommonUsages.primary2DAxis, out state.stick);
                    device.TryGetFeatureValue(CommonUsages.deviceVelocity, out state.velocity);
                    device.TryGetFeatureValue(CommonUsages.deviceAngularVelocity, out state.angularVelocity);
                }
            }
        }

        private DeviceState State(InputDeviceRole role, int index)
        {
            // An unknown role, or an index past the last slot, gives null, and the getters turn
            // that into false or a zero vector.
            return states.TryGetValue(role, out var list) && index < list.Count ? list[index] : null;
        }

        private bool Down(InputDeviceRole role, int index, Button button)
        {
            var state = State(role, index);
            return state != null && state.now[(int)button] && !state.prev[(int)button];
        }

        private bool Up(InputDeviceRole role, int index, Button button)
        {
            var state = State(role, index);
            return state != null && !state.now[(int)button] && state.prev[(int)button];
        }

        public bool GetTriggerDown(InputDeviceRole role, int index = 0) { return Down(role, index, Button.Trigger); }
        public bool GetTriggerUp(InputDeviceRole role, int index = 0) { return Up(role, index, Button.Trigger); }
        public bool GetDeviceMenuDown(InputDeviceRole role, int index = 0) { return Down(role, index, Button.Menu); }
        public bool GetPrimaryDown(InputDeviceRole role, int index = 0) { return Down(role, index, Button.Primary); }
        public bool GetPrimaryUp(InputDeviceRole role, int index = 0) { return Up(role, index, Button.Primary); }
        public bool GetPadStickDown(InputDeviceRole role, int index = 0) { return Down(role, index, Button.PadStick); }
        public bool GetPadStickUp(InputDeviceRole role, int index = 0) { return Up(role, index, Button.PadStick); }
        public Vector2 GetPadStickValue(InputDeviceRole role, int index = 0) { return State(role, index)?.stick ?? Vector2.zero; }
        public Vector3 GetVelocity(InputDeviceRole role, int index = 0) { return State(role, index)?.velocity ?? Vector3.zero; }
        public Vector3 GetAngularVelocity(InputDeviceRole role, int index = 0) { return State(role, index)?.angularVelocity ?? Vector3.zero; }
    }
}
