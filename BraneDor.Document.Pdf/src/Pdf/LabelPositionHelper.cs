/*
 * Holds one search hit: the text found, its bounding rectangle in page coordinates, and its page
 * number.
 */
using iTextSharp.text;

namespace BraneDor.Document.Pdf
{
    public class LabelPositionHelper
    {
        public LabelPositionHelper(Rectangle rect, string text, int page)
        {
            Rect = rect;
            Text = text;
            Page = page;
        }

        public Rectangle Rect { get; set; }

        public string Text { get; set; }

        public int Page { get; set; }
    }
}
