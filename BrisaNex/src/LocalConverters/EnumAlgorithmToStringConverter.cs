/*
 * One-way WPF converter from an Algorithm value to its localized display name. Only DSTU41452002
 * has a resource, so any other member, or a null value, shows as an empty string.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using BrisaNex.Infrastructure.GeneratingKey;
using BrisaNex.Properties;
using BrisaNex.ViewsHelpers.Converters;

namespace BrisaNex.LocalConverters
{
	public class EnumAlgorithmToStringConverter : BaseConverter, IValueConverter
	{
		#region Интерфейс IValueConverter

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var result = string.Empty;

			if (value != null)
			{
				// Parsing the ToString text accepts either the enum value itself or its name as a
				// string. A string that names no member makes Enum.Parse throw.
				var val = (Algorithm) Enum.Parse(typeof (Algorithm), value.ToString());
				switch (val)
				{
					case Algorithm.DSTU41452002:
						result = Resources.DSTU41452002;
						break;
				}
			}

			return result;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return DependencyProperty.UnsetValue;
		}

		#endregion Интерфейс IValueConverter
	}
}
