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
        [XmlIgnore]
        public ESignatureLabelBackground Type { get; set; }

        [XmlAttribute("type")]
        public string TypeName
        {
            get { return Type.ToString(); }
            set { Type = EnumNames.Read<ESignatureLabelBackground>(value); }
        }

        [XmlAttribute("showIssuerLogo")]
        public bool ShowIssuerLogo { get; set; }

        [XmlText]
        public string Value { get; set; }
    }
}
