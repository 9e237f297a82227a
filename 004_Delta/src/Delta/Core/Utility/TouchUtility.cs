/*
 * Gives one touch API over real touches on a device and over mouse and keyboard emulation in the
 * Unity editor. On a device, each getter reads Input.GetTouch. In the editor, the mouse acts as a
 * touch, and holding Left Ctrl turns on an emulated finger at index 0, kept in touchInfo0_. Update
 * refreshes that finger, and the non-raw getters return it. Update must run every frame before the
 * getters for the finger to follow the mouse. The raw flag bypasses the finger and reads the mouse
 * directly, which Update itself relies on.
 */
using UnityEngine;

namespace Delta.Core.Utility
{
    public class TouchUtility
    {
        public enum TouchState
        {
            /// <summary>
            /// A value of 99 keeps None clear of the TouchPhase values, so the other members can be
            /// cast straight from Touch.phase.
            /// </summary>
            None = 99,
            Began = (int)TouchPhase.Began,
            Moved = (int)TouchPhase.Moved,
            Stationary = (int)TouchPhase.Stationary,
            Ended = (int)TouchPhase.Ended,
            Canceled = (int)TouchPhase.Canceled
        }

        public struct TouchInfo
        {
            public TouchState state;
            public Vector3 position;
            public Vector3 basePosition;
            public Vector3 deltaPosition;

            public TouchInfo(TouchState state, Vector3 position, Vector3 deltaPosition)
            {
                this.state = state;
                this.position = position;
                // basePosition starts equal to position and is the anchor that Update mirrors
                // around.
                this.basePosition = position;
                this.deltaPosition = deltaPosition;
            }
        }

        private static TouchInfo touchInfo0_ = new TouchInfo(TouchState.None, Vector3.zero, Vector3.zero);
        private static TouchInfo touchInfo1_ = new TouchInfo(TouchState.None, Vector3.zero, Vector3.zero);

        public static void Update()
        {
            // 1 finger
            if (Application.isEditor)
            {
                bool left_ctrl_press = Input.GetKey(KeyCode.LeftControl);
                bool left_shift_press = Input.GetKey(KeyCode.LeftShift);

                if (left_ctrl_press)
                {
                    if (touchInfo0_.state == TouchState.None)
                    {
                        // The emulated finger starts only while Ctrl is held and the mouse reports
                        // a state. It is set to Moved rather than Began, and its anchor is
                        // captured at the current mouse position.
                        touchInfo0_.state = GetTouchState(0, true);

                        if (touchInfo0_.state != TouchState.None)
                        {
                            touchInfo0_.state = TouchState.Moved;
                            touchInfo0_.position = GetTouchPosition(0, true);
                            touchInfo0_.basePosition = touchInfo0_.position;
                            touchInfo0_.deltaPosition = Vector3.zero;
                        }
                    }
                }

                if (left_ctrl_press)
                {
                    if (touchInfo0_.state != TouchState.None)
                    {
                        Vector3 p = GetTouchPosition(0, true);

                        if (left_shift_press)
                        {
                            // Shift mirrors the mouse around the anchor to give a second finger
                            // for pinches: an anchor of (100,100) and a mouse at (130,90) give
                            // (70,110), and the delta is negated. Without Shift, base + (p − base)
                            // is simply p.
                            touchInfo0_.position = touchInfo0_.basePosition - (p - touchInfo0_.basePosition);
                            touchInfo0_.deltaPosition = GetTouchDeltaPosition(0, true) * -1.0f;
                        }
                        else
                        {
                            touchInfo0_.position = touchInfo0_.basePosition + (p - touchInfo0_.basePosition);
                            touchInfo0_.deltaPosition = GetTouchDeltaPosition(0, true);
                        }                            
                    }
                }
                else
                {
                    // Releasing Ctrl clears the finger, so the next Ctrl press captures a new
                    // anchor.
                    touchInfo0_.state = TouchState.None;
                    touchInfo0_.deltaPosition = Vector3.zero;
                }
            }
        }

        public static int GetTouchCount()
        {
            if (Application.isEditor)
            {
                // In the editor, Ctrl counts as one touch and any left-button frame counts as
                // another. Ctrl plus a held button therefore reports 2 touches, matching the
                // emulated finger and the mouse.
                int n = 0;
                bool left_ctrl_press = Input.GetKey(KeyCode.LeftControl);

                if (left_ctrl_press)
                {
                    n++;
                }

                if (Input.GetMouseButtonDown(0))
                {
                    n++;
                }
                else if (Input.GetMouseButton(0))
                {
                    n++;
                }
                else if (Input.GetMouseButtonUp(0))
                {
                    n++;
                }
                return n;
            }
            else
            {
                return Input.touchCount;
            }
        }

        public static TouchState GetTouchState(int index = 0, bool raw = false)
        {
            if (Application.isEditor)
            {
                // Index 0 with Ctrl held returns the emulated finger. Every other editor query,
                // whatever its index, reads the left mouse button.
                if (!raw && index == 0 && Input.GetKey(KeyCode.LeftControl))
                {
                    return touchInfo0_.state;
                }

                if (Input.GetMouseButtonDown(0))
                {
                    return TouchState.Began;
                }
                else if (Input.GetMouseButton(0))
                {
                    return TouchState.Moved;
                }
                else if (Input.GetMouseButtonUp(0))
                {
                    return TouchState.Ended;
                }
            }
            else
            {
                // Indices at or past Input.touchCount fall through to None, and the position and
                // delta getters likewise return zero for them.
                if (index < Input.touchCount)
                {
                    return (TouchState)Input.GetTouch(index).phase;
                }
            }
            return TouchState.None;
        }

        public static Vector3 GetTouchPosition(int index, bool raw = false)
        {
            if (Application.isEditor)
            {
                if (!raw && index == 0 && Input.GetKey(KeyCode.LeftControl))
                {
                    return touchInfo0_.position;
                }

                if (GetTouchState(index, raw) != TouchState.None)
                {
                    return Input.mousePosition;
                }
            }
            else
            {
                if (index < Input.touchCount)
                {
                    Touch t = Input.GetTouch(index);
                    return new Vector3(t.position.x, t.position.y, 0);
                }
            }
            return Vector3.zero;
        }

        public static Vector3 GetTouchDeltaPosition(int index = 0, bool raw = false)
        {
            if (Application.isEditor)
            {
                if (!raw && index == 0 && Input.GetKey(KeyCode.LeftControl))
                {
                    return touchInfo0_.deltaPosition;
                }

                if (GetTouchState(index, raw) != TouchState.None)
                {
                    // The Mouse X and Mouse Y axis values are multiplied by 35 to give the delta.
                    return new Vector3(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"), 0) * 35.0f;
                }
            }
            else
            {
                if (index < Input.touchCount)
                {
                    return Input.GetTouch(index).deltaPosition;
                }
            }
            return Vector3.zero;
        }
    }
}
