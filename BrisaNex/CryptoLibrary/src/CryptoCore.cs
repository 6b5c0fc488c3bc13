using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Reflection;
using BrisaNex.Infrastructure.GeneratingKey;
using BrisaNex.Models.GeneratingKey;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.UA;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using PelleNia;
using Attribute = Org.BouncyCastle.Asn1.Cms.Attribute;
using AttributeTable = Org.BouncyCastle.Asn1.Cms.AttributeTable;
using BcCertificate = Org.BouncyCastle.X509.X509Certificate;
using ContentInfo = Org.BouncyCastle.Asn1.Cms.ContentInfo;
using IssuerAndSerialNumber = Org.BouncyCastle.Asn1.Cms.IssuerAndSerialNumber;
using SignedData = Org.BouncyCastle.Asn1.Cms.SignedData;
using CmsSignerInfo = Org.BouncyCastle.Asn1.Cms.SignerInfo;
using Time = Org.BouncyCastle.Asn1.Cms.Time;

namespace BrisaNex.CryptoLibrary
{
    /// <summary>
    /// The crypto operations of BrisaNex: DSTU 4145-2002 keys, key files and key media, GOST 34.311
    /// hashes, certificate requests (PKCS#10) and signatures (CMS SignedData). Every call answers with
    /// an OperationResult; a failure carries the name of its OblaNoErrorCode in ErrKey.
    /// </summary>
    public partial class CryptoCore
    {
        private static readonly CryptoCore _instance = new CryptoCore();

        private CryptoCore()
        {
        }

        public static CryptoCore Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Initialises the library: seeds the random generator, reads the PKI context and prepares
        /// the key media and certificate store folders.
        /// </summary>
        public void Created()
        {
            SecureRandom.GetNextBytes(UaCrypto.Random, 32);
            Directory.CreateDirectory(KeyMedia.Folder);
            Directory.CreateDirectory(Context.PathToStore);
        }

        /// <summary>
        /// GOST 34.311 of the data. With a key, the S-box is the one of the key's signing
        /// certificate, which the key must have.
        /// </summary>
        public OperationResult<byte[]> GetHash(byte[] data, CPrivateKey key)
        {
            return Run(() =>
            {
                if (data == null)
                    throw new OblaNoException(OblaNoErrorCode.ECE_NoDataInSpecifiedArgs);

                using (var iterator = new CHashIterator())
                {
                    iterator.Begin(key);
                }
                return UaCrypto.Hash(data, key == null ? null : UaCrypto.SBoxOf(key.SignCertificate.Certificate.SubjectPublicKeyInfo));
            });
        }

        /// <summary>
        /// GOST 34.311 of the data with the S-box of a certificate's public key.
        /// </summary>
        public OperationResult<byte[]> GetHashOnCertificate(byte[] data, CCertificate certificate)
        {
            return Run(() => UaCrypto.Hash(data, UaCrypto.SBoxOf(certificate.Certificate.SubjectPublicKeyInfo)));
        }

        /// <summary>
        /// Data under a password (GOST 28147-89, a key hashed from the password); Unprotect with a
        /// wrong password gives ECE_PasswordError.
        /// </summary>
        public OperationResult<byte[]> Protect(byte[] data, string password)
        {
            return Run(() => UaCrypto.Protect(data, password));
        }

        public OperationResult<byte[]> Unprotect(byte[] data, string password)
        {
            return Run(() => UaCrypto.Unprotect(data, password));
        }

        public OperationResult<CCertificate> GetCertificateFromBinary(byte[] data)
        {
            return Run(() => CCertificate.Decode(data));
        }

