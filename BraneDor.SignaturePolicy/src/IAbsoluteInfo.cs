using System;

namespace BraneDor.SignaturePolicy
{
    /// <summary>
    /// Sign policy period
    /// </summary>
    public interface IAbsoluteInfo
    {
        /// <summary>
        /// Not before
        /// </summary>
        DateTime NotBefore { get; set; }
        /// <summary>
        /// Not after
        /// </summary>
        DateTime NotAfter { get; set; }
    }
}
