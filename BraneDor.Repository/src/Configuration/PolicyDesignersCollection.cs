using System.Configuration;

namespace BraneDor.Repository.Configuration
{
    /// <summary>
    /// The policy designers' databases of PolicyDesignersSection, keyed by id.
    /// </summary>
    public sealed class PolicyDesignersCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new PolicyDataBaseElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((PolicyDataBaseElement)element).Id;
        }
    }

    /// <summary>
    /// The database providers of PolicyDesignerDataBaseProvidersSection, each a database entry
    /// (id, name, connection string template, type, assembly) keyed by id.
    /// </summary>
    public sealed class DataBaseProvidersCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new DataBaseElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((DataBaseElement)element).Id;
        }
    }
}
