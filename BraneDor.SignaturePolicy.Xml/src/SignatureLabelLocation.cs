/*
 * Maps the label rectangle as the lower-left and upper-right corners' four integer attributes; any
 * attribute the XML omits stays 0.
 */
namespace BraneDor.SignaturePolicy.Xml
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// &lt;Location&gt;: the label's rectangle, lower-left and upper-right corners.
    /// </summary>
    [Serializable]
    [XmlType(AnonymousType = true)]
    public class SignatureLabelLocation : ISignatureLabelLocation
    {
        [XmlAttribute("leftLowX")]
        public int LeftLowX { get; set; }

        [XmlAttribute("leftLowY")]
        public int LeftLowY { get; set; }

        [XmlAttribute("rightUpperX")]
        public int RightUpperX { get; set; }

        [XmlAttribute("rightUpperY")]
        public int RightUpperY { get; set; }
    }
}
