using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using BraneDor.Factory;
using BraneDor.Crypto.Configuration;

namespace BraneDor.Crypto.Factory
{
    /// <summary>
    /// Caches the "CryptoServices" and "Settings" sections of IBraneDor.dll.config, read from one
    /// configuration so that SaveConfiguration writes both, with the default provider (app setting
    /// "CryptoService") and the default certificate handler (app setting "Certificate").
    /// </summary>
    internal static class CryptoServiceConfig
    {
        #region Fields and Properties

        static System.Configuration.Configuration _configuration = null;
        static CryptoServicesSection _section = null;
        static SettingsSection _settings = null;
        static List<CryptoServiceElement> _config = null;
        static CryptoServiceElement _currentCryptoService = null;
        static string _defaultCryptoService = null;
        static string _defaultCertificate = null;

        #endregion

        #region Private Methods

        private static void CryptoServiceInit()
        {
            if (_section != null)
                return;

            _configuration = BraneDorConfiguration.LoadConfiguraton("IBraneDor.dll.config");
            _defaultCryptoService = _configuration.AppSettings.Settings["CryptoService"].Value;
            _defaultCertificate = _configuration.AppSettings.Settings["Certificate"].Value;
            _settings = (SettingsSection)_configuration.GetSection("Settings");
            _section = (CryptoServicesSection)_configuration.GetSection("CryptoServices");
            _config = _section.Elements.GetElements().ToList();
        }

        #endregion

        #region Internal Properties

        internal static Guid DefaultId
        {
            get
            {
                CryptoServiceInit();
                return Guid.Parse(_defaultCryptoService);
            }
        }

        internal static Guid DefaultCertificateId
        {
            get
            {
                CryptoServiceInit();
                return Guid.Parse(_defaultCertificate);
            }
        }

        /// <summary>
        /// The selected provider: the default one until SetConfiguration picks another; null when
        /// no element has the selected id.
        /// </summary>
        internal static CryptoServiceElement Configuration
        {
            get
            {
                CryptoServiceInit();
                return _currentCryptoService ?? (_currentCryptoService = _config.FirstOrDefault(o => Guid.Parse(o.Id) == DefaultId));
            }
        }

        /// <summary>
        /// The same element objects on every call, in the order of the section.
        /// </summary>
        internal static IEnumerable<CryptoServiceElement> Config
        {
            get
            {
                CryptoServiceInit();
                return _config;
            }
        }

        internal static SettingsSection Settings
        {
            get
            {
                CryptoServiceInit();
                return _settings;
            }
        }

        #endregion

        #region Internal Methods

        internal static void SetConfiguration(Guid id)
        {
            CryptoServiceInit();
            _currentCryptoService = _config.FirstOrDefault(o => Guid.Parse(o.Id) == id);
        }

        /// <summary>
        /// Writes the changed elements of both sections back to IBraneDor.dll.config.
        /// </summary>
        internal static void SaveConfiguration()
        {
            CryptoServiceInit();
            // Through the configuration object (Mono has no ConfigurationElement.CurrentConfiguration)
            // and in full: Mono's Modified mode leaves the unchanged appSettings out of the file.
            _configuration.Save(ConfigurationSaveMode.Full);
        }

        /// <summary>
        /// Drops the cached sections, so the next read loads the file again.
        /// </summary>
        internal static void ReloadSection()
        {
            _configuration = null;
            _section = null;
            _settings = null;
            _config = null;
            _currentCryptoService = null;
            _defaultCryptoService = null;
            _defaultCertificate = null;
            CryptoServiceInit();
        }

        #endregion
    }
}
