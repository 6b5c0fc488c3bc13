/*
 * Maps one label line element: its placement attributes, its template text and its nested font,
 * with typed views for code that works through the interface.
 */
namespace BraneDor.SignaturePolicy.Xml
{
    using System;
    using System.Drawing;
    using System.Xml.Serialization;
    using BraneDor.Extensions;

    /// <summary>
    /// &lt;Line name indentX indentY alignment&gt;: one text line of a label, its &lt;Font&gt; and &lt;Template&gt;.
    /// </summary>
    [Serializable]
    [XmlType(AnonymousType = true)]
    public class SignatureLabelLine : ISignatureLabelLine
    {
        /// <summary>
        /// Starts with a default font, so a line without a Font element still has Arial 10 Regular;
        /// font and Font share this one field.
        /// </summary>
        private SignatureLabelFont fontField = new SignatureLabelFont();

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("indentX")]
        public int IndentX { get; set; }

        [XmlAttribute("indentY")]
        public int IndentY { get; set; }

        [XmlAttribute("alignment")]
        public string Alignment { get; set; }

        [XmlElement("Font")]
        public SignatureLabelFont font
        {
            get { return this.fontField; }
            set { this.fontField = value; }
        }

        [XmlElement("Template")]
        public string Template { get; set; }

        [XmlIgnore]
        public ISignatureLabelFont Font
        {
            get { return this.fontField; }
            // The cast throws InvalidCastException for any ISignatureLabelFont that is not a
            // SignatureLabelFont.
            set { this.fontField = (SignatureLabelFont)value; }
        }

        [XmlIgnore]
        public StringAlignment StringAlignment
        {
            // Computed from Alignment on each read and never serialized.
            get { return Alignment.ToStringAlignment(); }
        }
    }
}
