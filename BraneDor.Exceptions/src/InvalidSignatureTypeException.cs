/*
 * Provides an exception type with plain, formatted and wrapping constructors, each passing its
 * result straight to Exception.
 */
using System;

namespace BraneDor.Exceptions
{
   public class InvalidSignatureTypeException : Exception
    {
        public InvalidSignatureTypeException() { }
        public InvalidSignatureTypeException(string message) : base(message) { }      
        public InvalidSignatureTypeException(string format, params object[] args) : base(string.Format(format, args)) { }
        public InvalidSignatureTypeException(string message, Exception innerException) : base(message, innerException) { }
        /// <summary>
        /// With no args after the inner exception, the two-parameter overload above wins, so
        /// formatting happens only when at least one argument is given.
        /// </summary>
        public InvalidSignatureTypeException(string format, Exception innerException, params object[] args) : base(string.Format(format, args), innerException) { }
    }
}
