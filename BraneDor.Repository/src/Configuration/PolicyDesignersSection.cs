/*
 * Defines two configuration sections that each expose their children as an unnamed default
 * collection, plus an element carrying a required id attribute.
 */
using System.Configuration;

namespace BraneDor.Repository.Configuration
{
    public sealed class PolicyDesignersSection : ConfigurationSection
    {
        /// <summary>
        /// The empty property name with IsDefaultCollection lets child elements sit directly inside
        /// the section tag, with no wrapper element.
        /// </summary>
        [ConfigurationProperty("", IsDefaultCollection = true)]
        public PolicyDesignersCollection Elements
        {
            get { return (PolicyDesignersCollection)this[""]; }
        }
    }

    public sealed class PolicyDataBaseElement : ConfigurationElement
    {
        /// <summary>
        /// IsRequired makes loading the configuration fail when an element has no id attribute.
        /// </summary>
        [ConfigurationProperty("id", IsRequired = true)]
        public string Id
        {
            get
            {
                return (string)this["id"];
            }
            set
            {
                this["id"] = value;
            }
        }
    }

    public sealed class PolicyDesignerDataBaseProvidersSection : ConfigurationSection
    {
        [ConfigurationProperty("", IsDefaultCollection = true)]
        public DataBaseProvidersCollection DataBaseProviders
        {
            get
            {
                return (DataBaseProvidersCollection)this[""];
            }
        }
    }
}
