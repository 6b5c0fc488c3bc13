/*
 * Maps the SignaturePolicies configuration section onto typed objects. The section holds a default
 * collection of policy elements, and each policy element carries a required id plus one
 * sub-element per policy component. SignaturePolicyConfig loads this section and reads its
 * elements. Each component factory then reads the Type and Assembly of its matching sub-element
 * from the active policy to choose which class to create. The component element classes declare no
 * members of their own, so Type and Assembly come from their base element class.
 */
using System.Configuration;

namespace BraneDor.SignaturePolicy.Configuration
{
    /// <summary>
    /// Секція налаштувань політик підписів.
    /// </summary>
    public sealed class SignaturePoliciesSection : ConfigurationSection
    {
        /// <summary>
        /// Колекція елементів <see cref="SignaturePolicyElement" />
        /// </summary>
        [ConfigurationProperty("", IsDefaultCollection = true)]
        public SignaturePolicyCollection Elements
        {
            get
            {
                // The empty name with IsDefaultCollection places policy elements directly under
                // the section tag, with no wrapping element. The as cast yields null if the stored
                // value is not a SignaturePolicyCollection.
                return base[""] as SignaturePolicyCollection;
            }
        }
    }

    /// <summary>
    /// Настройки политики подписи
    /// </summary>
    public sealed class SignaturePolicyElement : BraneDor.Configuration.ConfigurationElement
    {
        /// <summary>
        /// Идентификатор политики подписи
        /// </summary>
        [ConfigurationProperty("id", IsRequired = true)]
        public string Id
        {
            get
            {
                // The id must be a GUID string, because SignaturePolicyConfig parses it with
                // Guid.Parse both for its lookup dictionary and for matching the default. A
                // non-GUID id throws there, while SetConfiguration compares it lower-cased against
                // the requested id.
                return base["id"] as string;
            }

            set
            {
                // Writes through the same "id" key the getter reads, so both keys must stay equal
                // to the attribute name.
                base["id"] = value;
            }
        }

        /// <summary>
        /// Реализация типизированного <see cref="SignPolicyInfo" />
        /// </summary>
        [ConfigurationProperty("SignPolicyInfo")]
        public SignPolicyInfoElement SignPolicyInfoConfig
        {
            get
            {
                // SignPolicyInfoFactory reads Type and Assembly from this element to pick the
                // ISignPolicyInfo implementation; as gives null on a type mismatch.
                return base["SignPolicyInfo"] as SignPolicyInfoElement;
            }
        }

        /// <summary>
        /// Реализация типизированного <see cref="SignPolicyIdentifier" />
        /// </summary>
        [ConfigurationProperty("SignPolicyIdentifier")]
        public SignPolicyIdentifierElement SignPolicyIdentifierConfig
        {
            get
            {
                // Source of Type and Assembly for SignPolicyIdentifierFactory, resolved against
                // whichever policy is active at call time.
                return base["SignPolicyIdentifier"] as SignPolicyIdentifierElement;
            }
        }

        /// <summary>
        /// Реализация типизированного <see cref="SignatureLabel" />
        /// </summary>
        [ConfigurationProperty("SignatureLabel")]
        public SignatureLabelElement SignatureLabelConfig
        {
            get
            {
                // SignatureLabelFactory reads this element; its key string must match the
                // ConfigurationProperty name above.
                return base["SignatureLabel"] as SignatureLabelElement;
            }
        }

        /// <summary>
        /// Реализация типизированного <see cref="SignatureLabelBlock" />
        /// </summary>
        [ConfigurationProperty("SignatureLabelBlock")]
        public SignatureLabelBlockElement SignatureLabelBlockConfig
        {
            get
            {
                // SignatureLabelBlockFactory takes its implementation type from this element of
                // the active policy.
                return base["SignatureLabelBlock"] as SignatureLabelBlockElement;
            }
        }

        /// <summary>
        /// Реализация типизированного <see cref="SignatureLabelLine" />
        /// </summary>
        [ConfigurationProperty("SignatureLabelLine")]
        public SignatureLabelLineElement SignatureLabelLineConfig
        {
            get
            {
                // SignatureLabelLineFactory takes its implementation type from this element of the
                // active policy.
                return base["SignatureLabelLine"] as SignatureLabelLineElement;
            }
        }

        /// <summary>
        /// Реализация типизированного <see cref="SignPolicyDigest" />
        /// </summary>
        [ConfigurationProperty("SignPolicyDigest")]
        public SignPolicyDigestElement SignPolicyDigestConfig
        {
            get
            {
                // Read by SignPolicyDigestFactory to choose the ISignPolicyDigest class.
                return base["SignPolicyDigest"] as SignPolicyDigestElement;
            }
        }

