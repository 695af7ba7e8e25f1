/*
 * Turns a session Guid into the text of a jump menu entry. It looks the session up in the shared
 * ApplicationModel obtained from the service locator and translates the session's name through the
 * current profile. An id with no matching session yields an empty string, and converting back is
 * not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using SolsaVels.Profiler.BackEnd.Profiles;
using SolsaVels.Profiler.Client.Model;
using Microsoft.Practices.ServiceLocation;
using System.Linq;

namespace SolsaVels.Profiler.Client.Converters
{
	public class SessionIdToSessionNameConverter : IValueConverter
	{
		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var sessionId = (Guid)value;
			var model = ServiceLocator.Current.GetInstance<ApplicationModel>();

			var sessionModel = model.Sessions.Where(s => s.Id == sessionId).FirstOrDefault();

			return sessionModel != null ? string.Format("Jump to {0}", Profile.Current.Translate(sessionModel.Name)) : string.Empty;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		#endregion
	}
}
