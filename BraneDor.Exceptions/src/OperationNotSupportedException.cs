/*
 * Declares a plain exception subclass offering the usual constructor set, with two overloads that
 * build the message through string.Format.
 */
using System;

namespace BraneDor.Exceptions
{
   public class OperationNotSupportedException : Exception
    {
        public OperationNotSupportedException() { }
        public OperationNotSupportedException(string message) : base(message) { }      
        /// <summary>
        /// A null format makes string.Format throw ArgumentNullException before this exception
        /// exists.
        /// </summary>
        public OperationNotSupportedException(string format, params object[] args) : base(string.Format(format, args)) { }
        public OperationNotSupportedException(string message, Exception innerException) : base(message, innerException) { }
        public OperationNotSupportedException(string format, Exception innerException, params object[] args) : base(string.Format(format, args), innerException) { }
    }
}
