namespace BrisaNex.Models.Common
{
    /// <summary>
    /// Носитель ключа
    /// </summary>
    public class Device
    {
        /// <summary>
        /// Номер носителя в своем типе
        /// </summary>
        public int DeviceId { get; set; }

        /// <summary>
        /// Номер типа носителя
        /// </summary>
        public int DeviceTypeId { get; set; }

        /// <summary>
        /// Имя носителя: для носителя, хранящего ключ файлом, путь к его каталогу
        /// </summary>
        public string DeviceName { get; set; }

        /// <summary>
        /// Тип носителя
        /// </summary>
        public string DeviceTypeDescription { get; set; }

        /// <summary>
        /// Носитель PKCS#11
        /// </summary>
        public bool IsPkcs11 { get; set; }
    }
}
