/*
 * Carries the policy header's fields as XML elements. The identifier is one SignPolicyIdentifier
 * object reached through two properties: policyIdentifier for the serializer and
 * SignPolicyIdentifier for code that uses the interface.
 */
namespace BraneDor.SignaturePolicy.Xml
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// &lt;SignPolicyInfo&gt;: the policy's header.
    /// </summary>
    [Serializable]
    [XmlType(AnonymousType = true)]
    public class SignPolicyInfo : ISignPolicyInfo
    {
        /// <summary>
        /// Starts as an empty identifier, so both properties return an object before one is set or
        /// deserialized.
        /// </summary>
        private SignPolicyIdentifier policyIdentifierField = new SignPolicyIdentifier();

        [XmlElement("DateOfIssue")]
        public DateTime DateOfIssue { get; set; }

        [XmlElement("PolicyIssuerName")]
        public string PolicyIssuerName { get; set; }

        [XmlElement("FieldOfApplication")]
        public string FieldOfApplication { get; set; }

        [XmlElement("Name")]
        public string Name { get; set; }

        [XmlElement("Description")]
        public string Description { get; set; }

        [XmlElement("Email")]
        public string Email { get; set; }

        [XmlElement("PolicyIdentifier")]
        public SignPolicyIdentifier policyIdentifier
        {
            get { return this.policyIdentifierField; }
            set { this.policyIdentifierField = value; }
        }

        [XmlIgnore]
        public ISignPolicyIdentifier SignPolicyIdentifier
        {
            get { return this.policyIdentifierField; }
            // The cast throws InvalidCastException for any other ISignPolicyIdentifier
            // implementation.
            set { this.policyIdentifierField = (SignPolicyIdentifier)value; }
        }
    }
}
