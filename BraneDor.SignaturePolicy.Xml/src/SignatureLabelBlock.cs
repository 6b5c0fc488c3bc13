/*
 * Holds a signature label template carried as one XML element's text.
 */
namespace BraneDor.SignaturePolicy.Xml
{
    using System.Xml.Serialization;

    public class SignatureLabelBlock : ISignatureLabelBlock
    {
		/// <summary>
		/// Maps to the element's inner text rather than an attribute.
		/// </summary>
		[System.Xml.Serialization.XmlTextAttribute()]
        public string Template { get; set; }
    }
}
