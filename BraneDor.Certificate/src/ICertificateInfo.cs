using System;
using BraneDor.Certificate.Enum;

namespace BraneDor.Certificate
{
    /// <summary>
    /// Представляет информацию об электронном сертификате
    /// </summary>
    public interface ICertificateInfo
    {
        #region Parent Implementation

        /// <summary>
        /// Возвращает родительский тип
        /// </summary>
        object Parent { get; set; }

        #endregion

        #region Subject Implementation

        /// <summary>
        /// Возвращает полное имя (Surname (SurName) + Forename (GivenName))
        /// </summary>
        string CommonName { get; }

        /// <summary>
        /// Возвращает двухбуквенный код страны. Согласно ISO 3166-1-alpha-2
        /// </summary>
        string Country { get; }

        /// <summary>
        /// Возвращает имя владельца
        /// </summary>
        string GivenName { get; }

        /// <summary>
        /// Возвращает данные местоположения владельца
        /// </summary>
        string Locality { get; }

        /// <summary>
        /// Возвращает наименование юридического лица владельца
        /// </summary>
        string OrgName { get; }

        /// <summary>
        /// Возвращает набор данных о линейно-территориальном подразделении юридического
        /// лица владельца
        /// </summary>
        string OrgUnitName { get; }

        /// <summary>
        /// Возвращает данные об области или ином субъекте Федерации владельца
        /// </summary>
        string State { get; }

        /// <summary>
        /// Возвращает данные об организации/пользователе, предоставившем открытый ключ
        /// </summary>
        string Subject { get; }

        /// <summary>
        /// Возвращает фамилию владельца
        /// </summary>
        string SurName { get; }

        /// <summary>
        /// Возвращает злектронную почту владельца
        /// </summary>
        string EMailAddress { get; }

        /// <summary>
        /// Возвращает должность владельца
        /// </summary>
        string Title { get; }

        #endregion

        #region Issuer Implementation

        /// <summary>
        /// Возвращает данные об организации/пользователе издателя
        /// </summary>
        string Issuer { get; }

        /// <summary>
        /// возвращает серийный номер издателя
        /// </summary>
        string IssuerSerialNumber { get; }


        /// <summary>
        /// Возвращает идентификатор ключа создателя сертификата
        /// </summary>
        string IssuerKeyIdentifier { get; }

        /// <summary>
        /// Возвращает двухбуквенный код страны. Согласно ISO 3166-1-alpha-2
        /// </summary>
        string IssuerCountry { get; }

        /// <summary>
        /// Возвращает наименование юридического лица
        /// </summary>
        string IssuerOrgName { get; }

        /// <summary>
        /// Возвращает наименование ресурса республики или городского ключевого
        /// центра сертификации
        /// </summary>
        string IssuerCommonName { get; }

        /// <summary>
        /// Возвращает набор данных о линейно-территориальном подразделении юридического лица
        /// </summary>
        string IssuerOrgUnitName { get; }

        #endregion

        #region ICertificateInfo Implementation

        /// <summary>
        /// Возвращает серийный номер сертификата
        /// </summary>
        string Serial { get; }

        /// <summary>
        /// Возвращает идентификатор ключа подписи
        /// </summary>
        string KeyIdentifier { get; }

        /// <summary>
        /// Возвращает начало использования сертификата
        /// </summary>
        DateTime UsagePeriodBegin { get; }

        /// <summary>
        /// Возвращает завершение использования сертификата
        /// </summary>
        DateTime UsagePeriodEnd { get; }

        /// <summary>
        /// Возвращает начало использования закрытогоключа
        /// </summary>
        DateTime PrivateKeyUsagePeriodBegin { get; }

        /// <summary>
        /// Возвращает завершение использования закрытого ключа
        /// </summary>
        DateTime PrivateKeyUsagePeriodEnd { get; }

        /// <summary>
        /// Возвращает индивидуальный налоговый номер владельца
        /// </summary>
        string DrfoCode { get; }

        /// <summary>
        /// Возвращает ЕДРПОУ код юридического лица
        /// </summary>
        string EdrpouCode { get; }

        /// <summary>
        /// Возвращает связанные расширения ключей
        /// </summary>
        string ExtKeyUsage { get; }

        /// <summary>
        /// Возвращает адрес владельца
        /// </summary>
        string Address { get; }

        /// <summary>
        /// Возвращает DNS имя сервера
        /// </summary>
        string DnsName { get; }

        /// <summary>
        /// Возвращает контактный телефон владельца
        /// </summary>
        string Phone { get; }

        /// <summary>
        /// Возвращает type сертификата
        /// </summary>
        ECertUsageTypes CertUsageTypes { get; }

        /// <summary>
        /// Возвращает тип сертификата
        /// истина (true): персональный сертификат;
        /// ложь (false): сертификат должностной или представителя ЮЮЛ и т.д.
        /// </summary>
        bool IsEndUserType { get; }

        /// <summary>
        /// Возвращает наличие печати в сертификате
        /// </summary>
        bool IsSeal { get; }

        /// <summary>
        /// Возвращает cписок адресов где можно получить информацию в актуальном CRL списке
        /// </summary>
        string Crl { get; }

        /// <summary>
        /// Возвращает cписок адресов где можно получить информацию в DeltaCRL списке
        /// </summary>
        string DeltaCrl { get; }

        /// <summary>
        /// Возвращает адрес OCSP-сервера где можно можно проверить действительность сертификата.
        /// USE: &lt;SERIAL&gt;
        /// </summary>
        string OcspAdress { get; }

        /// <summary>
        /// Возвращает адрес TSP-сервера где можно можно получить метку времени
        /// </summary>
        string TspAdress { get; }

        /// <summary>
        /// Возвращает или задает путь к файлу сертифтката, если сертификат был прочитан с
        /// файла
        /// </summary>
        string FilePath { get; set; }

        /// <summary>
        /// Возвращает или задает признак сертификата, является ли он сертификатом, возвращенного
        /// как результат сервера ЦЗО или нет. Обычно этот признак указывается при
        /// поиске сертификатов на ЦЗО
        /// </summary>
        bool UsageCertificate { get; set; }

        /// <summary>
        /// Возвращает или задает штамп времени
        /// </summary>
        DateTime TimeStamp { get; set; }

        #endregion

        #region ICertificate Implementation

        /// <summary>
        /// Загрузка сертификата из байтового представления
        /// </summary>
        /// <param name="rawData"></param>
        void Load(byte[] rawData);

        /// <summary>
        /// Представляет экземпляр сертификата в виде байтового массива
        /// </summary>
        /// <returns></returns>
        byte[] ToBytes();

        /// <summary>
        /// Представляет экземпляр сертификата в виде base64 представления
        ///  с перевносом строки в каждом 64 символе
        /// </summary>
        /// <returns></returns>
        string ToBase64String();

        #endregion
    }
}
