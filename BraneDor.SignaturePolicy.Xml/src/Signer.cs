/*
 * Maps one signer element for XmlSerializer: enum properties with string faces for the XML,
 * commitments copied through an array, and labels written only as ids. Labels are resolved lazily.
 * The ids read from XML wait in labelIds until LabelCollection is first read with SignaturePolicy
 * set, and are then replaced by the policy's matching label objects. After that, serialization
 * writes the ids of the resolved labels.
 */
namespace BraneDor.SignaturePolicy.Xml
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Xml.Serialization;
    using BraneDor.SignaturePolicy.Collection;
    using BraneDor.SignaturePolicy.Enum;

    /// <summary>
    /// &lt;Signer id deleted mandatory role groupname ...&gt;: a signer of the policy, its
    /// &lt;SignType&gt;, &lt;Commitment&gt;s, &lt;TimingAndSequence&gt; and the ids of its labels, which
    /// stand once in the policy as &lt;Label&gt;.
    /// </summary>
    [Serializable]
    [XmlType(AnonymousType = true)]
    public class Signer : ISigner
    {
        private CommitmentCollection commitmentCollectionField = new CommitmentCollection();

        private TimingAndSequence timingAndSequenceField = new TimingAndSequence();

        /// <summary>
        /// Holds the resolved or assigned labels; it is empty while the ids read from XML are still
        /// pending.
        /// </summary>
        private LabelCollection labelCollectionField = new LabelCollection();

        /// <summary>
        /// Label ids read from the XML, matched with the policy's labels on first use.
        /// </summary>
        private string[] labelIds;

        public Signer()
        {
            // True matches the DefaultValue(true) attributes below, so an absent usingFop,
            // usingLegal or usingIndividual reads as true, and a true value is left out of the
            // XML.
            UsingFop = true;
            UsingLegal = true;
            UsingIndividual = true;
        }

        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlIgnore]
        public ESignPolicyDeleted Deleted { get; set; }

        [XmlAttribute("deleted")]
        public string DeletedName
        {
            // The enum travels as its name: ToString writes it and EnumNames.Read reads it back.
            // Role and SignType use the same pairing.
            get { return Deleted.ToString(); }
            set { Deleted = EnumNames.Read<ESignPolicyDeleted>(value); }
        }

        [XmlAttribute("mandatory")]
        public bool Mandatory { get; set; }

        [XmlIgnore]
        public ESignPolicyRole Role { get; set; }

        [XmlAttribute("role")]
        public string RoleName
        {
            get { return Role.ToString(); }
            set { Role = EnumNames.Read<ESignPolicyRole>(value); }
        }

        [XmlAttribute("groupname")]
        public string GroupName { get; set; }

        [XmlAttribute("usingFop"), DefaultValue(true)]
        public bool UsingFop { get; set; }

        [XmlAttribute("usingLegal"), DefaultValue(true)]
        public bool UsingLegal { get; set; }

        [XmlAttribute("usingIndividual"), DefaultValue(true)]
        public bool UsingIndividual { get; set; }

        [XmlAttribute("maxCount"), DefaultValue(0)]
        public int MaxCount { get; set; }

        /// <summary>
        /// Serialized directly as the enum member's name; the default Simple is omitted.
        /// </summary>
        [XmlAttribute("category"), DefaultValue(ESignCategory.Simple)]
        public ESignCategory SignCategory { get; set; }

        [XmlIgnore]
        public ESignType SignType { get; set; }

        [XmlElement("SignType")]
        public string SignTypeName
        {
            get { return SignType.ToString(); }
            set { SignType = EnumNames.Read<ESignType>(value); }
        }

        [XmlElement("Commitment")]
        public Commitment[] commitmentCollection
        {
            get { return commitmentCollectionField.Cast<Commitment>().ToArray(); }
            set
            {
                commitmentCollectionField.Clear();
                if (value != null)
                    commitmentCollectionField.AddRange(value);
            }
        }

        [XmlElement("TimingAndSequence")]
        public TimingAndSequence timingAndSequence
        {
            get { return this.timingAndSequenceField; }
            set { this.timingAndSequenceField = value; }
        }

        [XmlArray("Labels")]
        [XmlArrayItem("string")]
        public string[] labels
        {
            // Pending ids are written back unchanged, so a signer serialized before resolution
            // keeps every id it read, even one that matches no label.
            get { return labelIds ?? LabelCollection.Select(o => o.Id).ToArray(); }
            set { labelIds = value; }
        }

        [XmlIgnore]
        public CommitmentCollection CommitmentCollection
        {
            get { return this.commitmentCollectionField; }
            set { this.commitmentCollectionField = value; }
        }

        [XmlIgnore]
        public ITimingAndSequence TimingAndSequence
        {
            get { return this.timingAndSequenceField; }
            set { this.timingAndSequenceField = (TimingAndSequence)value; }
        }

        [XmlIgnore]
        public LabelCollection LabelCollection
        {
            get
            {
                // Resolution needs both pending ids and an owning policy; without a policy the
                // field is returned as it is and the ids stay pending.
                if (labelIds != null && SignaturePolicy != null)
                {
                    labelCollectionField.Clear();
                    // Example: ids {"a","b"} against policy labels a and c give a collection
                    // holding only a. The unmatched b is dropped, and labels follow the policy's
                    // order, not the ids' order.
                    labelCollectionField.AddRange(SignaturePolicy.LabelCollection.Where(o => labelIds.Contains(o.Id)));
                    // Clearing the ids makes resolution run once, and labels then reports the ids
                    // of the matched labels.
                    labelIds = null;
                }

                return this.labelCollectionField;
            }
            set
            {
                this.labelCollectionField = value;
                // A collection set by a caller overrides any ids still waiting from the XML.
                labelIds = null;
            }
        }

        [XmlIgnore]
        public ISignaturePolicy SignaturePolicy { get; set; }

        public override string ToString()
        {
            // Falls back to Id when Name is null or whitespace.
            return Name.IsNullOrWhiteSpace() ? Id : Name;
        }
    }
}
