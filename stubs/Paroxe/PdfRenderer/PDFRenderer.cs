// Stands in for Paroxe PDF Renderer's PDFRenderer: draws a page into a texture with PDFium (the
// Docnet.Core package), on white.
using System;
using System.Collections.Generic;
using Docnet.Core.Models;
using UnityEngine;

namespace Paroxe.PdfRenderer
{
    public class PDFRenderer : IDisposable
    {
        private readonly List<IDisposable> opened = new List<IDisposable>();

        public Texture2D RenderPageToTexture(PDFPage page, int width, int height)
        {
            var size = page.Document.GetPageSize(page.PageIndex);
            var reader = page.Document.Open(new PageDimensions(width / (double)size.x));
            opened.Add(reader);
            var pixels = new Color32[width * height];
            using (var pageReader = reader.GetPageReader(page.PageIndex))
            {
                byte[] bgra = pageReader.GetImage();
                int w = pageReader.GetPageWidth(), h = pageReader.GetPageHeight();
                for (int y = 0; y < height; y++)
                {
                    // Texture rows start at the bottom, PDFium's at the top.
                    int sy = Math.Min(h - 1, (height - 1 - y) * h / height);
                    for (int x = 0; x < width; x++)
                    {
                        int i = (sy * w + Math.Min(w - 1, x * w / width)) * 4;
                        int a = bgra[i + 3];
                        pixels[y * width + x] = new Color32(OnWhite(bgra[i + 2], a), OnWhite(bgra[i + 1], a), OnWhite(bgra[i], a), 255);
                    }
                }
            }
            var texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
            texture.SetPixels32(pixels);
            texture.Apply();
            return texture;
        }

        private static byte OnWhite(int c, int a)
        {
            return (byte)((c * a + 255 * (255 - a)) / 255);
        }

        public void Dispose()
        {
            foreach (var d in opened) d.Dispose();
            opened.Clear();
        }
    }
}
