using BraneDor.SignaturePolicy.Collection;

namespace BraneDor.SignaturePolicy
{
    /// <summary>
    /// A named commitment a signer makes, with contact address, semantics and a set of per-key
    /// property values.
    /// </summary>
    public interface ICommitment
    {
        //Назва зобов'язання
        string Text { get; set; }
        //Електронна адреса
        string Email { get; set; }
        //Семантика документа (має семантичний сенс для зацікавленої сторони), шаблон для виразу або документ, що встановлює цю семантику
        string Semantic { get; set; }
        //Набір властивостей зобов'язання
        CommitmentItemCollection CommitmentItemCollection { get; set; }

        /// <summary>
        /// Redeclared so implementers supply their own text form.
        /// </summary>
        string ToString();
    }
}
