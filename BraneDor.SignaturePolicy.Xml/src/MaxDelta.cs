namespace BraneDor.SignaturePolicy.Xml
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [ System.ComponentModel.DesignerCategoryAttribute("code") ]
	public class MaxDelta : IMaxDelta
	{
		[System.Xml.Serialization.XmlElementAttribute("DeltaSeconds")]
		public int DeltaSeconds
        {
			get
			{
				return this.deltaSecondsField;
			}
			set
			{
				this.deltaSecondsField = value;
			}
		}
		
		[System.Xml.Serialization.XmlElementAttribute("DeltaMinutes")]
		public int DeltaMinutes
        {
			get
			{
				return this.deltaMinutesField;
			}
			set
			{
				this.deltaMinutesField = value;
			}
		}
		
		[System.Xml.Serialization.XmlElementAttribute("DeltaDays")]
		public int DeltaDays
        {
			get
			{
				return this.deltaDaysField;
			}
			set
			{
				this.deltaDaysField = value;
			}
		}
		
		[System.Xml.Serialization.XmlElementAttribute("DeltaHours")]
		public int DeltaHours
        {
			get
			{
				return this.deltaHoursField;
			}
			set
			{
				this.deltaHoursField = value;
			}
		}


        private int deltaSecondsField;

        private int deltaMinutesField;

        private int deltaDaysField;

        private int deltaHoursField;

        public bool IsAllowed(System.DateTime firstSignTime)
        {
            var dateTime = firstSignTime.AddDays(this.DeltaDays);
            dateTime = dateTime.AddHours(this.DeltaHours);
            dateTime = dateTime.AddMinutes(this.DeltaMinutes);
            dateTime = dateTime.AddSeconds(this.DeltaSeconds);

            return dateTime > System.DateTime.Now;
        }
	}
}
