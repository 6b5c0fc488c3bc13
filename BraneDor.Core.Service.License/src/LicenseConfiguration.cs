/*
 * Exposes the static LicenseManager through the ILicenseProxy interface by forwarding each call to
 * it. It also holds the shared ILicenseConfiguration that LicenseManager reads for the license
 * directory, file extension, verification setting and service URL. Default must be assigned, here
 * by the public constructor, before any call that loads, saves or downloads licenses.
 */
namespace BraneDor.Core.Service.License
{
    #region USING

    using System;
    using System.Collections.Generic;

    using BraneDor.Licensing;
    using BraneDor.Licensing.Enum;
    using System.Security.Cryptography.X509Certificates;
    using BraneDor.SignaturePolicy;
    using BraneDor.Core.Utilities;
    using BraneDor.Core.Service.Interface;

    #endregion

    public class LicenseConfiguration : ILicenseProxy
    {
        private LicenseConfiguration()
        {
        }

        /// <summary>
        /// Writes the static Default, so constructing a second instance replaces the configuration
        /// seen by every instance and by LicenseManager.
        /// </summary>
        public LicenseConfiguration(ILicenseConfiguration licenseConfiguration)
        {
            Default = licenseConfiguration;
        }

        public static ILicenseConfiguration Default { get; set; }

        /// <summary>
        /// Until a license load has run, LicenseManager reports EPacketMode.Open here.
        /// </summary>
        public EPacketMode PacketMode
        {
            get
            {
                return LicenseManager.PacketMode;
            }
        }

        public ILicenseServiceHelper GetLicenseServiceHelper(string licenseUrl)
        {
            return new LicenseServiceHelper(licenseUrl);
        }

        public bool ValidLicense(string serial, string edrpou, string drfo, DateTime time, ISignaturePolicy policy, ReceiveGoodLicenseDelegate goodLicense, ref int licenseIndex)
        {
            return LicenseManager.ValidLicense(serial, edrpou, drfo, time, policy, goodLicense, ref licenseIndex);
        }

        public string Hash(ISignaturePolicy policy)
        {
            return LicenseHelper.GetHash(policy, "sha256");
        }

        public void LoadLicense(string serial, string drfo, string edrpou)
        {
            LicenseManager.LoadLicense(serial, drfo, edrpou);
        }

        public bool DeleteLicense(LicenseHelper license)
        {
            return LicenseManager.DeleteLicense(license);
        }

        public bool SaveLicense(byte[] data, bool reload)
        {
            return LicenseManager.SaveLicense(data, reload);
        }

        /// <summary>
        /// With withReload false the cached list is returned, and that list is still loaded from
        /// disk on its first access.
        /// </summary>
        public List<LicenseHelper> ReloadLicense(bool withReload)
        {
            if (withReload) LicenseManager.ReloadLicense();

            return LicenseManager.License;
        }
    }
}
