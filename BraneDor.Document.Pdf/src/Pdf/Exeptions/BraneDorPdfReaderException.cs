/*
 * Exception for reader failures; its constructors pass a message to Exception as is or build it
 * with string.Format, optionally keeping a cause as InnerException.
 */
using System;

namespace BraneDor.Document.Pdf.Exeptions
{
    public class BraneDorPdfReaderException : Exception
    {
        public BraneDorPdfReaderException()
            : base()
        {
        }
        public BraneDorPdfReaderException(string message) : base(message)
        {
        }
        /// <summary>
        /// The message is formatted at construction, so placeholders that exceed args make
        /// string.Format throw FormatException.
        /// </summary>
        public BraneDorPdfReaderException(string format, params object[] args) : base(string.Format(format, args))
        {
        }
        public BraneDorPdfReaderException(string message, Exception innerException) : base(message, innerException)
        {

        }
        public BraneDorPdfReaderException(string format, Exception innerException, params object[] args) : base(string.Format(format, args), innerException)
        {

        }

    }
}
