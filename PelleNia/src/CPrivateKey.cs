using System;
using System.Linq;
using System.Runtime.InteropServices;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.X509;

namespace PelleNia
{
    /// <summary>
    /// A private key: the DSTU 4145 signing key, the encryption (key agreement) key when there is
    /// one, and the certificates issued for them.
    /// </summary>
    public class CPrivateKey
    {
        internal CPrivateKey(ECPrivateKeyParameters signKey, ECPrivateKeyParameters encryptionKey)
        {
            SignKey = signKey;
            EncryptionKey = encryptionKey;
        }

        internal ECPrivateKeyParameters SignKey { get; private set; }

        internal ECPrivateKeyParameters EncryptionKey { get; private set; }

        /// <summary>
        /// Whether the public keys' parameters in requests carry the DKE besides the curve.
        /// </summary>
        internal bool SignIncludeDke { get; set; }

        internal bool EncryptionIncludeDke { get; set; }

        public CCertificate SignCertificate { get; set; }

        public CCertificate EncryptionCertificate { get; set; }

        internal void SetEncryptionKey(ECPrivateKeyParameters key, CCertificate certificate)
        {
            EncryptionKey = key;
            EncryptionCertificate = certificate;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsSignCertPresent()
        {
            return SignCertificate != null;
        }

        /// <summary>
        /// The native engine's key; a managed key has none.
        /// </summary>
        internal unsafe void* GetPrivateKey()
        {
            return null;
        }

        /// <summary>
        /// The key file (Key-6.dat): the keys and certificates, encrypted with GOST 28147-89 (DKE
        /// S-box, gamma mode) under a key hashed from the password, with a GOST 28147 MAC of the
        /// content that tells a wrong password.
        /// </summary>
        public byte[] SaveToPfx(string password)
        {
            var content = new Asn1EncodableVector(EncodeKey(SignKey));
            if (EncryptionKey != null)
                content.Add(new DerTaggedObject(true, 0, EncodeKey(EncryptionKey)));
            if (SignCertificate != null)
                content.Add(new DerTaggedObject(true, 1, new DerOctetString(SignCertificate.GetEncoded())));
            if (EncryptionCertificate != null)
                content.Add(new DerTaggedObject(true, 2, new DerOctetString(EncryptionCertificate.GetEncoded())));

            return UaCrypto.Protect(new DerSequence(content).GetEncoded(), password);
        }

        /// <summary>
        /// Reads a key file written by SaveToPfx; a wrong password gives ECE_PasswordError.
        /// </summary>
        internal static CPrivateKey LoadFromPfx(byte[] data, string password)
        {
            var plain = UaCrypto.Unprotect(data, password);
            var content = Asn1Sequence.GetInstance(Asn1Object.FromByteArray(plain));
            var result = new CPrivateKey(DecodeKey(content[0]), null);
            foreach (var item in content.Cast<Asn1Encodable>().Skip(1).Select(o => Asn1TaggedObject.GetInstance(o)))
            {
                if (item.TagNo == 0)
                    result.EncryptionKey = DecodeKey(item.GetExplicitBaseObject());
                else if (item.TagNo == 1)
                    result.SignCertificate = ReadCertificate(item);
                else
                    result.EncryptionCertificate = ReadCertificate(item);
            }
            return result;
        }

        private static Asn1Encodable EncodeKey(ECPrivateKeyParameters key)
        {
            return new DerSequence(((ECNamedDomainParameters)key.Parameters).Name, new DerInteger(key.D));
        }

        private static ECPrivateKeyParameters DecodeKey(Asn1Encodable value)
        {
            var sequence = Asn1Sequence.GetInstance(value);
            var curve = DerObjectIdentifier.GetInstance(sequence[0]);
            var index = Array.IndexOf(Org.BouncyCastle.Asn1.UA.Dstu4145NamedCurves.GetOids(), curve);
            return new ECPrivateKeyParameters(DerInteger.GetInstance(sequence[1]).Value, UaCrypto.Curve(index));
        }

        private static CCertificate ReadCertificate(Asn1TaggedObject item)
        {
            return new CCertificate(new X509CertificateParser().ReadCertificate(Asn1OctetString.GetInstance(item.GetExplicitBaseObject()).GetOctets()));
        }

    }
}
