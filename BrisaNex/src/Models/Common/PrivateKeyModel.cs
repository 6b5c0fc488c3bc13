using System;
using System.Collections.Generic;
using System.Linq;
using BrisaNex.CryptoLibrary;
using BrisaNex.Infrastructure.Helpers;
using BrisaNex.LocalConverters;
using BrisaNex.Properties;
using PelleNia;

namespace BrisaNex.Models.Common
{
    /// <summary>
    /// The places of private keys: the file system and the key media (PKCS#11 tokens, the
    /// folders <KeyMedia.Folder>/<type>/<device> that hold Key-6.dat).
    /// </summary>
    public class PrivateKeyModel
    {
        /// <summary>
        /// The file system: the key is a file in a folder the page asks for.
        /// </summary>
        public static readonly Device FileSystem = new Device { DeviceTypeId = -1, DeviceId = -1, DeviceTypeDescription = "Файлова система" };

        /// <summary>
        /// The key media that hold a key, and with blank also those that do not yet. Each holds the
        /// key as a file in its folder (the DeviceName), so IsPkcs11 stays false: the key wizard
        /// makes the key in memory, refuses a medium whose folder has a key file, and writes it once.
        /// </summary>
        public IEnumerable<Device> GetDevices(bool blank)
        {
            var devices = CryptoCore.Instance.GetDevices(blank).Value ?? new List<Tuple<int, int>>();
            return devices.Select(o => new Device
            {
                DeviceTypeId = o.Item1,
                DeviceId = o.Item2,
                DeviceName = KeyMedia.GetDevicePath(o.Item1, o.Item2),
                DeviceTypeDescription = "PKCS#11"
            }).ToList();
        }

        /// <summary>
        /// Deletes the key on the medium once the password opens it. A wrong password, a medium
        /// without a key or a failed deletion is shown to the user and gives false.
        /// </summary>
        public bool DeleteKey(Device device, string password)
        {
            var result = CryptoCore.Instance.DeletePrivateKey(device.DeviceTypeId, device.DeviceId, null, password);
            if (string.IsNullOrEmpty(result.ErrKey))
                return true;

            OblaNoErrorCode code;
            WpfMessageHelper.ShowError(Resources.Error, Enum.TryParse(result.ErrKey, out code)
                ? new OblaNoException(code, result.ErrMessage).ToMsgResource() : result.ErrMessage);
            return false;
        }
    }
}
