using System;

namespace BraneDor.Crypto.Enum
{
    /// <summary>
    /// Selects which providers a list covers: signing ones or encryption ones.
    /// </summary>
    public enum ECryptoTransform
    {
        Signed = 0,
        Encrypted = 1,
        /// <summary>
        /// The providers for decrypting and verifying (BraneDor.Core's Common): every configured
        /// provider.
        /// </summary>
        TRANSFORM = 2,
        /// <summary>
        /// No filter (BraneDor.Core's Common): every configured provider.
        /// </summary>
        NONE = 3
    }

    /// <summary>
    /// Device type of a key source; NONE marks the empty entry at the top of a device list.
    /// </summary>
    public enum EDeviceTypes
    {
        NONE = -1
    }

    /// <summary>
    /// Key container type of a key source (drives use their DriveType); NONE marks the empty entry.
    /// </summary>
    public enum KeyContainerType
    {
        NONE = -1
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
