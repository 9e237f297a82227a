#region

using Delta.Core.Utility;

#endregion

namespace VRUIParts {
    /// <summary>
    /// What the keys press: the scene's one VR keyboard.
    /// </summary>
    public static class Keyboard {
        private static UI_Keyboard Current => SingletonMonoBehaviour<UI_Keyboard>.Instance;

        public static void Backspace() => Current.Backspace();
        public static void Enter() => Current.Enter();
        public static void InactiveKeyboard() => Current.InactiveKeyboard();
    }
}
