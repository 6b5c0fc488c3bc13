/*
 * Pairs a nullable organization id with a name; ToString returns only the name, which is null when
 * Name is null.
 */
namespace BraneDor.Repository
{
    public class PolicyDesignerOrganizationEntity
    {
        public PolicyDesignerOrganizationEntity(long? orgId, string name)
        {
            OrgId = orgId;
            Name = name;
        }

        public long? OrgId { get; set; }

        public string Name { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
