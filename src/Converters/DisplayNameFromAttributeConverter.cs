/*
 * Turns a type, or the type of an object, into a translated display label taken from its
 * DisplayName attribute.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using SolsaVels.Profiler.BackEnd.Profiles;

namespace SolsaVels.Profiler.Client.Converters
{
	public class DisplayNameFromAttributeConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// A Type value is used as it is; any other object contributes its runtime type, and
			// inherited attributes are not searched.
			var type = value as Type ?? value.GetType();
			var displayNameAttribute = type
				.GetCustomAttributes(typeof(DisplayNameAttribute), false)
				.Select(attribute => (DisplayNameAttribute)attribute).FirstOrDefault();
			// Without the attribute, the warning text itself goes through Translate, for example
			// "No DisplayName attribute on Foo!".
			var displayName = displayNameAttribute == null ? string.Format("No DisplayName attribute on {0}!", type.Name) : displayNameAttribute.DisplayName;
			return Profile.Current.Translate(displayName);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
