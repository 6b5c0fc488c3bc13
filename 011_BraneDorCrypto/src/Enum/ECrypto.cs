using System;

namespace BraneDor.Crypto.Enum
{
    /// <summary>
    /// Selects which providers a list covers: signing ones or encryption ones.
    /// </summary>
    public enum ECryptoTransform
    {
        Signed = 0,
        Encrypted = 1
    }

    public enum EPrivacy
    {
        Lower,
        Faster,
        Unknown
    }

 

    public enum SignatureFormat
    {
        CaDES_Base = 0,
        CaDES_C = 1,
        CaDES_X_Long = 2
    }





    /// <summary>
    /// Describes what a certificate key may be used for: encryption, signature, both, or unknown.
    /// </summary>
    public enum UsageType
    {
        UsageEncription = 0,
        UsageSignature = 1,
        UsageSignatureAndEncription = 2,
        UsageUnknown = 3
    }
}
