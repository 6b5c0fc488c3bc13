/*
 * Describes the key a crypto service works with: provider, device and device type, PIN and
 * password with their PinHashed and PasswordHashed flags, timestamp key settings, certificate and
 * a BadKey flag, plus SaveTo for persisting it to a path.
 */
using System;
using BraneDor.Certificate;

namespace BraneDor.Crypto
{
    public interface ICryptoKeyParameters
    {
        Guid CryptoServiceId { get; set; }

        int ProviderId { get; set; }

        string ProviderName { get; set; }

        int DeviceIndex { get; set; }

        string DeviceName { get; set; }

        int DeviceTypeIndex { get; set; }

        string DeviceTypeName { get; set; }

        bool DeviceNeedPin { get; set; }

        string PublicKeyId { get; set; }

        string Pin { get; set; }

        bool PinHashed { get; set; }

        string Password { get; set; }

        bool PasswordHashed { get; set; }

        StampConfig Stamp { get; set; }

        ICertificateInfo CertificateInfo { get; set; }

        bool BadKey { get; set; }

        void SaveTo(string path);

    }

}