        /// <summary>
        /// A DSTU 4145 key pair for signing and one for encryption, on the curves numbered as
        /// Dstu4145NamedCurves numbers them (1 = 167 bits ... 9 = 431 bits). includeDke puts the
        /// DKE into the public key's parameters.
        /// </summary>
        public OperationResult<CPrivateKey> GenerateKey(bool signIncludeDke, int signCurve, bool encryptionIncludeDke, int encryptionCurve)
        {
            return Run(() => new CPrivateKey(UaCrypto.GenerateKey(signCurve), UaCrypto.GenerateKey(encryptionCurve))
            {
                SignIncludeDke = signIncludeDke,
                EncryptionIncludeDke = encryptionIncludeDke
            });
        }

        /// <summary>
        /// Generates the key on a key medium (PKCS#11 device) and stores it there under the password.
        /// </summary>
        public OperationResult<CPrivateKey> GeneratePrivateKeyOnDevice(int devType, int devId, string password, bool signIncludeDke, int signCurve, bool encryptionIncludeDke, int encryptionCurve)
        {
            var result = GenerateKey(signIncludeDke, signCurve, encryptionIncludeDke, encryptionCurve);
            if (result.Value == null)
                return result;

            return Run(() =>
            {
                KeyMedia.Write(devType, devId, result.Value.SaveToPfx(password));
                return result.Value;
            });
        }

        /// <summary>
        /// Writes the key file on a key medium; a medium that already holds a key refuses.
        /// </summary>
        public OperationResult<bool> WritePrivateKey(CPrivateKey key, int devType, int devId, string loginPassword, string password)
        {
            return Run(() =>
            {
                KeyMedia.Write(devType, devId, key.SaveToPfx(password));
                return true;
            });
        }

        /// <summary>
        /// A PKCS#10 request for the signing key (Sign, Any) or the encryption key (Encrypt), signed
        /// with that key, with the subject, DRFO, EDRPOU and key usage of the parameters.
        /// </summary>
        public OperationResult<byte[]> GenCertRequest(CPrivateKey key, UsageTypes usage, CertParams certParams)
        {
            return Run(() =>
            {
                var forEncryption = usage == UsageTypes.Encrypt;
                var privateKey = forEncryption ? key.EncryptionKey : key.SignKey;
                if (privateKey == null || certParams == null)
                    throw new OblaNoException(OblaNoErrorCode.InvalidArgs);

                var extensions = new X509ExtensionsGenerator();
                extensions.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(KeyUsageFlags(usage)));
                var codes = new Asn1EncodableVector();
                AddCode(codes, "1.2.804.2.1.1.1.11.1.4.1.1", certParams.DRFO);
                AddCode(codes, "1.2.804.2.1.1.1.11.1.4.2.1", certParams.EDRPOU);
                if (codes.Count > 0)
                    extensions.AddExtension(X509Extensions.SubjectDirectoryAttributes, false, new DerSequence(codes));
                if (!string.IsNullOrWhiteSpace(certParams.Email))
                    extensions.AddExtension(X509Extensions.SubjectAlternativeName, false, new GeneralNames(new GeneralName(GeneralName.Rfc822Name, certParams.Email)));

                var attributes = new DerSet(new AttributePkcs(PkcsObjectIdentifiers.Pkcs9AtExtensionRequest, new DerSet(extensions.Generate())));
                var request = new Pkcs10CertificationRequest(new UaCrypto.SignatureFactory(privateKey), GetSubject(certParams),
                    UaCrypto.ToSubjectPublicKeyInfo(privateKey, forEncryption ? key.EncryptionIncludeDke : key.SignIncludeDke), attributes);
                return request.GetEncoded();
            });
        }

        /// <summary>
        /// Signs the data with the key's signing key: CMS SignedData holding the data, the signing
        /// time and the signer's certificate.
        /// </summary>
        public OperationResult<byte[]> SignInternal(byte[] data, CPrivateKey key)
        {
            return Run(() => Sign(data, key, true));
        }

        /// <summary>
        /// As SignInternal, but the signature is detached: the data stays outside it.
        /// </summary>
        public OperationResult<byte[]> SignExternal(byte[] data, CPrivateKey key)
        {
            return Run(() => Sign(data, key, false));
        }

