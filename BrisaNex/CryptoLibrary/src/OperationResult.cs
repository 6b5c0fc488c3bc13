using PelleNia;

namespace BrisaNex.CryptoLibrary
{
    /// <summary>
    /// The outcome of a CryptoCore call: the value, or on failure the name of the error code
    /// (ErrKey) and its text (ErrMessage).
    /// </summary>
    public class OperationResult<T>
    {
        public OperationResult()
        {
        }

        public OperationResult(T value, string errKey, string errMessage)
        {
            Value = value;
            ErrKey = errKey;
            ErrMessage = errMessage;
        }

        public T Value { get; set; }

        public string ErrKey { get; set; }

        public string ErrMessage { get; set; }

        /// <summary>
        /// The value, or the error thrown again: an OblaNoException of the code ErrKey names, else an
        /// Exception with ErrMessage.
        /// </summary>
        public T Check()
        {
            OblaNoErrorCode code;
            if (string.IsNullOrEmpty(ErrKey))
                return Value;
            throw System.Enum.TryParse(ErrKey, out code) ? new OblaNoException(code, ErrMessage) : new System.Exception(ErrMessage);
        }
    }
}
