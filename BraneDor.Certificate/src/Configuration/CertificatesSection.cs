/*
 * A configuration section whose unnamed default collection holds the certificate entries; Elements
 * casts the base indexer's value to CertificatesCollection.
 */
using System.Configuration;
using BraneDor.Configuration;

namespace BraneDor.Certificate.Configuration
{
    public sealed class CertificatesSection : ConfigurationSection
    {
        [ConfigurationProperty("", IsDefaultCollection = true)]
        public CertificatesCollection Elements
        {
            get { return (CertificatesCollection)base[""]; }
        }
    }
}
