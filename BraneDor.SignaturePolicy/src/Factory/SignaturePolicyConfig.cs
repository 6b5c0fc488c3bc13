/*
 * Lazily loads signature policy settings from IBraneDor.dll.config into static fields shared by
 * every factory: the default policy id from app settings, the policy elements from the
 * SignaturePolicies section, and a Guid-to-Type dictionary built from them. Each accessor runs
 * initialisation when IsNullOrEmpty reports its own field unset. Configuration caches the active
 * policy until SetConfiguration replaces it.
 */
using BraneDor.Factory;
using BraneDor.SignaturePolicy.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BraneDor.SignaturePolicy.Factory
{
    internal static class SignaturePolicyConfig
    {
        private static IEnumerable<SignaturePolicyElement> _config;

        private static SignaturePolicyElement _currentPolicy;

        private static string _defaultPolicy;

        private static Dictionary<Guid, string> _policyCollection;

        /// <summary>
        /// Import policy settings
        /// </summary>
        private static void SignaturePolicyInit()
        {
            // Each of the three fields is filled only while still unset, so repeated calls do not
            // reload settings already present.
            if (_defaultPolicy.IsNullOrEmpty())
                _defaultPolicy = BraneDorConfiguration.LoadAppSettings("IBraneDor.dll.config").Settings["SignaturePolicy"].Value;

            if (_config.IsNullOrEmpty())
            {
                var configurationSection = (SignaturePoliciesSection)BraneDorConfiguration.LoadConfiguratonSection("IBraneDor.dll.config", "SignaturePolicies");

                _config = configurationSection.Elements.GetElements();
            }

            // ToDictionary throws if two policies share an id, and Guid.Parse throws on an id that
            // is not a GUID.
            if (_policyCollection.IsNullOrEmpty())
                _policyCollection = _config
                    .ToDictionary(o => Guid.Parse(o.Id), v => v.Type);
        }

        internal static Dictionary<Guid, string> Collection
        {
            get
            {
                if (_policyCollection.IsNullOrEmpty())
                    SignaturePolicyInit();

                return _policyCollection;
            }
        }

        internal static Guid DefaultId
        {
            get
            {
                if (_defaultPolicy.IsNullOrEmpty())
                    SignaturePolicyInit();

                return Guid.Parse(_defaultPolicy);
            }
        }

        internal static SignaturePolicyElement Configuration
        {
            get
            {
                if (_config.IsNullOrEmpty())
                    SignaturePolicyInit();

                // A policy is cached only when found. With no match the expression yields null,
                // and the lookup runs again on the next read.
                return _currentPolicy ?? (_currentPolicy = _config.FirstOrDefault(o => Guid.Parse(o.Id) == Guid.Parse(_defaultPolicy)));
            }
        }

        internal static void SetConfiguration(Guid policyId)
        {
            if (_config.IsNullOrEmpty())
                SignaturePolicyInit();

            // An unknown id sets _currentPolicy to null, so the next Configuration read falls back
            // to the default policy.
            _currentPolicy = _config.FirstOrDefault(o => o.Id.ToLower() == policyId.ToString().ToLower());
        }
    }
}
