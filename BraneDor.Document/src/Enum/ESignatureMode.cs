/*
 * Lists five signature modes, from a usual signature to director signing.
 */
namespace BraneDor.Document.Enum
{
    public enum ESignatureMode
    {
        UsualSign,
        Endorsement,
        Inspection,
        DetachedSign,
        Director,

    }
}
