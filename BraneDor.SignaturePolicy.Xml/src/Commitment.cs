namespace BraneDor.SignaturePolicy.Xml
{
	using System.Xml.Serialization;

    using System.Collections.Generic;

    using System.Linq;

	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
	[ System.ComponentModel.DesignerCategoryAttribute("code") ]
	public class Commitment : ICommitment
	{
		
		private BraneDor.SignaturePolicy.Collection.CommitmentItemCollection commitmentItemCollectionField;
		
		private string textField;
		
		private string semanticField;
		
		private string emailField;
		
		[System.Xml.Serialization.XmlElementAttribute("CommitmentItem")]
		public CommitmentItem[] commitmentItemCollection
        {
			get
			{
				return commitmentItemCollectionField.Cast<CommitmentItem>().
				Where(o => !o.SerialNumber.IsNullOrWhiteSpace() || !o.Edrpou.IsNullOrWhiteSpace() || !o.Drfo.IsNullOrWhiteSpace()).ToArray();
			}
			set
			{
				commitmentItemCollectionField.Clear();
				if (value != null)
					commitmentItemCollectionField.AddRange(value);
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute("text")]
		public string Text
        {
			get
			{
				return this.textField;
			}
			set
			{
				this.textField = value;
			}
		}
		
		[System.Xml.Serialization.XmlAttributeAttribute("semantic")]
		public string Semantic
        {
			get
			{
				return this.semanticField;
			}
			set
			{
				this.semanticField = value;
			}
		}
		
		[System.Xml.Serialization.XmlAttributeAttribute("Email")]
		public string Email
        {
			get
			{
				return this.emailField;
			}
			set
			{
				this.emailField = value;
			}
		}
		
		[System.Xml.Serialization.XmlIgnore]
		public BraneDor.SignaturePolicy.Collection.CommitmentItemCollection CommitmentItemCollection
		{
			get
			{
				return this.commitmentItemCollectionField;
			}
			set
			{
				this.commitmentItemCollectionField = value;
			}
		}

        public Commitment()
        {
            CommitmentItemCollection = new BraneDor.SignaturePolicy.Collection.CommitmentItemCollection();
        }

        public override string ToString()
        {
            return this.Text;
        }
	}
}
