/*
 * Holds the signature-information values of a signature: identity attributes plus details of the
 * signing environment and provider. One constructor starts blank with Version 4.0; the other fills
 * the values from an XML node, taking Id, Version and Target from its attributes and the rest from
 * element text inside its SignatureInfoV1 child.
 */
using System.Xml;

namespace BraneDor.Signature
{
    public class SignatureInfo : ISignatureInfo
    {
        #region Constructors

        /// <summary>
        /// Cria uma nova instância de SignatureInfo
        /// </summary>
        public SignatureInfo()
        {
            // Only Version gets a value here; the strings stay null and the numbers zero.
            this.Version = "4.0";
        }

        /// <summary>
        /// Cria uma nova instância de SignatureInfo
        /// </summary>
        public SignatureInfo(XmlNode node)
        {
            this.Id = node.GetAttributeValue("Id");
            this.Version = node.GetAttributeValue("Version");

            // A null or empty Version read from the node becomes 1.0, not the 4.0 the
            // parameterless constructor uses.
            if (this.Version.IsNullOrEmpty())
                this.Version = "1.0";

            this.Target = node.GetAttributeValue("Target");

            // Each later value comes from this child rather than from node, from the element named
            // like the property.
            XmlNode sigInfoV1 = node.GetChildNode("SignatureInfoV1");

            this.SetupID = sigInfoV1.GetChildNodeValue("SetupID");
            this.SignatureText = sigInfoV1.GetChildNodeValue("SignatureText");
            this.SignatureImage = sigInfoV1.GetChildNodeValue("SignatureImage");
            this.SignatureComments = sigInfoV1.GetChildNodeValue("SignatureComments");
            this.WindowsVersion = sigInfoV1.GetChildNodeValue("WindowsVersion");
            this.OfficeVersion = sigInfoV1.GetChildNodeValue("OfficeVersion");
            this.ApplicationVersion = sigInfoV1.GetChildNodeValue("ApplicationVersion");
            // Monitors, both resolutions, ColorDepth and SignatureProviderDetails go through ToInt
            // to become int values; the other elements keep their text.
            this.Monitors = sigInfoV1.GetChildNodeValue("Monitors").ToInt();
            this.HorizontalResolution = sigInfoV1.GetChildNodeValue("HorizontalResolution").ToInt();
            this.VerticalResolution = sigInfoV1.GetChildNodeValue("VerticalResolution").ToInt();
            this.ColorDepth = sigInfoV1.GetChildNodeValue("ColorDepth").ToInt();
            this.SignatureProviderId = sigInfoV1.GetChildNodeValue("SignatureProviderId");
            this.SignatureProviderUrl = sigInfoV1.GetChildNodeValue("SignatureProviderUrl");
            this.SignatureProviderDetails = sigInfoV1.GetChildNodeValue("SignatureProviderDetails").ToInt();
            this.ManifestHashAlgorithm = sigInfoV1.GetChildNodeValue("ManifestHashAlgorithm");
            this.SignatureType = sigInfoV1.GetChildNodeValue("SignatureType");
        }

        #endregion

        #region Properties

        public string Id { get; set; }
        public string Version { get; set; }
        public string Target { get; set; }
        public string SetupID { get; set; }
        public string SignatureText { get; set; }
        public string SignatureImage { get; set; }
        public string SignatureComments { get; set; }
        /// <summary>
        /// OsType, OsVersion and OfficeType are set by neither constructor, so they stay null until
        /// assigned.
        /// </summary>
        public string OsType { get; set; }
        public string OsVersion { get; set; }
        public string WindowsVersion { get; set; }
        public string OfficeType { get; set; }
        public string OfficeVersion { get; set; }
        public string ApplicationVersion { get; set; }
        public int Monitors { get; set; }
        public int HorizontalResolution { get; set; }
        public int VerticalResolution { get; set; }
        public int ColorDepth { get; set; }
        public string SignatureProviderId { get; set; }
        public string SignatureProviderUrl { get; set; }
        public int SignatureProviderDetails { get; set; }
        public string ManifestHashAlgorithm { get; set; }
        public string SignatureType { get; set; }

        #endregion
    }
}
