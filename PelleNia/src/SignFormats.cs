namespace PelleNia
{
    /// <summary>
    /// Signature format set in the PKI context (CPKIContext.SignatureFormat).
    /// </summary>
    public enum SignFormats
    {
    }
}
