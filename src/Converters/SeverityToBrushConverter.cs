/*
 * Looks up an application-level brush named after a severity string.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace SolsaVels.Profiler.Client.Converters
{
	[ValueConversion(typeof(string), typeof(Brush))]
	public class SeverityToBrushConverter : IValueConverter
	{
		#region IValueConverter implementation

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The key is the value plus "IconBrush", so "Warning" becomes "WarningIconBrush"; a
			// key with no resource yields null.
			return Application.Current.Resources[value + "IconBrush"];
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		#endregion
	}
}
