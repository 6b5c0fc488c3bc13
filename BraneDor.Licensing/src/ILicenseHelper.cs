namespace BraneDor.Licensing
{
    /// <summary>
    /// One licence; LicenseHelper is its implementation.
    /// </summary>
    public interface ILicenseHelper
    {
    }
}
