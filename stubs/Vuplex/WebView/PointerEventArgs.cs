// Stands in for Vuplex 3D WebView's PointerEventArgs (a pointer event on a web view prefab).
using System;
using UnityEngine;

namespace Vuplex.WebView
{
    public class PointerEventArgs : EventArgs
    {
        public Vector2 Point;
    }
}
