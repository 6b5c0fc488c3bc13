/*
 * Contract for a pluggable crypto implementation that covers hashing, signing and verifying,
 * timestamp reading, certificate lookup and loading, encryption and password protection. Each
 * key-bound operation takes an ICryptoKeyParameters naming the key. CryptoFactory creates the
 * service by type and assembly, assigns Configuration and ProxySettings, and then calls
 * Initialize. Most operations come as Stream, byte array and string overloads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using BraneDor.Certificate;
using BraneDor.Certificate.Enum;
using BraneDor.Configuration;
using BraneDor.Crypto.Configuration;
using BraneDor.Crypto.Enum;
using BraneDor.Encription;

namespace BraneDor.Crypto
{
    public interface ICryptoService
    {
        string Name { get; set; }

        bool Initialized { get; }

        CryptoServiceElement Configuration { get; set; }

        ProxySettings ProxySettings { get; set; }

        ICryptoService NewInstance();

        void Initialize();

        string GetLastError();

        string GetVersion();

        IEnumerable<CryptoProviderInfo> GetCryptoProviders();

        IEnumerable<ICryptoKeyParameters> GetDevices(int provider, bool ignoreDisk = false);

        DateTime GetStampTime(string value, byte[] signature);

        DateTime GetStampTime(byte[] signature);

        ICryptoServiceSettingsUI SettingsUI { get; }

        /// <summary>
        /// The mode flag and the certificate bytes are optional and default to false and null.
        /// </summary>
        byte[] HashData(Stream value, bool mode = false, byte[] certificate = null);

        byte[] HashData(byte[] value, bool mode = false, byte[] certificate = null);

        byte[] HashData(string value, bool mode = false, byte[] certificate = null);

        byte[] HashData(ICryptoKeyParameters device, byte[] value);


        byte[] SignInternal(ICryptoKeyParameters device, Stream value);

        byte[] SignInternal(ICryptoKeyParameters device, string value);

        byte[] SignInternal(ICryptoKeyParameters device, byte[] value);



        /// <summary>
        /// Recovers the data from the signed blob itself and reports the signer certificate and
        /// timestamp through out parameters.
        /// </summary>
        void VerifyInternal(Stream rawData, out byte[] data, out ICertificateInfo certificate, out TimeStamp timeStamp);

        void VerifyInternal(byte[] rawData, out byte[] data, out ICertificateInfo certificate, out TimeStamp timeStamp);

        /// <summary>
        /// This overload reports success as a bool and takes an extension string instead of
        /// returning a certificate and timestamp.
        /// </summary>
        bool VerifyInternal(byte[] rawData, string extension, out byte[] data);

        byte[] SignExternal(ICryptoKeyParameters device, Stream value);

        byte[] SignExternal(ICryptoKeyParameters device, byte[] value);

        byte[] SignExternal(ICryptoKeyParameters device, string value);



        /// <summary>
        /// Pairs with VerifyHash, which takes the value and the signature as separate arguments.
        /// </summary>
        byte[] SignHash(ICryptoKeyParameters device, byte[] value);


        /// <summary>
        /// Unlike VerifyInternal, the signed data and the signature arrive as separate arguments.
        /// </summary>
        void VerifyExternal(Stream value, byte[] signature, out ICertificateInfo certificate, out TimeStamp timeStamp);

        void VerifyExternal(byte[] value, byte[] signature, out ICertificateInfo certificate, out TimeStamp timeStamp);

        void VerifyExternal(string value, byte[] signature, out ICertificateInfo certificate, out TimeStamp timeStamp);


        void VerifyHash(byte[] value, byte[] signature, out ICertificateInfo certificate, out TimeStamp timeStamp);

        ICertificateInfo GetCertificate(ICryptoKeyParameters config);

        ICertificateInfo GetCertificate(ICryptoKeyParameters config, ECertUsageTypes usageType);

        /// <summary>
        /// Returns object rather than ICertificateInfo, so callers must cast the result.
        /// </summary>
        object GetCertificate(byte[] rawData);

        ICertificateInfo GetCertificateFromSignature(byte[] signature);

        ICertificateInfo IsCertificatePresent(ICryptoKeyParameters config, ECertUsageTypes usageType);

        void LoadCertificateCMP(ICryptoKeyParameters config);

        void LoadCertificate(byte[] rawData);

        IEnumerable<ICertificateInfo> GetCertificates(ECertUsageTypes usageType, int providerId);

        IEnumerable<ICertificateInfo> GetCertificates(ECertUsageTypes usageType);

        /// <summary>
        /// The Encrypt overloads return an Encryption object, while EncryptData returns raw bytes
        /// and can add a signature through withSign.
        /// </summary>
        Encryption Encrypt(Stream value, ICryptoKeyParameters device, IEnumerable<ICertificateInfo> recieverCertificates, EPrivacy privacy);

        Encryption Encrypt(byte[] value, ICryptoKeyParameters device, IEnumerable<ICertificateInfo> recieverCertificates, EPrivacy privacy);

        Encryption Encrypt(FileInfo value, ICryptoKeyParameters device, IEnumerable<ICertificateInfo> recieverCertificates, EPrivacy privacy);



        byte[] EncryptData(byte[] value, ICryptoKeyParameters device, IEnumerable<ICertificateInfo> recieverCertificates, bool withSign);
        
        /// <summary>
        /// Writes the decrypted result to outFile rather than returning it; DecryptData returns
        /// bytes along with a certificate and timestamp.
        /// </summary>
        void Decrypt(Encryption value, ICryptoKeyParameters device, FileInfo outFile);

        byte[] DecryptData(byte[] value, ICryptoKeyParameters device, out ICertificateInfo certificate, out TimeStamp timeStamp);

        /// <summary>
        /// Protect and Unprotect form a pair keyed by a password, and both take and return byte
        /// arrays.
        /// </summary>
        byte[] Protect(byte[] bytes, string password);


        byte[] Unprotect(byte[] bytes, string password);

    }

}
