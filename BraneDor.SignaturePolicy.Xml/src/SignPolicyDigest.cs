namespace BraneDor.SignaturePolicy.Xml
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// &lt;SignPolicyDigest&gt;: the algorithm and the digest of the policy identifier.
    /// </summary>
    [Serializable]
    [XmlType(AnonymousType = true)]
    public class SignPolicyDigest : ISignPolicyDigest
    {
        [XmlElement("DigestMethod")]
        public string DigestMethod { get; set; }

        [XmlElement("DigestValue")]
        public string DigestValue { get; set; }
    }
}
