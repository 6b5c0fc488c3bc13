using System;
using System.Configuration;
using System.Linq;
using BrisaNex.CryptoLibrary;
using BrisaNex.Infrastructure;
using BrisaNex.Models;
using Caliburn.Micro;

namespace BrisaNex.ViewModels.Configuration
{
    /// <summary>
    /// The program's settings as its config file holds them (appSettings): the PKI context that
    /// CryptoCore reads, the key media folder, the update manifest, the licence server and folder,
    /// and the interface language. Save writes them back.
    /// </summary>
    public class ConfigurationParametersViewModel : Screen
    {
        private readonly System.Configuration.Configuration _configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

        public static readonly string[] Keys =
        {
            "PathToStore", "OCSPQuery", "TSPQuery", "OfflineMode", "UseOCSFlag", "CheckCRLsFlag", "SkipCertChainVerification",
            "CheckExpirationOnlyOnUserCert", "KeyMediaFolder", "UpdateUrl", "LicenseUrl", "LicenseDirectory", "Language"
        };

        public ConfigurationParametersViewModel()
        {
            Parameters = new BindableCollection<ConfigParameter>(Keys.Select(key => new ConfigParameter
            {
                Key = key,
                Value = _configuration.AppSettings.Settings[key] == null ? null : _configuration.AppSettings.Settings[key].Value,
                IsOriginal = true
            }));
            Languages = Enum.GetValues(typeof(Language)).Cast<Language>().ToList();
        }

        public BindableCollection<ConfigParameter> Parameters { get; private set; }

        public System.Collections.Generic.List<Language> Languages { get; private set; }

        public Language SelectedLanguage
        {
            get
            {
                Language language;
                return Enum.TryParse(Parameters.Single(o => o.Key == "Language").Value, out language) ? language : Language.Ukraine;
            }
            set { Set("Language", value.ToString()); }
        }

        public void Set(string key, string value)
        {
            var parameter = Parameters.Single(o => o.Key == key);
            parameter.IsOriginal = parameter.Value == value;
            parameter.Value = value;
        }

        /// <summary>
        /// Writes the settings into the program's config file (in full: Mono's "modified" save
        /// drops unchanged settings) and reloads them, CryptoCore's PKI context too; an empty value removes the setting.
        /// </summary>
        public void Save()
        {
            var settings = _configuration.AppSettings.Settings;
            foreach (var parameter in Parameters)
            {
                settings.Remove(parameter.Key);
                if (!string.IsNullOrEmpty(parameter.Value))
                    settings.Add(parameter.Key, parameter.Value);
                parameter.IsOriginal = true;
            }
            _configuration.Save(ConfigurationSaveMode.Full);
            ConfigurationManager.RefreshSection("appSettings");
            CryptoCore.Instance.ResetContext();
        }
    }
}
