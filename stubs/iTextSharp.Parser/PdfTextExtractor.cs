// Stand-in for the text parser of iText 5 (iTextSharp.text.pdf.parser), which the served port of
// iText 4 (iTextSharp.LGPLv2.Core) lacks: only the members that BraneDor.Document.Pdf calls. PdfPig
// reads the page and gives its letters with their boxes; each text-showing operation of the page
// becomes one TextRenderInfo, handed to the strategy in the order of the page's content.
using System.Linq;
using UglyToad.PdfPig.Content;

namespace iTextSharp.text.pdf.parser
{
    public static class PdfTextExtractor
    {
        public static string GetTextFromPage(PdfReader reader, int pageNumber, LocationTextExtractionStrategy strategy)
        {
            var file = reader.SafeFile;
            file.ReOpen();
            var bytes = new byte[file.Length];
            try
            {
                file.Seek(0);
                file.ReadFully(bytes);
            }
            finally
            {
                file.Close();
            }

            using (var document = UglyToad.PdfPig.PdfDocument.Open(bytes))
            {
                foreach (var chunk in document.GetPage(pageNumber).Letters.GroupBy(letter => letter.TextSequence))
                    strategy.RenderText(new TextRenderInfo(chunk.ToList()));
            }

            return strategy.GetResultantText();
        }
    }
}
