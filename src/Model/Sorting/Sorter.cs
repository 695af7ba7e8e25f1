/*
 * Sorts a list by wrapping the specification's column resolver and direction in a
 * StatementsComparer and passing that comparer to Sort.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace SolsaVels.Profiler.Client.Model.Sorting
{
	public class Sorter<T>
	{
		public List<T> Sort(IList<T> statements, SortSpecification<T> specification)
		{
			return statements.Sort(new StatementsComparer<T>(specification.SortColumnResolver, specification.Direction));
		}
	}
}
