using System.Configuration;
using System.Linq;

namespace BraneDor.Crypto.Configuration
{
    /// <summary>
    /// One crypto provider: its class (type, assembly), what it does (signed, encrypted), the
    /// certificate handler it works with, its settings dialog, its names per culture, the issuers
    /// it serves and its certificate store.
    /// </summary>
    public sealed class CryptoServiceElement : BraneDor.Configuration.ConfigurationElement
    {
        /// <summary>
        /// Parsed with Guid.Parse, so it must hold a valid GUID string.
        /// </summary>
        [ConfigurationProperty("id", IsRequired = true)]
        public string Id
        {
            get { return (string)base["id"]; }
            set { base["id"] = value; }
        }

        [ConfigurationProperty("name")]
        public string Name
        {
            get { return (string)base["name"]; }
            set { base["name"] = value; }
        }

        [ConfigurationProperty("signed", DefaultValue = false)]
        public bool Signed
        {
            get { return (bool)base["signed"]; }
            set { base["signed"] = value; }
        }

        [ConfigurationProperty("encrypted", DefaultValue = false)]
        public bool Encrypted
        {
            get { return (bool)base["encrypted"]; }
            set { base["encrypted"] = value; }
        }

        [ConfigurationProperty("SettingsUI")]
        public SettingsUIElement SettingsUI
        {
            get { return (SettingsUIElement)base["SettingsUI"]; }
        }

        [ConfigurationProperty("Certificate")]
        public CryptoCertificateElement Certificate
        {
            get { return (CryptoCertificateElement)base["Certificate"]; }
        }

        [ConfigurationProperty("Localization")]
        public LocalizationCollection Localization
        {
            get { return (LocalizationCollection)base["Localization"]; }
        }

        [ConfigurationProperty("IssuerSerialNumbers")]
        public IssuerSerialNumbersCollection IssuerSerialNumbers
        {
            get { return (IssuerSerialNumbersCollection)base["IssuerSerialNumbers"]; }
        }

        [ConfigurationProperty("CryptoContext")]
        public CryptoContextElement CryptoContext
        {
            get { return (CryptoContextElement)base["CryptoContext"]; }
        }
    }

    /// <summary>
    /// The provider's settings dialog (an ICryptoServiceSettingsUI class).
    /// </summary>
    public sealed class SettingsUIElement : BraneDor.Configuration.ConfigurationElement
    {
    }

    /// <summary>
    /// The id of the certificate handler (Certificates section) the provider works with.
    /// </summary>
    public sealed class CryptoCertificateElement : ConfigurationElement
    {
        [ConfigurationProperty("id")]
        public string Id
        {
            get { return (string)base["id"]; }
            set { base["id"] = value; }
        }
    }

    public sealed class LocalizationElement : ConfigurationElement
    {
        [ConfigurationProperty("culture", IsRequired = true, IsKey = true)]
        public string Culture
        {
            get { return (string)base["culture"]; }
            set { base["culture"] = value; }
        }

        [ConfigurationProperty("value")]
        public string Value
        {
            get { return (string)base["value"]; }
            set { base["value"] = value; }
        }
    }

    /// <summary>
    /// The provider's name per culture, as &lt;add culture="uk-UA" value="..." /&gt;.
    /// </summary>
    public sealed class LocalizationCollection : ConfigurationElementCollection
    {
        /// <summary>
        /// The entry for cultureName, or the first entry when that culture has none.
        /// </summary>
        public LocalizationElement GetElement(string cultureName)
        {
            return (LocalizationElement)BaseGet(cultureName) ?? this.Cast<LocalizationElement>().FirstOrDefault();
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new LocalizationElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((LocalizationElement)element).Culture;
        }
    }

    public sealed class IssuerSerialNumberElement : ConfigurationElement
    {
        [ConfigurationProperty("value", IsRequired = true, IsKey = true)]
        public string Value
        {
            get { return (string)base["value"]; }
            set { base["value"] = value; }
        }
    }

    /// <summary>
    /// Serial numbers of the issuers (certification authorities) whose certificates the provider
    /// serves, as &lt;add value="..." /&gt;.
    /// </summary>
    public sealed class IssuerSerialNumbersCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new IssuerSerialNumberElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((IssuerSerialNumberElement)element).Value;
        }
    }

    public sealed class CryptoContextElement : ConfigurationElement
    {
        [ConfigurationProperty("CertificatesStorage")]
        public CertificatesStorageElement CertificatesStorage
        {
            get { return (CertificatesStorageElement)base["CertificatesStorage"]; }
        }
    }

    /// <summary>
    /// The folder that holds the provider's certificates.
    /// </summary>
    public sealed class CertificatesStorageElement : ConfigurationElement
    {
        [ConfigurationProperty("storage")]
        public string Storage
        {
            get { return (string)base["storage"]; }
            set { base["storage"] = value; }
        }
    }
}
