using System;
using System.Collections.Generic;
using BraneDor.Certificate;

namespace BraneDor.Signature
{
    /// <summary>
    /// Contract for one signature: its manifest, signed info, certificate and policy data, plus
    /// serialisation.
    /// </summary>
    public interface ISignature
    {
        string Id { get; set; }

        string Version { get; set; }

        int VersionNumber { get; set; }

        int CurrentVersion { get; }
        
        IKeyInfo KeyInfo { get; set; }

        ICertificateInfo Certificate { get; set; }

        IManifest Manifest { get; set; }

        ISignatureProperty SignatureProperty { get; set; }

        ISignatureInfo SignatureInfo { get; set; }

        IQualifyingProperty QualifyingProperties { get; set; }

        byte[] SignatureValue { get; set; }

        //Signed Info
        string SignedInfoCanonicalizationMethod { get; set; }

        string SignedInfoSignatureMethod { get; set; }

        IEnumerable<IReference> SignedInfoReferences { get; }

        string UriSign { get; set; }

        bool IsOldUri { get; }

        DateTime SignatureTime { get; set; }

        Guid SignaturePolicyId { get; set; }

        string SignaturePolicyHash { get; set; }

        string SignerId { get; set; }

        string SignerName { get;  }

        string SignerPosition { get; }

        string Commitment { get; set; }

        string Comments { get; set; }

        //Recuperar o xml relacionado ao conteudo para validar a assinatura
        string XmlToValidate { get; }

        /// <summary>
        /// Cria um novo conteúdo a partir de uma assinatura existente
        /// </summary>
        /// <param name="xml">Conteúdo da assinatura</param>
        /// <returns>Retorna a referencia da assinatura</returns>
        ISignature NewInstance(string xml);
        
        void SignedInfoAddReference(IReference reference);
        
        string ToXml();
        
        byte[] ToBytes();

        /// <summary>
        /// Recupera o documento completo a ser assinado a partir do xml, considerando o namespace para o resultado do contexto
        /// </summary>
        string XmlToSign();
        
        /// <summary>
        /// Complements the VersionNumber and CurrentVersion properties.
        /// </summary>
        int GetNumberVersion();
        
        /// <summary>
        /// Populates the signature from the certificate, signer, policy and manifest;
        /// signatureParameters may be omitted.
        /// </summary>
        void Feel(ICertificateInfo keyParameters, string signerId, string policyId, string referenceDigestValue, IManifest manifest,
                    string commitment, string comment, ISignatureParameters signatureParameters = null);
        
        Dictionary<string, string> GetSignedInfoXmlCollection();
        
        /// <summary>
        /// Takes computed digests keyed by name, as GetSignedInfoXmlCollection keys its content.
        /// </summary>
        void SignedInfoAddDigestValue(Dictionary<string, byte[]> value);
        
        bool ValidateSignedInfoReferences(Dictionary<string, byte[]> value);
    }
}
