// Stands in for Paroxe PDF Renderer's PDFViewer component: keeps where its bytes come from, the
// page to open and the close callback; draws nothing.
using System;
using UnityEngine;

namespace Paroxe.PdfRenderer
{
    public class PDFViewer : MonoBehaviour
    {
        public Component BytesSupplierComponent { get; set; }
        public string BytesSupplierFunctionName { get; set; }
        public int LoadAtPageIndex { get; set; }

        private Action closeCallback;

        public void SetCloseCallback(Action callback)
        {
            closeCallback = callback;
        }
    }
}
