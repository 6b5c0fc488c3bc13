/*
 * Holds a label line's font as four XML attribute strings and turns them into a System.Drawing
 * Font on demand; only name, size and style reach GetFont.
 */
namespace BraneDor.SignaturePolicy.Xml
{
    using System;
    using System.Drawing;
    using System.Globalization;
    using System.Xml.Serialization;
    using BraneDor.Extensions;

    /// <summary>
    /// &lt;Font name size style color&gt; of a label line; size in points.
    /// </summary>
    [Serializable]
    [XmlType(AnonymousType = true)]
    public class SignatureLabelFont : ISignatureLabelFont
    {
        public SignatureLabelFont()
        {
            Name = "Arial";
            // These defaults stay whenever the XML omits an attribute, since the serializer sets
            // only the attributes it finds.
            Size = "10";
            Style = "Regular";
        }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("size")]
        public string Size { get; set; }

        [XmlAttribute("style")]
        public string Style { get; set; }

        [XmlAttribute("color")]
        public string Color { get; set; }

        public Font GetFont()
        {
            // Invariant culture makes "10.5" parse the same whatever the thread culture is; a null
            // or non-numeric Size throws here.
            return new Font(Name, float.Parse(Size, CultureInfo.InvariantCulture), Style.ToFontStyle());
        }
    }
}
