using System;

namespace BrisaNex.Models.SigningFiles
{
    /// <summary>
    /// Вид подписи
    /// </summary>
    [Flags]
    public enum SignTypeEnum
    {
        /// <summary>
        /// Powers of two, so types combine with | and are tested with HasFlag; no member is 0.
        /// </summary>
        Inner = 1,
        Outer = 2,
        Asics = 4,
        Asice = 8,
        Xml = 16
    }
}
