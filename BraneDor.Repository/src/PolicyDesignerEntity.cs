/*
 * Holds a signature policy together with nullable entity and organization ids; the parameterless
 * constructor leaves all three null.
 */
using BraneDor.SignaturePolicy;

namespace BraneDor.Repository
{
    public class PolicyDesignerEntity
    {
        public PolicyDesignerEntity()
        {
        }

        public PolicyDesignerEntity(long? id, long? orgId, ISignaturePolicy policy)
        {
            EntityId = id;
            OrgId = orgId;
            SignaturePolicy = policy;
        }

        public long? EntityId { get; set; }

        public long? OrgId { get; set; }

        public ISignaturePolicy SignaturePolicy { get; set; }



    }
}
