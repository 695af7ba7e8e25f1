// Stand-in for Caliburn.Core (Caliburn 1.x, which no registry serves): the Apply extension.
using System;
using System.Collections.Generic;

namespace Caliburn.Core
{
	public static class EnumerableExtensions
	{
		public static void Apply<T>(this IEnumerable<T> items, Action<T> action)
		{
			foreach (var item in items)
				action(item);
		}
	}
}
