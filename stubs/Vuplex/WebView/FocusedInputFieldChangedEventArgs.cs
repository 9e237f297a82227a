// Stands in for Vuplex 3D WebView's FocusedInputFieldChangedEventArgs.
using System;

namespace Vuplex.WebView
{
    public class FocusedInputFieldChangedEventArgs : EventArgs
    {
        public readonly FocusedInputFieldType Type;

        public FocusedInputFieldChangedEventArgs(FocusedInputFieldType type)
        {
            Type = type;
        }
    }
}
