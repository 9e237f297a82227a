// Stands in for Vuplex 3D WebView's ProgressChangedEventArgs.
using System;

namespace Vuplex.WebView
{
    public class ProgressChangedEventArgs : EventArgs
    {
        public readonly ProgressChangeType Type;
        public readonly float Progress;

        public ProgressChangedEventArgs(ProgressChangeType type, float progress)
        {
            Type = type;
            Progress = progress;
        }
    }
}
