namespace BraneDor.Core.Service.Interface
{
    /// <summary>
    /// Интерфейс клиентской части сервиса лицензий
    /// </summary>
    public interface ILicenseProxy
    {
        /// <summary>
        /// Режим лицензирования
        /// </summary>
        BraneDor.Licensing.Enum.EPacketMode PacketMode { get; }

        /// <summary>
        /// Проверяет действительность лицензионного ключа
        /// </summary>
        /// <param name="serial">Серия лицензии</param>
        /// <param name="edrpou">ЕДРПОУ лицензии</param>
        /// <param name="drfo">ДРФО лицензии</param>
        /// <param name="time">Время проверки</param>
        /// <param name="policy">Политика подписи</param>      
        /// <param name="goodLicense">Делегат получения действительной лицензии</param>
        /// <param name="licenseIndex">Индекс найденной лицензии</param>
        /// <returns>Результат проверки</returns>
        bool ValidLicense(string serial, string edrpou, string drfo, System.DateTime time, BraneDor.SignaturePolicy.ISignaturePolicy policy, BraneDor.Licensing.ReceiveGoodLicenseDelegate goodLicense, ref int licenseIndex);

        /// <summary>
        /// Загружает лицензии
        /// </summary>
        /// <param name="serial">Серия лицензии</param>
        /// <param name="drfo">ДРФО лицензии</param>
        /// <param name="edrpou">ЕДРПОУ лицензии</param>
        void LoadLicense(string serial, string drfo, string edrpou);

        /// <summary>
        /// Хэш уже проверенной политики для оптимизации
        /// </summary>
        /// <param name="policy">Политика подписи</param>
        string Hash(BraneDor.SignaturePolicy.ISignaturePolicy policy);
    }
}
