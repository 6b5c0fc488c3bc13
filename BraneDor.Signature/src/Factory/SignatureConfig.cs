/*
 * Tracks which signature entry is currently selected, alongside the id-to-type map built from the
 * entries. Each getter calls SignatureInit when its own cache looks unset. SignatureInit fills
 * only the caches that are still unset, in this order: default id, entries, map. The selection
 * applies to the whole process. Configuration falls back to the entry with the default id whenever
 * the selection is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BraneDor.Factory;
using BraneDor.Signature.Configuration;

namespace BraneDor.Signature.Factory
{
    /// <summary>
    /// Lazily loads and caches signature settings from IBraneDor.dll.config in static fields shared
    /// by every caller.
    /// </summary>
    internal static class SignatureConfig
    {
        private static IEnumerable<SignatureElement> _config;
        private static SignatureElement _currentSignature;
        private static string _defaultSignature;
        private static Dictionary<Guid, string> _signatureCollection;

        private static void SignatureInit()
        {
            if (_defaultSignature.IsNullOrEmpty())
            {
                _defaultSignature = BraneDorConfiguration.LoadAppSettings("IBraneDor.dll.config").Settings["Signature"].Value;
            }
            if (_config.IsNullOrEmpty())
            {
                _config =
                    ((SignaturesSection)
                     BraneDorConfiguration.LoadConfiguratonSection("IBraneDor.dll.config", "Signatures")).Elements.
                        GetElements();
            }
            if (_signatureCollection.IsNullOrEmpty())
            {
                // Throws FormatException if any id is not a GUID, or ArgumentException if two
                // entries share an id.
                _signatureCollection = _config.ToDictionary(o => Guid.Parse(o.Id), v => v.Type);
            }
        }

        internal static Dictionary<Guid, string> Collection
        {
            get
            {
                if (_signatureCollection.IsNullOrEmpty())
                {
                    SignatureInit();
                }
                return _signatureCollection;
            }
        }

        internal static Guid DefaultId
        {
            get
            {
                if (_defaultSignature.IsNullOrEmpty())
                {
                    SignatureInit();
                }
                // The default is parsed on every read, so a default that is not GUID text throws
                // FormatException here.
                return Guid.Parse(_defaultSignature);
            }
        }

        internal static SignatureElement Configuration
        {
            get
            {
                if (_config.IsNullOrEmpty())
                {
                    SignatureInit();
                }
                // Ids are compared as parsed GUIDs here, so case and braces don't matter. The
                // result is null when no entry has the default id.
                return _currentSignature ?? (_currentSignature = _config.FirstOrDefault(o => Guid.Parse(o.Id) == Guid.Parse(_defaultSignature)));
            }
        }

        internal static void SetConfiguration(Guid policyId)
        {
            if (_config.IsNullOrEmpty())
            {
                SignatureInit();
            }
            // Unlike Configuration, this compares lowercase text against the hyphenated
            // Guid.ToString form. An unknown id stores null, so the next Configuration read
            // selects the default entry again.
            _currentSignature = _config.FirstOrDefault(o => o.Id.ToLower() == policyId.ToString().ToLower());
        }
    }
}
