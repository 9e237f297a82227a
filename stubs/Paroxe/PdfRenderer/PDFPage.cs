// Stands in for Paroxe PDF Renderer's PDFPage: one page of a PDFDocument.
namespace Paroxe.PdfRenderer
{
    public class PDFPage
    {
        public PDFPage(PDFDocument document, int pageIndex)
        {
            Document = document;
            PageIndex = pageIndex;
        }

        public PDFDocument Document { get; }
        public int PageIndex { get; }
    }
}
