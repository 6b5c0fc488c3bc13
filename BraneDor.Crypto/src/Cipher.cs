using System;
using System.Security.Cryptography;

namespace BraneDor.Crypto
{
    /// <summary>
    /// Reversible encryption of the password and PIN that SignConfig saves: DPAPI for the current
    /// user, so only the same user can read them back.
    /// </summary>
    internal static class Cipher
    {
        private static readonly byte[] Entropy = "BraneDor.Crypto.SignConfig".Utf8GetBytes();

        internal static string Encrypt(string value)
        {
            return ProtectedData.Protect(value.Utf8GetBytes(), Entropy, DataProtectionScope.CurrentUser).ToBase64String();
        }

        /// <summary>
        /// Throws when value was not made by Encrypt for this user.
        /// </summary>
        internal static string Decrypt(string value)
        {
            return ProtectedData.Unprotect(value.FromBase64String(), Entropy, DataProtectionScope.CurrentUser).Utf8GetString();
        }
    }
}
