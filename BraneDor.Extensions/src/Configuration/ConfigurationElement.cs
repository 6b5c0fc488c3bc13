using System.Configuration;

namespace BraneDor.Configuration
{
    /// <summary>
    /// A configuration element that names a handler class and the assembly file it is found in.
    /// </summary>
    public abstract class ConfigurationElement : System.Configuration.ConfigurationElement
    {
        [ConfigurationProperty("type")]
        public string Type
        {
            get { return (string)base["type"]; }
            set { base["type"] = value; }
        }

        [ConfigurationProperty("assembly")]
        public string Assembly
        {
            get { return (string)base["assembly"]; }
            set { base["assembly"] = value; }
        }
    }
}
