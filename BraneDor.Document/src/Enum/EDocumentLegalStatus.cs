namespace BraneDor.Document.Enum
{
    /// <summary>
    /// Unknown comes first, so an unset field reads as Unknown.
    /// </summary>
    public enum EDocumentLegalStatus
    {
        Unknown,
        Valid,
        Invalid,
        InvalidVersion,

        /// <summary>
        /// Names the document classes use: None, Default and NoLegal before anything is decided;
        /// Fail and Illegal when a check failed.
        /// </summary>
        None = Unknown,
        Default = Unknown,
        NoLegal = Unknown,
        Fail = Invalid,
        Illegal = Invalid,

        /// <summary>
        /// No check failed, but a signature could not be checked.
        /// </summary>
        PartialVerified,
    }
}
