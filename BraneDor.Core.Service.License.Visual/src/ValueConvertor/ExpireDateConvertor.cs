/*
 * Converts a bound expiration value to day.month.year text, and shows nothing for null or
 * unparsable input.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace BraneDor.Core.Service.License.Visual.ValueConvertor
{
	/// <summary>
	///  Форматирование даты окончания срока действия
	/// </summary>
	public class ExpireDateConvertor :  IValueConverter
	{
		/// <summary>
		/// The format is applied with a fixed Ukrainian culture rather than the binding's culture.
		/// </summary>
		private readonly CultureInfo _info = new CultureInfo("uk-UA");
		private const string DateFormat = "dd.MM.yyyy";
        
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null)
				return string.Empty;
			DateTime dt;
			// The value is parsed from its string form, so DateTime values and date strings are
			// both accepted. Anything unparsable yields an empty string.
			if (!DateTime.TryParse(value.ToString(), out dt))
				return string.Empty;

			return dt.ToString(DateFormat, _info);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// UnsetValue tells the binding that no value is written back to the source.
			return System.Windows.DependencyProperty.UnsetValue;
		}
	}
}
