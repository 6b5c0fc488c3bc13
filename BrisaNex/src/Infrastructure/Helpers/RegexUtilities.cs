using System;
using System.Text.RegularExpressions;

namespace BrisaNex.Infrastructure.Helpers
{
    public static class RegexUtilities
    {
        /// <summary>
        /// An address of the form name@domain.zone: no spaces, one @, a domain of dotted parts with
        /// a zone of at least two characters (Cyrillic domains included).
        /// </summary>
        public static bool IsValidEmail(string email)
        {
            if (string.IsNullOrEmpty(email))
                return false;

            try
            {
                return Regex.IsMatch(email, @"^[^@\s]+@([\w-]+\.)+[\w-]{2,}\z", RegexOptions.None, TimeSpan.FromMilliseconds(250));
            }
            catch (RegexMatchTimeoutException)
            {
                return false;
            }
        }
    }
}
