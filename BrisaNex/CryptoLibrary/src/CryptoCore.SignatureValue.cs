using PelleNia;

namespace BrisaNex.CryptoLibrary
{
    /// <summary>
    /// Bare signatures, without CMS around them, as an XML signature's SignatureValue holds them:
    /// DSTU 4145 over the GOST 34.311 hash of the data, with the S-box of the signer's certificate.
    /// </summary>
    public partial class CryptoCore
    {
        public OperationResult<byte[]> SignValue(byte[] data, CPrivateKey key)
        {
            return Run(() =>
            {
                if (data == null)
                    throw new OblaNoException(OblaNoErrorCode.ECE_NoDataInSpecifiedArgs);
                if (key == null || !key.IsSignCertPresent())
                    throw new OblaNoException(OblaNoErrorCode.CertSignConformPrivateKeyNotFound);

                return UaCrypto.Sign(key.SignKey, UaCrypto.SBoxOf(key.SignCertificate.Certificate.SubjectPublicKeyInfo), data);
            });
        }

        /// <summary>
        /// Checks a bare signature of the data against the certificate's key; a signature that does
        /// not match reports ECE_SignatureVerificationFailed.
        /// </summary>
        public OperationResult<bool> VerifyValue(byte[] data, byte[] signature, CCertificate certificate)
        {
            return Run(() =>
            {
                if (!UaCrypto.Verify(certificate.Certificate, data, signature))
                    throw new OblaNoException(OblaNoErrorCode.ECE_SignatureVerificationFailed);
                return true;
            });
        }
    }
}
