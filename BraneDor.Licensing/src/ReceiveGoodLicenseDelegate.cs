namespace BraneDor.Licensing
{
    /// <summary>
    /// Told of each licence that covers a signature, so the host can count what it was used for.
    /// </summary>
    public delegate void ReceiveGoodLicenseDelegate(LicenseHelper license);
}
