using BraneDor.Collection;
using System.Linq;

namespace BraneDor.SignaturePolicy.Collection
{
    /// <summary>
    /// Колекція підписантів реалізує <see cref="ICollection<T>"/> і <see cref="IEnumerable<T>"/>
    /// </summary>
    public class SignerCollection : CollectionBase<ISigner>
    {
        /// <summary>
        /// Пошук і повернення екземпляр підписанта за його унікальним номером
        /// </summary>
        public ISigner Get(string id)
        {
            // Returns null when no signer has the given id; ids compare by ordinal string
            // equality, so case matters.
            return this.FirstOrDefault(o => o.Id == id);
        }

        /// <summary>
        /// Сортувати критерій <see cref="ISigner.Id"/>
        /// </summary>
        public void Sort(bool descending = false)
        {
            // The ordered sequence is materialised before Clear, so the re-add does not read an
            // empty source.
            var elements = (descending ? this.OrderByDescending(o => o.Id) : this.OrderBy(o => o.Id)).ToList();

            Clear();

            // Re-adding refills the collection in sorted order.
            AddRange(elements);
        }
    }
}
