/*
 * Exposes a configuration section whose child elements form one unnamed default collection, read
 * through the empty key.
 */
using System.Configuration;

namespace BraneDor.Repository.Configuration
{
    public sealed class DataBasesSection : ConfigurationSection
    {

        [ConfigurationProperty("", IsDefaultCollection = true)]
        public DataBasesCollection Elements
        {
            get { return (DataBasesCollection)this[""]; }
        }

    }
}
