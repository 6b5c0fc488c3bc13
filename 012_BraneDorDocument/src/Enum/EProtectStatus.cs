namespace BraneDor.Document.Enum
{
    /// <summary>
    /// NoProtect is value 0, so an unset field reads as unprotected.
    /// </summary>
    public enum EProtectStatus
    {
        NoProtect,
        Protect,
        UserProtect
    }
}
