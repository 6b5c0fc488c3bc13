using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Extension;
using PelleNia;
using BcCertificate = Org.BouncyCastle.X509.X509Certificate;
using ContentInfo = Org.BouncyCastle.Asn1.Cms.ContentInfo;
using SignedData = Org.BouncyCastle.Asn1.Cms.SignedData;

namespace BrisaNex.CryptoLibrary
{
    /// <summary>
    /// The PKI context and the certificate store: a folder (CPKIContext.PathToStore) of .cer files,
    /// with the CRLs (.crl) put beside them; the certificate check runs against it.
    /// </summary>
    public partial class CryptoCore
    {
        private CPKIContext _context;

        /// <summary>
        /// The PKI settings, read from the application settings of the same names (once, until
        /// ResetContext): PathToStore
        /// (relative to the program's folder; default BrisaNex/Certificates under the local
        /// application data), OCSPQuery, TSPQuery,
        /// and the flags OfflineMode, UseOCSFlag, CheckCRLsFlag, SkipCertChainVerification,
        /// CheckExpirationOnlyOnUserCert.
        /// </summary>
        public CPKIContext Context
        {
            get
            {
                if (_context != null)
                    return _context;

                // Read from the file, as it is now: Mono's ConfigurationManager.AppSettings keeps what it read first.
                var settings = new NameValueCollection();
                foreach (KeyValueConfigurationElement setting in ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap
                    { ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile }, ConfigurationUserLevel.None).AppSettings.Settings)
                    settings[setting.Key] = setting.Value;
                var context = Module1.CreateContext(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, settings["PathToStore"]
                    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BrisaNex", "Certificates")),
                    settings["OCSPQuery"], settings["TSPQuery"]);
                context.OfflineMode = settings["OfflineMode"] == "true";
                context.UseOCSFlag = settings["UseOCSFlag"] == "true";
                context.CheckCRLsFlag = settings["CheckCRLsFlag"] == "true";
                context.SkipCertChainVerification = settings["SkipCertChainVerification"] == "true";
                context.CheckExpirationOnlyOnUserCert = settings["CheckExpirationOnlyOnUserCert"] == "true";
                Directory.CreateDirectory(context.PathToStore);
                return _context = context;
            }
        }

        /// <summary>
        /// Forgets the PKI settings read, so that the next use reads them again (after the program's
        /// settings are saved).
        /// </summary>
        public void ResetContext()
        {
            _context = null;
        }

        /// <summary>
        /// Puts the certificates of a file (.cer, .crt in DER or Base64, .p7b) into the store.
        /// </summary>
        public OperationResult<IList<CCertificate>> ImportCertificates(string path)
        {
            return ImportCertificates(File.ReadAllBytes(path));
        }

        public OperationResult<IList<CCertificate>> ImportCertificates(byte[] data)
        {
            return Run<IList<CCertificate>>(() =>
            {
                var certificates = IsCertificatesOnly(data) ? ReadCertificatesOnly(data) : new List<CCertificate> { CCertificate.Decode(data) };
                foreach (var certificate in certificates)
                    File.WriteAllBytes(Path.Combine(Context.PathToStore, StoreName(certificate)), certificate.GetEncoded());
                return certificates;
            });
        }

        /// <summary>
        /// The store's certificates for a usage (UsageUnknown: any), valid now (expired false),
        /// expired (true) or either (null).
        /// </summary>
        public OperationResult<IList<CCertificate>> GetCertificates(UsageTypes usage, bool? expired)
        {
            return Run<IList<CCertificate>>(() => StoreCertificates()
                .Where(o => usage == UsageTypes.UsageUnknown || (o.Usage & usage) == usage)
                .Where(o => expired == null || expired == !o.Certificate.IsValidNow)
                .ToList());
        }

        /// <summary>
        /// Writes the certificates to a file: one as DER (.cer), several as a .p7b.
        /// </summary>
        public OperationResult<bool> ExportCertificates(IEnumerable<CCertificate> certificates, string path)
        {
            return Run(() =>
            {
                var list = certificates.ToList();
                File.WriteAllBytes(path, list.Count == 1 ? list[0].GetEncoded()
                    : new ContentInfo(CmsObjectIdentifiers.SignedData, new SignedData(new DerSet(), new ContentInfo(CmsObjectIdentifiers.Data, null),
                        new DerSet(list.Select(o => (Asn1Encodable)o.Certificate.CertificateStructure).ToArray()), null, new DerSet())).GetEncoded(Asn1Encodable.Der));
                return true;
            });
        }

