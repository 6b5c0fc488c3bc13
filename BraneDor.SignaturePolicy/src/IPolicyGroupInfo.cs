using BraneDor.SignaturePolicy.Collection;

namespace BraneDor.SignaturePolicy
{
    /// <summary>
    /// Holds the signer groups of a policy.
    /// </summary>
    public interface IPolicyGroupInfo
    {
        //група підписантів (Для класу PolicyGroupInfo)
        GroupCollection Groups { get; set; }
    }
}
