/*
 * Abstract base for crypto errors that pairs the exception message, exposed again as ErrorText,
 * with a string ErrorCode; the three-argument constructor also keeps a COMException as the inner
 * exception.
 */
using System;
using System.Runtime.InteropServices;

namespace BraneDor.Crypto
{
    // используем InteropServices.COMException, т.к. System.Runtime.InteropServices.ExternalException недоступен из VB6
    public abstract class CryptoException : Exception
    {
        protected CryptoException()
        {
        }

        protected CryptoException(string errorText, string errorCode) : base(errorText)
        {
            ErrorCode = errorCode;
        }

        protected CryptoException(string errorCode, string errorText, COMException ex) : base(errorText,ex)
        {            
            ErrorCode = errorCode;
        }

        public string ErrorText
        {
            get { return Message; }
        }

        /// <summary>
        /// Set only through the constructors; it stays null when the parameterless constructor is
        /// used.
        /// </summary>
        public string ErrorCode { get; private set; }

    }
}
