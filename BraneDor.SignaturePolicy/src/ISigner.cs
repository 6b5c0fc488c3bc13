using BraneDor.SignaturePolicy.Collection;
using BraneDor.SignaturePolicy.Enum;

namespace BraneDor.SignaturePolicy
{
    /// <summary>
    /// One signer slot in a policy: allowed key kinds, role, count limits, commitments, timing and
    /// stamps.
    /// </summary>
    public interface ISigner
    {
        //Уникальный в шаблоне для контейнера идентификатор, может начинаться только с цифр
        string Id { get; set; }
        //Имя владельца сертификата (подписувача)
        string Name { get; set; }
        //Последствия удаления ЭП
        ESignPolicyDeleted Deleted { get; set; }
        //Доверитель или Подписувач
        ESignPolicyRole Role { get; set; }
        //Группа
        string GroupName { get; set; }
        //Может ли использовать ключ ФОП
        bool UsingFop { get; set; }
        //Может ли использовать ключ юридического лица
        bool UsingLegal { get; set; }
        //Может ли использовать ключ физического лица
        bool UsingIndividual { get; set; }
        //Обязательный
        bool Mandatory { get; set; }
        //Максимальное количество подписей, которые может сделать подписант. Например, если атрибут равен 2, то подписант может сделать одну или две подписи.
        int MaxCount { get; set; }
        //Тип подписи
        ESignType SignType { get; set; }
        //Категория подписи
        ESignCategory SignCategory { get; set; }
        //Список обязательств
        CommitmentCollection CommitmentCollection { get; set; }
        /// <summary>
        /// Absolute and relative timing rules for this signer.
        /// </summary>
        ITimingAndSequence TimingAndSequence { get; set; }
        /// <summary>
        /// Redeclared so implementers supply their own text form.
        /// </summary>
        string ToString();
        LabelCollection LabelCollection { get; set; }
        /// <summary>
        /// Back reference to the owning policy, which also holds this signer in its
        /// SignerCollection.
        /// </summary>
        ISignaturePolicy SignaturePolicy { get; set; }
    }
}
