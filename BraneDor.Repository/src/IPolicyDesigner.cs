using System;
using System.Collections.Generic;

namespace BraneDor.Repository
{
    /// <summary>
    /// Репозиторий для политик подписей
    /// </summary>
    public interface IPolicyDesigner
    {
        /// <summary>
        /// Идентификатор репозитория
        /// </summary>
        Guid DataBaseId { get; set; }

        /// <summary>
        /// Коллекция организаций из документооборота
        /// </summary>
        IEnumerable<PolicyDesignerOrganizationEntity> OrganizationCollection { get; }

        /// <summary>
        /// Для организаций из документооборота
        /// </summary>
        bool IsOrganization { get; }

        /// <summary>
        /// Строка подключения по умолчанию
        /// </summary>
        string ConnectionStringTemplate { get; }

        /// <summary>
        /// Используется корневая директория
        /// </summary>
        bool UsingRootDirectory { get; }

        /// <summary>
        /// Расширение для файла
        /// </summary>
        string FileExtension { get; }

        /// <summary>
        /// Установить строку подключения
        /// </summary>
        /// <param name="databaseType">Тип</param>
        /// <param name="assembly">Сборка</param>
        /// <param name="connectionString">Строка подключения</param>
        void SetConnectionString(string databaseType, string assembly, string connectionString);

        /// <summary>
        /// Получить коллекцию политик
        /// </summary>
        IEnumerable<PolicyDesignerEntity> SignaturePolicyCollection(long? orgId);

        /// <summary>
        /// Добавить данные о политике в репозиторий
        /// </summary>
        /// <param name="signaturePolicy">Политика</param>
        /// <returns>Политика</returns>
        PolicyDesignerEntity AddSignaturePolicy(PolicyDesignerEntity signaturePolicy);

        /// <summary>
        /// Удалить данные о политике
        /// </summary>
        /// <param name="signaturePolicy">Политика</param>
        void RemoveSignaturePolicy(PolicyDesignerEntity signaturePolicy);

        /// <summary>
        /// Удалить данные о политике
        /// </summary>
        /// <param name="policyCollection">Коллекция политик</param>
        void RemoveSignaturePolicy(IEnumerable<PolicyDesignerEntity> policyCollection);

        /// <summary>
        /// Редактировать данные о политике
        /// </summary>
        /// <param name="signaturePolicy">Политика</param>
        void EditSignaturePolicy(PolicyDesignerEntity signaturePolicy);
    }
}
