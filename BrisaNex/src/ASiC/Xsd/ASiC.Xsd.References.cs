using System.Xml.Serialization;

namespace ASiC.Xsd
{
    /// <summary>
    /// The signature file that an ASiC manifest belongs to (ETSI TS 102 918, SigReferenceType).
    /// </summary>
    [XmlType(Namespace = "http://uri.etsi.org/02918/v1.2.1#")]
    public class SigReferenceType
    {
        [XmlAttribute(DataType = "anyURI")]
        public string URI { get; set; }

        [XmlAttribute]
        public string MimeType { get; set; }
    }

    /// <summary>
    /// A data object of an ASiC container with its digest (ETSI TS 102 918,
    /// DataObjectReferenceType).
    /// </summary>
    [XmlType(Namespace = "http://uri.etsi.org/02918/v1.2.1#")]
    public class DataObjectReferenceType
    {
        [XmlElement(Namespace = "http://www.w3.org/2000/09/xmldsig#")]
        public DigestMethodType DigestMethod { get; set; }

        [XmlElement(Namespace = "http://www.w3.org/2000/09/xmldsig#", DataType = "base64Binary")]
        public byte[] DigestValue { get; set; }

        [XmlArrayItem("Extension", IsNullable = false)]
        public ExtensionType[] DataObjectReferenceExtensions { get; set; }

        [XmlAttribute(DataType = "anyURI")]
        public string URI { get; set; }

        [XmlAttribute]
        public string MimeType { get; set; }

        [XmlAttribute]
        public bool Rootfile { get; set; }

        [XmlIgnore]
        public bool RootfileSpecified { get; set; }
    }

    /// <summary>
    /// The digest algorithm of a reference (XML-DSig DigestMethodType).
    /// </summary>
    [XmlType(Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    public class DigestMethodType
    {
        [XmlAttribute(DataType = "anyURI")]
        public string Algorithm { get; set; }
    }
}
