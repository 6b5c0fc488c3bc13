// Stand-in for key media: PKCS#11 tokens and the other key carriers that the native engine
// reaches. Each device is a folder (<Folder>/<device type>/<device>) that holds the key file
// Key-6.dat; there is no token, PIN or hardware behind it.
using System;
using System.Configuration;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PelleNia
{
    public static class KeyMedia
    {
        public const string KeyFileName = "Key-6.dat";

        private static string _folder;

        /// <summary>
        /// The root of the devices: the KeyMediaFolder setting, else BrisaNex/KeyMedia under the
        /// local application data.
        /// </summary>
        public static string Folder
        {
            get
            {
                return _folder ?? (_folder = ConfigurationManager.AppSettings["KeyMediaFolder"]
                    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BrisaNex", "KeyMedia"));
            }
            set { _folder = value; }
        }

        public static string GetDevicePath(int typeIndex, int devIndex)
        {
            return Path.Combine(Folder, typeIndex.ToString(), devIndex.ToString());
        }

        /// <summary>
        /// The devices that hold a key file (with blank, also those that do not yet), as (device
        /// type, device) pairs.
        /// </summary>
        internal static IList<Tuple<int, int>> GetDevices(bool blank)
        {
            var result = new List<Tuple<int, int>>();
            if (!Directory.Exists(Folder))
                return result;

            foreach (var type in Directory.GetDirectories(Folder))
            {
                foreach (var device in Directory.GetDirectories(type).Where(o => blank || File.Exists(Path.Combine(o, KeyFileName))))
                {
                    int typeIndex, devIndex;
                    if (int.TryParse(Path.GetFileName(type), out typeIndex) && int.TryParse(Path.GetFileName(device), out devIndex))
                        result.Add(Tuple.Create(typeIndex, devIndex));
                }
            }
            return result;
        }

        /// <summary>
        /// Writes the key file on the device; a device that already holds one refuses.
        /// </summary>
        internal static void Write(int typeIndex, int devIndex, byte[] keyFile)
        {
            var path = KeyFile(typeIndex, devIndex);
            if (File.Exists(path))
                throw new OblaNoException(OblaNoErrorCode.ECE_AddFileEntryFailed);

            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, keyFile);
        }

        internal static byte[] Read(int typeIndex, int devIndex)
        {
            return File.ReadAllBytes(ExistingKeyFile(typeIndex, devIndex));
        }

        internal static void Delete(int typeIndex, int devIndex)
        {
            File.Delete(ExistingKeyFile(typeIndex, devIndex));
        }

        internal static void Replace(int typeIndex, int devIndex, byte[] keyFile)
        {
            File.WriteAllBytes(ExistingKeyFile(typeIndex, devIndex), keyFile);
        }

        private static string KeyFile(int typeIndex, int devIndex)
        {
            return Path.Combine(GetDevicePath(typeIndex, devIndex), KeyFileName);
        }

        /// <summary>
        /// The key file of the device; a device without one gives ECE_KeyMediaNotFound.
        /// </summary>
        private static string ExistingKeyFile(int typeIndex, int devIndex)
        {
            var path = KeyFile(typeIndex, devIndex);
            if (!File.Exists(path))
                throw new OblaNoException(OblaNoErrorCode.ECE_KeyMediaNotFound);

            return path;
        }
    }
}
