/*
 * Holds pairs of a signature and an object, and returns the object stored for a given signature.
 */
using System;
using System.Linq;

namespace BraneDor.Signature.Collection
{
    public class SignatureCollection : BraneDor.Collection.CollectionBase<SignatureItem>
    {
        private Type _referenceType;

        public SignatureCollection(Type referenceType)
        {
            _referenceType = referenceType;
        }

        /// <summary>
        /// Because == on an interface type compares references, this finds only the same signature
        /// object. It returns the first match, or null when no item holds it.
        /// </summary>
        public object GetReference(ISignature value)
        {
            SignatureItem item = this.FirstOrDefault(o => o.Signture == value);
            if (item != null)
            {
                return item.Reference;
            }
            return null;
        }
    }

    public class SignatureItem
    {
        public ISignature Signture { get; set; }
        public object Reference { get; set; }
    }
}
