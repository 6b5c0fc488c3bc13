using BraneDor.Collection;
using BraneDor.SignaturePolicy.Factory;

namespace BraneDor.SignaturePolicy.Collection
{
    /// <summary>
    /// Колекція типових зобов'язань реалізує <see cref="ICollection<T>"/> і <see cref="IEnumerable<T>"/>
    /// </summary>
    public class CommitmentCollection : CollectionBase<ICommitment>
    {
        /// <summary>
        /// Додати тип зобов'язання до колекції
        /// </summary>
        public ICommitment Add(string text, string semantic, string email)
        {
            // The commitment type comes from the active policy configuration, so a policy switch
            // changes which class is built here.
            var o = CommitmentFactory.NewInstance();

            o.Text = text;

            o.Semantic = semantic;

            o.Email = email;

            // The new commitment is added before it is returned, so callers receive an item
            // already held in the collection.
            Add(o);

            // The same instance is returned, so later changes to it show up in the collection.
            return o;
        }
    }
}
