namespace BraneDor.Crypto
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using BraneDor.Certificate;
    using BraneDor.Certificate.Enum;
    using BraneDor.Certificate.Factory;
    using BraneDor.Core;
    using BraneDor.Crypto.Enum;
    using BraneDor.Encription;
    using BrisaNex.CryptoLibrary;
    using PelleNia;

    /// <summary>
    /// The crypto provider of the BraneDor libraries over BrisaNex's CryptoCore: GOST 34.311 hashes,
    /// DSTU 4145 signatures as CMS SignedData (which carry the signer's certificate and signing
    /// time), envelopes, the certificate store and password protection. A device names where the
    /// key is: a folder (its DeviceName) holding Key-6.dat, or a key medium (DeviceTypeIndex,
    /// DeviceIndex); its Password opens the key.
    /// </summary>
    public class CryptoCoreService : CryptoServiceCore
    {
        private static readonly CryptoCore Core = CryptoCore.Instance;

        private bool _initialized;

        private string _lastError;

        public override bool Initialized
        {
            get { return _initialized; }
        }

        public override ICryptoService NewInstance()
        {
            return new CryptoCoreService { Name = Name, Configuration = Configuration, ProxySettings = ProxySettings };
        }

        public override void Initialize()
        {
            Core.Created();
            _initialized = true;
        }

        public override string GetLastError()
        {
            return _lastError;
        }

        public override string GetVersion()
        {
            return typeof(CryptoCore).Assembly.GetName().Version.ToString();
        }

        public override IEnumerable<CryptoProviderInfo> GetCryptoProviders()
        {
            var localization = Configuration.Localization.GetElement(CultureInfo.CurrentUICulture.Name);
            yield return new CryptoProviderInfo
            {
                CryptoServiceId = Guid.Parse(Configuration.Id),
                Index = 0,
                Name = Configuration.Name,
                LocalizeText = localization != null ? localization.Value : Configuration.Name
            };
        }

        /// <summary>
        /// The key media that hold a key; without ignoreDisk also the ready removable drives.
        /// </summary>
        public override IEnumerable<ICryptoKeyParameters> GetDevices(int provider, bool ignoreDisk = false)
        {
            var devices = Result(Core.GetDevices(false)).Select(o => (ICryptoKeyParameters)new SignConfig
            {
                DeviceTypeIndex = o.Item1,
                DeviceIndex = o.Item2,
                DeviceName = KeyMedia.GetDevicePath(o.Item1, o.Item2),
                ProviderId = provider,
                ProviderName = Name,
                CryptoServiceId = Configuration == null ? Guid.Empty : Guid.Parse(Configuration.Id)
            }).ToList();
            if (!ignoreDisk)
            {
                devices.AddRange(DriveInfo.GetDrives().Where(o => o.IsReady && o.DriveType == DriveType.Removable)
                    .Select(o => (ICryptoKeyParameters)new SignConfig { DeviceName = o.Name, DeviceIndex = -1, ProviderId = provider }));
            }
            return devices;
        }

        public override DateTime GetStampTime(string value, byte[] signature)
        {
            return StampTime(Result(Core.VerifyExternalSignature(value.UnicodeGetBytes(), signature, false, false)).First().TimeStamp);
        }

        public override DateTime GetStampTime(byte[] signature)
        {
            return StampTime(Signer(signature).TimeStamp);
        }

        /// <summary>
        /// GOST 34.311, with the S-box of the certificate when one is given (mode is not used: the
        /// provider has the one hash).
        /// </summary>
        public override byte[] HashData(Stream value, bool mode = false, byte[] certificate = null)
        {
            var data = value.ReadAllBytes();
            return Result(certificate == null ? Core.GetHash(data, null) : Core.GetHashOnCertificate(data, Result(Core.GetCertificateFromBinary(certificate))));
        }

        public override byte[] HashData(ICryptoKeyParameters device, byte[] value)
        {
            return Result(Core.GetHash(value, ReadKey(device)));
        }

        public override byte[] SignInternal(ICryptoKeyParameters device, byte[] value)
        {
            return Result(Core.SignInternal(value, ReadKey(device)));
        }

        /// <summary>
        /// The licence-file check: true, with the content, when the file is a valid signature whose
        /// signer's certificate passes the certificate check against the store, its chain followed to
        /// a CA whatever SkipCertChainVerification says; false otherwise.
        /// </summary>
        public override bool VerifyInternal(byte[] rawData, string extension, out byte[] data)
        {
            data = null;
            var result = Core.VerifyInternalSignature(rawData, true, true);
            if (result.Value == null || result.Value.Any(o => Core.CheckCertificate(o.Certificate, true).Value != true))
            {
                _lastError = result.ErrMessage;
                return false;
            }
            data = result.Value[0].Data;
            return true;
        }

        public override void VerifyInternal(byte[] value, out byte[] data, out ICertificateInfo certificate, out TimeStamp timeStamp)
        {
            var signer = Result(Core.VerifyInternalSignature(value, false, true)).First();
            data = signer.Data;
            certificate = ToCertificateInfo(signer.Certificate);
            timeStamp = ToTimeStamp(signer.TimeStamp);
        }

        public override byte[] SignHash(ICryptoKeyParameters device, byte[] value)
        {
            return Result(Core.SignHash(value, ReadKey(device)));
        }

        /// <summary>
        /// Hashes the data with the S-box of the signer's certificate, then checks the hash.
        /// </summary>
        public override void VerifyExternal(Stream value, byte[] signature, out ICertificateInfo certificate, out TimeStamp timeStamp)
        {
            VerifyHash(Result(Core.GetHashOnCertificate(value.ReadAllBytes(), Signer(signature).Certificate)), signature, out certificate, out timeStamp);
        }

        public override void VerifyHash(byte[] value, byte[] signature, out ICertificateInfo certificate, out TimeStamp timeStamp)
        {
            var signer = Result(Core.VerifyHash(value, signature, false)).First();
            certificate = ToCertificateInfo(signer.Certificate);
            timeStamp = ToTimeStamp(signer.TimeStamp);
        }

        public override ICertificateInfo GetCertificate(ICryptoKeyParameters config)
        {
            return GetCertificate(config, ECertUsageTypes.UsageSignature);
        }

        public override ICertificateInfo GetCertificate(ICryptoKeyParameters config, ECertUsageTypes usageType)
        {
            var certificate = IsCertificatePresent(config, usageType);
            if (certificate == null)
                throw new OblaNoException(OblaNoErrorCode.ECE_CertificateNotFound);
            return certificate;
        }

        public override object GetCertificate(byte[] rawData)
        {
            return ToCertificateInfo(Result(Core.GetCertificateFromBinary(rawData)));
        }

        public override ICertificateInfo GetCertificateFromSignature(byte[] signature)
        {
            return ToCertificateInfo(Signer(signature).Certificate);
        }

        /// <summary>
        /// The key's certificate for the usage (the encryption one for UsageEncription), or null.
        /// </summary>
        public override ICertificateInfo IsCertificatePresent(ICryptoKeyParameters config, ECertUsageTypes usageType)
        {
            var key = ReadKey(config);
            var certificate = usageType == ECertUsageTypes.UsageEncription ? key.EncryptionCertificate : key.SignCertificate;
            return certificate == null ? null : ToCertificateInfo(certificate);
        }

        /// <summary>
        /// Certificates come from a CA's CMP server, and none is set for this provider.
        /// </summary>
        public override void LoadCertificateCMP(ICryptoKeyParameters config)
        {
            throw new OblaNoException(OblaNoErrorCode.ECE_NoServerAddressSpecified);
        }

        public override void LoadCertificate(byte[] rawData)
        {
            Result(Core.ImportCertificates(rawData));
        }

        public override IEnumerable<ICertificateInfo> GetCertificates(ECertUsageTypes usageType, int providerId)
        {
            return Result(Core.GetCertificates((UsageTypes)(int)usageType, false)).Select(ToCertificateInfo).ToList();
        }

        /// <summary>
        /// Encrypts for the receivers; with a device the data is signed with its key first.
        /// </summary>
        public override Encryption Encrypt(Stream value, ICryptoKeyParameters device, IEnumerable<ICertificateInfo> recieverCertificates, EPrivacy privacy)
        {
            return new Encryption().NewInstance(EncryptData(value.ReadAllBytes(), device, recieverCertificates, device != null));
        }

        public override byte[] EncryptData(byte[] value, ICryptoKeyParameters device, IEnumerable<ICertificateInfo> recieverCertificates, bool withSign)
        {
            var receivers = recieverCertificates.Select(o => Result(Core.GetCertificateFromBinary(o.ToBytes()))).ToList();
            return Result(Core.EncryptData(value, receivers, withSign ? ReadKey(device) : null));
        }

        public override void Decrypt(Encryption value, ICryptoKeyParameters device, FileInfo outFile)
        {
            outFile.WriteAllBytes(Result(Core.DecryptData(value.ToBytes(), ReadKey(device))).Data);
        }

        public override byte[] DecryptData(byte[] value, ICryptoKeyParameters device, out ICertificateInfo certificate, out TimeStamp timeStamp)
        {
            var result = Result(Core.DecryptData(value, ReadKey(device)));
            certificate = result.Certificate == null ? null : ToCertificateInfo(result.Certificate);
            timeStamp = ToTimeStamp(result.TimeStamp);
            return result.Data;
        }

        public override byte[] Protect(byte[] bytes, string password)
        {
            return Result(Core.Protect(bytes, password));
        }

        public override byte[] Unprotect(byte[] bytes, string password)
        {
            return Result(Core.Unprotect(bytes, password));
        }

        /// <summary>
        /// The key of the device: Key-6.dat in the folder it names, else the key medium.
        /// </summary>
        private CPrivateKey ReadKey(ICryptoKeyParameters device)
        {
            if (device == null)
                throw new OblaNoException(OblaNoErrorCode.ECE_CannotOpenPrivKey);
            if (!string.IsNullOrEmpty(device.DeviceName) && Directory.Exists(device.DeviceName))
                return Result(Core.ReadPrivateKey(File.ReadAllBytes(Path.Combine(device.DeviceName, KeyMedia.KeyFileName)), device.Password));
            return Result(Core.ReadPrivateKeyFromDevice(device.DeviceTypeIndex, device.DeviceIndex, device.Pin, device.Password));
        }

        /// <summary>
        /// The first signer of a signature, read without checking it.
        /// </summary>
        private CryptoOperationResult Signer(byte[] signature)
        {
            return Result(Core.ReadSigners(signature)).First();
        }

        private T Result<T>(OperationResult<T> result)
        {
            if (!string.IsNullOrEmpty(result.ErrKey))
                _lastError = result.ErrMessage;
            return result.Check();
        }

        private static ICertificateInfo ToCertificateInfo(CCertificate certificate)
        {
            return CertificateFactory.NewInstance(certificate.GetEncoded());
        }

        private static TimeStamp ToTimeStamp(CTimeStamp timeStamp)
        {
            return new TimeStamp { IsStampAvaliable = timeStamp.IsStampAvailable(), Time = timeStamp.GetStampTime() };
        }

        private static DateTime StampTime(CTimeStamp timeStamp)
        {
            return timeStamp.IsStampAvailable() ? timeStamp.GetStampTime() : DateTime.MinValue;
        }
    }
}
