/*
 * Turns the presence of a value into a boolean: any non-null value, even an empty string or zero,
 * gives true, and null gives false.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace SolsaVels.Profiler.Client.Converters
{
	[ValueConversion(typeof(object), typeof(bool))]
	public class NullToFalseConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value != null;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
