/*
 * Contract for a set of references addressed by URI. It offers lookup, single and bulk adding (the
 * bulk clear flag defaults to true), removal and clearing.
 */
using System.Collections.Generic;

namespace BraneDor.Signature
{
    public interface IManifest
    {
        IEnumerable<IReference> References { get; }
        bool ExistsReference(string uri);
        IReference AddReference(string uri, string type, string digestAlgorithm, string digestValue);
        void AddReference(IReference reference);
        void AddRangeReference(IEnumerable<IReference> range, bool clear = true);
        IReference GetReference(string uri);
        void RemoveReference(string uri);
        void ClearReferences();
    }
}
