/*
 * Reads the crypto service list from CryptoServiceConfig and builds the active ICryptoService.
 * Lookups filter the configured service elements by transform, default certificate or issuer
 * serial number, and map them to provider infos or certificate storage paths. NewInstance keeps
 * one static service and reuses it while its Type and Assembly match the current configuration.
 * The Guid overloads switch the current configuration only for the creation and then reset it to
 * the default. ReloadSection drops the cached service and reloads the section, so the next
 * NewInstance builds a new one.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Xml.Serialization;
using BraneDor.Crypto;
using BraneDor.Crypto.Configuration;
using BraneDor.Crypto.Enum;
using BraneDor.Factory;
using BraneDor.Certificate;
using BraneDor.Configuration;

namespace BraneDor.Crypto.Factory
{
    public class CryptoFactory : FactoryBase<ICryptoService>
    {        
        /// <summary>
        /// Shared by every caller of the factory; NewInstance replaces it whenever the current
        /// configuration names a different Type or Assembly.
        /// </summary>
        private static ICryptoService cryptoService;

        public static Guid DefaultCryptoServiceId 
        {
            get { return CryptoServiceConfig.DefaultId; }
        }

        public static CryptoServiceElement GetDefaultCryptoService
        {
            get { return CryptoServiceConfig.Configuration; }
        }

        public static IEnumerable<CryptoProviderInfo> GetCryptoProviders(ECryptoTransform transform = ECryptoTransform.Signed)
        {
            var culture = Thread.CurrentThread.CurrentUICulture;

            var infos = new List<CryptoProviderInfo>();

            // For Encrypted, only services bound to the default certificate are listed; Signed and
            // the other values keep every element that passes the transform filter.
            var configurations = transform == ECryptoTransform.Encrypted ?
                GetCryptoServiceElements(transform).Where(o => Guid.Parse(o.Certificate.Id) == CryptoServiceConfig.DefaultCertificateId).ToList() :
                GetCryptoServiceElements(transform).ToList();

            infos.AddRange(configurations.Select(o => new CryptoProviderInfo
            {
                CryptoServiceId = Guid.Parse(o.Id),
                Index = CryptoServiceConfig.Config.ToList().IndexOf(o),
                Name = o.Name,
                LocalizeText = o.Localization.GetElement(culture.Name).Value
            }));

            return infos;
        }

        private static IEnumerable<CryptoServiceElement> GetCryptoServiceElements(ECryptoTransform transform)
        {
            // TRANSFORM, NONE and any undeclared value return the whole list; the Where results
            // are lazy, so they are evaluated only when callers enumerate them.
            switch (transform)
            {                    
                case ECryptoTransform.Signed:
                    return CryptoServiceConfig.Config.Where(o => o.Signed);
                case ECryptoTransform.Encrypted:
                    return CryptoServiceConfig.Config.Where(o => o.Encrypted);
                default:
                    return CryptoServiceConfig.Config;
            }
        }

        public static string GetCertStorageByCertificate(ICertificateInfo certificate)
        {
            var issuer = certificate.IssuerSerialNumber;
            if (issuer.IsNullOrEmpty())
            {
                return string.Empty;
            }

            // Issuer serial numbers are compared case-insensitively by lowering both sides; the
            // first element that lists the issuer wins.
            var cfg = CryptoServiceConfig.Config.FirstOrDefault(o => o.IssuerSerialNumbers.Cast<IssuerSerialNumberElement>().Any(i => i.Value.ToLower() == issuer.ToLower()));

            // With no matching element it falls back to the storage of the element whose Id equals
            // DefaultId, so that element must exist.
            var value = cfg == null ? CryptoServiceConfig.Config.FirstOrDefault(o => Guid.Parse(o.Id) == CryptoServiceConfig.DefaultId).CryptoContext.CertificatesStorage.Storage : cfg.CryptoContext.CertificatesStorage.Storage;

            return value;
        }

        public static IEnumerable<DirectoryInfo> GetCertStorageCollection(ECryptoTransform transform = ECryptoTransform.Encrypted)
        {
            var configurations = GetCryptoServiceElements(transform).Where(o => Guid.Parse(o.Certificate.Id) == CryptoServiceConfig.DefaultCertificateId).ToList();

            // Duplicate paths are removed by exact string comparison before each one becomes a
            // DirectoryInfo, which does not require the directory to exist.
            var providers = configurations.Select(o => o.CryptoContext.CertificatesStorage.Storage).Distinct();


            var collection = providers.Select(o => new DirectoryInfo(o)).ToList();

            return collection;
        }

        public static SettingsSection Settings
        {
            get { return CryptoServiceConfig.Settings; }
        }

        public static CryptoServiceElement GetCryptoService(Guid id) 
        {
            return CryptoServiceConfig.Config.FirstOrDefault(o => Guid.Parse(o.Id) == id);
        }
        
        public static ICryptoService NewInstance()
        {
            Logger.WriteInfo("ICryptoService NewInstance");
            // Reuse only needs Type and Assembly to match, so a cached service keeps its earlier
            // Configuration when another element names the same implementation.
            if (cryptoService != null && 
               (cryptoService.Configuration.Type == CryptoServiceConfig.Configuration.Type && 
                cryptoService.Configuration.Assembly == CryptoServiceConfig.Configuration.Assembly))
            {
                return cryptoService;
            }
            cryptoService = NewInstance(CryptoServiceConfig.Configuration.Type, CryptoServiceConfig.Configuration.Assembly);
            // Configuration and proxy settings are assigned before Initialize, so both are in
            // place when it runs.
            cryptoService.Configuration = CryptoServiceConfig.Configuration;
            cryptoService.ProxySettings = new ProxySettings(CryptoServiceConfig.Settings);
            cryptoService.Initialize();
            Logger.WriteInfo("ICryptoService Initialize");
            return cryptoService;
        }

        public static ICryptoService NewInstance(Guid cryptoServiceId)
        {
            try
            {
                // The selection lasts only for this call: finally resets it to DefaultId, not to
                // any earlier selection, even when creation throws.
                CryptoServiceConfig.SetConfiguration(cryptoServiceId);
                return NewInstance();
            }
            finally
            {
                CryptoServiceConfig.SetConfiguration(CryptoServiceConfig.DefaultId);
            }
        }

        public static ICryptoService NewInstance(ICryptoService value, Guid cryptoServiceId)
        {
            if (value == null)
            {
                // Guid.Empty means the default service.
                return cryptoServiceId == Guid.Empty ? NewInstance() : NewInstance(cryptoServiceId);
            }
            
            var config = CryptoServiceConfig.Config.FirstOrDefault(o => Guid.Parse(o.Id) == cryptoServiceId);
            // An unknown id keeps the given service.
            if (config == null) { return value; }

            // A new service is built only when the implementation differs; the same Type and
            // Assembly return value unchanged, even for another id.
            if (value.Configuration.Type != config.Type ||
                value.Configuration.Assembly != config.Assembly)
            {
                return NewInstance(Guid.Parse(config.Id));
            }
            return value;
        }

        public static void SaveConfiguration()
        {
            CryptoServiceConfig.SaveConfiguration();
        }

        public static bool TryReadWrite()
        {
            try
            {
                // Opening the config file for read and write only probes access; any exception,
                // such as a missing or locked file, yields false.
                var configStr = BraneDorConfiguration.LoadExeConfigurationFileMap("IBraneDor.dll.config").ExeConfigFilename;
                using (var fileStream = new FileStream(configStr, FileMode.Open, FileAccess.ReadWrite)) {fileStream.Close();}
                return true;
            }
            catch
            {
                return false;
            }
        }
 
        public static void ReloadSection()
        {
            // Cleared first so the next NewInstance cannot reuse a service built from the old
            // section.
            cryptoService = null;
            CryptoServiceConfig.ReloadSection();
        }
    }

}