        /// <summary>
        /// Checks a signature that holds its data; a detached one reports ECE_NoDataInSpecifiedArgs
        /// (4129). checkCertificate also requires each certificate to be valid at its signing time;
        /// withData returns the signed data with each signer.
        /// </summary>
        public OperationResult<IList<CryptoOperationResult>> VerifyInternalSignature(byte[] signature, bool checkCertificate, bool withData)
        {
            return Run<IList<CryptoOperationResult>>(() => Verify(signature, null, checkCertificate, withData));
        }

        /// <summary>
        /// Checks a detached signature against its data.
        /// </summary>
        public OperationResult<IEnumerable<CryptoOperationResult>> VerifyExternalSignature(byte[] data, byte[] signature, bool checkCertificate, bool withData)
        {
            return Run<IEnumerable<CryptoOperationResult>>(() =>
            {
                if (data == null)
                    throw new OblaNoException(OblaNoErrorCode.ECE_NoDataInSpecifiedArgs);
                return Verify(signature, data, checkCertificate, withData);
            });
        }

        /// <summary>
        /// The operation's value, or its error: the OblaNoErrorCode name, else the exception's type name.
        /// </summary>
        public static OperationResult<T> Run<T>(Func<T> operation)
        {
            try
            {
                return new OperationResult<T>(operation(), null, null);
            }
            catch (OblaNoException ex)
            {
                return new OperationResult<T>(default(T), ex.Code.ToString(), ex.Message);
            }
            catch (Exception ex)
            {
                return new OperationResult<T>(default(T), ex.GetType().Name, ex.Message);
            }
        }

        private static int KeyUsageFlags(UsageTypes usage)
        {
            return KeyUsage.DigitalSignature * ((usage & UsageTypes.UsageSignature) != 0 ? 1 : 0)
                | KeyUsage.NonRepudiation * ((usage & UsageTypes.UsageSignature) != 0 ? 1 : 0)
                | KeyUsage.KeyAgreement * ((usage & UsageTypes.UsageEncription) != 0 ? 1 : 0);
        }

        private static void AddCode(Asn1EncodableVector codes, string oid, string value)
        {
            if (!string.IsNullOrWhiteSpace(value))
                codes.Add(new AttributeX509(new DerObjectIdentifier(oid), new DerSet(new DerPrintableString(value))));
        }

