// Stands in for Paroxe PDF Renderer's PDFDocument: page count and sizes read from the PDF bytes by
// PDFium (the Docnet.Core package).
using System;
using System.IO;
using Docnet.Core;
using Docnet.Core.Models;
using Docnet.Core.Readers;
using UnityEngine;

namespace Paroxe.PdfRenderer
{
    public class PDFDocument : IDisposable
    {
        private readonly IDocReader reader;

        public PDFDocument(byte[] buffer) : this(buffer, "")
        {
        }

        public PDFDocument(string filePath) : this(File.ReadAllBytes(filePath), "")
        {
        }

        public PDFDocument(byte[] buffer, string password)
        {
            Bytes = buffer;
            Password = password;
            try
            {
                reader = Open(new PageDimensions(1.0));
            }
            catch (Exception e)
            {
                Debug.LogWarning("PDFDocument: " + e.Message);
            }
        }

        internal byte[] Bytes { get; }
        internal string Password { get; }

        public bool IsValid
        {
            get { return reader != null; }
        }

        public int GetPageCount()
        {
            return reader == null ? 0 : reader.GetPageCount();
        }

        /// <summary>The page's size in points.</summary>
        public Vector2 GetPageSize(int pageIndex)
        {
            using (var page = reader.GetPageReader(pageIndex))
            {
                return new Vector2(page.GetPageWidth(), page.GetPageHeight());
            }
        }

        public PDFPage GetPage(int index)
        {
            return new PDFPage(this, index);
        }

        internal IDocReader Open(PageDimensions dimensions)
        {
            return string.IsNullOrEmpty(Password)
                ? DocLib.Instance.GetDocReader(Bytes, dimensions)
                : DocLib.Instance.GetDocReader(Bytes, Password, dimensions);
        }

        public void Dispose()
        {
            reader?.Dispose();
        }
    }
}
