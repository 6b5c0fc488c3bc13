/*
 * Member accessor that also records, for assembly-internal use, whether the named member was not
 * found.
 */
using System;

namespace BraneDor.Core.Utilities
{
    public class PropAccessorBase : MemberAccessor
    {
        public PropAccessorBase(Type reflectedType, string name, bool isNotFound)
            : base(reflectedType, name)
        {
            IsNotFound = isNotFound;
        }

        internal bool IsNotFound { get; private set; }
    }
}
