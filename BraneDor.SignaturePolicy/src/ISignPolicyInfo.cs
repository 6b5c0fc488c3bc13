/*
 * Describes a signing policy's published details (name, description, issue date, issuer, field of
 * application and contact email) plus the identifier object carrying its GUID and URI.
 */
using System;

namespace BraneDor.SignaturePolicy
{
    public interface ISignPolicyInfo
    {
        //Назва
        string Name { get; set; }
        //Опис
        string Description { get; set; }
        //Рік видачі
        DateTime DateOfIssue { get; set; }
        //Ким видана
        string PolicyIssuerName { get; set; }
        //Сфера використання
        string FieldOfApplication { get; set; }

        string Email { get; set; }

        ISignPolicyIdentifier SignPolicyIdentifier { get; set; }

    }
}
