using System;
using System.Linq;
using System.Text;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.X509;
using BcCertificate = Org.BouncyCastle.X509.X509Certificate;

namespace PelleNia
{
    /// <summary>
    /// An X.509 certificate: its subject and issuer, serial, validity, key usage and the Ukrainian
    /// registration codes (DRFO of a person, EDRPOU of an organisation).
    /// </summary>
    public class CCertificate
    {
        private const string DrfoOid = "1.2.804.2.1.1.1.11.1.4.1.1";
        private const string EdrpouOid = "1.2.804.2.1.1.1.11.1.4.2.1";
        private const string SubjectDirectoryAttributesOid = "2.5.29.9";

        /// <summary>
        /// The native engine's certificate, for the calls that hand one over.
        /// </summary>
        private unsafe global::X509Certificate* m_pCert;

        public CCertificate()
        {
        }

        internal unsafe CCertificate(global::X509Certificate* certificate)
        {
            LoadFromPKICert(certificate);
        }

        internal CCertificate(BcCertificate certificate)
        {
            Certificate = certificate;
        }

        internal BcCertificate Certificate { get; private set; }

        internal unsafe global::X509Certificate* GetCertificate()
        {
            return m_pCert;
        }

        internal unsafe void LoadFromPKICert(global::X509Certificate* certificate)
        {
            m_pCert = certificate;
        }

        /// <summary>
        /// A certificate from its DER bytes, or from Base64 text with or without PEM lines.
        /// </summary>
        internal static CCertificate Decode(byte[] data)
        {
            if (data == null || data.Length == 0)
                throw new OblaNoException(OblaNoErrorCode.ECE_NoDataInSpecifiedArgs);

            try
            {
                if (data[0] != 0x30)
                {
                    var text = string.Concat(Encoding.ASCII.GetString(data).Split('\n')
                        .Where(o => !o.StartsWith("-----")).Select(o => o.Trim()));
                    data = Convert.FromBase64String(text);
                }

                var certificate = new X509CertificateParser().ReadCertificate(data);
                if (certificate != null)
                    return new CCertificate(certificate);
            }
            catch (Exception)
            {
            }

            throw new OblaNoException(OblaNoErrorCode.ECE_FileFormatInvalid);
        }

        public byte[] GetEncoded()
        {
            return Certificate.GetEncoded();
        }

        public string Subject
        {
            get { return Certificate.SubjectDN.ToString(); }
        }

        public string SubjectCommonName
        {
            get { return GetValue(Certificate.SubjectDN, X509Name.CN); }
        }

        public string SubjectOrganization
        {
            get { return GetValue(Certificate.SubjectDN, X509Name.O); }
        }

        public string Issuer
        {
            get { return Certificate.IssuerDN.ToString(); }
        }

        public string IssuerCommonName
        {
            get { return GetValue(Certificate.IssuerDN, X509Name.CN); }
        }

        /// <summary>
        /// The serial number in upper-case hexadecimal.
        /// </summary>
        public string Serial
        {
            get { return Certificate.SerialNumber.ToString(16).ToUpperInvariant(); }
        }

        public DateTime NotBefore
        {
            get { return Certificate.NotBefore; }
        }

        public DateTime NotAfter
        {
            get { return Certificate.NotAfter; }
        }

        /// <summary>
        /// Signing, encryption or both, as the key-usage extension says.
        /// </summary>
        public UsageTypes Usage
        {
            get
            {
                var bits = Certificate.GetKeyUsage();
                var flags = 0;
                for (var i = 0; bits != null && i < 8 && i < bits.Length; i++)
                {
                    if (bits[i])
                        flags |= 128 >> i;
                }
                return Module1.UsageTypeFromKeyUsageFlags(flags);
            }
        }

        /// <summary>
        /// The person's code from the subject directory attributes, else from a "TINUA-" serial
        /// number in the subject.
        /// </summary>
        public string Drfo
        {
            get { return GetDirectoryAttribute(DrfoOid) ?? GetPrefixed(X509Name.SerialNumber, "TINUA-"); }
        }

        /// <summary>
        /// The organisation's code from the subject directory attributes, else from an "NTRUA-"
        /// organisation identifier in the subject.
        /// </summary>
        public string Edrpou
        {
            get { return GetDirectoryAttribute(EdrpouOid) ?? GetPrefixed(X509Name.OrganizationIdentifier, "NTRUA-"); }
        }

        private static string GetValue(X509Name name, DerObjectIdentifier oid)
        {
            return name.GetValueList(oid).FirstOrDefault();
        }

        private string GetPrefixed(DerObjectIdentifier oid, string prefix)
        {
            var value = GetValue(Certificate.SubjectDN, oid);
            return value != null && value.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? value.Substring(prefix.Length) : null;
        }

        private string GetDirectoryAttribute(string oid)
        {
            var extension = Certificate.GetExtensionValue(new DerObjectIdentifier(SubjectDirectoryAttributesOid));
            if (extension == null)
                return null;

            var attributes = Asn1Sequence.GetInstance(Asn1Object.FromByteArray(extension.GetOctets()));
            var attribute = attributes.Cast<Asn1Encodable>().Select(AttributeX509.GetInstance)
                .FirstOrDefault(o => o.AttrType.Id == oid);
            return attribute == null ? null : ((IAsn1String)attribute.AttrValues[0]).GetString();
        }
    }
}
