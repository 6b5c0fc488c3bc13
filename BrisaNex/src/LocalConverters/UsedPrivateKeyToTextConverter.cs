/*
 * Shows a bool as the resource text for yes or no; null or any non-bool value gives empty text,
 * and converting back sets nothing.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using BrisaNex.Properties;
using BrisaNex.ViewsHelpers.Converters;

namespace BrisaNex.LocalConverters
{
    public class UsedPrivateKeyToTextConverter : BaseConverter, IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var res = string.Empty;

            if (value != null)
            {
                if (value is bool)
                {
                    // Example: true reads Resources.Yes and false reads Resources.No.
                    res = (bool)value ? Resources.Yes : Resources.No;
                }
            }

            return res;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }

        #endregion
    }
}
