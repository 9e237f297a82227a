// Stand-in for UnityEngine.TouchScreenKeyboard: no on-screen keyboard on this device; one opened keeps its text.
namespace UnityEngine
{
    public class TouchScreenKeyboard
    {
        public enum Status { Visible, Done, Canceled, LostFocus }
        public static bool isSupported { get { return false; } }
        public static bool visible { get { return open != null && open.status == Status.Visible; } }
        public static Rect area { get { return new Rect(0f, 0f, 0f, 0f); } }
        private static TouchScreenKeyboard open;
        public string text { get; set; }
        public bool active { get { return status == Status.Visible; } set { status = value ? Status.Visible : Status.LostFocus; } }
        public Status status { get; set; } = Status.Visible;
        public int characterLimit { get; set; }
        public TouchScreenKeyboardType type { get; private set; }
        public RangeInt selection { get; set; }
        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default, bool autocorrection = true,
            bool multiline = false, bool secure = false, bool alert = false, string textPlaceholder = "", int characterLimit = 0)
        {
            // Autocorrection, multiline, secure, alert and placeholder are ignored, where Unity
            // passes them to the system keyboard. The new keyboard starts Visible and is the one
            // that visible reports.
            return open = new TouchScreenKeyboard { text = text ?? "", type = keyboardType, characterLimit = characterLimit };
        }
    }

    public enum TouchScreenKeyboardType { Default, ASCIICapable, NumbersAndPunctuation, URL, NumberPad, PhonePad, NamePhonePad, EmailAddress, NintendoNetworkAccount, Social, Search, DecimalPad, OneTimeCode }

    public struct RangeInt
    {
        public int start;
        public int length;
        public RangeInt(int start, int length) { this.start = start; this.length = length; }
        public int end { get { return start + length; } }
    }
}
