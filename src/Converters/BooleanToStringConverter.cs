/*
 * Shows a bool as the binding parameter's text or its negation, e.g. parameter "cached" gives
 * "cached" or "not cached"; null stays null.
 */
using System;
using System.Windows.Data;

namespace SolsaVels.Profiler.Client.Converters
{
	public class BooleanToStringConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null) return null;
			var result = ( bool ) value;
			if (result)
				return parameter;
			return "not " + parameter;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Yields true only when the value equals the parameter.
			return Equals(value, parameter);
		}
	}
}
