/*
 * Value converter that maps a row index to a background brush from the application resource
 * AlternatingBackgrounds. The brush list is loaded on first use and cached in a static field;
 * converting back is not supported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace SolsaVels.Profiler.Client.Converters
{
	public class AlternatingBackgroundConverter : IValueConverter
	{
		private static IList<Brush> brushes;

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// The value is converted to a 16-bit integer and used directly as an index, so it must
			// lie within the brush list.
			var index = System.Convert.ToInt16(value);
			if (brushes == null)
				brushes = RetrieveBackgroundBrushes();
			return brushes[index];
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		private static IList<Brush> RetrieveBackgroundBrushes()
		{
			var brushArray = (ArrayExtension)Application.Current.FindResource("AlternatingBackgrounds");
			return brushArray.Items.Cast<Brush>().ToList();
		}
	}
}
