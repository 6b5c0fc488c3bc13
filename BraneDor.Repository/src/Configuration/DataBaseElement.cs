using System.Configuration;

namespace BraneDor.Repository.Configuration
{
    /// <summary>
    /// A database of the DataBases section: its id, its name in the database lists, the
    /// connection string and the IDatabase class (type) with its assembly file (assembly).
    /// </summary>
    public sealed class DataBaseElement : BraneDor.Configuration.ConfigurationElement
    {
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

        [ConfigurationProperty("connectionString")]
        public string ConnectionString
        {
            get { return (string)base["connectionString"]; }
            set { base["connectionString"] = value; }
        }
    }
}
