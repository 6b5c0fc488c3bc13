namespace BraneDor.Document.Enum
{
    /// <summary>
    /// Unknown is the zero default; the later members are numbered by position.
    /// </summary>
    public enum ESignatureStatus
    {
        Unknown,
        Valid,
        Invalid,
        Missing,
        InvalidVersion,
    }
}
