/*
 * Defines the exceptions raised when a factory cannot build a service, with a circular-reference
 * case that formats its message from the type being created and the chain of types already under
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace BraneDor.Core.Utilities
{
    public class FactoryImplementorException : ApplicationException
    {
        public FactoryImplementorException(string message)
            : base(message)
        {
        }

        public FactoryImplementorException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
        
        protected FactoryImplementorException(SerializationInfo info, StreamingContext context): base(info, context)
        {
        }
    }

    /// <summary>Exception for circular reference situations while instantiating a service.</summary> 
    public class FactoryCircularReferenceException : FactoryImplementorException
    {
        /// <summary>
        /// Kept private so that instances are built through the type-and-stack constructor, which
        /// formats the message.
        /// </summary>
        private FactoryCircularReferenceException(String message) : base(message) { }
        protected FactoryCircularReferenceException(SerializationInfo info, StreamingContext context) : base(info, context) {}

        /// <summary>
        /// The stack should list the types whose creation is in progress, so the message shows the
        /// loop.
        /// </summary>
        internal FactoryCircularReferenceException(Type typeToCreate, IEnumerable<Type> instantiationStack) : this(FormatMessage(typeToCreate, instantiationStack)) { }

        private static string FormatMessage(Type typeToCreate, IEnumerable<Type> instantiationStack)
        {
            // The type's full name comes first, then the stack entries joined with a
            // newline-and-arrow separator.
            return string.Format("Cannot instantiate {0} since it is already in the instantiation stack:\n{1}",
                                 typeToCreate.FullName, instantiationStack.Join("\n --> ", null));
        }
    }
}
