namespace BraneDor.Certificate.Enum
{
    /// <summary>
    /// Values 1 and 2 look like separate usage flags and 3 like their combination, but the enum has
    /// no Flags attribute, so a bitwise OR of them is not checked.
    /// </summary>
    public enum ECertUsageTypes
    {
        /// <summary>
        /// Определяет сертификат использования без цели указания пользователем
        /// </summary>
        UsageUnknown = 0,
        /// <summary>
        /// Определяет сертификат цифровой подписи файла
        /// </summary>
        UsageSignature = 1,
        /// <summary>
        /// Определяет сертификат шифрования и расшифровывания ключей
        /// </summary>
        UsageEncription = 2,
        /// <summary>
        /// Определяет сертификат Использования цифровой подписи и шифрования ключей
        /// </summary>
        UsageSignatureAndEncription = 3,
        /// <summary>
        /// То же, что UsageUnknown (имя, которым пользуется X509CertificateA)
        /// </summary>
        None = UsageUnknown,
        /// <summary>
        /// То же, что UsageSignature
        /// </summary>
        DigitalSignature = UsageSignature,
        /// <summary>
        /// То же, что UsageEncription
        /// </summary>
        Encipherment = UsageEncription,
        /// <summary>
        /// То же, что UsageSignatureAndEncription
        /// </summary>
        All = UsageSignatureAndEncription
    }
}
