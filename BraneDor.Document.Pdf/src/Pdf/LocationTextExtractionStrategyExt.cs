/*
 * Extends iText's location-based text extraction to search each text chunk of a page for a target
 * string while the page is parsed. Every hit is recorded in LabelPositions as a rectangle together
 * with its page.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using iTextSharp.text;
using iTextSharp.text.pdf.parser;

namespace BraneDor.Document.Pdf
{
    public class LocationTextExtractionStrategyExt : LocationTextExtractionStrategy
    {
        /// <summary>
        /// The parser callback carries no page number, so it is supplied at construction and copied
        /// into each hit.
        /// </summary>
        private readonly int _page;

        public LocationTextExtractionStrategyExt(string textToSearchFor, int page, CompareOptions compareOptions = CompareOptions.None)
        {
            TextToSearchFor = textToSearchFor;
            CompareOptions = compareOptions;
            _page = page;
        }

        public string TextToSearchFor { get; set; }

        public CompareOptions CompareOptions { get; set; }

        public readonly List<LabelPositionHelper> LabelPositions = new List<LabelPositionHelper>();

        public override void RenderText(TextRenderInfo renderInfo)
        {
            // The base call keeps the normal location collection working. The search sees one
            // chunk at a time, so text split across chunks is not found, and only the first match
            // in a chunk is recorded.
            base.RenderText(renderInfo);
            var currentChunk = renderInfo.GetText();
            var idx = CultureInfo.CurrentCulture.CompareInfo.IndexOf(currentChunk, TextToSearchFor, CompareOptions);
            if (idx < 0) return;
            var charRenders =
                renderInfo.GetCharacterRenderInfos()
                    .Skip(idx)
                    .Take(TextToSearchFor.Length)
                    .ToList();
            var first = charRenders.First();
            var last = charRenders.Last();

            // Bottom-left comes from the descent line of the first matched character, and
            // top-right from the ascent line of the last one. For example, (100, 698) and (160,
            // 712) give a rectangle spanning x 100–160 and y 698–712.
            var bottomLeft = first.GetDescentLine().GetStartPoint();
            var topRight = last.GetAscentLine().GetEndPoint();
            var rect = new Rectangle(
                bottomLeft[Vector.I1],
                bottomLeft[Vector.I2],
                topRight[Vector.I1],
                topRight[Vector.I2]
                );

            LabelPositions.Add(new LabelPositionHelper(rect, TextToSearchFor, _page));
        }
    }
}
