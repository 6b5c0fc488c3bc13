namespace BraneDor.SignaturePolicy.Xml
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [ System.ComponentModel.DesignerCategoryAttribute("code") ]
	public class PathToRefSigner : IRelation
    {


		private MaxDelta maxDeltaField;

        private string signerIdField;

        [System.Xml.Serialization.XmlElementAttribute("maxDelta")]
        public MaxDelta maxDelta
        {
            get
            {
                if (maxDeltaField.DeltaDays == 0 && maxDeltaField.DeltaHours == 0)
                {
                    return null;
                }
                return maxDeltaField;
            }
            set
            {
                this.maxDeltaField = value;
            }
        }

		[System.Xml.Serialization.XmlAttributeAttribute("signerId")]
		public string SignerId
        {
			get
			{
				return this.signerIdField;
			}
			set
			{
				this.signerIdField = value;
			}
		}

        [System.Xml.Serialization.XmlIgnore]
        public IMaxDelta MaxDelta
        {
            get
            {
                return this.maxDeltaField;
            }
            set
            {
                this.maxDeltaField = (MaxDelta)value;
            }
        }


        public PathToRefSigner()
        {
            this.MaxDelta = new MaxDelta();
        }
	}
}
