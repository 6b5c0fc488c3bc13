/*
 * Binds an enum property to a boolean that is true when the value equals the member named by the
 * converter parameter, and turns true back into that member.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace BrisaNex.LocalConverters
{
    public class EnumToBooleanConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || parameter == null)
            {
                return false;
            }

            // A parameter that names no member of the value's enum yields false instead of a parse
            // exception.
            if (Enum.IsDefined(value.GetType(), parameter))
            {
                var parameterValue = Enum.Parse(value.GetType(), parameter.ToString());
                return value.Equals(parameterValue);
            }

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter == null || !true.Equals(value))
            {
                // False or a missing parameter leaves the source untouched through
                // Binding.DoNothing.
                return Binding.DoNothing;
            }

            return Enum.Parse(targetType, parameter.ToString());
        }

        #endregion
    }
}
