// Stands in for Vuplex 3D WebView's demo HardwareKeyboardListener: turns the characters typed on the
// physical keyboard each frame into key down and key up events, with the modifier keys held.
using System;
using UnityEngine;

namespace Vuplex.WebView.Demos {

public class HardwareKeyboardListener : MonoBehaviour {

    public event EventHandler<KeyboardInputEventArgs> KeyDownReceived;
    public event EventHandler<KeyboardInputEventArgs> KeyUpReceived;

    public static HardwareKeyboardListener Instantiate() {
        return new GameObject("HardwareKeyboardListener").AddComponent<HardwareKeyboardListener>();
    }

    void Update() {
        var modifiers = KeyModifier.None;
        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) modifiers |= KeyModifier.Shift;
        if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) modifiers |= KeyModifier.Control;
        if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt)) modifiers |= KeyModifier.Alt;
        foreach (var c in Input.inputString) {
            var value = c == '\b' ? "Backspace" : c == '\n' || c == '\r' ? "Enter" : c.ToString();
            KeyDownReceived?.Invoke(this, new KeyboardInputEventArgs(value, modifiers));
            KeyUpReceived?.Invoke(this, new KeyboardInputEventArgs(value, modifiers));
        }
    }
}
}
