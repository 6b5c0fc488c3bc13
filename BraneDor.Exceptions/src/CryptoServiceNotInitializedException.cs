/*
 * Defines an exception type that derives directly from Exception and adds no state beyond the
 * message and optional inner exception it inherits.
 */
using System;

namespace BraneDor.Exceptions
{
   public class CryptoServiceNotInitializedException : Exception
    {
        public CryptoServiceNotInitializedException() { }
        public CryptoServiceNotInitializedException(string message) : base(message) { }      
        /// <summary>
        /// string.Format runs before the base constructor, so a placeholder index beyond the
        /// supplied args throws FormatException instead of creating this exception.
        /// </summary>
        public CryptoServiceNotInitializedException(string format, params object[] args) : base(string.Format(format, args)) { }
        public CryptoServiceNotInitializedException(string message, Exception innerException) : base(message, innerException) { }
        public CryptoServiceNotInitializedException(string format, Exception innerException, params object[] args) : base(string.Format(format, args), innerException) { }
    }
}
