/*
 * Lazily loads certificate settings from "IBraneDor.dll.config" and caches them in statics shared
 * by every caller: the default id from app settings, the entries of the "Certificates" section,
 * and a Guid-to-type map built from those entries. Each getter calls CertificateInit while its own
 * cache is unset, and CertificateInit fills only the caches that are still unset. SetConfiguration
 * replaces the selected entry that Configuration returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BraneDor.Factory;
using BraneDor.Extensions;
using BraneDor.Certificate.Configuration;

namespace BraneDor.Certificate.Factory
{
    internal static class CertificateConfig
    {
        #region Fields and Properties

        static IEnumerable<CertificateElement> _config = null;
        static CertificateElement _currentCertificate = null;
        static string _defaultCertificate = null;
        static Dictionary<Guid, string> _certCollection = null;

        #endregion

        #region Private Methods

        private static void CertificateInit()
        {
            if (_defaultCertificate.IsNullOrEmpty())
                _defaultCertificate = BraneDorConfiguration.LoadAppSettings("IBraneDor.dll.config").Settings["Certificate"].Value;

            if (_config.IsNullOrEmpty())
                _config =
                    ((CertificatesSection)BraneDorConfiguration.LoadConfiguratonSection("IBraneDor.dll.config", "Certificates")).Elements.GetElements();

            // Guid.Parse throws on an id that is not a Guid, and ToDictionary throws when two
            // entries share the same id.
            if (_certCollection.IsNullOrEmpty())
                _certCollection =
                    _config.ToDictionary(o => Guid.Parse(o.Id),
                                             v => v.Type);
        }

        #endregion

        #region Internal Properties

        internal static Dictionary<Guid, string> Collection
        {
            get
            {
                if (_certCollection.IsNullOrEmpty())
                    CertificateInit();
                return _certCollection;
            }
        }

        internal static Guid DefaultId
        {
            get
            {
                if (_defaultCertificate.IsNullOrEmpty())
                    CertificateInit();
                return Guid.Parse(_defaultCertificate);
            }
        }

        internal static CertificateElement Configuration
        {
            get
            {
                if (_config.IsNullOrEmpty())
                    CertificateInit();
                // Ids are compared as parsed Guids, so letter case and braces don't matter; a null
                // match is stored, so the search runs again on the next call.
                return _currentCertificate ?? (_currentCertificate = _config.FirstOrDefault(o => Guid.Parse(o.Id) == Guid.Parse(_defaultCertificate)));
            }
        }

        #endregion

        #region Internal Methods

        internal static void SetConfiguration(Guid policyId)
        {
            if (_config.IsNullOrEmpty())
                CertificateInit();

            // Matches lowercase strings against Guid.ToString()'s hyphenated form; when nothing
            // matches, null is stored and Configuration falls back to the default entry.
            _currentCertificate = _config.FirstOrDefault(o => o.Id.ToLower() == policyId.ToString().ToLower());
        }

        #endregion
    }
}
