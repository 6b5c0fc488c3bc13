/*
 * Tests SignConfig save and load and the CryptoFactory that reads crypto providers from an XML
 * configuration file. WithConfig edits that file through XDocument, reloads the factory section,
 * runs the test, then writes back the original text and reloads again. Each test therefore sees
 * the shipped configuration unless it changes it. The class restores the UI culture in Dispose,
 * because provider texts are picked by culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using BraneDor.Crypto;
using BraneDor.Crypto.Enum;
using BraneDor.Crypto.Factory;
using BraneDor.Factory;
using Xunit;

// Tests here rewrite IBraneDor.dll.config, which other tests read: run the tests one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    public class CryptoTests : IDisposable
    {
        /// <summary>
        /// Provider id the shipped configuration is expected to list as the default.
        /// </summary>
        private static readonly Guid CoreId = new Guid("9d2e4a31-7c1b-4f6e-b5a8-3f0c2d8e1b47");
        /// <summary>
        /// xUnit creates a new instance for each test, so this captures the culture before each
        /// test and Dispose restores it afterwards.
        /// </summary>
        private readonly CultureInfo _culture = Thread.CurrentThread.CurrentUICulture;

        public void Dispose()
        {
            Thread.CurrentThread.CurrentUICulture = _culture;
        }

        private static string ConfigFile
        {
            // Resolves the configuration file path on every access.
            get { return BraneDorConfiguration.LoadExeConfigurationFileMap("IBraneDor.dll.config").ExeConfigFilename; }
        }

        /// <summary>
        /// Runs test with IBraneDor.dll.config changed by change, then puts the file back.
        /// </summary>
        private static void WithConfig(Action<XDocument> change, Action test)
        {
            // The original is kept as raw text, so restoring rewrites the exact file regardless of
            // how XDocument reformats it.
            var original = File.ReadAllText(ConfigFile);
            try
            {
                var document = XDocument.Parse(original);
                change(document);
                document.Save(ConfigFile);
                // Reloading makes the factory read the edited file before the test runs. The
                // finally block reloads again after restoring.
                CryptoFactory.ReloadSection();
                test();
            }
            finally
            {
                File.WriteAllText(ConfigFile, original);
                CryptoFactory.ReloadSection();
            }
        }

        /// <summary>
        /// Builds a CryptoService element whose type and assembly come from name, for example
        /// "SignOnly" gives assembly "SignOnly.dll". It has one Certificate id and one localization
        /// entry per culture, valued as name plus culture, for example "EncryptOnly en-US".
        /// </summary>
        private static XElement Provider(string id, string name, bool signed, bool encrypted, string certificateId, params string[] cultures)
        {
            return new XElement("CryptoService", new XAttribute("id", id), new XAttribute("name", name),
                new XAttribute("type", name), new XAttribute("assembly", name + ".dll"),
                new XAttribute("signed", signed), new XAttribute("encrypted", encrypted),
                new XElement("Certificate", new XAttribute("id", certificateId)),
                new XElement("Localization", cultures.Select(o => new XElement("add", new XAttribute("culture", o), new XAttribute("value", name + " " + o)))));
        }

        [Fact]
        public void SavedSignConfigLoadsBackWithoutPasswordsOrPinsInClear()
        {
            // Positional arguments, matched by the checks below: device index 2, password, PIN,
            // provider id 1, provider name. The stamp has its own secrets.
            var config = new SignConfig(2, "Пароль-ключа", "1234", 1, "CryptoCore",
                new StampConfig { DeviceIndex = 3, DeviceName = "E:\\", DeviceNeedPin = true, Password = "Пароль-печатки", Pin = "9876", PublicKeyId = "AB01" })
            {
                DeviceName = "Token", DeviceNeedPin = true, PublicKeyId = "CD02", TypeIndex = 5,
                SignFieldList = new List<SignPrintField> { new SignPrintField { Name = "Serial", Header = "Серійний номер", Width = 120 } }
            };
            var path = Path.GetTempFileName();
            try
            {
                config.SaveTo(path);
                var text = File.ReadAllText(path);
                // None of the passwords or PINs appear as plain text in the saved file.
                foreach (var secret in new[] { "Пароль-ключа", "1234", "Пароль-печатки", "9876" })
                    Assert.DoesNotContain(secret, text);
                // Saving leaves the in-memory PIN untouched.
                Assert.Equal("1234", config.Pin);

                var loaded = SignConfig.LoadFrom(path);
                // Whole-object equality is checked first, then each field, including the stamp and
                // the print field list.
                Assert.Equal(config, loaded);
                Assert.Equal(new object[] { 2, "Пароль-ключа", "1234", 1, "Token", true, "CD02", 5 },
                    new object[] { loaded.DeviceIndex, loaded.Password, loaded.Pin, loaded.ProviderId, loaded.DeviceName, loaded.DeviceNeedPin, loaded.PublicKeyId, loaded.TypeIndex });
                Assert.Equal(new object[] { 3, "E:\\", "Пароль-печатки", "9876", "AB01" },
                    new object[] { loaded.Stamp.DeviceIndex, loaded.Stamp.DeviceName, loaded.Stamp.Password, loaded.Stamp.Pin, loaded.Stamp.PublicKeyId });
                Assert.Equal("Серійний номер", loaded.SignFieldList.Single().Header);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void APinIsKeptOnlyForDevicesThatNeedOneAndAMissingFileGivesEmptySettings()
        {
            var path = Path.GetTempFileName();
            try
            {
                // This config does not set DeviceNeedPin, so the PIN saved as "1234" comes back
                // empty.
                new SignConfig(0, "", "1234", 0, "", null).SaveTo(path);
                Assert.Equal("", SignConfig.LoadFrom(path).Pin);
            }
            finally
            {
                File.Delete(path);
            }

            // The file was deleted above, so loading returns defaults: index 0 and empty password
            // and PIN.
            var missing = SignConfig.LoadFrom(path);
            Assert.Equal(new object[] { 0, "", "" }, new object[] { missing.DeviceIndex, missing.Password, missing.Pin });
            // A DeviceIndex of -10 makes ToString return a fixed message instead of describing a
            // device.
            Assert.Equal("Выбранный источник не содержит ключа", new SignConfig { DeviceIndex = -10 }.ToString());
        }

        [Fact]
        public void CryptoFactoryReadsTheConfiguredProvider()
        {
            // With uk-UA set, LocalizeText picks the provider's Ukrainian entry.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("uk-UA");

            Assert.Equal(CoreId, CryptoFactory.DefaultCryptoServiceId);
            // Single() asserts that the shipped configuration lists exactly one provider.
            var provider = CryptoFactory.GetCryptoProviders().Single();
            Assert.Equal(CoreId, provider.CryptoServiceId);
            Assert.Equal(0, provider.Index);
            Assert.Equal("CryptoCore", provider.Name);
            Assert.Equal("Криптобібліотека ДСТУ 4145", provider.LocalizeText);

            var element = CryptoFactory.GetCryptoService(CoreId);
            Assert.Equal("CryptoCoreService", element.Type);
            Assert.Equal("BraneDor.Crypto.CryptoCore.dll", element.Assembly);
            // The default-service property returns the same element object as the lookup by id.
            Assert.Same(element, CryptoFactory.GetDefaultCryptoService);
            Assert.Null(CryptoFactory.GetCryptoService(Guid.NewGuid()));
        }

        [Fact]
        public void ProvidersAreListedByTransformAndEncryptionOnlyForTheDefaultCertificateHandler()
        {
            // SignOnly and EncryptOnly share this certificate handler id, and OtherHandler gets a
            // random one.
            var certificate = "0b5c7d7e-4f0a-4c55-8a44-2e7b9d3c6a10";
            WithConfig(document => document.Root.Element("CryptoServices").Add(
                    Provider("11111111-1111-1111-1111-111111111111", "SignOnly", true, false, certificate, "en-US"),
                    Provider("22222222-2222-2222-2222-222222222222", "OtherHandler", false, true, Guid.NewGuid().ToString(), "en-US"),
                    Provider("33333333-3333-3333-3333-333333333333", "EncryptOnly", false, true, certificate, "ru-RU", "en-US")),
                () =>
                {
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");

                    // The Signed filter adds SignOnly. OtherHandler is marked encrypted, yet the
                    // Encrypted filter leaves it out because its certificate handler differs.
                    Assert.Equal(new[] { "CryptoCore", "SignOnly" }, CryptoFactory.GetCryptoProviders(ECryptoTransform.Signed).Select(o => o.Name));
                    Assert.Equal(new[] { "CryptoCore", "EncryptOnly" }, CryptoFactory.GetCryptoProviders(ECryptoTransform.Encrypted).Select(o => o.Name));

                    var all = CryptoFactory.GetCryptoProviders(ECryptoTransform.NONE).ToList();
                    // NONE and TRANSFORM both list every provider in the same order.
                    Assert.Equal(all.Select(o => o.Name), CryptoFactory.GetCryptoProviders(ECryptoTransform.TRANSFORM).Select(o => o.Name));
                    // Index follows configuration order, 0 to 3.
                    Assert.Equal(new[] { 0, 1, 2, 3 }, all.Select(o => o.Index));
                    // Index is the position in the full list, so EncryptOnly keeps 3 even as the
                    // second entry of the Encrypted list.
                    Assert.Equal(3, CryptoFactory.GetCryptoProviders(ECryptoTransform.Encrypted).Last().Index);
                    Assert.Equal("EncryptOnly en-US", all[3].LocalizeText);

                    // de-DE has no entry, and the text falls back to ru-RU, the first culture
                    // listed for that provider.
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("de-DE");
                    Assert.Equal("EncryptOnly ru-RU", CryptoFactory.GetCryptoProviders(ECryptoTransform.NONE).Last().LocalizeText);
                });
        }

        [Fact]
        public void SavedConfigurationIsReadBackAndTheFileIsWritable()
        {
            // An empty change still gives this test WithConfig's restore of the original file.
            WithConfig(document => { }, () =>
            {
                CryptoFactory.GetCryptoService(CoreId).CryptoContext.CertificatesStorage.Storage = "/srv/certificates";
                CryptoFactory.Settings.Address = "proxy.example";
                CryptoFactory.SaveConfiguration();

                // Reloading after saving shows that both values were read back from the file.
                CryptoFactory.ReloadSection();
                Assert.Equal("/srv/certificates", CryptoFactory.GetCryptoService(CoreId).CryptoContext.CertificatesStorage.Storage);
                Assert.Equal("proxy.example", CryptoFactory.Settings.Address);
                Assert.True(CryptoFactory.TryReadWrite());

                // An open handle with FileShare.None makes TryReadWrite return false until the
                // handle is disposed.
                using (new FileStream(ConfigFile, FileMode.Open, FileAccess.Read, FileShare.None))
                    Assert.False(CryptoFactory.TryReadWrite());
            });
        }
    }
}
