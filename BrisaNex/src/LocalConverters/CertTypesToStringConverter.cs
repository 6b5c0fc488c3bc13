/*
 * One-way WPF value converter that turns a CertTypes value into its localized combo-box label from
 * the Resources strings. ConvertBack returns DependencyProperty.UnsetValue, so the binding never
 * writes a value back to its source.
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
	internal class CertTypesToStringConverter : BaseConverter, IValueConverter
	{
		#region Интерфейс IValueConverter

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var result = string.Empty;

			if (value != null)
			{
				// The cast needs value to be a boxed CertTypes value. A null value is filtered out
				// above and yields an empty string.
				switch ((CertTypes) value)
				{
					case CertTypes.KeyEx:
						result = Resources.PreviewCertificatesComboBoxTypeItem1;
						break;
					case CertTypes.KeySign:
						result = Resources.PreviewCertificatesComboBoxTypeItem2;
						break;
					case CertTypes.CADSE:
						result = Resources.PreviewCertificatesComboBoxTypeItem3;
						break;
					case CertTypes.SSL:
						result = Resources.PreviewCertificatesComboBoxTypeItem4;
						break;
					case CertTypes.IITSign:
						result = Resources.PreviewCertificatesComboBoxTypeItem5;
						break;
					case CertTypes.IITEx:
						result = Resources.PreviewCertificatesComboBoxTypeItem6;
						break;
					case CertTypes.ISCKeysStorageSign:
						result = Resources.PreviewCertificatesComboBoxTypeItem7;
						break;
					case CertTypes.ISCKeysStorageEx:
						result = Resources.PreviewCertificatesComboBoxTypeItem8;
						break;
				}
			}

			// A CertTypes member with no case in the switch leaves the result empty rather than
			// throwing.
			return result;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return DependencyProperty.UnsetValue;
		}

		#endregion
	}
}
