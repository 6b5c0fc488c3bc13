/*
 * Contract holding a signature's qualifying properties: id, target, signing time, certificate
 * issuer and serial, and unsigned properties.
 */
using System;

namespace BraneDor.Signature
{
    public interface IQualifyingProperty
    {
        string Id { get; set; }
        string Target { get; set; }
        DateTime SigningTime { get; set; }
        string CertificateIssuerName { get; set; }
        string CertificateSerialNumber { get; set; }
        string UnsignedProperties { get; set; }
    }
}
