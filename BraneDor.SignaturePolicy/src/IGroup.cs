/*
 * Describes a named signer group with an integer ordering value.
 */
namespace BraneDor.SignaturePolicy
{
    public interface IGroup
    {
        //Назва
        string Name { get; set; }
        int SortOrder { get; set; }
    }
}
