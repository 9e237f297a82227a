/*
 * Supplies, for a given PDFPage, a list of colored rectangles for that page's background.
 */
using System.Collections.Generic;

namespace Paroxe.PdfRenderer
{
    public interface IPDFColoredRectListProvider
    {
        IList<PDFColoredRect> GetBackgroundColoredRectList(PDFPage page);
    }
}
