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

        /// <summary>
        /// Names the document classes and the program use: Ok, Legal and Signed for a valid
        /// signature; Fail, Illegal and Revoked for one that failed its check; NoSignature for a
        /// missing one; Exception for one whose version cannot be checked.
        /// </summary>
        Ok = Valid,
        Legal = Valid,
        Signed = Valid,
        Fail = Invalid,
        Illegal = Invalid,
        Revoked = Invalid,
        NoSignature = Missing,
        Exception = InvalidVersion,
    }
}