        /// <summary>
        /// The store's encryption certificate, valid now, of the owner of a certificate (same
        /// subject), to encrypt for that owner.
        /// </summary>
        public OperationResult<CCertificate> FindRecipientCertificate(CCertificate certificate)
        {
            return Run(() => StoreCertificates().FirstOrDefault(o => o.Certificate.SubjectDN.Equivalent(certificate.Certificate.SubjectDN)
                    && (o.Usage & UsageTypes.UsageEncription) != 0 && o.Certificate.IsValidNow)
                ?? throw new OblaNoException(OblaNoErrorCode.ECE_CertificateNotFound));
        }

        /// <summary>
        /// Checks a certificate: its dates, the chain of issuers in the store and their right to
        /// issue, then revocation as the context asks (CRLs in the store, OCSP). The chain is skipped
        /// when the context says SkipCertChainVerification, unless fullChain (the licence check).
        /// </summary>
        public OperationResult<bool> CheckCertificate(CCertificate certificate, bool fullChain = false)
        {
            return Run(() =>
            {
                var context = Context;
                var subject = certificate.Certificate;
                if (!subject.IsValidNow)
                    throw new OblaNoException(OblaNoErrorCode.ECE_CertificateExpired);

                var subjectIssuer = FindIssuer(subject);
                var issuer = subjectIssuer;
                var chain = new HashSet<BcCertificate> { subject };
                for (var current = subject; fullChain || !context.SkipCertChainVerification; current = issuer, issuer = FindIssuer(issuer))
                {
                    if (issuer == null)
                        throw new OblaNoException(OblaNoErrorCode.ECE_CACertNotFound);
                    if (!UaCrypto.Verify(issuer, current.GetTbsCertificate(), current.GetSignature())
                        || issuer.GetBasicConstraints() < 0 || (issuer.GetKeyUsage() != null && !issuer.GetKeyUsage()[5]))
                        throw new OblaNoException(OblaNoErrorCode.ECE_CertificateChainVerificationFailed);
                    if (!context.CheckExpirationOnlyOnUserCert && !issuer.IsValidNow)
                        throw new OblaNoException(OblaNoErrorCode.ECE_CertificateExpired);
                    if (issuer.IssuerDN.Equivalent(issuer.SubjectDN))
                        break;
                    if (!chain.Add(issuer))
                        throw new OblaNoException(OblaNoErrorCode.ECE_CertificateChainVerificationFailed);
                }

                if (context.CheckCRLsFlag)
                    CheckCrl(subject, subjectIssuer);
                if (context.UseOCSFlag)
                    CheckOcsp(subject, subjectIssuer, context);
                return true;
            });
        }

        private IEnumerable<CCertificate> StoreCertificates()
        {
            return Directory.GetFiles(Context.PathToStore, "*.cer").Select(o => CCertificate.Decode(File.ReadAllBytes(o)));
        }

        /// <summary>
        /// The store's certificate named as the issuer (for a self-signed one, its copy in the store);
        /// of several (a re-keyed CA) the one whose key verifies the certificate.
        /// </summary>
        private BcCertificate FindIssuer(BcCertificate certificate)
        {
            var candidates = StoreCertificates().Select(o => o.Certificate).Where(o => o.SubjectDN.Equivalent(certificate.IssuerDN)).ToList();
            return candidates.FirstOrDefault(o => UaCrypto.Verify(o, certificate.GetTbsCertificate(), certificate.GetSignature()))
                ?? candidates.FirstOrDefault();
        }

        private static string StoreName(CCertificate certificate)
        {
            return BitConverter.ToString(UaCrypto.Hash(certificate.GetEncoded()), 0, 16).Replace("-", "") + ".cer";
        }

