namespace BraneDor.SignaturePolicy.Xml
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [ System.ComponentModel.DesignerCategoryAttribute("code") ]
	public class CommitmentItem : ICommitmentItem
	{
		
		private string serialnumberField;

		private string edrpouField;
		
		private string drfoField;
		
		private string valueField;

		[System.Xml.Serialization.XmlAttributeAttribute("serialnumber")]
		public string SerialNumber
        {
			get
			{
				return this.serialnumberField;
			}
			set
			{
				this.serialnumberField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute("edrpou")]
		public string Edrpou
        {
			get
			{
				return this.edrpouField;
			}
			set
			{
				this.edrpouField = value;
			}
		}
		
		[System.Xml.Serialization.XmlAttributeAttribute("drfo")]
		public string Drfo
        {
			get
			{
				return this.drfoField;
			}
			set
			{
				this.drfoField = value;
			}
		}
		
		[System.Xml.Serialization.XmlTextAttribute()]
		public string Value
        {
			get
			{
				return this.valueField;
			}
			set
			{
				this.valueField = value;
			}
		}
	}
}
