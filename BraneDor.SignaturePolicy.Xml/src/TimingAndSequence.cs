namespace BraneDor.SignaturePolicy.Xml
{
	using System.Xml.Serialization;

    using System.Collections.Generic;

    using System.Linq;

	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
	[ System.ComponentModel.DesignerCategoryAttribute("code") ]
	public class TimingAndSequence : ITimingAndSequence
	{
		
		private AbsoluteInfo absoluteField;
		
		private BraneDor.SignaturePolicy.Collection.RelationCollection relationCollectionField;

		[System.Xml.Serialization.XmlElementAttribute("Absolute")]
		public AbsoluteInfo absoluteInfo
		{
			get
			{
				return this.absoluteField;
			}
			set
			{
				this.absoluteField = value;
			}
		}
		
		[System.Xml.Serialization.XmlElementAttribute("pathToRefSigner")]
		public PathToRefSigner[] relationCollection
		{
			get
			{
                return relationCollectionField.Cast<PathToRefSigner>().ToArray();
			}
			set
			{
				relationCollectionField.Clear();
                if (value != null)
                    relationCollectionField.AddRange(value);
			}
		}

		[System.Xml.Serialization.XmlIgnore]
		public IAbsoluteInfo AbsoluteInfo
		{
			get
			{
				return this.absoluteInfo;
			}
			set
			{
				this.absoluteInfo = (AbsoluteInfo)value;
			}
		}


		[System.Xml.Serialization.XmlIgnore]
		public BraneDor.SignaturePolicy.Collection.RelationCollection RelationCollection
		{
			get
			{
				return this.relationCollectionField;
			}
			set
			{
				this.relationCollectionField = value;
			}
		}

        public TimingAndSequence()
        {
            RelationCollection = new BraneDor.SignaturePolicy.Collection.RelationCollection();
        }
	}
}
