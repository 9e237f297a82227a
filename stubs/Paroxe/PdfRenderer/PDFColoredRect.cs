// Stands in for Paroxe PDF Renderer's PDFColoredRect (a coloured area drawn behind a page).
namespace Paroxe.PdfRenderer
{
    public struct PDFColoredRect
    {
    }
}
