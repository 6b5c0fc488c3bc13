namespace BraneDor.Licensing.Enum
{
    /// <summary>
    /// Batch signing a licence allows. Licences are combined by the largest value and batch signing
    /// needs one above None; a licence that names no mode is Unlimited, and Open is what the licence
    /// manager reports before it has loaded the licences.
    /// </summary>
    public enum EPacketMode
    {
        None = 0,
        Open = 1,
        Unlimited = 2
    }
}
