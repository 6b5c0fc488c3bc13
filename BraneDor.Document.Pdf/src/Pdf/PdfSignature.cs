/*
 * Wraps a PDF signature dictionary as an ISignature. When a dictionary is given, the constructor
 * fills the signer's certificate, reason, identifier, signing time and comment from its entries.
 * The dictionary is kept so that ToBytes can return its bytes. Both version numbers are derived
 * from the Version string by the GetSignatureVersion extension.
 */
using System;
using System.Collections.Generic;
using BraneDor.Certificate;
using BraneDor.Signature;
using iTextSharp.text.pdf;

namespace BraneDor.Document.Pdf
{
    public class PdfSignature : ISignature
    {
        /// <summary>
        /// Source signature dictionary, or an empty one when the object is built with no arguments.
        /// </summary>
        private readonly PdfDictionary _parent;

        public PdfSignature()
        {
            _parent = new PdfDictionary();
            Version = "1.0";
        }

        public PdfSignature(PdfDictionary value, string name)
        {
            _parent = value;
            Version = "1.0";
            if (value.Contains(PdfName.Cert))
            {
                // Each optional entry is read only when present, so a missing Cert, Reason or M
                // leaves the matching property at its default.
                Certificate = BraneDor.Certificate.Factory.CertificateFactory.NewInstance(value.Get(PdfName.Cert).GetBytes());
            }
            if (value.Contains(PdfName.Reason))
            {
                Commitment = value.GetAsString(PdfName.Reason).ToUnicodeString();
            }
            // Strips the ten-character prefix when present: "Signature-42" gives SignerId "42",
            // while "Sig1" is kept as is.
            SignerId = name.StartsWith("Signature-") ? name.Substring(10) : name;
            if (value.Contains(PdfName.M))
            {
                SignatureTime = PdfDate.Decode(value.GetAsString(PdfName.M).ToUnicodeString());
            }
            // This reads ContactInfo, not Reason. A missing entry ends the constructor with
            // Comments unset.
            var reason = value.GetAsString(PdfName.Contactinfo);
            if (reason == null) return;
            // The text is split on '|', and the first part starting with "Comment_" supplies
            // Comments without that prefix. For example, "Role_A|Comment_ok" gives "ok".
            var worker = reason.ToUnicodeString().Split('|');
            var comm = Array.Find(worker, o => o.StartsWith("Comment_"));
            if (comm != null) Comments = comm.Substring(8);
        }

        #region ISignature Membros

        public string Id { get; set; }

        public string Version { get; set; }
        public int VersionNumber { get; set; }

        /// <summary>
        /// Computed from Version, not from VersionNumber, so the two values can differ. With the
        /// default "1.0" it is 1.
        /// </summary>
        public int CurrentVersion
        {
            get
            {
                return this.GetSignatureVersion();
            }
        }

        public IKeyInfo KeyInfo { get; set; }
        public ICertificateInfo Certificate { get; set; }
        public IManifest Manifest { get; set; }
        public ISignatureProperty SignatureProperty { get; set; }
        public ISignatureInfo SignatureInfo { get; set; }
        public IQualifyingProperty QualifyingProperties { get; set; }
        public byte[] SignatureValue { get; set; }
        public string SignedInfoCanonicalizationMethod { get; set; }
        public string SignedInfoSignatureMethod { get; set; }
        public IEnumerable<IReference> SignedInfoReferences { get; private set; }
        public string UriSign { get; set; }
        public bool IsOldUri { get; private set; }
        public DateTime SignatureTime { get; set; }
        public Guid SignaturePolicyId { get; set; }
        public string SignaturePolicyHash { get; set; }
        public string SignerId { get; set; }
        public string SignerName { get; private set; }
        public string SignerPosition { get; private set; }
        public string Commitment { get; set; }
        public string Comments { get; set; }
        public string XmlToValidate { get; private set; }

        /// <summary>
        /// Uses the same derivation as CurrentVersion.
        /// </summary>
        public int GetNumberVersion()
        {
            return this.GetSignatureVersion();
        }

        public ISignature NewInstance(string xml)
        {
            throw new NotImplementedException();
        }

        public void SignedInfoAddReference(IReference reference)
        {
            throw new NotImplementedException();
        }

        public string ToXml()
        {
            throw new NotImplementedException();
        }

        public Dictionary<string, string> GetSignedInfoXmlCollection()
        {
            throw new NotImplementedException();
        }

        public void SignedInfoAddDigestValue(Dictionary<string, byte[]> value)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns the bytes of the wrapped dictionary itself.
        /// </summary>
        public byte[] ToBytes()
        {
            return _parent.GetBytes();
        }

        public string XmlToSign()
        {
            throw new NotImplementedException();
        }

        public void Feel(ICertificateInfo keyParameters, string signerId, string policyId, string referenceDigestValue, IManifest manifest, string commitment, string comment, ISignatureParameters signatureParameters = null)
        {
            throw new NotImplementedException();
        }

        public bool ValidateSignedInfoReferences(Dictionary<string, byte[]> value)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
