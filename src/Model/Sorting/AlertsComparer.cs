/*
 * Orders alert collections by the highest severity each one contains, with an empty collection
 * counting as 0. Both arguments must be ObservableCollection<StatementAlert>, or the comparison
 * throws.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;

namespace SolsaVels.Profiler.Client.Model.Sorting
{
	public class AlertsComparer : IComparer
	{
		public int Compare(object x, object y)
		{
			var alertsX = x as ObservableCollection<StatementAlert>;
			var alertsY = y as ObservableCollection<StatementAlert>;
			if (alertsX == null || alertsY == null)
			{
				throw new InvalidOperationException("Object type must by ObservableCollection<StatementAlert>");
			}

			var severityX = 0;
			foreach (var alert in alertsX)
			{
				severityX = Math.Max(severityX, (int) alert.Severity);
			}

			var severityY = 0;
			foreach (var alert in alertsY)
			{
				severityY = Math.Max(severityY, (int) alert.Severity);
			}

			// Example: severities {1, 3} against {2} give 3 - 2 = 1, so the first collection sorts
			// after the second.
			return severityX - severityY;
		}
	}
}
