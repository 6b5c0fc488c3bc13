using System;

namespace BraneDor.SignaturePolicy
{
    /// <summary>
    /// Identifies a policy by a Guid and points to the document that sets its meaning.
    /// </summary>
    public interface ISignPolicyIdentifier
    {
        //OID політики
        Guid ObjectIdentifier { get; set; }
        //Вказівник на документ, що встановлює семантику політики
        //(твердження стосовно керування правилами прийняття рішення)
        string Uri { get; set; }
    }
}
