/*
 * Turns a UsageTypes value into a readable key-usage text from resources, for one-way bindings.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using BrisaNex.Properties;
using BrisaNex.ViewsHelpers.Converters;
using PelleNia;

namespace BrisaNex.LocalConverters
{
    public class UsageTypesToStringConverter : BaseConverter, IValueConverter
    {
        #region Implementation of IValueConverter

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var res = string.Empty;

            // Unlike the other converters here there is no null check: value must be a boxed
            // UsageTypes, since unboxing null or another type throws.
            var usageType = (UsageTypes)value;

            // Any value outside the four listed cases gives empty text.
            switch (usageType)
            {
                case UsageTypes.UT_Encryption:
                    res = Resources.UsageEncription;
                    break;
                case UsageTypes.UT_Signature:
                    res = Resources.UsageSignature;
                    break;
                case UsageTypes.UT_SignatureAndEncryption:
                    res = Resources.UsageSignatureAndEncription;
                    break;
                case UsageTypes.UT_NONE:
                    res = Resources.UsageUnknown;
                    break;
            }

            return res;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // UnsetValue makes a two-way binding leave the source unchanged.
            var res = DependencyProperty.UnsetValue;
            return res;
        }
        #endregion
    }
}
