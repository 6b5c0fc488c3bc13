namespace BraneDor.SignaturePolicy.Xml
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// &lt;Background type showIssuerLogo&gt;: a colour name, or an image in Base64, as its text.
    /// </summary>
    [Serializable]
    [XmlType(AnonymousType = true)]
    public class SignatureLabelBackground : ISignatureLabelBackground
    {
        [XmlAttribute("type")]
        public ESignatureLabelBackground Type { get; set; }

        [XmlAttribute("showIssuerLogo")]
        public bool ShowIssuerLogo { get; set; }

        [XmlText]
        public string Value { get; set; }
    }
}
