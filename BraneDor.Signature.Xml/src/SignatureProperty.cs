/*
 * Holds the signing time and policy values of a signature's properties. The node constructor reads
 * Id, Target and the mdssi-prefixed time from the first SignatureProperty child, and the four
 * policy values from elements directly under the given node.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace BraneDor.Signature
{
    public class SignatureProperty : ISignatureProperty
    {
        #region Constructors

        public SignatureProperty()
        {
        }

        public SignatureProperty(XmlNode node)
        {
            // Name includes any prefix, so only a child named exactly SignatureProperty matches.
            XmlNode signatureProperty = node.ChildNodes.Cast<XmlNode>()
                .ToList()
                .FirstOrDefault(n => n.Name.Equals("SignatureProperty"));

            this.Id = signatureProperty.GetAttributeValue("Id");
            this.Target = signatureProperty.GetAttributeValue("Target");

            XmlNode signatureTime = signatureProperty.GetChildNode("mdssi:SignatureTime");

            this.TimeFormat = signatureTime.GetChildNodeValue("mdssi:Format");
            // DateTime.Parse uses the current culture and throws FormatException when the text is
            // not a recognisable date and time.
            this.SignatureTime = DateTime.Parse(signatureTime.GetChildNodeValue("mdssi:Value"));

            // These are read from node itself, not from the SignatureProperty child used above.
            this.SignaturePolicyIdentifier = node.GetChildNodeValue("SignaturePolicyIdentifier");
            this.SignaturePolicyHash = node.GetChildNodeValue("SignaturePolicyHash");
            this.SignerPolicyId = node.GetChildNodeValue("SignerPolicyId");
            this.SignaturePolicyCommitment = node.GetChildNodeValue("SignaturePolicyCommitment");
        }

        #endregion

        #region Public properties

        public string Id { get; set; }

        public string Target { get; set; }

        public DateTime SignatureTime { get; set; }

        public string TimeFormat { get; set; }

        public string SignaturePolicyIdentifier { get; set; }

        public string SignaturePolicyHash { get; set; }

        public string SignerPolicyId { get; set; }

        public string SignaturePolicyCommitment { get; set; }

        #endregion
    }
}
