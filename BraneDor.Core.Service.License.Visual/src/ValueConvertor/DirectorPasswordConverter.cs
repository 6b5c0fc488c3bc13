using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace BraneDor.Core.Service.License.Visual.ValueConvertor
{
	/// <summary>
	///  Конвертор двух пар PasswordBox в tuple для валидации полей данных при обратной привязке
	/// </summary>
	internal class DirectorPasswordConverter : IMultiValueConverter
	{
		/// <summary>
		/// This expects exactly four PasswordBox values in binding order; fewer values throw
		/// IndexOutOfRange, and other types throw InvalidCast.
		/// </summary>
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			var res = new Tuple<PasswordBox, PasswordBox, PasswordBox, PasswordBox>(
				(PasswordBox)values[0], (PasswordBox)values[1], (PasswordBox)values[2], (PasswordBox)values[3]);

			return res;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			// The tuple is only read by validation, so there is never a conversion back.
			throw new NotSupportedException();
		}
	}
}
