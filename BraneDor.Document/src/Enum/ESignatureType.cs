namespace BraneDor.Document.Enum
{
    /// <summary>
    /// Basic, not Empty, is value 0, so an unset field reads as Basic.
    /// </summary>
    public enum ESignatureType
    {
        Basic, // подпись утверждения
        Inspection, // подпись согласования
        Endorsement, // подпись визирования
        Empty, // пустая по умолчанию после ToEmpty()
        BasicEndorsment, // подпись утверждения+визирования
    }
}
