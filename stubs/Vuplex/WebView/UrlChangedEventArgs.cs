// Stands in for Vuplex 3D WebView's UrlChangedEventArgs.
using System;

namespace Vuplex.WebView
{
    public class UrlChangedEventArgs : EventArgs
    {
        public readonly string Url;
        public readonly string Type;

        public UrlChangedEventArgs(string url, string type)
        {
            Url = url;
            Type = type;
        }
    }
}
