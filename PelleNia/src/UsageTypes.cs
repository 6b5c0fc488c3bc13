namespace PelleNia
{
    /// <summary>
    /// What a key or certificate serves: signing, encryption (key agreement) or both. The library's
    /// names, the UT_ names and the short names of the program stand for the same four values.
    /// </summary>
    public enum UsageTypes
    {
        UsageUnknown = 0,
        UsageSignature = 1,
        UsageEncription = 2,
        UsageSignatureAndEncription = 3,

        UT_NONE = UsageUnknown,
        UT_Signature = UsageSignature,
        UT_Encryption = UsageEncription,
        UT_SignatureAndEncryption = UsageSignatureAndEncription,

        Sign = UsageSignature,
        Encrypt = UsageEncription,
        Any = UsageSignatureAndEncription,
    }
}
