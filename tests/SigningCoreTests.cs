/*
 * Tests the signing core that sits below the document formats: XML signatures made through the
 * crypto provider, encryption and password protection, the template filling used for label lines,
 * the policy rules that decide whether a certificate may sign a slot, and the licence proxy's
 * policy hash. Device and Codes are shared with the other test classes. Device writes a key as a
 * key file in a temp folder, and Codes adds subject directory attributes to a generated
 * certificate. TestDocument is a DocumentCore whose format hooks are stubs, so the base-class
 * rules run without a file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using BraneDor.Certificate;
using BraneDor.Certificate.Factory;
using BraneDor.Configuration;
using BraneDor.Core;
using BraneDor.Core.Service.Interface;
using BraneDor.Core.Service.License;
using BraneDor.Core.Utilities;
using BraneDor.Crypto;
using BraneDor.Crypto.Factory;
using BraneDor.Document;
using BraneDor.Encription;
using BraneDor.Licensing;
using BraneDor.Signature;
using BraneDor.Signature.Factory;
using BraneDor.SignaturePolicy;
using BraneDor.SignaturePolicy.Enum;
using BraneDor.SignaturePolicy.Factory;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using PelleNia;
using Xunit;

namespace Security.Tests
{
    public class SigningCoreTests
    {
        /// <summary>
        /// A key on a "disk" device: Key-6.dat in a folder, as the provider reads it.
        /// </summary>
        internal static SignConfig Device(CPrivateKey key)
        {
            // The folder's path becomes the device name; the password given to SaveToPfx has to
            // match the one in SignConfig for the provider to open the key.
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, KeyMedia.KeyFileName), key.SaveToPfx("1"));
            return new SignConfig { DeviceName = folder, Password = "1" };
        }

        /// <summary>
        /// Returns a hook for the certificate generator that adds the given codes as attributes in
        /// a non-critical extension; a null code is left out, and seal adds an extended key usage
        /// entry.
        /// </summary>
        internal static Action<Org.BouncyCastle.X509.X509V3CertificateGenerator> Codes(string drfo, string edrpou, bool seal = false)
        {
            return generator =>
            {
                var codes = new Asn1EncodableVector();
                if (drfo != null)
                    codes.Add(new AttributeX509(new DerObjectIdentifier("1.2.804.2.1.1.1.11.1.4.1.1"), new DerSet(new DerPrintableString(drfo))));
                if (edrpou != null)
                    codes.Add(new AttributeX509(new DerObjectIdentifier("1.2.804.2.1.1.1.11.1.4.2.1"), new DerSet(new DerPrintableString(edrpou))));
                // The extension is added even when both codes are null, as an empty sequence, as
                // with the seal certificate in IsSignableFollowsThePolicyRules.
                generator.AddExtension(X509Extensions.SubjectDirectoryAttributes, false, new DerSequence(codes));
                if (seal)
                    generator.AddExtension(X509Extensions.ExtendedKeyUsage, false, new DerSequence(new DerObjectIdentifier("1.2.804.2.1.1.1.3.9")));
            };
        }

        private static ICertificateInfo Certificate(string name, string drfo, string edrpou, bool seal = false)
        {
            // The certificate is encoded and parsed back through CertificateFactory, so the tests
            // see it as signing code does.
            return CertificateFactory.NewInstance(CryptoCoreTests.KeyWithCertificate(name, extend: Codes(drfo, edrpou, seal)).SignCertificate.GetEncoded());
        }

        [Fact]
        public void XmlSignatureMadeThroughTheProviderParsesBackAndItsManifestValidates()
        {
            var service = CryptoFactory.NewInstance();
            var device = Device(CryptoCoreTests.KeyWithCertificate("Підписувач XML"));
            var manifest = ManifestFactory.NewInstance();
            var part = ReferenceFactory.NewInstance();
            part.Uri = "/word/document.xml?ContentType=application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml";
            part.DigestMethod = "http://www.w3.org/2001/04/xmldsig-more#gost34311";
            // The digest of bytes 1,2,3; it is later replaced by the digest of 1,2,4, which must
            // fail validation.
            part.DigestValue = service.HashData(new byte[] { 1, 2, 3 }).ToBase64String();
            manifest.AddReference(part);

            var signature = SignatureFactory.NewInstance();
            // The policy digest is empty here because no package policy exists.
            signature.Feel(service.GetCertificate(device), "SignerP1", Guid.NewGuid().ToString(), "", manifest, "ВИКОНАВЕЦЬ", "коментар");
            signature.SignatureValue = new byte[0];
            // Signed-info digests are filled while the value is empty, so XmlToSign includes them
            // before the external signature is made.
            signature.SignedInfoAddDigestValue(signature.GetSignedInfoXmlCollection().ToDictionary(o => o.Key, o => service.HashData(o.Value, false, null)));
            signature.SignatureValue = service.SignExternal(device, signature.XmlToSign());

            // Parsing the serialised XML gives back the slot id and the commitment text.
            var parsed = SignatureFactory.NewInstance(signature.ToXml());
            Assert.Equal("SignerP1", parsed.SignerId);
            Assert.Equal("ВИКОНАВЕЦЬ", parsed.Commitment);
            string error;
            Assert.True(parsed.Validate(manifest, null, new List<Tuple<Uri, string, string>>(), out error), error);
            ICertificateInfo signer;
            TimeStamp time;
            // VerifyExternal recovers the signer's certificate and a time stamp from the XML to
            // sign and the value.
            service.VerifyExternal(parsed.XmlToSign(), parsed.SignatureValue, out signer, out time);
            Assert.Equal("Підписувач XML", signer.CommonName);
            Assert.True(time.IsStampAvaliable);

            part.DigestValue = service.HashData(new byte[] { 1, 2, 4 }).ToBase64String();
            Assert.False(parsed.Validate(manifest, null, new List<Tuple<Uri, string, string>>(), out error));
            Assert.NotEmpty(error);
            // A single trailing space in the signed XML makes verification throw.
            Assert.ThrowsAny<Exception>(() => service.VerifyExternal(parsed.XmlToSign() + " ", parsed.SignatureValue, out signer, out time));
        }

        [Fact]
        public void ProviderEncryptsProtectsAndTrustsOnlyCheckedLicenceSigners()
        {
            var service = CryptoFactory.NewInstance();
            var recipient = CryptoCoreTests.KeyWithCertificate("Отримувач", withEncryption: true);
            var device = Device(recipient);
            // The recipient comes from the encryption certificate on the device, which exists
            // because the key was made withEncryption.
            var receivers = new[] { service.IsCertificatePresent(device, BraneDor.Certificate.Enum.ECertUsageTypes.UsageEncription) };
            var envelope = service.Encrypt(new MemoryStream(new byte[] { 7, 8, 9 }), null, receivers, BraneDor.Crypto.Enum.EPrivacy.Lower);
            ICertificateInfo sender;
            TimeStamp time;
            // The envelope goes through bytes and a new Encryption before decryption, so the
            // serialised form round-trips to bytes 7,8,9.
            Assert.Equal(new byte[] { 7, 8, 9 }, service.DecryptData(new Encryption().NewInstance(envelope.ToBytes()).ToBytes(), device, out sender, out time));

            var protectedData = service.Protect(new byte[] { 1, 2 }, "пароль");
            Assert.Equal(new byte[] { 1, 2 }, service.Unprotect(protectedData, "пароль"));
            // A wrong password throws OblaNoException with the password error code, not a wrong
            // result.
            Assert.Equal(OblaNoErrorCode.ECE_PasswordError, Assert.Throws<OblaNoException>(() => service.Unprotect(protectedData, "інший")).Code);

            byte[] content;
            var selfSigned = service.SignInternal(Device(CryptoCoreTests.KeyWithCertificate("Не видавець ліцензій")), new byte[] { 1 });
            // A licence file signed by a self-signed certificate is refused and content stays
            // null.
            Assert.False(service.VerifyInternal(selfSigned, ".lic", out content));
            Assert.Null(content);
            // Even with chain checking off in the shared context the file is refused; the finally
            // block resets the context for later tests.
            BrisaNex.CryptoLibrary.CryptoCore.Instance.Context.SkipCertChainVerification = true;
            try
            {
                Assert.False(service.VerifyInternal(selfSigned, ".lic", out content));
            }
            finally
            {
                BrisaNex.CryptoLibrary.CryptoCore.Instance.ResetContext();
            }
        }

        [Fact]
        public void FillTemplateFillsEveryToken()
        {
            var certificate = Certificate("Іваненко Іван", "1234567890", "87654321");
            // The certificate's TimeStamp feeds both the Timestamp and TimeStampDate tokens.
            certificate.TimeStamp = new DateTime(2024, 3, 5, 14, 7, 9);
            var signer = SignerFactory.NewInstance();
            signer.GroupName = "Бухгалтерія";
            var commitment = CommitmentFactory.NewInstance();
            commitment.Text = "ЗАТВЕРДЖУЮ";
            commitment.Semantic = "Схвалення";
            commitment.Email = "a@b.ua";

            // Tokens match regardless of case, an unknown token becomes empty, the comment is
            // HTML-decoded (&amp; gives &), and a time stamp formats as day.month.year
            // hour:minute:second, with TimeStampDate giving only the date part.
            var text = DocumentCore.FillTemplate("%%CommitmentName%%|%%commitmentsemantic%%|%%CommitmentEmail%%|%%GroupName%%|%%CommonName%%|%%Drfo%%|%%Edrpou%%|%%Serial%%|%%Timestamp%%|%%TimeStampDate%%|%%Comments%%|%%certificatetimestamp%%|%%unknown%%|end",
                certificate, signer, commitment, "a &amp; b");
            Assert.Equal("ЗАТВЕРДЖУЮ|Схвалення|a@b.ua|Бухгалтерія|Іваненко Іван|1234567890|87654321|" + certificate.Serial + "|05.03.2024 14:07:09|05.03.2024|a & b|05.03.2024 14:07:09||end", text);
        }

        [Fact]
        public void IsSignableFollowsThePolicyRules()
        {
            var policy = SignaturePolicyFactory.NewInstance(SignaturePolicyTests.SampleXml);
            var document = new TestDocument(policy);
            var signer = policy.SignerCollection[0];
            var commitment = signer.CommitmentCollection[0];
            // The first commitment item loses its serial number and keeps only a second code, so a
            // certificate qualifies by that code alone.
            commitment.CommitmentItemCollection[0].SerialNumber = null;
            commitment.CommitmentItemCollection[0].Edrpou = "87654321";
            int count;

            Assert.True(document.CanSign(Certificate("Юрособа", "1234567890", "87654321"), signer, commitment, out count));
            // A refusal carries the item collection in the exception's Data.
            var refused = Assert.Throws<Exception>(() => document.CanSign(Certificate("Інша юрособа", "1234567890", "11111111"), signer, commitment, out count));
            Assert.NotNull(refused.Data["CommitmentItemCollection"]);

            commitment.CommitmentItemCollection.Clear();
            // With no items and UsingLegal false, a certificate lacking the first code is refused
            // and one that has it is accepted.
            signer.UsingLegal = false;
            Assert.Throws<Exception>(() => document.CanSign(Certificate("Юрособа", null, "87654321"), signer, commitment, out count));
            Assert.True(document.CanSign(Certificate("Фізособа", "1234567890", null), signer, commitment, out count));

            // A Seal slot refuses a certificate without the seal usage, and a Personal slot
            // refuses one that has it.
            signer.SignType = ESignType.Seal;
            Assert.Throws<Exception>(() => document.CanSign(Certificate("Не печатка", "1234567890", null), signer, commitment, out count));
            signer.SignType = ESignType.Personal;
            Assert.Throws<Exception>(() => document.CanSign(Certificate("Печатка", null, null, seal: true), signer, commitment, out count));

            signer.TimingAndSequence.AbsoluteInfo = AbsoluteInfoFactory.NewInstance();
            // A signing window that opens tomorrow refuses a certificate today.
            signer.TimingAndSequence.AbsoluteInfo.NotBefore = DateTime.Now.AddDays(1);
            signer.TimingAndSequence.AbsoluteInfo.NotAfter = DateTime.Now.AddDays(2);
            Assert.Throws<Exception>(() => document.CanSign(Certificate("Зарано", "1234567890", null), signer, commitment, out count));
        }

        [Fact]
        public void ValidateGivesANumberedSlotItsIdBack()
        {
            var policy = SignaturePolicyFactory.NewInstance(SignaturePolicyTests.SampleXml);
            var signer = policy.SignerCollection[0];
            string id = signer.Id;
            // MaxCount 2 allows two signatures in the slot, given here the slot id with -1 and -2
            // suffixes.
            signer.MaxCount = 2;
            var document = new TestDocument(policy, id + "-1", id + "-2");

            document.Validate();
            // Validate must leave the signer's Id without a suffix.
            Assert.Equal(id, signer.Id);
        }

        [Fact]
        public void PolicyHashComesThroughTheLicenceProxy()
        {
            Factory<ILicenseProxy>.Instance(new LicenseConfiguration(new LicensingTests.TestConfiguration()));
            var policy = SignaturePolicyFactory.NewInstance(SignaturePolicyTests.SampleXml);

            var hash = Factory<ILicenseProxy>.Singleton.Hash(policy);
            Assert.Equal(LicenseHelper.GetHash(policy), hash);
            Assert.Equal(hash, Factory<ILicenseProxy>.Singleton.Hash(SignaturePolicyFactory.NewInstance(policy.ToXml())));
            // The hash also survives a round trip through XML and is not in the demo hash list.
            Assert.DoesNotContain(hash, DocumentCore.Demohash);
        }

        /// <summary>
        /// A document with a policy and no parts, to reach DocumentCore's rules.
        /// </summary>
        private class TestDocument : DocumentCore
        {
            /// <summary>
            /// Puts the policy into the field directly with no reference. For each slot name it
            /// adds a Feel-filled signature from one certificate, paired with null in
            /// SignatureDictionary.
            /// </summary>
            public TestDocument(ISignaturePolicy policy, params string[] signedSlots)
            {
                _signaturePolicy = new KeyValuePair<ISignaturePolicy, IReference>(policy, null);
                ICertificateInfo certificate = signedSlots.Length > 0 ? Certificate("Підписувач", "1234567890", null) : null;
                foreach (string slot in signedSlots)
                {
                    var signature = SignatureFactory.NewInstance();
                    signature.Feel(certificate, slot, policy.Id.ToString(), "", ManifestFactory.NewInstance(), "ЗАТВЕРДЖУЮ", null);
                    SignatureDictionary.Add(signature, null);
                }
            }

            public bool CanSign(ICertificateInfo certificate, ISigner signer, ICommitment commitment, out int count)
            {
                // Exposes the protected IsSignable, passing false for its fourth argument and
                // handing count back.
                return IsSignable(certificate, signer, commitment, false, out count);
            }

            /// <summary>
            /// These overrides do nothing or return empty or fixed values, and NewInstance throws,
            /// so only base-class logic acts.
            /// </summary>
            public override object Parent { get { return null; } }
            public override bool IsOpened { get; set; }
            public override bool IsModified { get; set; }
            public override IDocument NewInstance(object value, bool paralel = false, bool withOutCryptoService = false) { throw new NotSupportedException(); }
            public override void Open(string fileName = "") { }
            public override void Close() { }
            public override void Save() { }
            public override void MarkAsFinal(bool final) { }
            public override void AppendChanges() { }
            protected override bool CheckCompatibilityMode() { return true; }
            protected override void AddWaterMarkInDocument(string text) { }
            protected override void DeleteWaterMarkFromDocument() { }
            protected override void GetManifest(ICryptoService service, bool oldHash = false) { }
            protected override IEnumerable<IReference> GetBaseReferenceCollection(ICryptoService service) { return new IReference[0]; }
            protected override void SetLabelsBackgroundImageHash(ICryptoService service, Dictionary<string, byte[]> items) { }
            protected override void SetConfig(Config config) { }
            protected override void RemoveConfig() { }
            protected override void RemoveSignaturePolicy() { }
            protected override void AddCustomXmlPart(string xml) { }
            protected override IReference SetSignaturePolicy(ISignaturePolicy signaturePolicy, ICryptoService service) { return null; }
            protected override int GetSignaturePolicyFileCount() { return 1; }
            public override void ClearSignatureCollection() { }
            protected override void AddSignature(ISignature signature, ICryptoService service) { }
            protected override void RemoveSignature(ISignature signature, ISigner signer) { }
            public override void MoveOldSignature() { }
            public override Encryption GetEncryption() { return null; }
            protected override bool CheckTextLabel(ICryptoService service) { return true; }
            protected override Dictionary<Uri, XmlDocument> GetSignaturesXml() { return new Dictionary<Uri, XmlDocument>(); }
            protected override void InsertLabels() { }
            protected override void RemoveLabels(ISignaturePolicy policy) { }
            protected override void AddLabels(ICertificateInfo certificateInfo, ISigner signer, ICommitment commitment, string comment, byte[] backGroundImage = null) { }
            protected override IEnumerable<Tuple<Uri, string, byte[]>> GetOriginalBackgroundLabelList() { return new Tuple<Uri, string, byte[]>[0]; }
            protected override bool IsProtect() { return false; }
            protected override void Protect(string password) { }
            protected override bool UnProtect(string password) { return true; }
        }
    }
}
