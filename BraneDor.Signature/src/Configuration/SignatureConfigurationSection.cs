/*
 * Maps the Signatures section, which SignatureConfig reads, into typed objects. The section holds
 * a default collection of signature entries. Each entry has a required id and five child elements,
 * one each for qualifying property, signature info, signature property, manifest and reference.
 * Each child names the implementation to build for its component. The child classes declare no
 * settings of their own, so whatever they carry comes from the shared base element.
 */
using System.Configuration;

namespace BraneDor.Signature.Configuration
{
    #region Section

    public sealed class SignaturesSection : ConfigurationSection
    {
        /// <summary>
        /// The empty name with IsDefaultCollection lets entries sit directly inside the section
        /// element, with no wrapping collection element.
        /// </summary>
        [ConfigurationProperty("", IsDefaultCollection = true)]
        public SignaturesCollection Elements
        {
            get { return (SignaturesCollection)base[string.Empty]; }
        }
    }
    #endregion

    #region SignatureElement

    public sealed class SignatureElement : BraneDor.Configuration.ConfigurationElement
    {
        /// <summary>
        /// This must hold a GUID, since SignatureConfig parses it with Guid.Parse. SetConfiguration
        /// also matches it as lowercase hyphenated text, so an id written with braces can't be
        /// selected by SetConfiguration.
        /// </summary>
        [ConfigurationProperty("id", IsRequired = true)]
        public string Id
        {
            get { return (string)base["id"]; }
            set { base["id"] = value; }
        }

        [ConfigurationProperty("QualifyingProperty")]
        public QualifyingPropertyElement QualifyingPropertyConfig
        {
            get { return (QualifyingPropertyElement)base["QualifyingProperty"]; }
        }

        [ConfigurationProperty("SignatureInfo")]
        public SignatureInfoElement SignatureInfoConfig
        {
            get { return (SignatureInfoElement)base["SignatureInfo"]; }
        }

        [ConfigurationProperty("SignatureProperty")]
        public SignaturePropertyElement SignaturePropertyConfig
        {
            get { return (SignaturePropertyElement)base["SignatureProperty"]; }
        }
        [ConfigurationProperty("Manifest")]
        public ManifestElement ManifestConfig
        {
            get { return (ManifestElement)base["Manifest"]; }
        }
        [ConfigurationProperty("Reference")]
        public ReferenceElement ReferenceConfig
        {
            get { return (ReferenceElement)base["Reference"]; }
        }    
    }
    #endregion

    public class QualifyingPropertyElement : BraneDor.Configuration.ConfigurationElement
    {
    }

    public class SignatureInfoElement : BraneDor.Configuration.ConfigurationElement
    {
    }

    public class SignaturePropertyElement : BraneDor.Configuration.ConfigurationElement
    {
    }

    public class ManifestElement : BraneDor.Configuration.ConfigurationElement
    {
    }

    public class ReferenceElement : BraneDor.Configuration.ConfigurationElement
    {
    }
}
