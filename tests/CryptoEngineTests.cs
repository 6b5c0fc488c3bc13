/*
 * Tests CryptoCore envelopes, sender-signed envelopes, key password changes on media, certificate
 * store import and filtering, and certificate checks. Keys and certificates come from
 * CryptoCoreTests.KeyWithCertificate and Issue, so each test builds its own self-issued or
 * CA-issued chain. Files go to GUID-prefixed temporary paths and are deleted in finally blocks.
 * Tests that change Core.Context flags reset them in their finally blocks, and some subject names
 * carry a fresh GUID so they differ from those made in other tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using BrisaNex.CryptoLibrary;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.UA;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Parameters;
using PelleNia;
using Xunit;

namespace Security.Tests
{
    public class CryptoEngineTests
    {
        private static readonly CryptoCore Core = CryptoCore.Instance;

        private static string Temp(string name)
        {
            // The GUID comes first and name is the suffix, so a name such as ".txt" becomes a
            // unique temporary file path.
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid() + name);
        }

        [Fact]
        public void EnvelopeOpensForEachRecipientOnly()
        {
            var first = CryptoCoreTests.KeyWithCertificate("Перший", 1, withEncryption: true);
            var second = CryptoCoreTests.KeyWithCertificate("Другий", 6, withEncryption: true);
            var stranger = CryptoCoreTests.KeyWithCertificate("Сторонній", 1, withEncryption: true);
            var data = Encoding.UTF8.GetBytes("Таємний лист, довший за один блок шифру.");

            // The null third argument means no sender signature, which is why the opened result
            // below has no Certificate.
            var envelope = Core.EncryptData(data, new[] { first.EncryptionCertificate, second.EncryptionCertificate }, null).Value;
            Assert.Equal(data, Core.DecryptData(envelope, first).Value.Data);
            var opened = Core.DecryptData(envelope, second).Value;
            Assert.Equal(data, opened.Data);
            Assert.Null(opened.Certificate);
            // A key whose encryption certificate is not among the recipients gets
            // CertificateNotFound.
            Assert.Equal(OblaNoErrorCode.ECE_CertificateNotFound.ToString(), Core.DecryptData(envelope, stranger).ErrKey);

            var damaged = (byte[])envelope.Clone();
            // Flipping the last byte still yields a value, only with different data. Compare
            // EnvelopeSaysWhetherItsContentIsSigned, where a signed envelope with damaged content
            // returns an error instead.
            damaged[damaged.Length - 1] ^= 1;
            Assert.NotEqual(data, Core.DecryptData(damaged, first).Value.Data);
            // Plain data passed as an envelope fails as FileFormatInvalid.
            Assert.Equal(OblaNoErrorCode.ECE_FileFormatInvalid.ToString(), Core.DecryptData(data, first).ErrKey);
        }

        [Fact]
        public void SignedEnvelopeNamesItsSender()
        {
            var sender = CryptoCoreTests.KeyWithCertificate("Відправник");
            var recipient = CryptoCoreTests.KeyWithCertificate("Отримувач", withEncryption: true);
            var input = Temp(".txt");
            File.WriteAllText(input, "Рахунок");
            try
            {
                // Passing sender as the last argument signs the content inside the envelope.
                // Decryption then reports the sender's certificate and a time stamp.
                Assert.True(Core.EncryptFile(input, input + ".p7e", new[] { recipient.EncryptionCertificate }, sender).Value);
                var result = Core.DecryptFile(input + ".p7e", input + ".out", recipient).Value;
                Assert.Equal("Рахунок", File.ReadAllText(input + ".out"));
                Assert.Equal("Відправник", result.Certificate.SubjectCommonName);
                Assert.True(result.TimeStamp.IsStampAvailable());
            }
            finally
            {
                // File.Delete does not throw for a missing file, so cleanup works even if a step
                // above failed early.
                foreach (var file in new[] { input, input + ".p7e", input + ".out" })
                    File.Delete(file);
            }
        }

        [Fact]
        public void KeyPasswordChangesOnItsMedium()
        {
            // Redirects key media to a unique temporary folder, which the finally block removes.
            KeyMedia.Folder = Temp("media");
            try
            {
                var key = Core.GeneratePrivateKeyOnDevice(2, 1, "старий", false, 1, false, 1).Value;
                // A wrong old password fails with PasswordError and leaves the key readable with
                // the original password.
                Assert.Equal(OblaNoErrorCode.ECE_PasswordError.ToString(), Core.ChangePrivateKeyPassword(2, 1, null, "інший", "новий").ErrKey);
                Assert.Null(Core.ChangePrivateKeyPassword(2, 1, null, "старий", "новий").ErrKey);

                // After the change only the new password opens the key, and it yields the same
                // private scalar.
                Assert.Equal(OblaNoErrorCode.ECE_PasswordError.ToString(), Core.ReadPrivateKeyFromDevice(2, 1, null, "старий").ErrKey);
                Assert.Equal(key.SignKey.D, Core.ReadPrivateKeyFromDevice(2, 1, null, "новий").Value.SignKey.D);

                // Deleting also requires the current password. After deletion, reading reports
                // KeyMediaNotFound.
                Assert.Equal(OblaNoErrorCode.ECE_PasswordError.ToString(), Core.DeletePrivateKey(2, 1, null, "старий").ErrKey);
                Assert.Null(Core.DeletePrivateKey(2, 1, null, "новий").ErrKey);
                Assert.Equal(OblaNoErrorCode.ECE_KeyMediaNotFound.ToString(), Core.ReadPrivateKeyFromDevice(2, 1, null, "новий").ErrKey);
            }
            finally
            {
                Directory.Delete(KeyMedia.Folder, true);
            }
        }

        [Fact]
        public void StoreImportsFiltersAndExports()
        {
            // One CA issues both a valid user certificate and one that expired a day ago, so the
            // store filters below have something to exclude.
            var ca = CryptoCoreTests.KeyWithCertificate("ЦСК для сховища", isCA: true);
            var user = CryptoCoreTests.KeyWithCertificate("Користувач " + Guid.NewGuid(), issuer: ca, withEncryption: true);
            var old = CryptoCoreTests.KeyWithCertificate("Прострочений", issuer: ca, notAfter: DateTime.UtcNow.AddDays(-1));
            var bundle = Temp(".p7b");
            var single = Temp(".cer");
            try
            {
                // All four certificates go into one bundle file, and importing it reports four
                // certificates.
                Assert.True(Core.ExportCertificates(new[] { ca.SignCertificate, user.SignCertificate, user.EncryptionCertificate, old.SignCertificate }, bundle).Value);
                Assert.Equal(4, Core.ImportCertificates(bundle).Value.Count);

                // Usage filter for signing: it includes the user's signing certificate and
                // excludes the KeyAgreement encryption certificate and the expired one.
                var signing = Core.GetCertificates(UsageTypes.UsageSignature, false).Value.Select(o => o.Serial).ToList();
                Assert.Contains(user.SignCertificate.Serial, signing);
                Assert.DoesNotContain(user.EncryptionCertificate.Serial, signing);
                Assert.DoesNotContain(old.SignCertificate.Serial, signing);
                // With UsageUnknown and the second argument true, the expired certificate is
                // listed.
                Assert.Contains(old.SignCertificate.Serial, Core.GetCertificates(UsageTypes.UsageUnknown, true).Value.Select(o => o.Serial));
                // The user's signing certificate leads to the encryption certificate issued under
                // the same name by the same CA.
                Assert.Equal(user.EncryptionCertificate.Serial, Core.FindRecipientCertificate(user.SignCertificate).Value.Serial);

                // A one-certificate export to a .cer file round-trips to the same serial.
                Assert.True(Core.ExportCertificates(new[] { user.SignCertificate }, single).Value);
                Assert.Equal(user.SignCertificate.Serial, Core.ImportCertificates(single).Value.Single().Serial);

                // A key that never had a certificate still has none after a PFX round trip.
                var withoutCertificate = Core.ReadPrivateKey(Core.GenerateKey(false, 1, false, 1).Value.SaveToPfx("1"), "1").Value;
                Assert.Null(withoutCertificate.SignCertificate);
                // With SignCertificate cleared before saving, the loaded key still gets a signing
                // certificate, matching the certificates imported above.
                user.SignCertificate = null;
                Assert.NotNull(Core.ReadPrivateKey(user.SaveToPfx("1"), "1").Value.SignCertificate);
            }
            finally
            {
                File.Delete(bundle);
                File.Delete(single);
            }
        }

        [Fact]
        public void CertificateCheckFollowsDatesChainAndRevocationSettings()
        {
            var ca = CryptoCoreTests.KeyWithCertificate("ЦСК перевірки", isCA: true);
            var user = CryptoCoreTests.KeyWithCertificate("Перевірений", issuer: ca);
            var expired = CryptoCoreTests.KeyWithCertificate("Застарілий", issuer: ca, notAfter: DateTime.UtcNow.AddDays(-1));
            var orphan = CryptoCoreTests.KeyWithCertificate("Без ЦСК", issuer: CryptoCoreTests.KeyWithCertificate("Невідомий ЦСК", isCA: true));
            var notCa = CryptoCoreTests.KeyWithCertificate("Виданий користувачем", issuer: user);
            var file = Temp(".cer");
            try
            {
                // Only the CA and the user certificate are imported. The orphan's issuer is never
                // imported, and notCa's issuer is a user certificate.
                Core.ExportCertificates(new[] { ca.SignCertificate, user.SignCertificate }, file);
                Core.ImportCertificates(file);

                Assert.True(Core.CheckCertificate(user.SignCertificate).Value);
                Assert.Equal(OblaNoErrorCode.ECE_CertificateExpired.ToString(), Core.CheckCertificate(expired.SignCertificate).ErrKey);
                // The orphan's issuing CA is not in the store, so the check stops with
                // CACertNotFound.
                Assert.Equal(OblaNoErrorCode.ECE_CACertNotFound.ToString(), Core.CheckCertificate(orphan.SignCertificate).ErrKey);
                // notCa's issuer is in the store but is not a CA, so the chain fails verification.
                Assert.Equal(OblaNoErrorCode.ECE_CertificateChainVerificationFailed.ToString(), Core.CheckCertificate(notCa.SignCertificate).ErrKey);

                // With the OCSP flag on and no server configured, the check fails with
                // NoServerAddressSpecified. After offline mode is also set, it reports
                // NoCRLPresent instead.
                Core.Context.UseOCSFlag = true;
                Assert.Equal(OblaNoErrorCode.ECE_NoServerAddressSpecified.ToString(), Core.CheckCertificate(user.SignCertificate).ErrKey);
                Core.Context.OfflineMode = true;
                Assert.Equal(OblaNoErrorCode.ECE_NoCRLPresent.ToString(), Core.CheckCertificate(user.SignCertificate).ErrKey);
                Core.Context.UseOCSFlag = false;
                // OfflineMode is still true here. With CRL checking on and no CRL loaded, the
                // result is again NoCRLPresent.
                Core.Context.CheckCRLsFlag = true;
                Assert.Equal(OblaNoErrorCode.ECE_NoCRLPresent.ToString(), Core.CheckCertificate(user.SignCertificate).ErrKey);
            }
            finally
            {
                // The chained assignment clears all three flags, because Context is read from the
                // one object returned by CryptoCore.Instance.
                Core.Context.UseOCSFlag = Core.Context.OfflineMode = Core.Context.CheckCRLsFlag = false;
                File.Delete(file);
            }
        }

        [Fact]
        public void EnvelopeSaysWhetherItsContentIsSigned()
        {
            var sender = CryptoCoreTests.KeyWithCertificate("Підписант конверта");
            var recipient = CryptoCoreTests.KeyWithCertificate("Адресат конверта", withEncryption: true);
            var data = Encoding.UTF8.GetBytes("Підписаний файл");
            var recipients = new[] { recipient.EncryptionCertificate };

            // Attached and detached signatures encrypted without a sender come back byte for byte.
            // The envelope reports no sender for them, even though their content is signed.
            foreach (var file in new[] { Core.SignInternal(data, sender).Value, Core.SignExternal(data, sender).Value })
            {
                var opened = Core.DecryptData(Core.EncryptData(file, recipients, null).Value, recipient);
                Assert.Equal(file, opened.Value.Data);
                Assert.Null(opened.Value.Certificate);
            }

            var envelope = Core.EncryptData(data, recipients, sender).Value;
            Assert.Equal("Підписант конверта", Core.DecryptData(envelope, recipient).Value.Certificate.SubjectCommonName);
            // Parses the envelope as CMS ContentInfo and then EnvelopedData to get the length of
            // the encrypted octets. Those octets end the encoding, so envelope.Length minus that
            // length indexes their first byte.
            var content = EnvelopedData.GetInstance(ContentInfo.GetInstance(Asn1Object.FromByteArray(envelope)).Content)
                .EncryptedContentInfo.EncryptedContent.GetOctets();
            // Damaging the first encrypted byte of a sender-signed envelope yields an error and no
            // value.
            envelope[envelope.Length - content.Length] ^= 1;
            var damaged = Core.DecryptData(envelope, recipient);
            Assert.NotNull(damaged.ErrKey);
            Assert.Null(damaged.Value);
        }

        [Fact]
        public void KeyWhoseCertificateNamesAnotherDkeSignsWithThatSBox()
        {
            var key = Core.GenerateKey(false, 1, false, 1).Value;
            // The standard encoding of the signing public key, whose key bits are reused below.
            var standard = UaCrypto.ToSubjectPublicKeyInfo(key.SignKey, false);
            // A DKE made by reversing the default DKE bytes, so it differs from the default.
            var dke = new DerOctetString(Enumerable.Reverse(Dstu4145Params.GetDefaultDke().GetOctets()).ToArray());
            // The extend hook replaces the subject public key info with one naming the same curve
            // and this DKE, while keeping the original public key bits.
            key.SignCertificate = CryptoCoreTests.Issue("Інший ДКЕ", key.SignKey, null, KeyUsage.DigitalSignature, false, null,
                generator => generator.SetSubjectPublicKeyInfo(new SubjectPublicKeyInfo(new AlgorithmIdentifier(UAObjectIdentifiers.dstu4145le,
                    new Dstu4145Params(((ECNamedDomainParameters)key.SignKey.Parameters).Name, dke)), standard.PublicKey)));

            // A signature made with the key carrying this altered certificate verifies without
            // error.
            var signature = Core.SignInternal(Encoding.UTF8.GetBytes("Дані"), key).Value;
            Assert.Null(Core.VerifyInternalSignature(signature, false, true).ErrKey);
        }

        [Fact]
        public void ChainEndsOnlyAtACaInTheStoreAndACrossCertifiedPairEndsIt()
        {
            var id = Guid.NewGuid().ToString();
            var home = CryptoCoreTests.KeyWithCertificate("Власний ЦСК " + id, isCA: true);
            // A self-issued CA signs and verifies in this call, yet CheckCertificate fails with
            // CACertNotFound because that CA was never imported.
            Assert.Null(Core.VerifyInternalSignature(Core.SignInternal(Encoding.UTF8.GetBytes("Ліцензія"), home).Value, true, true).ErrKey);
            Assert.Equal(OblaNoErrorCode.ECE_CACertNotFound.ToString(), Core.CheckCertificate(home.SignCertificate).ErrKey);

            // first is first self-issued, then second is issued by first, and then first is
            // re-issued by second. Together they form a two-certificate loop.
            var first = CryptoCoreTests.KeyWithCertificate("Перший ЦСК " + id, isCA: true);
            var second = CryptoCoreTests.KeyWithCertificate("Другий ЦСК " + id, isCA: true, issuer: first);
            first.SignCertificate = CryptoCoreTests.Issue("Перший ЦСК " + id, first.SignKey, second, KeyUsage.KeyCertSign | KeyUsage.CrlSign, true, null);
            var user = CryptoCoreTests.KeyWithCertificate("Користувач " + id, issuer: first);
            var file = Temp(".p7b");
            try
            {
                Core.ExportCertificates(new[] { first.SignCertificate, second.SignCertificate }, file);
                Core.ImportCertificates(file);
                // The check runs on a task with a 60-second wait, so an endless walk around the
                // loop fails the test instead of hanging it.
                var check = Task.Run(() => Core.CheckCertificate(user.SignCertificate));
                Assert.True(check.Wait(TimeSpan.FromSeconds(60)));
                // Even with both CAs imported, the chain through the loop ends in
                // ChainVerificationFailed.
                Assert.Equal(OblaNoErrorCode.ECE_CertificateChainVerificationFailed.ToString(), check.Result.ErrKey);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
