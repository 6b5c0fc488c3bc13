/*
 * Reads the <Certificate> children of a configuration section into CertificateElement objects
 * keyed by their Id. GetElements hands them back typed, in the order the collection holds them.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace BraneDor.Certificate.Configuration
{
    /// <summary>
    /// The certificate handlers of the "Certificates" section, each a &lt;Certificate&gt; element.
    /// </summary>
    public sealed class CertificatesCollection : ConfigurationElementCollection
    {
        public IEnumerable<CertificateElement> GetElements()
        {
            return this.Cast<CertificateElement>();
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new CertificateElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((CertificateElement)element).Id;
        }

        /// <summary>
        /// With BasicMap, each &lt;Certificate&gt; element named by ElementName is an entry by
        /// itself, with no add, remove or clear tags.
        /// </summary>
        public override ConfigurationElementCollectionType CollectionType
        {
            get { return ConfigurationElementCollectionType.BasicMap; }
        }

        protected override string ElementName
        {
            get { return "Certificate"; }
        }
    }
}
