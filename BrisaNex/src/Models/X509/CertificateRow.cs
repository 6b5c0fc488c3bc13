using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using BrisaNex.Models.Common;
using BrisaNex.ViewsHelpers.AdditionalClasses;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.X509;
using PelleNia;

namespace BrisaNex.Models.X509
{
    /// <summary>
    /// A certificate of the store as the certificate list shows it: its owner, issuer, term,
    /// purposes (the names of its policies) and its validity as last checked.
    /// </summary>
    public class CertificateRow
    {
        private readonly X509Certificate _certificate;

        public CertificateRow(CCertificate certificate, CertificatePurposeProvider purposes, IEnumerable<CertStorageItem> checks)
        {
            Certificate = certificate;
            // A BouncyCastle copy, parsed once from the encoding, serves the policy, constraint
            // and validity checks.
            _certificate = new X509CertificateParser().ReadCertificate(certificate.GetEncoded());
            var policies = _certificate.GetExtensionValue(X509Extensions.CertificatePolicies);
            // Each policy OID is shown by its purpose name, or as the dotted OID when the provider
            // has none; a certificate without the policy extension gets an empty purpose.
            Purpose = policies == null ? string.Empty : string.Join(", ", CertificatePolicies.GetInstance(policies.GetOctets()).GetPolicyInformation()
                .Select(o => purposes.PurposeByCode(o.PolicyIdentifier.Id) ?? o.PolicyIdentifier.Id));
            // The last matching entry wins, so a later check of the same certificate overrides an
            // earlier one.
            var check = checks.LastOrDefault(o => o.CertHash == HashOf(certificate));
            // Outside its validity term, not yet valid included, a certificate shows as expired
            // whatever the cache says.
            Validity = !_certificate.IsValidNow ? ValidityCertTypes.ExpiredValidity : check == null ? ValidityCertTypes.UnknownValidity : check.CertState;
        }

        public CCertificate Certificate { get; private set; }

        public string Subject { get { return Certificate.SubjectCommonName; } }

        public string Issuer { get { return Certificate.IssuerCommonName; } }

        public string Serial { get { return Certificate.Serial; } }

        public DateTime NotAfter { get { return Certificate.NotAfter; } }

        public string Purpose { get; private set; }

        public ValidityCertTypes Validity { get; private set; }

        /// <summary>
        /// The key of a certificate in the validity cache (CertStorageItem.CertHash).
        /// </summary>
        public static string HashOf(CCertificate certificate)
        {
            using (var sha = SHA1.Create())
                return BitConverter.ToString(sha.ComputeHash(certificate.GetEncoded())).Replace("-", string.Empty);
        }

        /// <summary>
        /// Whether the certificate is of the owner type chosen in the list.
        /// </summary>
        public bool IsOfType(CertTypes type)
        {
            var bc = _certificate;
            switch (type)
            {
                case CertTypes.CADSE:
                    // BouncyCastle returns -1 for a non-CA certificate and 0 or more for a CA, so
                    // this tests the CA flag.
                    return bc.GetBasicConstraints() >= 0;
                case CertTypes.SSL:
                    // A certificate without the extended key usage extension is never listed as
                    // SSL.
                    return bc.GetExtendedKeyUsage() != null && bc.GetExtendedKeyUsage().Contains(KeyPurposeID.id_kp_serverAuth);
                case CertTypes.KeyEx:
                case CertTypes.IITEx:
                case CertTypes.ISCKeysStorageEx:
                    // The three exchange types all match on the encryption usage bit.
                    return (Certificate.Usage & UsageTypes.UsageEncription) != 0;
                default:
                    // Every other type matches on the signature usage bit.
                    return (Certificate.Usage & UsageTypes.UsageSignature) != 0;
            }
        }
    }
}
