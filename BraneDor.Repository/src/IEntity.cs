/*
 * Gives each entity model a read-only long identifier, inherited by the event, signature-policy
 * and storage entities.
 */
namespace BraneDor.Repository
{
    public interface IEntity
    {
        long Id { get; }
    }
}
