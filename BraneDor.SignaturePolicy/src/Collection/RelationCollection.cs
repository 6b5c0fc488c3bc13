using BraneDor.Collection;

namespace BraneDor.SignaturePolicy.Collection
{
    /// <summary>
    /// Колекція реалізує <see cref="ICollection<T>"/> і <see cref="IEnumerable<T>"/>
    /// </summary>
    public class RelationCollection : CollectionBase<IRelation>
    {}
}
