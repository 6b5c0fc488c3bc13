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
    }
}
