using System;
using System.Collections.Generic;
using System.IO;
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
        /// The key media that hold a key, and with blank also those that do not yet.
        /// </summary>
        public IEnumerable<Device> GetDevices(bool blank)
        {
            var devices = new List<Device>();
            if (!Directory.Exists(KeyMedia.Folder))
                return devices;

            foreach (var typeFolder in Directory.GetDirectories(KeyMedia.Folder))
            {
                int typeId;
                if (!int.TryParse(Path.GetFileName(typeFolder), out typeId))
                    continue;

                foreach (var deviceFolder in Directory.GetDirectories(typeFolder))
                {
                    int deviceId;
                    if (int.TryParse(Path.GetFileName(deviceFolder), out deviceId) &&
                        (blank || File.Exists(Path.Combine(deviceFolder, KeyMedia.KeyFileName))))
                        devices.Add(new Device
                        {
                            DeviceTypeId = typeId,
                            DeviceId = deviceId,
                            DeviceName = KeyMedia.GetDevicePath(typeId, deviceId),
                            DeviceTypeDescription = "PKCS#11",
                            IsPkcs11 = true
                        });
                }
            }

            return devices;
        }

        /// <summary>
        /// Deletes the key on the medium once the password opens it. A wrong password, a medium
        /// without a key or a failed deletion is shown to the user and gives false.
        /// </summary>
        public bool DeleteKey(Device device, string password)
        {
            try
            {
                using (var carriers = new CKeyCarriers())
                    carriers.ChangeKeyPassword(device.DeviceTypeId, device.DeviceId, null, password, password, true);
                File.Delete(Path.Combine(KeyMedia.GetDevicePath(device.DeviceTypeId, device.DeviceId), KeyMedia.KeyFileName));
                return true;
            }
            catch (OblaNoException ex)
            {
                WpfMessageHelper.ShowError(Resources.Error, ex.ToMsgResource());
            }
            catch (Exception ex)
            {
                WpfMessageHelper.ShowError(Resources.Error, ex.Message);
            }

            return false;
        }
    }
}
