// Stand-ins for iText 5's parser (see PdfTextExtractor.cs): a line between two points, and a point
// whose coordinates are read by index.
namespace iTextSharp.text.pdf.parser
{
    public class LineSegment
    {
        private readonly Vector _start;
        private readonly Vector _end;

        public LineSegment(Vector start, Vector end)
        {
            _start = start;
            _end = end;
        }

        public Vector GetStartPoint()
        {
            return _start;
        }

        public Vector GetEndPoint()
        {
            return _end;
        }
    }

    public class Vector
    {
        public const int I1 = 0;
        public const int I2 = 1;

        private readonly float[] _values;

        public Vector(float x, float y, float z)
        {
            _values = new[] { x, y, z };
        }

        public float this[int index]
        {
            get { return _values[index]; }
        }
    }
}