        private static X509Name GetSubject(CertParams certParams)
        {
            var oids = new List<DerObjectIdentifier>();
            var values = new List<string>();
            Action<DerObjectIdentifier, string> add = (oid, value) =>
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    oids.Add(oid);
                    values.Add(value.Trim());
                }
            };

            add(X509Name.O, certParams.Organization);
            add(X509Name.OU, certParams.Department);
            add(X509Name.T, certParams.Position);
            add(X509Name.CN, certParams.Owner ?? (certParams.LastName + " " + certParams.FirstMiddleName));
            add(X509Name.Surname, certParams.LastName);
            add(X509Name.GivenName, certParams.FirstMiddleName);
            add(X509Name.SerialNumber, certParams.SerialNumber);
            add(X509Name.C, certParams.Country.ToString());
            add(X509Name.L, certParams.Locality);
            add(X509Name.ST, GetRegionName(certParams.Region));
            add(X509Name.Street, certParams.Adress);
            add(X509Name.TelephoneNumber, certParams.Phone);
            return new X509Name(oids, values);
        }

        /// <summary>
        /// The region's name as its Display attribute gives it; none for None and Other.
        /// </summary>
        private static string GetRegionName(Region region)
        {
            return typeof(Region).GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(o => (Region)o.GetValue(null) == region)
                .Select(o => o.GetCustomAttribute<DisplayAttribute>())
                .Where(o => o != null)
                .Select(o => o.Name)
                .FirstOrDefault();
        }

        /// <summary>
        /// A detached signature (CMS SignedData) over a GOST 34.311 hash computed elsewhere, made
        /// with the S-box of the key's signing certificate.
        /// </summary>
        public OperationResult<byte[]> SignHash(byte[] hash, CPrivateKey key)
        {
            return Run(() => Sign(null, hash, key, false));
        }

        /// <summary>
        /// Checks a detached signature against the hash of its data.
        /// </summary>
        public OperationResult<IList<CryptoOperationResult>> VerifyHash(byte[] hash, byte[] signature, bool checkCertificate)
        {
            return Run<IList<CryptoOperationResult>>(() => Verify(signature, null, hash, checkCertificate, false));
        }

        private static byte[] Sign(byte[] data, CPrivateKey key, bool attached)
        {
            if (data == null)
                throw new OblaNoException(OblaNoErrorCode.ECE_NoDataInSpecifiedArgs);
            if (key == null || !key.IsSignCertPresent())
                throw new OblaNoException(OblaNoErrorCode.CertSignConformPrivateKeyNotFound);

            return Sign(data, UaCrypto.Hash(data, UaCrypto.SBoxOf(key.SignCertificate.Certificate.SubjectPublicKeyInfo)), key, attached);
        }

        private static byte[] Sign(byte[] data, byte[] digest, CPrivateKey key, bool attached)
        {
            if (digest == null)
                throw new OblaNoException(OblaNoErrorCode.ECE_NoDataInSpecifiedArgs);
            if (key == null || !key.IsSignCertPresent())
                throw new OblaNoException(OblaNoErrorCode.CertSignConformPrivateKeyNotFound);

            var certificate = key.SignCertificate.Certificate;
            var signedAttributes = new DerSet(
                new Attribute(CmsAttributes.ContentType, new DerSet(CmsObjectIdentifiers.Data)),
                new Attribute(CmsAttributes.SigningTime, new DerSet(new Time(DateTime.UtcNow))),
                new Attribute(CmsAttributes.MessageDigest, new DerSet(new DerOctetString(digest))));
            var signature = UaCrypto.Sign(key.SignKey, UaCrypto.SBoxOf(certificate.SubjectPublicKeyInfo), signedAttributes.GetEncoded(Asn1Encodable.Der));

            var gost34311 = new AlgorithmIdentifier(UaCrypto.Gost34311);
            var signer = new CmsSignerInfo(new SignerIdentifier(new IssuerAndSerialNumber(certificate.IssuerDN, certificate.SerialNumber)),
                gost34311, signedAttributes, new AlgorithmIdentifier(UAObjectIdentifiers.dstu4145le), new DerOctetString(signature), null);
            var signedData = new SignedData(new DerSet(gost34311),
                new ContentInfo(CmsObjectIdentifiers.Data, attached ? new BerOctetString(data) : null),
                new DerSet(certificate.CertificateStructure), null, new DerSet(signer));
            return new ContentInfo(CmsObjectIdentifiers.SignedData, signedData).GetEncoded(Asn1Encodable.Der);
        }

        private static List<CryptoOperationResult> Verify(byte[] signature, byte[] data, bool checkCertificate, bool withData)
        {
            return Verify(signature, data, null, checkCertificate, withData);
        }

        /// <summary>
        /// Checks every signer of a SignedData against its content (the data given, else the one
        /// inside), or against a hash of the content already computed.
        /// </summary>
        private static List<CryptoOperationResult> Verify(byte[] signature, byte[] data, byte[] digest, bool checkCertificate, bool withData)
        {
            var signedData = ReadSignedData(signature);
            var content = data ?? (signedData.EncapContentInfo.Content == null ? null : Asn1OctetString.GetInstance(signedData.EncapContentInfo.Content).GetOctets());
            if (content == null && digest == null)
                throw new OblaNoException(OblaNoErrorCode.ECE_NoDataInSpecifiedArgs);

            var results = new List<CryptoOperationResult>();
            foreach (var signer in signedData.SignerInfos.Cast<Asn1Encodable>().Select(CmsSignerInfo.GetInstance))
            {
                var certificate = FindSignerCertificate(signedData, signer);
                var sbox = UaCrypto.SBoxOf(certificate.SubjectPublicKeyInfo);
                var signed = content;
                if (signer.AuthenticatedAttributes != null)
                {
                    var messageDigest = new AttributeTable(signer.AuthenticatedAttributes)[CmsAttributes.MessageDigest];
                    if (messageDigest == null || !Asn1OctetString.GetInstance(messageDigest.AttrValues[0]).GetOctets().SequenceEqual(digest ?? UaCrypto.Hash(content, sbox)))
                        throw new OblaNoException(OblaNoErrorCode.ECE_SignatureVerificationFailed);
                    signed = signer.AuthenticatedAttributes.GetEncoded(Asn1Encodable.Der);
                }

                if (!UaCrypto.Verify(certificate.GetPublicKey(), sbox, signed, signer.EncryptedDigest.GetOctets()))
                    throw new OblaNoException(OblaNoErrorCode.ECE_SignatureVerificationFailed);

                var signingTime = SigningTime(signer);
                if (checkCertificate && signingTime.IsStampAvailable() && !certificate.IsValid(signingTime.GetStampTime()))
                    throw new OblaNoException(OblaNoErrorCode.ECE_CertificateExpired);

                results.Add(new CryptoOperationResult(new CCertificate(certificate), withData ? content : null, signingTime));
            }
            return results;
        }

        /// <summary>
        /// The signers of a signature, each with its certificate and signing time, read without
        /// being checked.
        /// </summary>
        public OperationResult<IList<CryptoOperationResult>> ReadSigners(byte[] signature)
        {
            return Run<IList<CryptoOperationResult>>(() =>
            {
                var signedData = ReadSignedData(signature);
                return signedData.SignerInfos.Cast<Asn1Encodable>().Select(CmsSignerInfo.GetInstance)
                    .Select(o => new CryptoOperationResult(new CCertificate(FindSignerCertificate(signedData, o)), null, SigningTime(o))).ToList();
            });
        }

        private static SignedData ReadSignedData(byte[] signature)
        {
            ContentInfo contentInfo;
            try
            {
                contentInfo = ContentInfo.GetInstance(Asn1Object.FromByteArray(signature));
            }
            catch (Exception)
            {
                throw new OblaNoException(OblaNoErrorCode.ECE_FileFormatInvalid);
            }
            if (!CmsObjectIdentifiers.SignedData.Equals(contentInfo.ContentType))
                throw new OblaNoException(OblaNoErrorCode.ECE_DataNotSigned);
            return SignedData.GetInstance(contentInfo.Content);
        }

        private static BcCertificate FindSignerCertificate(SignedData signedData, CmsSignerInfo signer)
        {
            var id = IssuerAndSerialNumber.GetInstance(signer.SignerID.ID);
            var certificate = (signedData.Certificates == null ? Enumerable.Empty<Asn1Encodable>() : signedData.Certificates.Cast<Asn1Encodable>())
                .Select(o => new BcCertificate(X509CertificateStructure.GetInstance(o)))
                .FirstOrDefault(o => o.IssuerDN.Equivalent(id.Name) && o.SerialNumber.Equals(id.SerialNumber.Value));
            if (certificate == null)
                throw new OblaNoException(OblaNoErrorCode.ECE_CertificateNotFound);
            return certificate;
        }

        private static CTimeStamp SigningTime(CmsSignerInfo signer)
        {
            var signingTime = new CTimeStamp();
            var time = signer.AuthenticatedAttributes == null ? null : new AttributeTable(signer.AuthenticatedAttributes)[CmsAttributes.SigningTime];
            if (time != null)
                signingTime.SetStampTime(Time.GetInstance(time.AttrValues[0]).ToDateTime());
            return signingTime;
        }
    }
}
