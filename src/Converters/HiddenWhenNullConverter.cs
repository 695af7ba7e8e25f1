/*
 * Maps null to a hidden visibility and every non-null value to Visible.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace SolsaVels.Profiler.Client.Converters
{
	[ValueConversion(typeof(object), typeof(Visibility))]
	public class HiddenWhenNullConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The parameter, if given, names the Visibility used for null, for example
			// "Collapsed"; Enum.Parse throws on any other name.
			object displayWhenHiddenValue = parameter == null ? Visibility.Hidden : Enum.Parse(typeof(Visibility), parameter.ToString());

			return value == null ? displayWhenHiddenValue: Visibility.Visible;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
