/*
 * Maps a certificate validity state to the text of the matching item in a certificate preview
 * combo box, for one-way bindings only.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using BrisaNex.Properties;
using BrisaNex.ViewsHelpers.AdditionalClasses;
using BrisaNex.ViewsHelpers.Converters;

namespace BrisaNex.LocalConverters
{
    internal class ValidityCertTypesToStringConverter : BaseConverter, IValueConverter
    {
        #region Implementation of IValueConverter

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var res = string.Empty;

            if (value != null)
            {
                // The cast needs a boxed ValidityCertTypes; null is skipped above and gives empty
                // text, as does any member not listed.
                switch ((ValidityCertTypes)value)
                {
                    // The four states map in order to the numbered item resources 1 to 4: Unknown
                    // to 1, Checked to 2, Damaged to 3 and Expired to 4.
                    case ValidityCertTypes.UnknownValidity:
                        res = Resources.PreviewCertificatesComboBoxValidityItem1;
                        break;
                    case ValidityCertTypes.CheckedValidity:
                        res = Resources.PreviewCertificatesComboBoxValidityItem2;
                        break;
                    case ValidityCertTypes.DamagedValidity:
                        res = Resources.PreviewCertificatesComboBoxValidityItem3;
                        break;
                    case ValidityCertTypes.ExpiredValidity:
                        res = Resources.PreviewCertificatesComboBoxValidityItem4;
                        break;
                }
            }

            return res;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var res = DependencyProperty.UnsetValue;
            return res;
        }
        #endregion
    }
}
