using System.Collections.Generic;
using System.Linq;
using SolsaVels.Profiler.BackEnd.Model;

namespace SolsaVels.Profiler.BackEnd.Filtering
{
	/// <summary>Decides, from the configuration, whether an alert may be raised on a statement.</summary>
	public static class AlertFilter
	{
		public static bool Allows(AlertInformation alert, Statement statement, BackendConfiguration configuration)
		{
			// Copied first: the client adds to these lists from its own thread.
			if ((configuration.DisabledAlerts ?? new List<string>()).ToArray().Contains(alert.Title))
				return false;
			var ignored = (configuration.IgnoredAlertsOnStatements ?? new List<IgnoredAlertInfo>()).ToArray();
			if (ignored.Length == 0)
				return true;
			var methods = statement.StackTraceMethods;
			return ignored.Any(x => x.Alert == alert.Title && x.RawSql == statement.RawSql &&
			                        (x.StackTraceFrames ?? new string[0]).SequenceEqual(methods)) == false;
		}
	}
}
