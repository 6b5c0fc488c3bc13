/*
 * Exposes the required "id" attribute of one certificate configuration entry as a string, read and
 * written through the base indexer.
 */
using System.Configuration;

namespace BraneDor.Certificate.Configuration
{
    public sealed class CertificateElement : BraneDor.Configuration.ConfigurationElement
    {
        [ConfigurationProperty("id", IsRequired = true)]
        public string Id
        {
            get { return (string)base["id"]; }
            set { base["id"] = value; }
        }
    }
}
