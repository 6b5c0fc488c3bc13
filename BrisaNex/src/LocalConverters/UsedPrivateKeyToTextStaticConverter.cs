/*
 * Lets code outside bindings get the yes/no text through one shared converter; a non-bool argument
 * returns an empty string rather than failing.
 */
using System.Globalization;

namespace BrisaNex.LocalConverters
{
    public class UsedPrivateKeyToTextStaticConverter
    {
        private static readonly UsedPrivateKeyToTextConverter Converter = new UsedPrivateKeyToTextConverter();

        public static string Convert(object value)
        {
            return Converter.Convert(value, null, null, CultureInfo.CurrentCulture).ToString();
        }
    }
}
