/*
 * One-way converter that shows row counts as a comma-separated list.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace SolsaVels.Profiler.Client.Converters
{
	[ValueConversion(typeof(int[]), typeof(string))]
	public class CountOfRowsConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var counts = value as int[];
			if (counts == null)
				return string.Empty;
			// Each count is formatted in the binding culture, so [3, 0, 12] becomes "3, 0, 12"; a
			// null or non-array value gives an empty string.
			return string.Join(", ", counts.Select(count => count.ToString(culture)).ToArray());
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
