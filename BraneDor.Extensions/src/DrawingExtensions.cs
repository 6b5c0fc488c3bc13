using System;
using System.Drawing;

namespace BraneDor.Extensions
{
    /// <summary>
    /// Turns the texts that signature labels store (font style, alignment) into drawing values.
    /// </summary>
    public static class DrawingExtensions
    {
        /// <summary>
        /// "Bold", "Bold, Italic" and so on; empty or unknown text gives Regular.
        /// </summary>
        public static FontStyle ToFontStyle(this string value)
        {
            FontStyle style;
            return !value.IsNullOrWhiteSpace() && Enum.TryParse(value, true, out style) ? style : FontStyle.Regular;
        }

        /// <summary>
        /// "Near", "Center" or "Far"; empty or unknown text gives Near.
        /// </summary>
        public static StringAlignment ToStringAlignment(this string value)
        {
            StringAlignment alignment;
            return !value.IsNullOrWhiteSpace() && Enum.TryParse(value, true, out alignment) ? alignment : StringAlignment.Near;
        }
    }
}
