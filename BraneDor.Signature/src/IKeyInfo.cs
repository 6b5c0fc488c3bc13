/*
 * Contract exposing a signature's XML-DSig KeyInfo, its certificate, and read-only subject, issuer
 * and serial number.
 */
using System.Security.Cryptography.Xml;
using BraneDor.Certificate;

namespace BraneDor.Signature
{
    public interface IKeyInfo
    {
        KeyInfo KeyInfos { get; set; }
        string SubjectName { get;  }
        string IssuerName { get; }
        string SerialNumber { get; }
        ICertificateInfo Certificate { get; set; }
    }
}
