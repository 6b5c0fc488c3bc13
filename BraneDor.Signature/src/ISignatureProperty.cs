/*
 * Contract for signature properties: id, target, signing time and its format, and the policy
 * identifier, hash, signer policy id and commitment.
 */
using System;

namespace BraneDor.Signature
{
    public interface ISignatureProperty
    {
        string Id { get; set; }
        string Target { get; set; }
        DateTime SignatureTime { get; set; }
        string TimeFormat { get; set; }
        string SignaturePolicyIdentifier { get; set; }
        string SignaturePolicyHash { get; set; }
        string SignerPolicyId { get; set; }
        string SignaturePolicyCommitment { get; set; }
    }
}
