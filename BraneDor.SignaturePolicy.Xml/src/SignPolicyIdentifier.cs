namespace BraneDor.SignaturePolicy.Xml
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// &lt;PolicyIdentifier&gt;: the policy's Guid and the address of the document that sets its meaning.
    /// </summary>
    [Serializable]
    [XmlType(AnonymousType = true)]
    public class SignPolicyIdentifier : ISignPolicyIdentifier
    {
        [XmlElement("ObjectIdentifier")]
        public Guid ObjectIdentifier { get; set; }

        [XmlElement("spUri")]
        public string Uri { get; set; }
    }
}
