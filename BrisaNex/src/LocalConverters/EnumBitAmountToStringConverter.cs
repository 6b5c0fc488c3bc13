/*
 * One-way WPF converter that labels a BitAmount value as its number followed by the localized unit
 * text from Resources.Bit.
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
	public class EnumBitAmountToStringConverter : BaseConverter, IValueConverter
	{
		#region Intarfaces

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var result = string.Empty;

			if (value != null)
			{
				// Parsing the ToString text accepts both the enum value and its name. An unknown
				// name makes Enum.Parse throw.
				var val = (BitAmount) Enum.Parse(typeof (BitAmount), value.ToString());
				switch (val)
				{
					case BitAmount.bits257:
						result = "257 ";
						break;
					case BitAmount.bits307:
						result = "307 ";
						break;
					case BitAmount.bits367:
						result = "367 ";
						break;
					case BitAmount.bits431:
						result = "431 ";
						break;
				}
			}

			// The unit is appended in every case. bits307 gives "307 " plus the unit, while null
			// or a member outside the four listed gives the unit text alone.
			result += Resources.Bit;

			return result;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return DependencyProperty.UnsetValue;
		}

		#endregion Intarfaces
	}
}
