// The code also names FocusedInputFieldType's values as a change: Focused (an input field took the
// focus) and LostFocus (none has it).
namespace Vuplex.WebView
{
    public static class FocusedInputFieldChangeType
    {
        public const FocusedInputFieldType Focused = FocusedInputFieldType.Input;
        public const FocusedInputFieldType LostFocus = FocusedInputFieldType.None;
    }
}
