using System;
using System.Xml;

namespace BraneDor.Signature
{
    /// <summary>
    /// Classe que representa o nó "QualifyingProperty" do XMLDSIG
    /// </summary>
    public class QualifyingProperty : IQualifyingProperty
    {
        #region Constructors

        /// <summary>
        /// Construtor padrão
        /// </summary>
        public QualifyingProperty()
        {
        }

        /// <summary>
        /// Construtor que retorna um objeto QualifyingProperty a partir de um nó.
        /// Este construtor é útil para abertura de arquivos XML já assinados, podendo assim
        /// obter os dados da assinatura.
        /// </summary>
        /// <param name="noda">Nó QualifyingProperty</param>
        public QualifyingProperty(XmlNode noda)
        {
            // Every lookup below assumes the element exists, so a missing SignedProperties,
            // SignedSignatureProperties, Cert or IssuerSerial makes reading the signature fail.
            Target = noda.GetAttributeValue("Target");
            var signedProperties = noda.GetChildNode("xd:SignedProperties");
            Id = signedProperties.GetAttributeValue("Id");

            var signedSignatureProperties = signedProperties.GetChildNode("xd:SignedSignatureProperties");
            // DateTime.Parse uses the current culture and throws on an empty or unparseable value,
            // so a missing SigningTime stops construction.
            SigningTime = DateTime.Parse(signedSignatureProperties.GetChildNodeValue("xd:SigningTime"));            
            
            var signingCertificate = signedSignatureProperties.GetChildNode("xd:SigningCertificate");
            var certInfo = signingCertificate.GetChildNode("xd:Cert").GetChildNode("xd:IssuerSerial");
            // X509IssuerName and X509SerialNumber are looked up without the "xd:" prefix used by
            // their parent elements.
            CertificateIssuerName = certInfo.GetChildNodeValue("X509IssuerName");
            CertificateSerialNumber = certInfo.GetChildNodeValue("X509SerialNumber");

            // This holds the text value of UnsignedProperties, not its XML structure.
            UnsignedProperties = noda.GetChildNodeValue("xd:UnsignedProperties");
        }

        #endregion

        #region Properties

        /// <summary>
        /// Obtém ou define o Id do nó QualifyingProperty
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Obtém ou define o destino do nó Signature.
        /// </summary>
        public string Target { get; set; }

        /// <summary>
        /// Obtém ou define a data de criação da assinatura.
        /// </summary>
        public DateTime SigningTime { get; set; }

        /// <summary>
        /// Obtém ou define o nome do emissor do certificado digital.
        /// </summary>
        public string CertificateIssuerName { get; set; }

        /// <summary>
        /// Obtém ou define o número de série do certificado.
        /// </summary>
        public string CertificateSerialNumber { get; set; }

        public string UnsignedProperties { get; set; }

        #endregion
    }
}
