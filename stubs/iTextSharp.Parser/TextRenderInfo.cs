// Stand-in for iText 5's parser (see PdfTextExtractor.cs): the text of one text-showing operation,
// its letters one by one, and the lines along the bottom and top of its glyph boxes (PdfPig's
// loose glyph rectangles, which run from the font's descent to its ascent).
using System.Collections.Generic;
using System.Linq;
using UglyToad.PdfPig.Content;

namespace iTextSharp.text.pdf.parser
{
    public class TextRenderInfo
    {
        private readonly IList<Letter> _letters;

        public TextRenderInfo(IList<Letter> letters)
        {
            _letters = letters;
        }

        public string GetText()
        {
            return string.Concat(_letters.Select(letter => letter.Value));
        }

        public IList<TextRenderInfo> GetCharacterRenderInfos()
        {
            return _letters.Select(letter => new TextRenderInfo(new[] { letter })).ToList();
        }

        public LineSegment GetDescentLine()
        {
            return Line(_letters.Min(letter => letter.GlyphRectangleLoose.Bottom));
        }

        public LineSegment GetAscentLine()
        {
            return Line(_letters.Max(letter => letter.GlyphRectangleLoose.Top));
        }

        private LineSegment Line(double y)
        {
            return new LineSegment(new Vector((float)_letters.First().GlyphRectangleLoose.Left, (float)y, 1),
                                   new Vector((float)_letters.Last().GlyphRectangleLoose.Right, (float)y, 1));
        }
    }
}
