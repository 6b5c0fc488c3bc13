/*
 * Reads child elements named SignaturePolicy from configuration into a collection keyed by each
 * element's Id string, and finds them by position or by GUID.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace BraneDor.SignaturePolicy.Configuration
{
    public sealed class SignaturePolicyCollection : ConfigurationElementCollection
    {
        public SignaturePolicyElement this[int index]
        {
            get { return (SignaturePolicyElement)BaseGet(index); }
            set
            {
                // The old element at this index is removed before the new one is inserted, so the
                // two don't both stay in the collection.
                if (BaseGet(index) != null)
                {
                    BaseRemoveAt(index);
                }
                BaseAdd(index, value);
            }
        }

        public SignaturePolicyElement GetElement(Guid id)
        {
            // Each stored Id is parsed on every call, so an unparsable Id reached before a match
            // throws FormatException; no match returns null.
            return this.Cast<SignaturePolicyElement>().FirstOrDefault(item => Guid.Parse(item.Id) == id);
        }
        
        public IEnumerable<SignaturePolicyElement> GetElements()
        {
            return this.Cast<SignaturePolicyElement>();
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new SignaturePolicyElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            // Keys compare as raw strings, so two spellings of one GUID count as different keys.
            return ((SignaturePolicyElement)element).Id;
        }

        public override ConfigurationElementCollectionType CollectionType
        {
            // BasicMap reads entries as plain child elements with no add, remove or clear tags.
            get { return ConfigurationElementCollectionType.BasicMap; }
        }

        protected override string ElementName
        {
            get { return "SignaturePolicy"; }
        }

    }
}
