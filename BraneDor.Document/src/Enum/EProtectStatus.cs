namespace BraneDor.Document.Enum
{
    /// <summary>
    /// NoProtect is value 0, so an unset field reads as unprotected.
    /// </summary>
    public enum EProtectStatus
    {
        NoProtect,
        Protect,
        UserProtect,

        /// <summary>
        /// Names the document classes use: None and UnProtected for no protection; Passed for
        /// the program's own; SignatureProtect and NeedPassword for protection it did not set.
        /// </summary>
        None = NoProtect,
        UnProtected = NoProtect,
        Passed = Protect,
        SignatureProtect = UserProtect,
        NeedPassword = UserProtect
    }
}
