using BrisaNex.Infrastructure.GeneratingKey;

namespace BrisaNex.Models.GeneratingKey
{
    /// <summary>
    /// Вспомогательный класс: параметры для формирования сертефиката
    /// </summary>
    public class CertParams
    {
        /// <summary>
        /// Страна
        /// </summary>
        public Country Country { get; set; }
        /// <summary>
        /// Владелец
        /// </summary>
        public string Owner { get; set; }
        /// <summary>
        /// Серийный номер
        /// </summary>
        public string SerialNumber { get; set; }
        /// <summary>
        /// Организация
        /// </summary>
        public string Organization { get; set; }
        /// <summary>
        /// Фамилия
        /// </summary>
        public string LastName { get; set; }
        /// <summary>
        /// Имя и отчество
        /// </summary>
        public string FirstMiddleName { get; set; }
        /// <summary>
        /// Подразделение организации
        /// </summary>
        public string Department { get; set; }
        /// <summary>
        /// Должность
        /// </summary>
        public string Position { get; set; }
        /// <summary>
        /// Область
        /// </summary>
        public Region Region { get; set; }
        /// <summary>
        /// Населенный пункт
        /// </summary>
        public string Locality { get; set; }
        /// <summary>
        /// Адрес
        /// </summary>
        public string Adress { get; set; }
        /// <summary>
        /// Телефон
        /// </summary>
        public string Phone { get; set; }
        /// <summary>
        /// Сайт
        /// </summary>
        public string Site { get; set; }
        /// <summary>
        /// E-mail
        /// </summary>
        public string Email { get; set; }
        /// <summary>
        /// ЕДРПОУ
        /// </summary>
        public string EDRPOU { get; set; }
        /// <summary>
        /// ДРФО
        /// </summary>
        public string DRFO { get; set; }
    }
}
