using System;

namespace BraneDor.Crypto
{
    /// <summary>
    /// One configured crypto provider as the provider lists show it.
    /// </summary>
    public class CryptoProviderInfo
    {
        public Guid CryptoServiceId { get; set; }

        /// <summary>
        /// Position of the provider in the crypto services section.
        /// </summary>
        public int Index { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The provider's name in the current UI culture.
        /// </summary>
        public string LocalizeText { get; set; }
    }
}
