/*
 * Declares an exception subclass whose five constructors all forward a message and/or inner
 * exception to the Exception base.
 */
using System;

namespace BraneDor.Exceptions
{
   public class InvalidFileTypeException : Exception
    {
        public InvalidFileTypeException() { }
        /// <summary>
        /// A single string argument binds here rather than to the params overload, so braces in it
        /// stay literal and are never formatted.
        /// </summary>
        public InvalidFileTypeException(string message) : base(message) { }      
        public InvalidFileTypeException(string format, params object[] args) : base(string.Format(format, args)) { }
        public InvalidFileTypeException(string message, Exception innerException) : base(message, innerException) { }
        public InvalidFileTypeException(string format, Exception innerException, params object[] args) : base(string.Format(format, args), innerException) { }
    }
}
