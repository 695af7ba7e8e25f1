/*
 * Converts a comparison ExpressionType into lowercase words for display, and falls back to the
 * enum value for operators it has no words for.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq.Expressions;
using System.Windows.Data;
using SolsaVels.Profiler.Client.Model.Filtering;

namespace SolsaVels.Profiler.Client.Converters
{
	[ValueConversion(typeof(ExpressionType), typeof(string), ParameterType = typeof(IFilter))]
	public class OperatorDisplayNameConverter : IValueConverter
	{
		#region Static Constructor

		static OperatorDisplayNameConverter()
		{
			// Only GreaterThan and LessThan have words here, the same two operators that
			// FilterByDuration offers.
			Lookup = new Dictionary<ExpressionType, string>
				{
					{ ExpressionType.GreaterThan, "greater than" },
					{ ExpressionType.LessThan, "less than" }
				};
		}

		#endregion

		private static readonly Dictionary<ExpressionType, string> Lookup;

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null) return null;

			var expressionType = (ExpressionType)value;
			// Other operators, such as Equal, come back as the boxed enum value rather than a
			// string. The parameter is never read.
			return Lookup.ContainsKey(expressionType) ? Lookup[expressionType] : value;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
