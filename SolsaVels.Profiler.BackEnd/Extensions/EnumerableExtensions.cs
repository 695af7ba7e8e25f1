/*
 * Runs the action on each item in order, at once; a throwing action stops the rest.
 */
using System;
using System.Collections.Generic;

namespace SolsaVels.Profiler.BackEnd.Extensions
{
	public static class EnumerableExtensions
	{
		public static void Apply<T>(this IEnumerable<T> source, Action<T> action)
		{
			foreach (var item in source)
			{
				action(item);
			}
		}
	}
}
