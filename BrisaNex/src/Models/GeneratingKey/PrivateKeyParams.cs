using System;

namespace BrisaNex.Models.GeneratingKey
{
    /// <summary>
    /// Вспомогательный класс: параметры для формирования файла с секретным ключем
    /// </summary>
    public class PrivateKeyParams
    {
        /// <summary>
        /// Пароль доступа к ключу
        /// </summary>
        public string Password { get; set; }
        /// <summary>
        /// Пароль для входа на токен для PKCS#11
        /// </summary>
        public string LoginPassword { get; set; }
        /// <summary>
        /// Накопитель ключей/Ключевой носитель
        /// </summary>
        public bool IsLocalDrive { get; set; }
        /// <summary>
        /// Путь до каталога с ключом
        /// </summary>
        public string Path{ get; set; }
        /// <summary>
        /// ID устройства
        /// </summary>
        public Int32 DeviceId { get; set; }
        /// <summary>
        /// ID типа устройства
        /// </summary>
        public Int32 DeviceTypeId { get; set; }
        /// <summary>
        /// Устройство
        /// </summary>
        public string DeviceName { get; set; }
        /// <summary>
        /// Устройство на основе PKCS#11
        /// </summary>
        public bool IsPkcs11 { get; set; }
    }
}
