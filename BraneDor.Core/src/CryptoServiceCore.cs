namespace BraneDor.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.IO;

    using BraneDor.Crypto.Factory;
    using BraneDor.Crypto;
    using BraneDor.Crypto.Enum;
    using BraneDor.Extensions;
    using BraneDor.Configuration;
    using BraneDor.Crypto.Configuration;
    using BraneDor.Encription;
    using BraneDor.Document;
    using BraneDor.Factory;
    using BraneDor.Certificate;
    using BraneDor.Certificate.Enum;

    /// <summary>
    /// Class CryptoServiceCore.
    /// </summary>
    public abstract class CryptoServiceCore : ICryptoService
    {
        /// <summary>
        /// The _proxy settings
        /// </summary>
        private ProxySettings _proxySettings;

        /// <summary>
        /// The _settings UI
        /// </summary>
        private ICryptoServiceSettingsUI _settingsUi;

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the configuration.
        /// </summary>
        /// <value>The configuration.</value>
        public CryptoServiceElement Configuration { get; set; }

        /// <summary>
        /// Gets or sets the proxy settings.
        /// </summary>
        /// <value>The proxy settings.</value>
        public ProxySettings ProxySettings
        {
            get
            {
                // Created on first read from the factory-wide settings and cached; assigning null
                // makes the next read build a fresh instance.
                return this._proxySettings ?? (this._proxySettings = new ProxySettings(CryptoFactory.Settings));
            }
            set
            {
                this._proxySettings = value;
            }
        }

        /// <summary>
        /// Gets the settings UI.
        /// </summary>
        /// <value>The settings UI.</value>
        public ICryptoServiceSettingsUI SettingsUI
        {
            get
            {
                // Built lazily from the configured type and assembly, so Configuration and its
                // SettingsUI element must be set before the first read. There is no setter, so the
                // instance stays cached for the life of this object.
                return this._settingsUi ?? (this._settingsUi = FactoryBase<ICryptoServiceSettingsUI>.NewInstance(Configuration.SettingsUI.Type, Configuration.SettingsUI.Assembly));
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="CryptoServiceCore"/> is initialized.
        /// </summary>
        /// <value><c>true</c> if initialized; otherwise, <c>false</c>.</value>
        public abstract bool Initialized
        {
            get;
        }

        /// <summary>
        /// Новые the instance.
        /// </summary>
        /// <returns>ICryptoService.</returns>
        public abstract ICryptoService NewInstance();

        /// <summary>
        /// Инициализации this instance.
        /// </summary>
        public abstract void Initialize();

        /// <summary>
        /// Получения the last error.
        /// </summary>
        /// <returns>System.String.</returns>
        public abstract string GetLastError();

        /// <summary>
        /// Gets the version.
        /// </summary>
        /// <returns>System.String.</returns>
        public abstract string GetVersion();

        /// <summary>
        /// Gets the crypto providers.
        /// </summary>
        /// <returns>IEnumerable&lt;CryptoProviderInfo&gt;.</returns>
        public abstract IEnumerable<CryptoProviderInfo> GetCryptoProviders();

        /// <summary>
        /// Gets the devices.
        /// </summary>
        /// <param name="provider">The provider.</param>
        /// <param name="ignoreDisk">if set to <c>true</c> [ignore disk].</param>
        /// <returns>IEnumerable&lt;ICryptoKeyParameters&gt;.</returns>
        public abstract IEnumerable<ICryptoKeyParameters> GetDevices(int provider, bool ignoreDisk = false);

        /// <summary>
        /// Gets the stamp time.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="signature">The signature.</param>
        /// <returns>DateTime.</returns>
        public abstract DateTime GetStampTime(string value, byte[] signature);

        /// <summary>
        /// Gets the stamp time.
        /// </summary>
        /// <param name="signature">The signature.</param>
        /// <returns>DateTime.</returns>
        public abstract DateTime GetStampTime(byte[] signature);

        /// <summary>
        /// Хешдатас the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="mode">if set to <c>true</c> [mode].</param>
        /// <param name="certificate">The certificate.</param>
        /// <returns>System.Byte[].</returns>
        public byte[] HashData(byte[] value, bool mode = false, byte[] certificate = null)
        {
            // The byte array is wrapped without copying and disposed once the stream overload
            // returns.
            using (MemoryStream ms = new MemoryStream(value))
            {
                return HashData(ms, mode, certificate);
            }
        }

        /// <summary>
        /// Хешдатас the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="mode">if set to <c>true</c> [mode].</param>
        /// <param name="certificate">The certificate.</param>
        /// <returns>System.Byte[].</returns>
        public byte[] HashData(string value, bool mode = false, byte[] certificate = null)
        {
            // Strings are hashed as the bytes produced by UnicodeGetBytes, so the same text hashed
            // here and as bytes from another encoding gives different hashes.
            return HashData(value.UnicodeGetBytes(), mode, certificate);
        }

        /// <summary>
        /// Хешдатас the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="mode">if set to <c>true</c> [mode].</param>
        /// <param name="certificate">The certificate.</param>
        /// <returns>System.Byte[].</returns>
        public abstract byte[] HashData(Stream value, bool mode = false, byte[] certificate = null);

        /// <summary>
        /// Хешдатас the specified device.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="value">The value.</param>
        /// <returns>System.Byte[].</returns>
        public abstract byte[] HashData(ICryptoKeyParameters device, byte[] value);

        /// <summary>
        /// Подпись the internal.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="value">The value.</param>
        /// <returns>System.Byte[].</returns>
        public byte[] SignInternal(ICryptoKeyParameters device, Stream value)
        {
            // The whole stream, from its current position, is buffered into one array sized by
            // Length, so the stream must be seekable and fit in memory.
            byte[] data = new byte[value.Length];
            value.Read(data, 0, data.Length);
            // An "internal" signature over a stream is produced by the byte-array internal signing
            // path over the buffered bytes.
            return SignInternal(device, data);
        }

        /// <summary>
        /// Подпись the internal.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="value">The value.</param>
        /// <returns>System.Byte[].</returns>
        public byte[] SignInternal(ICryptoKeyParameters device, string value)
        {
            // String input is converted with UnicodeGetBytes and routed to the byte-array overload
            // that derived classes implement.
            return SignInternal(device, value.UnicodeGetBytes());
        }

        /// <summary>
        /// Подпись the internal.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="value">The value.</param>
        /// <returns>System.Byte[].</returns>
        public abstract byte[] SignInternal(ICryptoKeyParameters device, byte[] value);

        /// <summary>
        /// Подтвердить the internal.
        /// </summary>
        /// <param name="rawData">The raw data.</param>
        /// <param name="extension">The extension.</param>
        /// <param name="data">The data.</param>
        /// <returns><c>true</c> if verified, <c>false</c> otherwise.</returns>
        public abstract bool VerifyInternal(byte[] rawData, string extension, out byte[] data);

        /// <summary>
        /// Подтверждает the internal.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="data">The data.</param>
        /// <param name="certificate">The certificate.</param>
        /// <param name="timeStamp">The time stamp.</param>
        public void VerifyInternal(Stream value, out byte[] data, out ICertificateInfo certificate, out TimeStamp timeStamp)
        {
            // The stream must be seekable; its full length is read into memory before
            // verification.
            byte[] rawData = new byte[value.Length];
            value.Read(rawData, 0, rawData.Length);
            VerifyInternal(rawData, out data, out certificate, out timeStamp);
        }

        /// <summary>
        /// Подтверждает the internal.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="data">The data.</param>
        /// <param name="certificate">The certificate.</param>
        /// <param name="timeStamp">The time stamp.</param>
        public abstract void VerifyInternal(byte[] value, out byte[] data, out ICertificateInfo certificate, out TimeStamp timeStamp);

        /// <summary>
        /// Подпись the external.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="value">The value.</param>
        /// <returns>System.Byte[].</returns>
        public byte[] SignExternal(ICryptoKeyParameters device, Stream value)
        {
            // The device's certificate is looked up once and stored back on the device, so later
            // calls with the same device object reuse it.
            if (device.CertificateInfo == null)
            {
                device.CertificateInfo = GetCertificate(device);
            }

            // The certificate bytes go to HashData along with the data, so the hash depends on the
            // signer's certificate; false keeps the default mode.
            byte[] hash = HashData(value, false, device.CertificateInfo.ToBytes());
            // The actual signing step sees only the computed hash, never the original data.
            return SignHash(device, hash);
        }

        /// <summary>
        /// Подпись the external.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="value">The value.</param>
        /// <returns>System.Byte[].</returns>
        public byte[] SignExternal(ICryptoKeyParameters device, byte[] value)
        {
            // The array is wrapped in a stream that is disposed after signing.
            using (MemoryStream ms = new MemoryStream(value))
            {
                return SignExternal(device, ms);
            }
        }

        /// <summary>
        /// Подпись the external.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="value">The value.</param>
        /// <returns>System.Byte[].</returns>
        public byte[] SignExternal(ICryptoKeyParameters device, string value)
        {
            // Text is encoded with UnicodeGetBytes before hashing, matching the string overloads
            // of HashData and VerifyExternal.
            return SignExternal(device, value.UnicodeGetBytes());
        }

        /// <summary>
        /// Подпиши the hash.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="value">The value.</param>
        /// <returns>System.Byte[].</returns>
        public abstract byte[] SignHash(ICryptoKeyParameters device, byte[] value);

        /// <summary>
        /// Подтвердить the external.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="signature">The signature.</param>
        /// <param name="certificate">The certificate.</param>
        /// <param name="timeStamp">The time stamp.</param>
        public abstract void VerifyExternal(Stream value, byte[] signature, out ICertificateInfo certificate, out TimeStamp timeStamp);

        /// <summary>
        /// Подтвердить the external.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="signature">The signature.</param>
        /// <param name="certificate">The certificate.</param>
        /// <param name="timeStamp">The time stamp.</param>
        public void VerifyExternal(byte[] value, byte[] signature, out ICertificateInfo certificate, out TimeStamp timeStamp)
        {
            // The array is wrapped in a stream; the out values come from the stream overload.
            using (MemoryStream ms = new MemoryStream(value))
            {
                VerifyExternal(ms, signature, out certificate, out timeStamp);
            }
        }

        /// <summary>
        /// Подтвердить the external.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="signature">The signature.</param>
        /// <param name="certificate">The certificate.</param>
        /// <param name="timeStamp">The time stamp.</param>
        public void VerifyExternal(string value, byte[] signature, out ICertificateInfo certificate, out TimeStamp timeStamp)
        {
            // The encoding must match the one used when signing the string, otherwise verification
            // sees different bytes.
            VerifyExternal(value.UnicodeGetBytes(), signature, out certificate, out timeStamp);
        }

        /// <summary>
        /// Проверки the hash.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="signature">The signature.</param>
        /// <param name="certificate">The certificate.</param>
        /// <param name="timeStamp">The time stamp.</param>
        public abstract void VerifyHash(byte[] value, byte[] signature, out ICertificateInfo certificate, out TimeStamp timeStamp);

        /// <summary>
        /// Возвращает сертификат по устройству.
        /// </summary>
        /// <param name="config">The config.</param>
        /// <returns>ICertificateInfo.</returns>
        public abstract ICertificateInfo GetCertificate(ICryptoKeyParameters config);

        /// <summary>
        /// Получает сертификат the specified config.
        /// </summary>
        /// <param name="config">The config.</param>
        /// <param name="usageType">Type of the usage.</param>
        /// <returns>ICertificateInfo.</returns>
        public abstract ICertificateInfo GetCertificate(ICryptoKeyParameters config, ECertUsageTypes usageType);

        /// <summary>
        /// Возвращает сертификат по данным.
        /// </summary>
        /// <param name="rawData">The raw data.</param>
        /// <returns>Certificate.</returns>
        public abstract object GetCertificate(byte[] rawData);

        /// <summary>
        /// Получения the certificate from signature.
        /// </summary>
        /// <param name="signature">The signature.</param>
        /// <returns>ICertificateInfo.</returns>
        public abstract ICertificateInfo GetCertificateFromSignature(byte[] signature);

        /// <summary>
        /// Определяет присутствует ли сертификат.
        /// </summary>
        /// <param name="config">The config.</param>
        /// <param name="usageType">Type of the usage.</param>
        /// <returns>ICertificateInfo.</returns>
        public abstract ICertificateInfo IsCertificatePresent(ICryptoKeyParameters config, ECertUsageTypes usageType);

        /// <summary>
        /// Загружает the certificate CMP.
        /// </summary>
        /// <param name="config">The config.</param>
        public abstract void LoadCertificateCMP(ICryptoKeyParameters config);

        /// <summary>
        /// Загружает the certificate.
        /// </summary>
        /// <param name="rawData">The raw data.</param>
        public abstract void LoadCertificate(byte[] rawData);

        /// <summary>
        /// Получения the certificates.
        /// </summary>
        /// <param name="usageType">Тип сертификата.</param>
        /// <returns>IEnumerable&lt;ICertificateInfo&gt;.</returns>
        public IEnumerable<ICertificateInfo> GetCertificates(ECertUsageTypes usageType)
        {
            // Provider 0 is always queried here; any exception is logged and swallowed, so callers
            // get an empty or partial list, never an error.
            List<ICertificateInfo> certs = new List<ICertificateInfo>();
            try
            {
                certs.AddRange(GetCertificates(usageType, 0));
            }
            catch (Exception ex)
            {
                // Certificates added before the failure are not kept, because AddRange receives
                // the whole sequence only after it has been built.
                Logger.WriteFatalException("GetCertificates", ex);
            }

            // The result is never null.
            return certs;
        }

        /// <summary>
        /// Получения the certificates.
        /// </summary>
        /// <param name="usageType">Тип сертификата.</param>
        /// <param name="providerId">The provider identifier.</param>
        /// <returns>IEnumerable&lt;ICertificateInfo&gt;.</returns>
        public abstract IEnumerable<ICertificateInfo> GetCertificates(ECertUsageTypes usageType, int providerId);

        /// <summary>
        /// Шифрует the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="device">The device.</param>
        /// <param name="recieverCertificates">The reciever certificates.</param>
        /// <param name="privacy">The privacy.</param>
        /// <returns>Encryption.</returns>
        public Encryption Encrypt(byte[] value, ICryptoKeyParameters device, IEnumerable<ICertificateInfo> recieverCertificates, EPrivacy privacy)
        {
            // Byte input is spilled to a temporary file, so the stream overload always works on a
            // file-backed stream.
            FileInfo inFile = GetTempFile();
            try
            {
                // Производит запись в файл
                File.WriteAllBytes(inFile.FullName, value);
                // Clearing the parameter drops this method's reference to the array while
                // encryption runs; the caller's reference is unaffected.
                value = null;

                // Encryption of the file finishes before the finally block deletes it.
                return Encrypt(inFile, device, recieverCertificates, privacy);
            }
            finally
            {
                // The temporary file is removed on both success and failure; Exists reflects the
                // state cached when the FileInfo was created.
                if (inFile.Exists)
                {
                    inFile.Delete();
                }
            }
        }

        /// <summary>
        /// Шифрует the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="device">The device.</param>
        /// <param name="recieverCertificates">The reciever certificates.</param>
        /// <param name="privacy">The privacy.</param>
        /// <returns>Encryption.</returns>
        public Encryption Encrypt(FileInfo value, ICryptoKeyParameters device, IEnumerable<ICertificateInfo> recieverCertificates, EPrivacy privacy)
        {
            // The file is opened read-only but shares read and write access, so other processes
            // that hold it open for writing do not block encryption.
            using (FileStream fs = new FileStream(value.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                return Encrypt(fs, device, recieverCertificates, privacy);
            }
        }

        /// <summary>
        /// Зашифровать контент
        /// </summary>
        /// <param name="value">Шифруемые данные</param>
        /// <param name="privacy">Уровень секретности</param>
        /// <param name="device">Параметры</param>
        /// <param name="recieverCertificates">Сертификат получателя</param>
        /// <returns>Зашифрованный контент и список сертификатов получателей</returns>
        public abstract Encryption Encrypt(Stream value, ICryptoKeyParameters device, IEnumerable<ICertificateInfo> recieverCertificates, EPrivacy privacy);

        /// <summary>
        /// Шифрует the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="device">The device.</param>
        /// <param name="recieverCertificates">The reciever certificates.</param>
        /// <param name="withSign">if set to <c>true</c> [with sign].</param>
        /// <returns>System.Byte[].</returns>
        public abstract byte[] EncryptData(byte[] value, ICryptoKeyParameters device, IEnumerable<ICertificateInfo> recieverCertificates, bool withSign);

        /// <summary>
        /// Расшифровать данные.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="device">The device.</param>
        /// <param name="outFile">The out file.</param>
        public abstract void Decrypt(Encryption value, ICryptoKeyParameters device, FileInfo outFile);

        /// <summary>
        /// Данные the decrypt.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="device">The device.</param>
        /// <param name="certificate">The certificate.</param>
        /// <param name="timeStamp">The time stamp.</param>
        /// <returns>System.Byte[].</returns>
        public abstract byte[] DecryptData(byte[] value, ICryptoKeyParameters device, out ICertificateInfo certificate, out TimeStamp timeStamp);


        /// <summary>
        /// Защитить с использованием пароля
        /// </summary>
        /// <param name="bytes">Данные</param>
        /// <param name="password">Пароль</param>
        /// <returns>Результат</returns>
        public abstract byte[] Protect(byte[] bytes, string password);

        /// <summary>
        /// Снимает защиту с использованием пароля.
        /// </summary>
        /// <param name="bytes">Данные</param>
        /// <param name="password">Пароль</param>
        /// <returns>Результат</returns>
        public abstract byte[] Unprotect(byte[] bytes, string password);

        /// <summary>
        /// Возвращает временный файл
        ///</summary>
        /// <returns>Системный путь файла</returns>
        protected static FileInfo GetTempFile()
        {
            // A fresh GUID gives each call a unique .dat name, so concurrent callers do not
            // collide.
            string fileName = string.Format("{0}.dat", Guid.NewGuid());
            // Temporary files go in the user's Personal folder rather than the system temp folder;
            // the file itself is not created here.
            string sourceFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), fileName);

            return new FileInfo(sourceFile);
        }
    }
}
