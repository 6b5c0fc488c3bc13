/*
 * Keeps an in-memory list of licenses read from the configured directory, loaded lazily on the
 * first access to License, and derives aggregate limits from that list. Every change on disk is
 * followed by a full reload, so the list and limits match the directory: saving bytes, downloading
 * from the license service and deleting a file. Validation starts at an index the caller
 * remembers, so a license that matched before is tried first.
 */
namespace BraneDor.Core.Service.License
{
    #region USING

    using System.IO;
    using System;

    using BraneDor.Licensing;
    using BraneDor.Licensing.Enum;

    using BraneDor.SignaturePolicy;

    using BraneDor.Core.Utilities;
    using System.Collections.Generic;
    using System.Linq;

    #endregion

    internal static class LicenseManager
    {
        private static List<LicenseHelper> _license = null;

        public static List<LicenseHelper> License
        {
            get
            {
                if (_license == null) 
                    LoadLicence();

                return _license;
            }
        }
        
        /// <summary>
        /// Until a load has run, these getters return fixed defaults: Open, 32 and 1000000000.
        /// Reading them does not trigger the load; only License does.
        /// </summary>
        private static EPacketMode _packetMode;
        public static EPacketMode PacketMode
        {
            get
            {
                if (!_loaded)
                    return EPacketMode.Open;

                return _packetMode;
            }
        }

        private static Int32 _threadCountLimit = 0;
        public static int ThreadCountLimit
        {
            get
            {
                if (!_loaded)
                    return 32;

                return _threadCountLimit;
            }
        }

        private static Int32 _documentCountLimit = 0;
        public static int DocumentCountLimit
        {
            get
            {
                if (!_loaded)
                    return 1000000000;

                return _documentCountLimit;
            }
        }

        private static bool _loaded = false;

        public static void ReloadLicense()
        {
            LoadLicence();
        }

        private static void LoadLicence()
        {
            _license = LicenseHelper.LoadLicense(LicenseConfiguration.Default.LicenseDirectory, LicenseConfiguration.Default.LicenseExtension, LicenseConfiguration.Default.Verify);

            // Aggregates are reset before the fold so a reload never keeps a larger value from a
            // removed license. Each aggregate is the maximum over all licenses, with the packet
            // mode compared by its integer value; for example, limits 4 and 16 give 16. With no
            // licenses, all three stay at zero or default, yet _loaded still becomes true.
            _packetMode = default(EPacketMode);
            _threadCountLimit = 0;
            _documentCountLimit = 0;
            
            foreach (var license in _license)
            {
                _packetMode = (EPacketMode)Math.Max((int)_packetMode, (int)license.PacketMode);
                _threadCountLimit = Math.Max(_threadCountLimit, license.ThreadCountLimit);
                _documentCountLimit = Math.Max(_documentCountLimit, license.DocumentCountLimit);
            }

            _loaded = true;
        }

        /// <summary>
        /// Yields the remembered index first when it is in range, then the rest from last to first.
        /// For 3 licenses and index 1 the order is 1, 2, 0; for index -1 it is 2, 1, 0.
        /// </summary>
        private static IEnumerable<int> AcrossLicense(int index)
        {
            if (index >= 0 && index < License.Count)
                yield return index;

            for (int i = License.Count - 1; i >= 0; i--)
            {
                if (i == index) continue;

                yield return i;
            }
        }

        public static bool ValidLicense(string serial, string edrpou, string drfo, DateTime time, ISignaturePolicy policy, ReceiveGoodLicenseDelegate goodLicense, ref int index)
        {
            bool result = false;

            foreach (int i in AcrossLicense(index))
            {
                if (License[i].ValidLicense(serial, edrpou, drfo, time, policy))
                {
                    index = i;

                    // Without a callback, the first match ends the search. With one, every
                    // matching license is passed to it, and index ends as the last match in the
                    // walk order.
                    if (goodLicense == null) return true;
                    goodLicense(License[i]);
                    result = true;
                }
            }

            return result;
        }

        public static void LoadLicense(string serial, string drfo, string edrpou)
        {
            LicenseServiceHelper serviceHelper = new LicenseServiceHelper(LicenseConfiguration.Default.LicenseUrl);

            byte[][] userLicenses = serviceHelper.LoadLicenseByCert(serial, drfo, edrpou);

            // Each downloaded license is saved without a reload, then one reload picks them all
            // up.
            foreach (var license in userLicenses)
                SaveLicense(license, false);

            LoadLicence();
        }

        public static bool SaveLicense(byte[] bytes, bool reload = true)
        {
            DirectoryInfo dir = new DirectoryInfo(LicenseConfiguration.Default.LicenseDirectory);

            var existedLicenses = dir.GetFiles();

            // Bytes equal to any existing file in the directory are rejected with false, so the
            // same license is never stored twice.
            foreach (var licenseFile in existedLicenses)
            {
                byte[] existedLicense = licenseFile.ReadAllBytes();

                if (bytes.SequenceEqual(existedLicense)) return false;
            }

            // The new file gets a 32-character hexadecimal GUID name.
            FileInfo file = new FileInfo(Path.Combine(LicenseConfiguration.Default.LicenseDirectory, Guid.NewGuid().ToString("N")));
            file.WriteAllBytes(bytes);
            if (reload) LoadLicence();
            return true;
        }

        public static bool DeleteLicense(LicenseHelper license)
        {
            // Any exception from deleting the file or from the reload yields false, even when the
            // file was already removed.
            try
            {
                license.File.Delete();
                LoadLicence();
            }
            catch
            {
                return false;
            }
            
            return true;
        }
    }
}
