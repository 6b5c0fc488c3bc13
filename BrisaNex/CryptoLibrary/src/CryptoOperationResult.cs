using PelleNia;

namespace BrisaNex.CryptoLibrary
{
    /// <summary>
    /// One signer of checked data: the signer's certificate, the signed data and the signing time.
    /// </summary>
    public class CryptoOperationResult
    {
        public CryptoOperationResult(CCertificate certificate, byte[] data, CTimeStamp timeStamp)
        {
            Certificate = certificate;
            Data = data;
            TimeStamp = timeStamp;
        }

        public CCertificate Certificate { get; private set; }

        public byte[] Data { get; set; }

        public CTimeStamp TimeStamp { get; private set; }
    }
}
