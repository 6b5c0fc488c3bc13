/*
 * Keeps an XML-signature KeyInfo whose X509Data clause carries the signer certificate, and exposes
 * that certificate as an ICertificateInfo. Reads use a lazily cached value built from the clause's
 * first certificate, and the setter rebuilds KeyInfos around a single certificate. The private
 * x509Data accessor finds or creates the clause, so even a read can add an empty X509Data clause
 * to KeyInfos.
 */
using BraneDor.Certificate;
using BraneDor.Certificate.Factory;
using System.Linq;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;

namespace BraneDor.Signature
{
    public class KeyInfoA : IKeyInfo
    {
        #region Fields

        private ICertificateInfo _certificate;

        #endregion

        #region Constructors

        public KeyInfoA()
        {
            this.KeyInfos = new KeyInfo();
        }

        #endregion

        #region Public properties

        public KeyInfo KeyInfos { get; set; }

        public string SubjectName
        {
            get
            {
                // Subject, issuer and serial fall back to an empty string while Certificate is
                // null.
                return this.Certificate != null ? this.Certificate.Subject : string.Empty;
            }
        }

        public string IssuerName
        {
            get
            {
                return this.Certificate != null ? this.Certificate.Issuer : string.Empty;
            }
        }

        public string SerialNumber
        {
            get
            {
                return this.Certificate != null ? this.Certificate.IssuerSerialNumber : string.Empty;
            }
        }

        public ICertificateInfo Certificate
        {
            get
            {
                // Only a non-null result is cached, so while the clause holds no certificate each
                // read calls GetCertificate again.
                if (_certificate == null)
                {
                    _certificate = this.GetCertificate();
                }

                return _certificate;
            }
            set
            {
                var cert2 = new X509Certificate2(value.ToBytes());
                
                // A fresh KeyInfo drops every clause held before, so afterwards KeyInfos holds
                // just the X509Data clause with this one certificate.
                this.KeyInfos = new KeyInfo();

                if (this.x509Data.Certificates == null)
                {
                    this.x509Data.AddCertificate(cert2);
                }
                else
                {
                    this.x509Data.Certificates.Clear();
                    this.x509Data.Certificates.Add(cert2);
                }

                _certificate = this.GetCertificate();
            }
        }

        private KeyInfoX509Data x509Data
        {
            get
            {
                // The match is on the exact type, so a subclass of KeyInfoX509Data is not found
                // and a new clause is added instead.
                KeyInfoClause clause = (KeyInfoClause)this.KeyInfos.Cast<object>().FirstOrDefault(o => o.GetType() == typeof(KeyInfoX509Data));

                if (clause == null)
                {
                    clause = new KeyInfoX509Data();

                    this.KeyInfos.AddClause(clause);
                }

                return (KeyInfoX509Data)clause;
            }
        }

        #endregion

        #region Private methods

        private ICertificateInfo GetCertificate()
        {
            // With no certificate list, or an empty one, the result is null; otherwise the first
            // certificate's raw bytes are loaded into a new factory instance.
            if (this.x509Data.Certificates == null || this.x509Data.Certificates.Count == 0)
            {
                return null;
            }

            ICertificateInfo cert = CertificateFactory.NewInstance();

            cert.Load(this.x509Data.Certificates.Cast<X509Certificate2>().FirstOrDefault().RawData);

            return cert;
        }

        #endregion
    }
}
