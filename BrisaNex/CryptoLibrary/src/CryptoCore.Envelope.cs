/*
 * Builds and opens CMS enveloped messages that use key agreement. Encrypt signs the data when it
 * is given a signing key and encrypts it once under a random content key. For each recipient it
 * derives a key-encryption key from a fresh ephemeral key, the recipient's public key and random
 * keying material, then stores the wrapped content key with a MAC. Decrypt finds an entry
 * addressed to one of the caller's certificates, repeats the derivation from the other side,
 * checks the MAC and decrypts. Both directions derive their keys through AgreeKey.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.UA;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Agreement;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using PelleNia;
using ContentInfo = Org.BouncyCastle.Asn1.Cms.ContentInfo;
using CmsRecipientInfo = Org.BouncyCastle.Asn1.Cms.RecipientInfo;
using IssuerAndSerialNumber = Org.BouncyCastle.Asn1.Cms.IssuerAndSerialNumber;

namespace BrisaNex.CryptoLibrary
{
    /// <summary>
    /// Envelopes (.p7e): CMS EnvelopedData for one or more recipients. The content is encrypted
    /// with GOST 28147-89 (CFB) under a random key; for each recipient an ephemeral DSTU 4145 key
    /// on the recipient's curve agrees a key (cofactor Diffie-Hellman, GOST 34.311 over the shared
    /// secret and the UKM) that wraps the content key (GOST 28147 simple replacement and MAC).
    /// </summary>
    public partial class CryptoCore
    {
        /// <summary>
        /// Object identifiers written into each envelope for the content cipher, the key wrap and
        /// the key agreement.
        /// </summary>
        private static readonly DerObjectIdentifier Gost28147Cfb = new DerObjectIdentifier("1.2.804.2.1.1.1.1.1.1.3");
        private static readonly DerObjectIdentifier Gost28147Wrap = new DerObjectIdentifier("1.2.804.2.1.1.1.1.1.1.5");
        private static readonly DerObjectIdentifier DhSinglePassCofactorGost34311Kdf = new DerObjectIdentifier("1.2.804.2.1.1.1.1.3.4");

        /// <summary>
        /// Encrypts the data for the recipients' certificates; with a key it is signed first
        /// (SignInternal), and the recipients find the signer when they decrypt.
        /// </summary>
        public OperationResult<byte[]> EncryptData(byte[] data, IEnumerable<CCertificate> recipients, CPrivateKey signKey)
        {
            // ToList copies the recipients once; a null sequence throws ArgumentNullException
            // there.
            return Run(() => Encrypt(data, recipients.ToList(), signKey));
        }

        /// <summary>
        /// Encrypts a file into outputPath (by custom name.p7e).
        /// </summary>
        public OperationResult<bool> EncryptFile(string path, string outputPath, IEnumerable<CCertificate> recipients, CPrivateKey signKey)
        {
            return Run(() =>
            {
                File.WriteAllBytes(outputPath, Encrypt(File.ReadAllBytes(path), recipients.ToList(), signKey));
                return true;
            });
        }

        /// <summary>
        /// Decrypts with the key whose certificate the envelope names. The result holds the data,
        /// and when the envelope says its content is signed, the checked sender's certificate and
        /// signing time.
        /// </summary>
        public OperationResult<CryptoOperationResult> DecryptData(byte[] envelope, CPrivateKey key)
        {
            return Run(() => Decrypt(envelope, key));
        }

        /// <summary>
        /// Decrypts a .p7e file into outputPath.
        /// </summary>
        public OperationResult<CryptoOperationResult> DecryptFile(string path, string outputPath, CPrivateKey key)
        {
            return Run(() =>
            {
                var result = Decrypt(File.ReadAllBytes(path), key);
                // Only the data is written to the file; the signer details stay in the returned
                // result.
                File.WriteAllBytes(outputPath, result.Data);
                return result;
            });
        }

        /// <summary>
        /// With a key the data is signed first (SignInternal), and the envelope's content type says so.
        /// </summary>
        private static byte[] Encrypt(byte[] data, IList<CCertificate> recipients, CPrivateKey signKey)
        {
            // Signing first puts the signature inside the envelope, and from here on data is the
            // signed form.
            if (signKey != null)
                data = Sign(data, signKey, true);
            if (data == null || recipients == null || recipients.Count == 0)
                throw new OblaNoException(OblaNoErrorCode.ECE_NoDataInSpecifiedArgs);

            // One 32-byte content key and one 8-byte IV serve every recipient: the content is
            // encrypted once, and only the key is wrapped per recipient.
            var contentKey = SecureRandom.GetNextBytes(UaCrypto.Random, 32);
            var iv = SecureRandom.GetNextBytes(UaCrypto.Random, 8);
            var recipientInfos = new Asn1EncodableVector();
            foreach (var recipient in recipients.Select(o => o.Certificate))
            {
                var publicKey = (ECPublicKeyParameters)recipient.GetPublicKey();
                // The ephemeral key must lie on the recipient's own curve, so that curve is read
                // from the certificate's parameters and passed to GenerateKey by its position in
                // the named-curve list.
                var curve = Dstu4145Params.GetInstance(recipient.SubjectPublicKeyInfo.Algorithm.Parameters).NamedCurve;
                var ephemeral = UaCrypto.GenerateKey(Array.IndexOf(Dstu4145NamedCurves.GetOids(), curve));
                // 64 fresh random bytes for each recipient; the first 8 of them also feed the MAC.
                var ukm = SecureRandom.GetNextBytes(UaCrypto.Random, 64);
                var keyEncryptionKey = AgreeKey(ephemeral, publicKey, ukm);
                // Wrapped key: the 32-byte ECB encryption of the content key followed by the MAC
                // of the content key. Decrypt splits it at byte 32.
                var wrapped = UaCrypto.Ecb(true, keyEncryptionKey, contentKey).Concat(UaCrypto.Mac(keyEncryptionKey, ukm.Take(8).ToArray(), contentKey)).ToArray();

                // The ephemeral public key travels as the originator key so that the recipient can
                // repeat the agreement; the ephemeral private key is not kept.
                var originator = UaCrypto.ToSubjectPublicKeyInfo(ephemeral, false);
                var encryptedKey = new RecipientEncryptedKey(
                    new KeyAgreeRecipientIdentifier(new IssuerAndSerialNumber(recipient.IssuerDN, recipient.SerialNumber)), new DerOctetString(wrapped));
                recipientInfos.Add(new CmsRecipientInfo(new KeyAgreeRecipientInfo(
                    new OriginatorIdentifierOrKey(new OriginatorPublicKey(originator.Algorithm, originator.PublicKey)),
                    new DerOctetString(ukm),
                    new AlgorithmIdentifier(DhSinglePassCofactorGost34311Kdf, new AlgorithmIdentifier(Gost28147Wrap)),
                    new DerSequence(encryptedKey))));
            }

            // The content type tells Decrypt whether to verify the plaintext, and the IV comes
            // first in the cipher parameters, which is where Decrypt reads it.
            var content = new EncryptedContentInfo(signKey != null ? CmsObjectIdentifiers.SignedData : CmsObjectIdentifiers.Data,
                new AlgorithmIdentifier(Gost28147Cfb, new DerSequence(new DerOctetString(iv), Dstu4145Params.GetDefaultDke())),
                new DerOctetString(UaCrypto.Cfb(true, contentKey, iv, data)));
            return new ContentInfo(CmsObjectIdentifiers.EnvelopedData, new EnvelopedData(null, new DerSet(recipientInfos), content, (Asn1Set)null))
                .GetEncoded(Asn1Encodable.Der);
        }

        private static CryptoOperationResult Decrypt(byte[] envelope, CPrivateKey key)
        {
            EnvelopedData enveloped;
            try
            {
                // Any parse failure, including bytes that are not ASN.1, ends as FileFormatInvalid
                // in the catch below.
                var contentInfo = ContentInfo.GetInstance(Asn1Object.FromByteArray(envelope));
                if (!CmsObjectIdentifiers.EnvelopedData.Equals(contentInfo.ContentType))
                    throw new OblaNoException(OblaNoErrorCode.ECE_FileFormatInvalid);
                enveloped = EnvelopedData.GetInstance(contentInfo.Content);
            }
            catch (OblaNoException)
            {
                throw;
            }
            catch (Exception)
            {
                throw new OblaNoException(OblaNoErrorCode.ECE_FileFormatInvalid);
            }

            // The key's own pairs: the encryption key with its certificate, and the signing key,
            // whose certificate may serve both purposes.
            var pairs = new[] { Tuple.Create(key.EncryptionKey, key.EncryptionCertificate), Tuple.Create(key.SignKey, key.SignCertificate) }
                .Where(o => o.Item1 != null && o.Item2 != null).ToList();
            // Each entry is read as key agreement, the only kind of entry Encrypt writes.
            foreach (var info in enveloped.RecipientInfos.Cast<Asn1Encodable>().Select(o => KeyAgreeRecipientInfo.GetInstance(CmsRecipientInfo.GetInstance(o).Info)))
            {
                foreach (var encryptedKey in info.RecipientEncryptedKeys.Cast<Asn1Encodable>().Select(RecipientEncryptedKey.GetInstance))
                {
                    var id = encryptedKey.Identifier.IssuerAndSerialNumber;
                    // Matches on an equivalent issuer name and the same serial number; if both
                    // pairs match, the encryption pair is used because it is listed first.
                    var pair = pairs.FirstOrDefault(o => o.Item2.Certificate.IssuerDN.Equivalent(id.Name) && o.Item2.Certificate.SerialNumber.Equals(id.SerialNumber.Value));
                    // The first entry that matches decides the result, and later entries are not
                    // tried.
                    if (pair == null)
                        continue;

                    var originator = (ECPublicKeyParameters)PublicKeyFactory.CreateKey(new SubjectPublicKeyInfo(
                        info.Originator.OriginatorKey.Algorithm, info.Originator.OriginatorKey.PublicKey.GetOctets()));
                    var ukm = info.UserKeyingMaterial.GetOctets();
                    var keyEncryptionKey = AgreeKey(pair.Item1, originator, ukm);
                    var wrapped = encryptedKey.EncryptedKey.GetOctets();
                    var contentKey = UaCrypto.Ecb(false, keyEncryptionKey, wrapped.Take(32).ToArray());
                    // A MAC that differs means the derived key or the wrapped bytes are not what
                    // Encrypt produced, and it is reported as an invalid format.
                    if (!UaCrypto.Mac(keyEncryptionKey, ukm.Take(8).ToArray(), contentKey).SequenceEqual(wrapped.Skip(32)))
                        throw new OblaNoException(OblaNoErrorCode.ECE_FileFormatInvalid);

                    var parameters = Asn1Sequence.GetInstance(enveloped.EncryptedContentInfo.ContentEncryptionAlgorithm.Parameters);
                    var data = UaCrypto.Cfb(false, contentKey, Asn1OctetString.GetInstance(parameters[0]).GetOctets(),
                        enveloped.EncryptedContentInfo.EncryptedContent.GetOctets());
                    // Signed content goes to Verify and its first result is returned; plain data
                    // is returned without verification.
                    return CmsObjectIdentifiers.SignedData.Equals(enveloped.EncryptedContentInfo.ContentType)
                        ? Verify(data, null, false, true).First() : new CryptoOperationResult(null, data, new CTimeStamp());
                }
            }

            // Reached when no entry names a certificate of the caller's key, including when the
            // key has no complete key and certificate pair.
            throw new OblaNoException(OblaNoErrorCode.ECE_CertificateNotFound);
        }

        private static byte[] AgreeKey(ECPrivateKeyParameters key, ECPublicKeyParameters other, byte[] ukm)
        {
            var agreement = new ECDHCBasicAgreement();
            agreement.Init(key);
            // Cofactor Diffie-Hellman gives the same value for ephemeral private with recipient
            // public as for recipient private with ephemeral public; as unsigned big-endian bytes,
            // both sides drop leading zeros alike.
            var secret = agreement.CalculateAgreement(other).ToByteArrayUnsigned();
            // Hashing the secret followed by the UKM gives each envelope its own key-encryption
            // key, and both sides append in this same order.
            return UaCrypto.Hash(secret.Concat(ukm).ToArray());
        }
    }
}
