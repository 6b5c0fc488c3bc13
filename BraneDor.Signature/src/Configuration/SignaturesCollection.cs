using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;




namespace BraneDor.Signature.Configuration
{
	public sealed class SignaturesCollection : ConfigurationElementCollection
	{
		public SignatureElement this[int index]
		{
			get { return (SignatureElement)BaseGet(index); }
			set
			{
				// Remove first so that assigning to an occupied index replaces that element in the
				// same position instead of adding a second one beside it.
				if (BaseGet(index) != null)
					BaseRemoveAt(index);

				BaseAdd(index, value);
			}
		}
		public SignatureElement GetElement(Guid id)
		{
			// Each Id is parsed as a GUID before comparing, so an Id that is not a valid GUID
			// throws a FormatException; returns null when no element matches.
			return this.Cast<SignatureElement>().FirstOrDefault(item => Guid.Parse(item.Id) == id);
		}
		public IEnumerable<SignatureElement> GetElements()
		{
			return this.Cast<SignatureElement>();
		}

		protected override ConfigurationElement CreateNewElement()
		{
			return new SignatureElement();
		}
		protected override object GetElementKey(ConfigurationElement element)
		{
			return ((SignatureElement)element).Id;
		}

		public override ConfigurationElementCollectionType CollectionType
		{
			// BasicMap means child entries appear directly as "Signature" elements rather than as
			// add/remove/clear directives.
			get { return ConfigurationElementCollectionType.BasicMap; }
		}
		protected override string ElementName
		{
			get { return "Signature"; }
		}
	}
}
