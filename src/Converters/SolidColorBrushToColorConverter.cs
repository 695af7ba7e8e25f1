/*
 * Extracts the colour of a solid brush for bindings that need a Color.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace SolsaVels.Profiler.Client.Converters
{
	[ValueConversion(typeof(SolidColorBrush), typeof(Color))]
	public class SolidColorBrushToColorConverter : IValueConverter
	{
		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var brush = value as SolidColorBrush;
			// Null or any other kind of brush, such as a gradient, falls back to black rather than
			// failing.
			return (brush == null) ? Colors.Black : brush.Color;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		#endregion
	}
}
