using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using BrisaNex.Infrastructure.Helpers;
using BrisaNex.Properties;

namespace BrisaNex.Updater
{
    /// <summary>
    /// Updates from the manifest (UpdateConfig XML) at the UpdateUrl app setting (http(s) or a
    /// file). A manifest whose Version is above the program's offers an update: its URL
    /// (absolute or relative to the manifest) is downloaded, checked against Size and Hash (the
    /// SHA-256 of the file, hexadecimal) and run with RunParams; the program then ends.
    /// </summary>
    public static class Updater
    {
        public static Uri ManifestUri
        {
            get
            {
                // Read from the file each time, so that a changed setting takes effect at once.
                var setting = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings["UpdateUrl"];
                var url = setting == null ? null : setting.Value;
                return string.IsNullOrWhiteSpace(url) ? null : new Uri(url);
            }
        }

        public static bool IsUpdateServerAvailable()
        {
            return Load() != null;
        }

        public static bool IsExistsUpdates()
        {
            var config = Load();
            Version version;
            return config != null && Version.TryParse(config.Version, out version)
                   && version > typeof(Updater).Assembly.GetName().Version;
        }

        /// <summary>
        /// Downloads and starts the update when there is one; a non-critical one is asked for
        /// first. False when nothing was started (no update, refused, or a file that does not
        /// match the manifest).
        /// </summary>
        public static bool RunUpdate()
        {
            if (!IsExistsUpdates())
                return false;
            var config = Load();
            if (!config.Critical && !WpfMessageHelper.ShowQuestion(Resources.Information, config.Desc + " " + config.Version))
                return false;

            var file = Download(config);
            if (file == null)
            {
                WpfMessageHelper.ShowError(Resources.Error, Resources.MSG11 + Resources.HTTP_BadResponce);
                return false;
            }
            Process.Start(file, config.RunParams ?? string.Empty);
            Environment.Exit(0);
            return true;
        }

        /// <summary>
        /// The update file in the temporary folder, or null when its size or hash differs from
        /// the manifest's.
        /// </summary>
        public static string Download(UpdateConfig config)
        {
            using (var client = new WebClient())
            {
                var data = client.DownloadData(new Uri(ManifestUri, config.URL));
                string hash;
                using (var sha = SHA256.Create())
                    hash = BitConverter.ToString(sha.ComputeHash(data)).Replace("-", string.Empty);
                if (data.Length != config.Size || !string.Equals(hash, config.Hash, StringComparison.OrdinalIgnoreCase))
                    return null;
                var path = Path.Combine(Path.GetTempPath(), Path.GetFileName(new Uri(ManifestUri, config.URL).LocalPath));
                File.WriteAllBytes(path, data);
                return path;
            }
        }

        private static UpdateConfig Load()
        {
            var uri = ManifestUri;
            if (uri == null)
                return null;
            try
            {
                using (var client = new WebClient())
                using (var stream = new MemoryStream(client.DownloadData(uri)))
                    return UpdateConfig.Load(stream);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
