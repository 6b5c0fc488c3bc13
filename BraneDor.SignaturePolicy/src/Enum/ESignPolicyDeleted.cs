using System;

namespace BraneDor.SignaturePolicy.Enum
{
    /// <summary>
    /// Who may delete a signature; values are fixed numbers and may be persisted.
    /// </summary>
    public enum ESignPolicyDeleted
    {
        /// <summary>
        /// -1 marks an unset value, apart from the valid rules 0 to 3.
        /// </summary>
        Unknown = -1,
        //Удалять может только автор
        AuthorOnly = 0,
        //Удалять может кто угодно
        All = 1,
        //Удалять никто не может
        Never = 2,  
        //Удалять может только КС
        CsOnly=3,
        //Удалять может владелец ключа с теми же ДРФО, ЕДРПОУ и подразделением
        DrfoEdrpouOrgUnit = 4,
        //Правило политики «Демо»
        TechAdmin = 5,
        //Правило подписанта PDF-документа по умолчанию
        Show = 6,
    }
}
