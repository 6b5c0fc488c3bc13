/*
 * Tests the settings page and the updater against the test assembly's real config file, so each
 * instance first snapshots that file's bytes and makes a unique temp folder. Dispose writes the
 * bytes back, refreshes the cached appSettings section, resets the shared crypto context and
 * deletes the folder, so saved settings do not leak into later tests. The updater test points
 * UpdateUrl at a manifest file in that folder and writes the manifest itself, so no server is
 * contacted.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using BrisaNex.CryptoLibrary;
using BrisaNex.Updater;
using BrisaNex.ViewModels.Configuration;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// BrisaNex's settings page and the updater that reads its address from them. Both rewrite
    /// the test assembly's config file, and put it back.
    /// </summary>
    public class BrisaNexSettingsTests : IDisposable
    {
        private readonly string _configFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
        private readonly byte[] _config;
        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "brisanex-" + Guid.NewGuid())).FullName;

        public BrisaNexSettingsTests()
        {
            _config = File.ReadAllBytes(_configFile);
        }

        public void Dispose()
        {
            File.WriteAllBytes(_configFile, _config);
            // ConfigurationManager caches a section once read, so without the refresh later reads
            // would still see the values the test saved.
            ConfigurationManager.RefreshSection("appSettings");
            // Saving the page also pushes values into CryptoCore's shared context, so that context
            // is reset too.
            CryptoCore.Instance.ResetContext();
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void SettingsPageSavesToTheConfigFileKeepingTheRest()
        {
            var page = new ConfigurationParametersViewModel();
            Assert.Equal("CertStore", page.Parameters.Single(o => o.Key == "PathToStore").Value);

            page.Set("OCSPQuery", "http://localhost:8080/ocsp");
            page.SelectedLanguage = BrisaNex.Infrastructure.Language.English;
            Assert.False(page.Parameters.Single(o => o.Key == "OCSPQuery").IsOriginal);
            page.Save();

            var saved = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings;
            Assert.Equal("http://localhost:8080/ocsp", saved["OCSPQuery"].Value);
            Assert.Equal("English", saved["Language"].Value);
            Assert.Equal("CertStore", saved["PathToStore"].Value);
            // TSPQuery is never set here and is expected to stay out of the saved file rather than
            // be written empty.
            Assert.Null(saved["TSPQuery"]);
            Assert.Equal(BrisaNex.Infrastructure.Language.English, new ConfigurationParametersViewModel().SelectedLanguage);
            Assert.Equal("http://localhost:8080/ocsp", CryptoCore.Instance.Context.OCSPQuery);
        }

        [Fact]
        public void UpdateIsOfferedForANewerVersionAndItsFileMustMatchTheManifest()
        {
            var setup = Path.Combine(_folder, "setup.exe");
            File.WriteAllBytes(setup, new byte[] { 1, 2, 3 });
            var manifest = Path.Combine(_folder, "update.xml");
            var settings = new ConfigurationParametersViewModel();
            settings.Set("UpdateUrl", new Uri(manifest).AbsoluteUri);
            settings.Save();
            // The manifest file has not been written yet, so the server counts as unavailable.
            Assert.False(Updater.IsUpdateServerAvailable());

            var version = typeof(Updater).Assembly.GetName().Version;
            var config = new UpdateConfig { URL = "setup.exe", Version = version.ToString(), Size = 3, Critical = true };
            using (var sha = SHA256.Create())
                config.Hash = BitConverter.ToString(sha.ComputeHash(File.ReadAllBytes(setup))).Replace("-", "");
            config.Save(manifest);
            Assert.True(Updater.IsUpdateServerAvailable());
            // A manifest version equal to the running assembly's is not newer, so no update is
            // offered and RunUpdate returns false.
            Assert.False(Updater.IsExistsUpdates());
            Assert.False(Updater.RunUpdate());

            config.Version = new Version(version.Major, version.Minor, version.Build, version.Revision + 1).ToString();
            config.Save(manifest);
            Assert.True(Updater.IsExistsUpdates());
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Updater.Download(config)));

            // The size no longer matches the three bytes on disk, so Download is expected to
            // return null rather than a path.
            config.Size = 4;
            Assert.Null(Updater.Download(config));
        }
    }
}
