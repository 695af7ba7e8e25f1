/*
 * Compares int arrays by the sum of their elements, and both arguments must be int[]. An empty
 * array takes the sentinel int.MaxValue when ascending or -1 when descending, so it sorts after
 * the non-empty ones.
 */
using System;
using System.Collections;
using System.ComponentModel;

namespace SolsaVels.Profiler.Client.Model.Sorting
{
	public class CountOfRowsComparer : IComparer
	{
		private readonly ListSortDirection direction;

		public CountOfRowsComparer(ListSortDirection direction)
		{
			this.direction = direction;
		}

		#region IComparer Members

		public int Compare(object x, object y)
		{
			var xArray = x as int[];
			var yArray = y as int[];

			if (xArray == null || yArray == null)
			{
				throw new InvalidOperationException("Object type must be int[]");
			}
			var xCount = 0;
			if (xArray.Length == 0)
			{
				xCount = direction == ListSortDirection.Ascending ? int.MaxValue : -1;
			}
			else
			{
				// Example: [2, 3] gives a count of 5, while [0] gives 0 and so sorts apart from an
				// empty array.
				foreach (var count in xArray)
				{
					xCount += count;
				}
			}

			var yCount = 0;
			if (yArray.Length == 0)
			{
				yCount = direction == ListSortDirection.Ascending ? int.MaxValue : -1;
			}
			else
			{
				foreach (var count in yArray)
				{
					yCount += count;
				}
			}

			return xCount - yCount;
		}

		#endregion
	}
}
