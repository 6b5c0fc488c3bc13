/*
 * Maps the root policy element for XmlSerializer and offers the same data through typed interface
 * properties. Each child has two faces over one backing field: a lower-case property that the
 * serializer uses and an [XmlIgnore] property for callers, so both see the same object. The header
 * properties keep no values of their own and reach into SignPolicyInfo and the digest. Signers and
 * labels live in collections that are copied to and from arrays only when serializing. NewInstance
 * reads XML and links each signer back to its policy so that the signer's label ids can be
 * resolved.
 */
namespace BraneDor.SignaturePolicy.Xml
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Xml.Serialization;
    using BraneDor.SignaturePolicy.Collection;

    /// <summary>
    /// &lt;SignaturePolicy Version&gt;: the root of a policy: &lt;SignPolicyInfo&gt;,
    /// &lt;SignPolicyDigest&gt;, &lt;PolicyGroupInfo&gt;, the &lt;Signer&gt;s and the &lt;Label&gt;s they
    /// refer to. The header fields of ISignaturePolicy read and write SignPolicyInfo and the digest.
    /// </summary>
    [Serializable]
    [XmlRoot("SignaturePolicy")]
    public class SignaturePolicy : ISignaturePolicy
    {
        private SignPolicyInfo signPolicyInfoField = new SignPolicyInfo();

        private SignPolicyDigest signPolicyDigestField = new SignPolicyDigest();

        /// <summary>
        /// Left null unless the XML has a PolicyGroupInfo element or a caller sets one, and
        /// PolicyGroupInfo then returns null.
        /// </summary>
        private PolicyGroupInfo policyGroupInfoField;

        private SignerCollection signerCollectionField = new SignerCollection();

        private LabelCollection labelCollectionField = new LabelCollection();

        [XmlAttribute("Version")]
        public string Version { get; set; }

        /// <summary>
        /// DefaultValue(0) makes XmlSerializer leave the attribute out while the value is 0, and an
        /// absent attribute reads back as 0.
        /// </summary>
        [XmlAttribute("VersionNumber"), DefaultValue(0)]
        public int VersionNumber { get; set; }

        /// <summary>
        /// The serializer's view of OrgId: null reads as 0, but orgIdSpecified keeps that 0 out of
        /// the XML.
        /// </summary>
        [XmlAttribute("OrgId")]
        public long orgId
        {
            get { return OrgId ?? 0; }
            set { OrgId = value; }
        }

        /// <summary>
        /// XmlSerializer's Specified convention: the OrgId attribute is written only while this is
        /// true, and reading sets it to true when the attribute is present; true changes nothing
        /// here, and false clears OrgId.
        /// </summary>
        [XmlIgnore]
        public bool orgIdSpecified
        {
            get { return OrgId.HasValue; }
            set { if (!value) OrgId = null; }
        }

        [XmlAttribute("CanSinglePersonManySigns"), DefaultValue(false)]
        public bool CanSinglePersonManySigns { get; set; }

        [XmlElement("SignPolicyInfo")]
        public SignPolicyInfo signPolicyInfo
        {
            get { return this.signPolicyInfoField; }
            set { this.signPolicyInfoField = value; }
        }

        [XmlElement("SignPolicyDigest")]
        public SignPolicyDigest signPolicyDigest
        {
            get { return this.signPolicyDigestField; }
            set { this.signPolicyDigestField = value; }
        }

        [XmlElement("PolicyGroupInfo")]
        public PolicyGroupInfo policyGroupInfo
        {
            get { return this.policyGroupInfoField; }
            set { this.policyGroupInfoField = value; }
        }

        [XmlElement("Signer")]
        public Signer[] signerCollection
        {
            // Builds a new array on each read, so changes made to the returned array never reach
            // the collection.
            get { return signerCollectionField.Cast<Signer>().ToArray(); }
            set
            {
                // Refills the existing collection instead of replacing it, so a SignerCollection a
                // caller already holds sees the new signers; a null array leaves it empty.
                signerCollectionField.Clear();
                if (value != null)
                    signerCollectionField.AddRange(value);
            }
        }

        [XmlElement("Label")]
        public SignatureLabel[] labelCollection
        {
            get { return labelCollectionField.Cast<SignatureLabel>().ToArray(); }
            set
            {
                labelCollectionField.Clear();
                if (value != null)
                    labelCollectionField.AddRange(value);
            }
        }

        /// <summary>
        /// Null means that no OrgId attribute is written.
        /// </summary>
        [XmlIgnore]
        public long? OrgId { get; set; }

        [XmlIgnore]
        public ISignPolicyInfo SignPolicyInfo
        {
            get { return this.signPolicyInfoField; }
            set { this.signPolicyInfoField = (SignPolicyInfo)value; }
        }

        /// <summary>
        /// Id and the header properties below read and write through SignPolicyInfo, so replacing
        /// SignPolicyInfo changes what all of them return.
        /// </summary>
        [XmlIgnore]
        public Guid Id
        {
            get { return SignPolicyInfo.SignPolicyIdentifier.ObjectIdentifier; }
            set { SignPolicyInfo.SignPolicyIdentifier.ObjectIdentifier = value; }
        }

        [XmlIgnore]
        public string Uri
        {
            get { return SignPolicyInfo.SignPolicyIdentifier.Uri; }
            set { SignPolicyInfo.SignPolicyIdentifier.Uri = value; }
        }

        [XmlIgnore]
        public string PolicyIssuerName
        {
            get { return SignPolicyInfo.PolicyIssuerName; }
            set { SignPolicyInfo.PolicyIssuerName = value; }
        }

        [XmlIgnore]
        public DateTime DateOfIssue
        {
            get { return SignPolicyInfo.DateOfIssue; }
            set { SignPolicyInfo.DateOfIssue = value; }
        }

        [XmlIgnore]
        public string Name
        {
            get { return SignPolicyInfo.Name; }
            set { SignPolicyInfo.Name = value; }
        }

        [XmlIgnore]
        public string FieldOfApplication
        {
            get { return SignPolicyInfo.FieldOfApplication; }
            set { SignPolicyInfo.FieldOfApplication = value; }
        }

        [XmlIgnore]
        public string Email
        {
            get { return SignPolicyInfo.Email; }
            set { SignPolicyInfo.Email = value; }
        }

        [XmlIgnore]
        public string Description
        {
            get { return SignPolicyInfo.Description; }
            set { SignPolicyInfo.Description = value; }
        }

        [XmlIgnore]
        public ISignPolicyDigest SignPolicyDigest
        {
            get { return this.signPolicyDigestField; }
            // The cast requires a SignPolicyDigest; DigestMethod and DigestValue act on whatever
            // object is set here.
            set { this.signPolicyDigestField = (SignPolicyDigest)value; }
        }

        [XmlIgnore]
        public string DigestMethod
        {
            get { return SignPolicyDigest.DigestMethod; }
            set { SignPolicyDigest.DigestMethod = value; }
        }

        [XmlIgnore]
        public string DigestValue
        {
            get { return SignPolicyDigest.DigestValue; }
            set { SignPolicyDigest.DigestValue = value; }
        }

        [XmlIgnore]
        public IPolicyGroupInfo PolicyGroupInfo
        {
            get { return this.policyGroupInfoField; }
            // Null passes the cast, and the PolicyGroupInfo element is then left out of the XML.
            set { this.policyGroupInfoField = (PolicyGroupInfo)value; }
        }

        [XmlIgnore]
        public SignerCollection SignerCollection
        {
            get { return this.signerCollectionField; }
            // A new collection replaces the field that the signerCollection array reads, so
            // serialization follows the new object.
            set { this.signerCollectionField = value; }
        }

        [XmlIgnore]
        public LabelCollection LabelCollection
        {
            get { return this.labelCollectionField; }
            set { this.labelCollectionField = value; }
        }

        public string ToXml()
        {
            return this.Serialize();
        }

        public byte[] ToBytes()
        {
            // The UTF-8 bytes of the serialized text, which are what Save writes.
            return Encoding.UTF8.GetBytes(ToXml());
        }

        /// <summary>
        /// Reads a policy from its XML and joins each signer to it, so that the signer's label ids
        /// find the policy's labels.
        /// </summary>
        public ISignaturePolicy NewInstance(string xml)
        {
            // Builds a fresh policy from the XML and leaves this instance unchanged.
            var policy = xml.Deserialize<SignaturePolicy>();

            // Without this link a signer's LabelCollection cannot resolve its label ids, because
            // it looks the labels up through SignaturePolicy.
            foreach (var signer in policy.SignerCollection)
            {
                signer.SignaturePolicy = policy;
            }

            return policy;
        }

        public void Save(FileInfo value)
        {
            value.WriteAllBytes(ToBytes());
        }
    }
}
