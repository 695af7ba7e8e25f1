/*
 * Compares nullable double average durations and returns only -1, 0 or 1. A null side gets
 * int.MaxValue when ascending and -1 when descending, which places nulls last in either direction.
 */
using System.Collections;
using System.ComponentModel;

namespace SolsaVels.Profiler.Client.Model.Sorting
{
	public class AvgDurationComparer : IComparer
	{
		private ListSortDirection direction;

		public AvgDurationComparer(ListSortDirection direction)
		{
			this.direction = direction;
		}

		#region IComparer Members

		public int Compare(object x, object y)
		{
			double? xAvgDur = 0;
			double? yAvgDur = 0;

			if (x == null && y == null)
			{
				return 0;
			}
			if (x == null)
			{
				xAvgDur = direction == ListSortDirection.Ascending ? int.MaxValue : -1;
				yAvgDur = y as double?;
			}
			else if (y == null)
			{
				yAvgDur = direction == ListSortDirection.Ascending ? int.MaxValue : -1;
				xAvgDur = x as double?;
			}
			else
			{
				xAvgDur = x as double?;
				yAvgDur = y as double?;
			}

			double? result = xAvgDur - yAvgDur;
			// If either value is not a double, the subtraction is null, both tests fail and the
			// result is 0.
			return result > 0 ? 1 : (result < 0 ? -1 : 0);
		}
		#endregion
	}
}
