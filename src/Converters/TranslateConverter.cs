/*
 * One-way converter that passes a value's text through the current profile's Translate.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using SolsaVels.Profiler.BackEnd.Profiles;

namespace SolsaVels.Profiler.Client.Converters
{
	[ValueConversion(typeof(string), typeof(string))]
	public class TranslateConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Null stays null; any other value is turned into text with ToString before
			// translation.
			return value == null ? null : Profile.Current.Translate(value.ToString());
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
