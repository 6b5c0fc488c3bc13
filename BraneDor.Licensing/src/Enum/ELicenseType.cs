namespace BraneDor.Licensing.Enum
{
    /// <summary>
    /// What the licence's client code is matched with (LicenseHelper.ValidLicense); the licence file
    /// stores the number. Any value but the last three means the certificate serial.
    /// </summary>
    public enum ELicenseType
    {
        Serial = 0,
        Edrpou = 1,
        Drfo = 2,
        DrfoEdrpou = 3
    }
}
