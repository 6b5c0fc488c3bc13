/*
 * Keeps the DataBase entries of the DataBases section, keyed by each entry's Id. The configuration
 * system builds entries through CreateNewElement, and Add, Remove and GetElements work on that
 * keyed store.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace BraneDor.Repository.Configuration
{
    /// <summary>
    /// The databases of the DataBases section, each a &lt;DataBase&gt; element keyed by its id.
    /// </summary>
    public sealed class DataBasesCollection : ConfigurationElementCollection
    {
        public IEnumerable<DataBaseElement> GetElements()
        {
            return this.Cast<DataBaseElement>();
        }

        public void Add(DataBaseElement element)
        {
            BaseAdd(element);
        }

        public void Remove(DataBaseElement element)
        {
            // Removal goes by the Id key, so it drops whichever stored entry has this id, not
            // necessarily this instance.
            BaseRemove(GetElementKey(element));
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new DataBaseElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((DataBaseElement)element).Id;
        }

        public override ConfigurationElementCollectionType CollectionType
        {
            // As a BasicMap, entries are written as plain DataBase elements, without add, remove
            // or clear tags.
            get { return ConfigurationElementCollectionType.BasicMap; }
        }

        protected override string ElementName
        {
            get { return "DataBase"; }
        }
    }
}
