/*
 * Tests certificate parsing by building X.509 certificates with BouncyCastle and loading them
 * through the factory and X509CertificateA. One RSA key pair is made once for the class and signs
 * every certificate. Make fixes the subject and issuer and passes the generator to an optional
 * callback that adds extensions before signing, so tests vary only the extensions or the subject
 * serial. The assertions check which values come from the subject and which from extensions, and
 * how usage type and end-user status are derived.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BraneDor.Certificate;
using BraneDor.Certificate.Enum;
using BraneDor.Certificate.Factory;
using BraneDor.Certificate.X509;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Xunit;

namespace Security.Tests
{
    public class CertificateTests
    {
        /// <summary>
        /// OIDs under which MakeSeal stores codes in the subject directory attributes extension.
        /// </summary>
        private const string Drfo = "1.2.804.2.1.1.1.11.1.4.1.1";
        private const string Edrpou = "1.2.804.2.1.1.1.11.1.4.2.1";
        /// <summary>
        /// Extended key usage that makes IsSeal true in the assertions below.
        /// </summary>
        private const string SealUsage = "1.2.804.2.1.1.1.3.9";

        /// <summary>
        /// Static, so the key pair is generated once and shared by every certificate the class
        /// builds.
        /// </summary>
        private static readonly AsymmetricCipherKeyPair Keys = MakeKeys();

        private static AsymmetricCipherKeyPair MakeKeys()
        {
            var generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(new SecureRandom(), 1024));
            return generator.GenerateKeyPair();
        }

        private static X509Name Name(params string[] pairs)
        {
            var oids = new List<DerObjectIdentifier>();
            var values = new List<string>();
            for (int i = 0; i < pairs.Length; i += 2)
            {
                oids.Add(new DerObjectIdentifier(pairs[i]));
                values.Add(pairs[i + 1]);
            }
            return new X509Name(oids, values);
        }

        private static GeneralNames Uri(string uri)
        {
            return new GeneralNames(new GeneralName(GeneralName.UniformResourceIdentifier, uri));
        }

        /// <summary>
        /// Wraps one access description in a sequence, the SEQUENCE OF form the info-access
        /// extensions use.
        /// </summary>
        private static Asn1Encodable Access(string method, string uri)
        {
            return new DerSequence(new AccessDescription(new DerObjectIdentifier(method), new GeneralName(GeneralName.UniformResourceIdentifier, uri)));
        }

        /// <summary>
        /// One distribution point naming a full URI, with no reasons or CRL issuer; used for both
        /// the full and the delta CRL extensions.
        /// </summary>
        private static Asn1Encodable DistributionPoints(string uri)
        {
            return new CrlDistPoint(new[] { new DistributionPoint(new DistributionPointName(Uri(uri)), null, null) });
        }

        /// <summary>
        /// An otherName: a type OID followed by the value as a UTF8String under an explicit [0]
        /// tag.
        /// </summary>
        private static GeneralName OtherName(string oid, string value)
        {
            return new GeneralName(GeneralName.OtherName, new DerSequence(new DerObjectIdentifier(oid), new DerTaggedObject(true, 0, new DerUtf8String(value))));
        }

        /// <summary>
        /// A certificate of Петренко Іван at ТОВ «Зразок» (subject: TINUA and NTRUA codes), issued by
        /// a test CA; extensions are added by the caller.
        /// </summary>
        private static byte[] Make(Action<X509V3CertificateGenerator> extensions = null, string subjectSerial = "TINUA-1111111111")
        {
            var generator = new X509V3CertificateGenerator();
            // Hex 1A2B3C4D, which the factory test expects back as the string "1A2B3C4D".
            generator.SetSerialNumber(new BigInteger("1A2B3C4D", 16));
            generator.SetIssuerDN(Name("2.5.4.10", "Тестовий ЦСК", "2.5.4.3", "Тестовий ЦСК ключ", "2.5.4.5", "UA-00000000-2024", "2.5.4.6", "UA"));
            var subject = new List<string> { "2.5.4.10", "ТОВ «Зразок»", "2.5.4.11", "Бухгалтерія", "2.5.4.12", "Головний бухгалтер",
                "2.5.4.3", "Петренко Іван", "2.5.4.4", "Петренко", "2.5.4.42", "Іван", "2.5.4.6", "UA", "2.5.4.7", "Київ",
                "2.5.4.97", "NTRUA-22222222" };
            if (subjectSerial != null)
                subject.AddRange(new[] { "2.5.4.5", subjectSerial });
            generator.SetSubjectDN(Name(subject.ToArray()));
            // Validity is set in UTC and the assertions compare after ToUniversalTime, so results
            // do not depend on the machine's time zone.
            generator.SetNotBefore(new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc));
            generator.SetNotAfter(new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc));
            generator.SetPublicKey(Keys.Public);
            // The callback runs after the base fields and before signing, so its extensions end up
            // in the signed certificate.
            if (extensions != null)
                extensions(generator);
            // RSA PKCS#1 v1.5 signing is deterministic and all other fields are fixed, so two
            // Make() calls give equal bytes, which the ToBytes assertion relies on.
            return generator.Generate(new Asn1SignatureFactory("SHA256WithRSA", Keys.Private)).GetEncoded();
        }

        /// <summary>
        /// Key usage is added as critical; extended usage only when OIDs are given, so Usage(g,
        /// bits) alone leaves no extended key usage.
        /// </summary>
        private static void Usage(X509V3CertificateGenerator generator, int keyUsage, params string[] extendedUsages)
        {
            generator.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(keyUsage));
            if (extendedUsages.Length > 0)
                generator.AddExtension(X509Extensions.ExtendedKeyUsage, false, new DerSequence(Array.ConvertAll(extendedUsages, o => (Asn1Encodable)new DerObjectIdentifier(o))));
        }

        /// <summary>
        /// A seal with every extension X509CertificateA reads, the codes in the directory attributes
        /// differing from the subject's.
        /// </summary>
        private static byte[] MakeSeal()
        {
            // The directory attribute codes differ from the subject's 1111111111 and 22222222, so
            // the assertions show the extension takes precedence over the subject.
            return Make(g =>
            {
                Usage(g, KeyUsage.DigitalSignature | KeyUsage.NonRepudiation, SealUsage);
                g.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(false));
                g.AddExtension(X509Extensions.SubjectDirectoryAttributes, false, new DerSequence(
                    new DerSequence(new DerObjectIdentifier(Drfo), new DerSet(new DerPrintableString("3333333333"))),
                    new DerSequence(new DerObjectIdentifier(Edrpou), new DerSet(new DerPrintableString("44444444")))));
                // notBefore and notAfter are implicitly tagged [0] and [1].
                g.AddExtension(X509Extensions.PrivateKeyUsagePeriod, false, new DerSequence(
                    new DerTaggedObject(false, 0, new DerGeneralizedTime("20240101000000Z")),
                    new DerTaggedObject(false, 1, new DerGeneralizedTime("20250601000000Z"))));
                g.AddExtension(X509Extensions.SubjectAlternativeName, false, new GeneralNames(new[] {
                    OtherName("1.3.6.1.4.1.19398.1.1.4.2", "м. Київ, вул. Хрещатик, 1"),
                    OtherName("1.3.6.1.4.1.19398.1.1.4.1", "+380441234567"),
                    new GeneralName(GeneralName.DnsName, "zrazok.example"),
                    new GeneralName(GeneralName.Rfc822Name, "office@zrazok.example") }));
                // Key identifiers AB CD EF and 01 02 03 read back as upper-case hex "ABCDEF" and
                // "010203".
                g.AddExtension(X509Extensions.SubjectKeyIdentifier, false, new SubjectKeyIdentifier(new byte[] { 0xAB, 0xCD, 0xEF }));
                g.AddExtension(X509Extensions.AuthorityKeyIdentifier, false, new AuthorityKeyIdentifier(new byte[] { 0x01, 0x02, 0x03 }));
                g.AddExtension(X509Extensions.AuthorityInfoAccess, false, Access("1.3.6.1.5.5.7.48.1", "http://ca.example/ocsp"));
                g.AddExtension(X509Extensions.SubjectInfoAccess, false, Access("1.3.6.1.5.5.7.48.3", "http://ca.example/tsp"));
                g.AddExtension(X509Extensions.CrlDistributionPoints, false, DistributionPoints("http://ca.example/full.crl"));
                // The freshest CRL extension is read as DeltaCrl, while the distribution points
                // give Crl.
                g.AddExtension(X509Extensions.FreshestCrl, false, DistributionPoints("http://ca.example/delta.crl"));
            });
        }

        [Fact]
        public void FactoryLoadsTheConfiguredHandlerFromBytesAndFile()
        {
            // The temp file is created empty, then filled, and deleted in finally even if an
            // assertion fails.
            var file = new FileInfo(Path.GetTempFileName());
            try
            {
                File.WriteAllBytes(file.FullName, Make());
                var fromFile = CertificateFactory.NewInstance(file);
                var fromBytes = CertificateFactory.NewInstance(Make());

                // The factory is expected to pick X509CertificateA for these bytes.
                Assert.IsType<X509CertificateA>(fromBytes);
                // Loading from a file records its full path in FilePath.
                Assert.Equal(file.FullName, fromFile.FilePath);
                foreach (var certificate in new[] { fromFile, fromBytes })
                {
                    Assert.Equal("Петренко Іван", certificate.CommonName);
                    Assert.Equal("ТОВ «Зразок»", certificate.OrgName);
                    Assert.Equal("Бухгалтерія", certificate.OrgUnitName);
                    Assert.Equal("Іван", certificate.GivenName);
                    Assert.Equal("Петренко", certificate.SurName);
                    Assert.Equal("Головний бухгалтер", certificate.Title);
                    Assert.Equal("Київ", certificate.Locality);
                    Assert.Equal("UA", certificate.Country);
                    Assert.Equal("Тестовий ЦСК ключ", certificate.IssuerCommonName);
                    Assert.Equal("Тестовий ЦСК", certificate.IssuerOrgName);
                    Assert.Equal("UA-00000000-2024", certificate.IssuerSerialNumber);
                    Assert.Equal("1A2B3C4D", certificate.Serial);
                    Assert.Equal(new DateTime(2024, 1, 1), certificate.UsagePeriodBegin.ToUniversalTime());
                    Assert.Equal(new DateTime(2026, 1, 1), certificate.UsagePeriodEnd.ToUniversalTime());
                    // Both instances give back exactly the bytes they were built from, which works
                    // because Make is deterministic.
                    Assert.Equal(Make(), certificate.ToBytes());
                }
            }
            finally
            {
                file.Delete();
            }
        }

        [Fact]
        public void SealExtensionsAreRead()
        {
            var file = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(file, MakeSeal());
                var seal = X509CertificateA.NewInstance(file);

                Assert.Equal("3333333333", seal.DrfoCode);
                Assert.Equal("44444444", seal.EdrpouCode);
                Assert.True(seal.IsSeal);
                Assert.True(seal.IsEndUserType);
                // DigitalSignature with NonRepudiation and no KeyAgreement gives UsageSignature.
                Assert.Equal(ECertUsageTypes.UsageSignature, seal.CertUsageTypes);
                Assert.Equal(SealUsage, seal.ExtKeyUsage);
                Assert.Equal("http://ca.example/ocsp", seal.OcspAdress);
                Assert.Equal("http://ca.example/tsp", seal.TspAdress);
                Assert.Equal("http://ca.example/full.crl", seal.Crl);
                Assert.Equal("http://ca.example/delta.crl", seal.DeltaCrl);
                // The private key period is compared as read, without ToUniversalTime, unlike the
                // validity period.
                Assert.Equal(new DateTime(2024, 1, 1), seal.PrivateKeyUsagePeriodBegin);
                Assert.Equal(new DateTime(2025, 6, 1), seal.PrivateKeyUsagePeriodEnd);
                Assert.Equal("м. Київ, вул. Хрещатик, 1", seal.Address);
                Assert.Equal("+380441234567", seal.Phone);
                Assert.Equal("zrazok.example", seal.DnsName);
                Assert.Equal("office@zrazok.example", seal.EMailAddress);
                Assert.Equal("ABCDEF", seal.KeyIdentifier);
                Assert.Equal("010203", seal.IssuerKeyIdentifier);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void WithoutExtensionsCodesComeFromTheSubjectAndTheRestIsEmpty()
        {
            ICertificateInfo plain = new X509CertificateA();
            plain.Load(Make());

            // With no directory attributes, codes come from the subject with prefixes dropped:
            // TINUA-1111111111 gives 1111111111 and NTRUA-22222222 gives 22222222.
            Assert.Equal("1111111111", plain.DrfoCode);
            Assert.Equal("22222222", plain.EdrpouCode);
            Assert.False(plain.IsSeal);
            // No basic constraints and no extended usage still count as an end user, with usage
            // unknown and a MinValue key period.
            Assert.True(plain.IsEndUserType);
            Assert.Equal(ECertUsageTypes.UsageUnknown, plain.CertUsageTypes);
            Assert.Equal(DateTime.MinValue, plain.PrivateKeyUsagePeriodBegin);
            // Each of these must be an empty string, not null, since Assert.Empty throws on a null
            // collection.
            Assert.All(new[] { plain.OcspAdress, plain.TspAdress, plain.Crl, plain.DeltaCrl, plain.Address, plain.DnsName, plain.ExtKeyUsage },
                Assert.Empty);
        }

        [Fact]
        public void WithoutATaxNumberOnlyAPersonTakesTheRegistryCode()
        {
            var person = new X509CertificateA();
            // Without a tax number, a certificate with no seal usage takes the registry code
            // 22222222 as its DRFO code.
            person.Load(Make(null, null));
            Assert.Equal("22222222", person.DrfoCode);

            var seal = new X509CertificateA();
            // With the seal usage, the same missing tax number leaves DrfoCode empty and keeps the
            // registry code only as EdrpouCode.
            seal.Load(Make(g => Usage(g, KeyUsage.DigitalSignature, SealUsage), null));
            Assert.Equal("", seal.DrfoCode);
            Assert.Equal("22222222", seal.EdrpouCode);
        }

        [Fact]
        public void KeyUsageBitsGiveTheUsageType()
        {
            // Builds a certificate whose only extension is key usage with the given bits and
            // returns the derived usage type.
            Func<int, ECertUsageTypes> usage = bits =>
            {
                var certificate = new X509CertificateA();
                certificate.Load(Make(g => Usage(g, bits)));
                return certificate.CertUsageTypes;
            };

            // KeyAgreement alone means encryption, the signing bits plus KeyAgreement mean both,
            // and KeyCertSign alone matches neither.
            Assert.Equal(ECertUsageTypes.UsageEncription, usage(KeyUsage.KeyAgreement));
            Assert.Equal(ECertUsageTypes.UsageSignatureAndEncription, usage(KeyUsage.DigitalSignature | KeyUsage.NonRepudiation | KeyUsage.KeyAgreement));
            Assert.Equal(ECertUsageTypes.UsageUnknown, usage(KeyUsage.KeyCertSign));
        }

        [Fact]
        public void AuthoritiesAndTheirServicesAreNotEndUsers()
        {
            var ca = new X509CertificateA();
            // BasicConstraints with cA true is enough to stop a certificate counting as an end
            // user.
            ca.Load(Make(g => g.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(true))));
            Assert.False(ca.IsEndUserType);

            var ocsp = new X509CertificateA();
            // The OCSP-signing extended key usage marks a service certificate, which also is not
            // an end user.
            ocsp.Load(Make(g => Usage(g, KeyUsage.DigitalSignature, "1.3.6.1.5.5.7.3.9")));
            Assert.False(ocsp.IsEndUserType);
        }
    }
}
