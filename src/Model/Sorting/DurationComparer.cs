/*
 * Compares QueryDuration objects by one number each: the NHibernate duration when present,
 * otherwise the database duration. A duration with neither value set gets int.MaxValue for
 * ascending or -1 for descending, so it sorts last. Arguments that are not QueryDuration throw.
 */
using System;
using System.Collections;
using System.ComponentModel;
using SolsaVels.Profiler.BackEnd;

namespace SolsaVels.Profiler.Client.Model.Sorting
{
	public class DurationComparer : IComparer
	{
		private readonly ListSortDirection direction;

		public DurationComparer(ListSortDirection direction)
		{
			this.direction = direction;
		}

		#region IComparer Members

		public int Compare(object x, object y)
		{
			var xDuration = x as QueryDuration;
			var yDuration = y as QueryDuration;
			var xValue = 0;
			var yValue = 0;

			if (xDuration == null || yDuration == null)
			{
				throw new InvalidOperationException("Object type must be QueryDuration");
			}
			if (xDuration.InDatabase == null && xDuration.InNHibernate == null)
			{
				xValue = direction == ListSortDirection.Ascending ? int.MaxValue : -1;
			}
			else
			{
				// Example: InNHibernate null with InDatabase 40 yields 40, and InNHibernate 12
				// with InDatabase 40 yields 12.
				xValue = xDuration.InNHibernate ?? xDuration.InDatabase ?? 0;
			}

			if (yDuration.InDatabase == null && yDuration.InNHibernate == null)
			{
				yValue = direction == ListSortDirection.Ascending ? int.MaxValue : -1;
			}
			else
			{
				yValue = yDuration.InNHibernate ?? yDuration.InDatabase ?? 0;
			}

			return xValue - yValue;
		}

		#endregion
	}
}
