using System;

namespace BraneDor.Repository.Database.Model
{
    /// <summary>
    /// Политики подписей
    /// </summary>
    public interface ISignaturePolicyEntity : IEntity
    {
        /// <summary>
        /// Идентификатор политики
        /// </summary>
        Guid SignaturePolicyId { get; set; }

        /// <summary>
        /// Наименование
        /// </summary>
        string SignaturePolicyName { get; set; }

        /// <summary>
        /// Xml
        /// </summary>
        string SignaturePolicyXml { get; set; }

        /// <summary>
        /// Hash
        /// </summary>
        string SignaturePolicyHash { get; set; }

        /// <summary>
        /// Идентификатор организации
        /// </summary>
        long Code { get; set; }
    }
}
