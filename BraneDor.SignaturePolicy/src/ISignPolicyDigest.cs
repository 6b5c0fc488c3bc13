namespace BraneDor.SignaturePolicy
{
    /// <summary>
    /// Digest of the policy ObjectIdentifier, as algorithm name plus value.
    /// </summary>
    public interface ISignPolicyDigest 
    {
        //Алгоритм обчислення хешу для ObjectIdentifier
        string DigestMethod { get; set; }
        //Хеш від ObjectIdentifier
        string DigestValue { get; set; }
    }
}
