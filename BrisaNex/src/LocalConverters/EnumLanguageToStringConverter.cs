/*
 * One-way WPF converter that turns a Language value, or its name as text, into the localized name
 * of that language. Null or an unmapped member gives an empty string.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using BrisaNex.Infrastructure;
using BrisaNex.Properties;
using BrisaNex.ViewsHelpers.Converters;

namespace BrisaNex.LocalConverters
{
	public class EnumLanguageToStringConverter : BaseConverter, IValueConverter
	{
		#region Интерфейс IValueConverter

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var result = string.Empty;

			if (value != null)
			{
				// Enum.Parse throws for any text that Language does not define as a member name.
				var val = (Language) Enum.Parse(typeof (Language), value.ToString());
				switch (val)
				{
					case Language.English:
						result = Resources.English;
						break;
					case Language.Russian:
						result = Resources.Russian;
						break;
					case Language.Ukraine:
						result = Resources.Ukrainian;
						break;
				}
			}

			return result;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// UnsetValue tells the binding to leave the source unchanged.
			return DependencyProperty.UnsetValue;
		}

		#endregion Интерфейс IValueConverter
	}
}
