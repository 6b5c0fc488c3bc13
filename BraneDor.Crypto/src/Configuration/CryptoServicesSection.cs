/*
 * Maps two configuration sections onto typed objects. CryptoServicesSection exposes the provider
 * entries as an unnamed default collection, and SettingsSection holds the proxy values. The
 * collection builds a CryptoServiceElement for each <CryptoService> child and keys it by its id
 * attribute. GetElements then yields those elements in the order the section lists them.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace BraneDor.Crypto.Configuration
{
    /// <summary>
    /// Maps the "CryptoServices" section: the crypto providers, each a &lt;CryptoService&gt; element.
    /// </summary>
    public sealed class CryptoServicesSection : ConfigurationSection
    {
        /// <summary>
        /// The empty name together with IsDefaultCollection lets the &lt;CryptoService&gt; elements
        /// sit directly inside the section, with no wrapping collection element.
        /// </summary>
        [ConfigurationProperty("", IsDefaultCollection = true)]
        public CryptoServicesCollection Elements
        {
            get { return (CryptoServicesCollection)base[""]; }
        }
    }

    public sealed class CryptoServicesCollection : ConfigurationElementCollection
    {
        public IEnumerable<CryptoServiceElement> GetElements()
        {
            return this.Cast<CryptoServiceElement>();
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new CryptoServiceElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            // The key is the id attribute exactly as written; it is required, so every entry has
            // one.
            return ((CryptoServiceElement)element).Id;
        }

        /// <summary>
        /// With BasicMap, children are plain elements named by ElementName rather than
        /// add/remove/clear directives.
        /// </summary>
        public override ConfigurationElementCollectionType CollectionType
        {
            get { return ConfigurationElementCollectionType.BasicMap; }
        }

        protected override string ElementName
        {
            get { return "CryptoService"; }
        }
    }

    /// <summary>
    /// Maps the "Settings" section: the proxy through which the providers reach the network.
    /// </summary>
    public sealed class SettingsSection : ConfigurationSection
    {
        [ConfigurationProperty("useProxy", DefaultValue = false)]
        public bool UseProxy
        {
            get { return (bool)base["useProxy"]; }
            set { base["useProxy"] = value; }
        }

        [ConfigurationProperty("address")]
        public string Address
        {
            get { return (string)base["address"]; }
            set { base["address"] = value; }
        }

        /// <summary>
        /// Reads as 0 when the attribute is absent.
        /// </summary>
        [ConfigurationProperty("port", DefaultValue = 0)]
        public int Port
        {
            get { return (int)base["port"]; }
            set { base["port"] = value; }
        }

        [ConfigurationProperty("user")]
        public string User
        {
            get { return (string)base["user"]; }
            set { base["user"] = value; }
        }

        [ConfigurationProperty("password")]
        public string Password
        {
            get { return (string)base["password"]; }
            set { base["password"] = value; }
        }
    }
}