        /// <summary>
        /// Реализация типизированного <see cref="Signer" />
        /// </summary>
        [ConfigurationProperty("Signer")]
        public SignerElement SignerConfig
        {
            get
            {
                // SignerFactory reads this element, including its NewInstance(string id) overload,
                // which creates the signer before assigning the id.
                return base["Signer"] as SignerElement;
            }
        }

        /// <summary>
        /// Реализация типизированного <see cref="Commitment" />
        /// </summary>
        [ConfigurationProperty("Commitment")]
        public CommitmentElement CommitmentConfig
        {
            get
            {
                // CommitmentFactory reads this element, so CommitmentCollection.Add, which goes
                // through that factory, depends on it too.
                return base["Commitment"] as CommitmentElement;
            }
        }

        /// <summary>
        /// Реализация типизированного <see cref="CommitmentItem" />
        /// </summary>
        [ConfigurationProperty("CommitmentItem")]
        public CommitmentItemElement CommitmentItemConfig
        {
            get
            {
                // CommitmentItemFactory takes the ICommitmentItem type from here.
                return base["CommitmentItem"] as CommitmentItemElement;
            }
        }

        /// <summary>
        /// Реализация типизированного <see cref="AbsoluteInfo" />
        /// </summary>
        [ConfigurationProperty("AbsoluteInfo")]
        public AbsoluteInfoElement AbsoluteInfoConfig
        {
            get
            {
                // AbsoluteInfoFactory reads this element, including for the overload that fills
                // NotBefore and NotAfter after creation.
                return base["AbsoluteInfo"] as AbsoluteInfoElement;
            }
        }

        /// <summary>
        /// Реализация типизированного <see cref="TimingAndSequence" />
        /// </summary>
        [ConfigurationProperty("TimingAndSequence")]
        public TimingAndSequenceElement TimingAndSequenceConfig
        {
            get
            {
                // TimingAndSequenceFactory takes the ITimingAndSequence type from here.
                return base["TimingAndSequence"] as TimingAndSequenceElement;
            }
        }

        /// <summary>
        /// Реализация типизированного <see cref="Relation" />
        /// </summary>
        [ConfigurationProperty("Relation")]
        public RelationElement RelationConfig
        {
            get
            {
                // RelationFactory reads this element. Its Guid overload reads it from the policy
                // it activates temporarily, not from the previous one.
                return base["Relation"] as RelationElement;
            }
        }

        /// <summary>
        /// Реализация типизированного <see cref="MaxDelta" />
        /// </summary>
        [ConfigurationProperty("MaxDelta")]
        public MaxDeltaElement MaxDeltaConfig
        {
            get
            {
                // MaxDeltaFactory takes the IMaxDelta type from this last component element.
                return base["MaxDelta"] as MaxDeltaElement;
            }
        }
    }

    /// <summary>
    /// "SignPolicyInfo"
    /// </summary>
    public class SignPolicyInfoElement : BraneDor.Configuration.ConfigurationElement
    {}
    
    /// <summary>
    /// "SignPolicyIdentifier"
    /// </summary>
    public class SignPolicyIdentifierElement : BraneDor.Configuration.ConfigurationElement
    {}
    
    /// <summary>
    /// "SignatureLabel"
    /// </summary>
    public class SignatureLabelElement : BraneDor.Configuration.ConfigurationElement
    {}
    
    /// <summary>
    /// "SignatureLabelBlock"
    /// </summary>
    public class SignatureLabelBlockElement : BraneDor.Configuration.ConfigurationElement
    {}
    
    /// <summary>
    /// "SignatureLabelLine"
    /// </summary>
    public class SignatureLabelLineElement : BraneDor.Configuration.ConfigurationElement
    {}
    
    /// <summary>
    /// "SignPolicyDigest"
    /// </summary>
    public class SignPolicyDigestElement : BraneDor.Configuration.ConfigurationElement
    {}
    
    /// <summary>
    /// "Signer"
    /// </summary>
    public class SignerElement : BraneDor.Configuration.ConfigurationElement
    {}
    
    /// <summary>
    /// "Commitment"
    /// </summary>
    public class CommitmentElement : BraneDor.Configuration.ConfigurationElement
    {}
    
    /// <summary>
    /// "CommitmentItem"
    /// </summary>
    public class CommitmentItemElement : BraneDor.Configuration.ConfigurationElement
    {}
    
    /// <summary>
    /// "AbsoluteInfo"
    /// </summary>
    public class AbsoluteInfoElement : BraneDor.Configuration.ConfigurationElement
    {}
    
    /// <summary>
    /// "TimingAndSequence"
    /// </summary>
    public class TimingAndSequenceElement : BraneDor.Configuration.ConfigurationElement
    {}
    
    /// <summary>
    /// "Relation"
    /// </summary>
    public class RelationElement : BraneDor.Configuration.ConfigurationElement
    {}
    
    /// <summary>
    /// "MaxDelta"
    /// </summary>
    public class MaxDeltaElement : BraneDor.Configuration.ConfigurationElement
    {}
}
