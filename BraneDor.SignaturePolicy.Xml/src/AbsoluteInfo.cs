namespace BraneDor.SignaturePolicy.Xml
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [ System.ComponentModel.DesignerCategoryAttribute("code") ]
	public class AbsoluteInfo : IAbsoluteInfo
	{
		
		private System.DateTime notbeforeField;
		
		private System.DateTime notafterField;

        [System.Xml.Serialization.XmlAttributeAttribute("notbefore")]
        public System.DateTime NotBefore
        {
            get
            {
                return this.notbeforeField;
            }
            set
            {
                this.notbeforeField = value;
            }
        }

		[System.Xml.Serialization.XmlAttributeAttribute("notafter")]
		public System.DateTime NotAfter
        {
			get
			{
				return this.notafterField;
			}
			set
			{
				this.notafterField = value;
			}
		}
	}
}
