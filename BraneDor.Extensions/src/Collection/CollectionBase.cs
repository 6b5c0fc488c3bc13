using System.Collections.Generic;

namespace BraneDor.Collection
{
    /// <summary>
    /// Base of the policy and signature collections: a list that implements
    /// <see cref="ICollection{T}"/> and <see cref="IEnumerable{T}"/>.
    /// </summary>
    public class CollectionBase<T> : List<T>
    {
    }
}
