/*
 * Tests CryptoCore hashing, certificate request contents, attached and detached signatures,
 * password-protected key files and writing keys to device folders. Two static helpers,
 * KeyWithCertificate and Issue, build keys whose certificates are self-issued or signed by another
 * test key through the BouncyCastle X.509 generator, and CryptoEngineTests reuses them. Issue
 * numbers certificates from one static counter, so certificates made in the same run get distinct
 * serials. Each library result is read through Value and ErrKey: a null ErrKey means success, and
 * failures are compared against the string form of an OblaNoErrorCode.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using BrisaNex.CryptoLibrary;
using BrisaNex.Infrastructure.GeneratingKey;
using BrisaNex.Models.GeneratingKey;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.X509;
using PelleNia;
using Xunit;

namespace Security.Tests
{
    public class CryptoCoreTests
    {
        /// <summary>
        /// Static, so every test in this class calls into the one object returned by
        /// CryptoCore.Instance.
        /// </summary>
        private static readonly CryptoCore Core = CryptoCore.Instance;

        /// <summary>
        /// A generated key whose signing key gets a certificate from the issuer (or from itself);
        /// the encryption key gets one too when asked.
        /// </summary>
        internal static CPrivateKey KeyWithCertificate(string commonName, int curve = 1, CPrivateKey issuer = null,
            bool isCA = false, DateTime? notAfter = null, bool withEncryption = false, Action<X509V3CertificateGenerator> extend = null)
        {
            // The same curve number is passed for the signing key and for the encryption key.
            var key = Core.GenerateKey(false, curve, false, curve).Value;
            // A CA certificate carries KeyCertSign and CrlSign plus a CA basic-constraints
            // extension. Any other certificate carries only DigitalSignature. Only this signing
            // certificate receives the extend hook.
            key.SignCertificate = Issue(commonName, key.SignKey, issuer, isCA ? KeyUsage.KeyCertSign | KeyUsage.CrlSign : KeyUsage.DigitalSignature, isCA, notAfter, extend);
            if (withEncryption)
                key.EncryptionCertificate = Issue(commonName, key.EncryptionKey, issuer, KeyUsage.KeyAgreement, false, notAfter);
            return key;
        }

        /// <summary>
        /// Builds a certificate for subjectKey named CN=commonName. With a null issuer the
        /// certificate is self-signed; otherwise the issuer name and the signing key come from the
        /// issuer's signing certificate and key. The encoded result goes back through
        /// Core.GetCertificateFromBinary, so tests work with the library's own certificate wrapper.
        /// </summary>
        internal static CCertificate Issue(string commonName, Org.BouncyCastle.Crypto.Parameters.ECPrivateKeyParameters subjectKey, CPrivateKey issuer,
            int keyUsage, bool isCA, DateTime? notAfter, Action<X509V3CertificateGenerator> extend = null)
        {
            var generator = new X509V3CertificateGenerator();
            var name = new X509Name("CN=" + commonName);
            // Interlocked.Increment hands each call the next serial atomically.
            generator.SetSerialNumber(BigInteger.ValueOf(Interlocked.Increment(ref _serial)));
            // A non-null issuer must already hold a SignCertificate; otherwise this line throws.
            generator.SetIssuerDN(issuer == null ? name : issuer.SignCertificate.Certificate.SubjectDN);
            generator.SetSubjectDN(name);
            // Validity starts ten days before now. It ends one year ahead unless notAfter is
            // given, and a past notAfter yields an already expired certificate.
            generator.SetNotBefore(DateTime.UtcNow.AddDays(-10));
            generator.SetNotAfter(notAfter ?? DateTime.UtcNow.AddYears(1));
            generator.SetSubjectPublicKeyInfo(UaCrypto.ToSubjectPublicKeyInfo(subjectKey, false));
            generator.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(keyUsage));
            if (isCA)
                generator.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(true));
            // extend runs after all standard fields are set, so it can overwrite them.
            // KeyWhoseCertificateNamesAnotherDkeSignsWithThatSBox uses this to replace the subject
            // public key info.
            if (extend != null)
                extend(generator);
            // The signing key is the subject's own key when self-issued and issuer.SignKey
            // otherwise.
            var certificate = generator.Generate(new UaCrypto.SignatureFactory(issuer == null ? subjectKey : issuer.SignKey));
            return Core.GetCertificateFromBinary(certificate.GetEncoded()).Value;
        }

        /// <summary>
        /// Seeded from the clock, so serials start at a different value in each run.
        /// </summary>
        private static long _serial = DateTime.Now.Ticks;

        [Fact]
        public void HashIsGost34311WithTheDkeSBox()
        {
            // Published vector of GOST 34.311-95 with the Ukrainian parameters (DKE No. 1).
            var hash = Core.GetHash(Encoding.ASCII.GetBytes("Jeder wackere Bayer vertilgt bequem zwo Pfund Kalbshaxen."), null);
            // A null key asks for a plain hash without any certificate.
            Assert.Null(hash.ErrKey);
            Assert.Equal("3a8ce1ee676fa5b0c942c0426309b165376e23cc7d826f31944cdc827aaf674a", BitConverter.ToString(hash.Value).Replace("-", "").ToLower());

            var keyWithoutCertificate = Core.GenerateKey(false, 1, false, 1).Value;
            // A key with no signing certificate is refused with CertSignConformPrivateKeyNotFound,
            // even for a single byte of input.
            Assert.Equal(OblaNoErrorCode.CertSignConformPrivateKeyNotFound.ToString(), Core.GetHash(new byte[1], keyWithoutCertificate).ErrKey);
            // With a certified key, the same text hashes to the same digest as the keyless call
            // above.
            Assert.Equal(hash.Value, Core.GetHash(Encoding.ASCII.GetBytes("Jeder wackere Bayer vertilgt bequem zwo Pfund Kalbshaxen."), KeyWithCertificate("Hash")).Value);
        }

        [Fact]
        public void GeneratedKeyMakesARequestWithTheSubjectAndCodes()
        {
            // The signing key and the encryption key use different curve numbers here.
            var key = Core.GenerateKey(false, 6, false, 9).Value;
            var certParams = new CertParams
            {
                Country = Country.UA, Owner = "Петренко Петро Петрович", Organization = "ТОВ «Зразок»",
                Region = Region.Kyiv_Oblast, Locality = "Бориспіль", DRFO = "1234567890", EDRPOU = "12345678", Email = "p@example.ua"
            };

            // GenCertRequest returns encoded bytes, which are parsed back as a PKCS#10 request so
            // the subject and extensions can be inspected.
            var signRequest = new Pkcs10CertificationRequest(Core.GenCertRequest(key, UsageTypes.Sign, certParams).Value);
            var info = signRequest.GetCertificationRequestInfo();
            Assert.Equal("Петренко Петро Петрович", info.Subject.GetValueList(X509Name.CN).Single());
            // The Region value appears in ST as a Ukrainian oblast name, not as the enum name.
            Assert.Equal("Київська область", info.Subject.GetValueList(X509Name.ST).Single());
            Assert.Equal("UA", info.Subject.GetValueList(X509Name.C).Single());
            // The request verifies with the default S-box over its own encoded info, so it was
            // signed with the signing key it carries.
            Assert.True(UaCrypto.Verify(signRequest.GetPublicKey(), UaCrypto.DefaultSBox, info.GetEncoded(), signRequest.GetSignatureOctets()));

            var extensions = signRequest.GetRequestedExtensions();
            // Signing requests ask for DigitalSignature together with NonRepudiation.
            Assert.Equal(KeyUsage.DigitalSignature | KeyUsage.NonRepudiation, KeyUsage.GetInstance(extensions.GetExtensionParsedValue(X509Extensions.KeyUsage)).IntValue);
            // The subject directory attributes become a map from attribute OID to first value, and
            // each personal code is looked up by its OID. ToDictionary would throw on a repeated
            // OID.
            var codes = Asn1Sequence.GetInstance(extensions.GetExtensionParsedValue(X509Extensions.SubjectDirectoryAttributes))
                .Cast<Asn1Encodable>().Select(AttributeX509.GetInstance).ToDictionary(o => o.AttrType.Id, o => o.AttrValues[0].ToString());
            Assert.Equal("1234567890", codes["1.2.804.2.1.1.1.11.1.4.1.1"]);
            Assert.Equal("12345678", codes["1.2.804.2.1.1.1.11.1.4.2.1"]);

            // An encryption request asks only for KeyAgreement and carries a different public key
            // from the signing request.
            var encryptRequest = new Pkcs10CertificationRequest(Core.GenCertRequest(key, UsageTypes.Encrypt, certParams).Value);
            Assert.Equal(KeyUsage.KeyAgreement, KeyUsage.GetInstance(encryptRequest.GetRequestedExtensions().GetExtensionParsedValue(X509Extensions.KeyUsage)).IntValue);
            Assert.NotEqual(signRequest.GetCertificationRequestInfo().SubjectPublicKeyInfo, encryptRequest.GetCertificationRequestInfo().SubjectPublicKeyInfo);
        }

        [Fact]
        public void SignaturesVerifyAttachedAndDetachedAndAChangedByteFails()
        {
            var key = KeyWithCertificate("Підписувач");
            var data = Encoding.UTF8.GetBytes("Договір № 1");

            var attached = Core.VerifyInternalSignature(Core.SignInternal(data, key).Value, false, true);
            Assert.Null(attached.ErrKey);
            var signer = attached.Value.Single();
            Assert.Equal(data, signer.Data);
            Assert.Equal("Підписувач", signer.Certificate.SubjectCommonName);
            // Signing attaches a time stamp, expected within five minutes of the current UTC time.
            Assert.True(signer.TimeStamp.IsStampAvailable());
            Assert.InRange(signer.TimeStamp.GetStampTime(), DateTime.UtcNow.AddMinutes(-5), DateTime.UtcNow.AddMinutes(5));

            var detached = Core.SignExternal(data, key).Value;
            // A detached signature given to the attached check fails with error code 4129.
            Assert.Equal(((OblaNoErrorCode)4129).ToString(), Core.VerifyInternalSignature(detached, false, true).ErrKey);
            Assert.Null(Core.VerifyExternalSignature(data, detached, true, false).ErrKey);

            // Flipping the low bit of the first data byte makes the detached check fail with
            // SignatureVerificationFailed.
            var changed = (byte[])data.Clone();
            changed[0] ^= 1;
            Assert.Equal(OblaNoErrorCode.ECE_SignatureVerificationFailed.ToString(), Core.VerifyExternalSignature(changed, detached, false, false).ErrKey);
            // Raw data that is not a signature container fails as FileFormatInvalid.
            Assert.Equal(OblaNoErrorCode.ECE_FileFormatInvalid.ToString(), Core.VerifyInternalSignature(data, false, false).ErrKey);
        }

        [Fact]
        public void KeyFileReadsBackOnlyWithItsPassword()
        {
            var key = KeyWithCertificate("Власник ключа");
            // The password-protected file holds both private keys and the signing certificate, as
            // the comparisons below show.
            var file = key.SaveToPfx("секрет");

            var loaded = new CKeyCarriers().GetPrivateKeyFromBin(file, "секрет");
            // The private scalars D of both keys and the certificate serial match after loading,
            // and the loaded key still produces a verifiable signature.
            Assert.Equal(key.SignKey.D, loaded.SignKey.D);
            Assert.Equal(key.EncryptionKey.D, loaded.EncryptionKey.D);
            Assert.Equal(key.SignCertificate.Serial, loaded.SignCertificate.Serial);
            Assert.Null(Core.VerifyInternalSignature(Core.SignInternal(new byte[] { 1, 2, 3 }, loaded).Value, true, false).ErrKey);

            // A wrong password throws OblaNoException rather than returning an ErrKey.
            var error = Assert.Throws<OblaNoException>(() => new CKeyCarriers().GetPrivateKeyFromBin(file, "інший"));
            Assert.Equal(OblaNoErrorCode.ECE_PasswordError, error.Code);
        }

        [Fact]
        public void KeysGoToKeyMediaOncePerDevice()
        {
            // KeyMedia.Folder is static, so pointing it at a fresh temporary folder keeps this
            // test apart from others.
            KeyMedia.Folder = Path.Combine(Path.GetTempPath(), "keymedia-" + Guid.NewGuid());
            try
            {
                // The generated key is written as KeyMedia.KeyFileName under the folder given by
                // GetDevicePath(1, 1).
                var generated = Core.GeneratePrivateKeyOnDevice(1, 1, "pin", false, 1, false, 1);
                Assert.Null(generated.ErrKey);
                Assert.True(File.Exists(Path.Combine(KeyMedia.GetDevicePath(1, 1), KeyMedia.KeyFileName)));

                // Writing to the same device location a second time fails with AddFileEntryFailed,
                // while second index 2 accepts the same key.
                var again = Core.WritePrivateKey(generated.Value, 1, 1, null, "pin");
                Assert.Equal(OblaNoErrorCode.ECE_AddFileEntryFailed.ToString(), again.ErrKey);
                Assert.Null(Core.WritePrivateKey(generated.Value, 1, 2, null, "pin").ErrKey);
            }
            finally
            {
                // Recursive delete removes every device folder created under the temporary root.
                Directory.Delete(KeyMedia.Folder, true);
            }
        }
    }
}
