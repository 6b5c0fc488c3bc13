using System;

namespace BraneDor.Licensing
{
    /// <summary>
    /// No licence covers a signature: the certificate's codes and the time of the signature.
    /// </summary>
    public class LicenseException : Exception
    {
        public LicenseException() { }
        public LicenseException(string message) : base(message) { }

        public string DrfoCode { get; set; }
        public string EdrpouCode { get; set; }
        public string Serial { get; set; }
        public DateTime TimeStamp { get; set; }
    }
}
