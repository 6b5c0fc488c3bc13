using System;
using System.IO;
using BraneDor.SignaturePolicy.Collection;

namespace BraneDor.SignaturePolicy
{
    /// <summary>
    /// A full signing policy: identity, version, digests, signer groups, signers and stamps, with
    /// XML and byte serialization.
    /// </summary>
    public interface ISignaturePolicy
    {
        //Общая информация о политике подписания
        ISignPolicyInfo SignPolicyInfo { get; set; }
        //OID политике подписания
        Guid Id { get; set; }
        //Номер организации
        long? OrgId { get; set; }
        //Версия политики подписания "{source}/v.#" 
        //source - организация создавшая политику
        //# - целочисленный номер версии
        string Version { get; set; }
        //Номер версии
        int VersionNumber { get; set; }
        /// <summary>
        ///  Идентификатор объекта политики подписания         
        /// </summary>
        string Uri { get; set; }
        //Название органа, издавшего политику подписания
        string PolicyIssuerName { get; set; }
        //Дата выдачи
        DateTime DateOfIssue { get; set; }
        //Название политики подписания
        string Name { get; set; }
        //Область применения политики подписания
        string FieldOfApplication { get; set; }
        //Емейл автора политики
        string Email { get; set; }
        //Краткая информация об идентификаторе политики подписания
        string Description { get; set; }
        //Хэш 
        ISignPolicyDigest SignPolicyDigest { get; set; }
        //Алгоритм хэширования Uri
        string DigestMethod { get; set; }
        //Хэш Uri 
        string DigestValue { get; set; }
        /// <summary>
        /// Whether one person may make several signatures under this policy.
        /// </summary>
        bool CanSinglePersonManySigns { get; set; }
        //группи підписантів
        IPolicyGroupInfo PolicyGroupInfo { get; set; }
        //Подписанты
        SignerCollection SignerCollection { get; set; }
        /// <summary>
        /// Stamps defined for the policy as a whole; each signer also has its own LabelCollection.
        /// </summary>
        LabelCollection LabelCollection { get; set; }

        //Конвертировать в xml string
        string ToXml();

        //Конвертировать в byte[]
        byte[] ToBytes();

        /// <summary>
        /// Builds a new policy from XML instead of changing this instance.
        /// </summary>
        ISignaturePolicy NewInstance(string xml);
        /// <summary>
        /// Writes the policy to the given file.
        /// </summary>
        void Save(FileInfo value);
    }
}
