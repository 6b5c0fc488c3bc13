/*
 * Exception that carries an OperationState code along with its message, so callers can branch on
 * State instead of parsing the text; constructors given no state leave the code at Error.
 */
using System;
using System.Runtime.Serialization;

namespace BraneDor.Core
{
    public class CheckException : Exception
    {
        /// <summary>
        /// The initializer runs in every constructor, including the serialization one, so a
        /// deserialized instance also reports Error.
        /// </summary>
        private readonly OperationState _state = OperationState.Error;

        public CheckException()
        {
        }

        public CheckException(OperationState state, string message) : base(message)
        {
            _state = state;
        }

        public CheckException(OperationState state, string message, Exception innerException)
            : base(message, innerException)
        {
            _state = state;
        }

        public CheckException(string message) : base(message)
        {
        }

        public CheckException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected CheckException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public OperationState State
        {
            get { return _state; }
        }
    }
}