        private static bool IsCertificatesOnly(byte[] data)
        {
            try
            {
                return CmsObjectIdentifiers.SignedData.Equals(ContentInfo.GetInstance(Asn1Object.FromByteArray(data)).ContentType);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static List<CCertificate> ReadCertificatesOnly(byte[] data)
        {
            var signedData = SignedData.GetInstance(ContentInfo.GetInstance(Asn1Object.FromByteArray(data)).Content);
            return signedData.Certificates.Cast<Asn1Encodable>()
                .Select(o => CCertificate.Decode(o.GetEncoded())).ToList();
        }

        /// <summary>
        /// A CRL of the issuer must be in the store (there is no server to fetch one from here),
        /// signed by the issuer and current; the certificate must not be on it.
        /// </summary>
        private void CheckCrl(BcCertificate certificate, BcCertificate issuer)
        {
            var crl = Directory.GetFiles(Context.PathToStore, "*.crl").Select(o => new X509CrlParser().ReadCrl(File.ReadAllBytes(o)))
                .FirstOrDefault(o => o != null && o.IssuerDN.Equivalent(certificate.IssuerDN));
            if (crl == null)
                throw new OblaNoException(OblaNoErrorCode.ECE_NoCRLPresent);
            if (!UaCrypto.Verify(issuer, crl.GetTbsCertList(), crl.GetSignature())
                || (crl.NextUpdate != null && crl.NextUpdate.Value < DateTime.UtcNow))
                throw new OblaNoException(OblaNoErrorCode.ECE_CRLVerificationFailed);
            if (crl.IsRevoked(certificate))
                throw new OblaNoException(OblaNoErrorCode.ECE_CertificateVerificationFailed);
        }

        /// <summary>
        /// Asks the OCSP server (the context's OCSPQuery, else the certificate's own address); in
        /// offline mode or with no address there is no answer to give.
        /// </summary>
        private static void CheckOcsp(BcCertificate certificate, BcCertificate issuer, CPKIContext context)
        {
            if (context.OfflineMode)
                throw new OblaNoException(OblaNoErrorCode.ECE_NoCRLPresent);

            var url = context.OCSPQuery;
            if (string.IsNullOrEmpty(url))
            {
                var access = certificate.GetExtensionValue(X509Extensions.AuthorityInfoAccess);
                url = access == null ? null : AuthorityInformationAccess.GetInstance(X509ExtensionUtilities.FromExtensionValue(access)).GetAccessDescriptions()
                    .Where(o => o.AccessMethod.Equals(AccessDescription.IdADOcsp) && o.AccessLocation.TagNo == GeneralName.UniformResourceIdentifier)
                    .Select(o => o.AccessLocation.Name.ToString()).FirstOrDefault();
            }
            if (string.IsNullOrEmpty(url))
                throw new OblaNoException(OblaNoErrorCode.ECE_NoServerAddressSpecified);

            var generator = new OcspReqGenerator();
            generator.AddRequest(new CertificateID(CertificateID.DigestSha1, issuer, certificate.SerialNumber));
            byte[] answer;
            try
            {
                using (var client = new WebClient())
                {
                    client.Headers[HttpRequestHeader.ContentType] = "application/ocsp-request";
                    answer = client.UploadData(url, generator.Generate().GetEncoded());
                }
            }
            catch (WebException)
            {
                throw new OblaNoException(OblaNoErrorCode.ECE_HTTP_SendError);
            }

            BasicOcspResp response;
            try
            {
                var ocsp = new OcspResp(answer);
                if (ocsp.Status != OcspRespStatus.Successful)
                    throw new OblaNoException(OblaNoErrorCode.ECE_OCSPStatusNotOK);
                response = (BasicOcspResp)ocsp.GetResponseObject();
            }
            catch (OblaNoException)
            {
                throw;
            }
            catch (Exception)
            {
                throw new OblaNoException(OblaNoErrorCode.ECE_HTTP_BadResponce);
            }

            var responder = response.GetCerts().FirstOrDefault() ?? issuer;
            if (!UaCrypto.Verify(responder, response.GetTbsResponseData(), response.GetSignature()))
                throw new OblaNoException(OblaNoErrorCode.ECE_OCSPStatusNotOK);

            var single = response.Responses.FirstOrDefault(o => o.GetCertID().SerialNumber.Equals(certificate.SerialNumber));
            if (single == null || single.GetCertStatus() is UnknownStatus)
                throw new OblaNoException(OblaNoErrorCode.ECE_OCSPCertNotFound);
            if (single.GetCertStatus() is RevokedStatus)
                throw new OblaNoException(OblaNoErrorCode.ECE_CertificateVerificationFailed);
        }
    }
}
