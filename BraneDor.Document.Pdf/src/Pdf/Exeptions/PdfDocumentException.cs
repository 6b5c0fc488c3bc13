/*
 * Exception for document errors with the same set of constructors: a plain or string.Format-built
 * message and an optional inner cause.
 */
using System;

namespace BraneDor.Document.Pdf.Exeptions
{
    public class PdfDocumentException : Exception
    {
        public PdfDocumentException()
            : base()
        {
        }
        public PdfDocumentException(string message) : base(message)
        {
        }
        public PdfDocumentException(string format, params object[] args) : base(string.Format(format, args))
        {
        }
        public PdfDocumentException(string message, Exception innerException) : base(message, innerException)
        {

        }
        /// <summary>
        /// A call with only a message and an Exception binds to the unformatted overload above, so
        /// braces in that message stay literal.
        /// </summary>
        public PdfDocumentException(string format, Exception innerException, params object[] args) : base(string.Format(format, args), innerException)
        {

        }

    }
}
