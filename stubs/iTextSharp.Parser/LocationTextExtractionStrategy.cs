// Stand-in for iText 5's parser (see PdfTextExtractor.cs): collects the text of each rendered
// chunk, a new line where a chunk starts below the previous one.
using System.Text;

namespace iTextSharp.text.pdf.parser
{
    public class LocationTextExtractionStrategy
    {
        private readonly StringBuilder _text = new StringBuilder();
        private float? _lastBaseline;

        public virtual void RenderText(TextRenderInfo renderInfo)
        {
            var baseline = renderInfo.GetDescentLine().GetStartPoint()[Vector.I2];
            if (_lastBaseline.HasValue && baseline < _lastBaseline.Value)
                _text.AppendLine();
            _lastBaseline = baseline;
            _text.Append(renderInfo.GetText());
        }

        public virtual string GetResultantText()
        {
            return _text.ToString();
        }
    }
}
