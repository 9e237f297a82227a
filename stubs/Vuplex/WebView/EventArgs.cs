// Stands in for Vuplex 3D WebView's EventArgs<T>: event arguments carrying one value.
using System;

namespace Vuplex.WebView
{
    public class EventArgs<T> : EventArgs
    {
        public readonly T Value;

        public EventArgs(T value)
        {
            Value = value;
        }
    }
}
