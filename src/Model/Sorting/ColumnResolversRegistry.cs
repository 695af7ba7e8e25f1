/*
 * Maps column names to functions that extract a named value from an item of type T. Looking up a
 * name that was never registered throws InvalidOperationException.
 */
using System;
using System.Collections.Generic;

namespace SolsaVels.Profiler.Client.Model.Sorting
{
	public class ColumnResolversRegistry<T>
	{
		readonly IDictionary<string, Func<T, KeyValuePair<string, object>>> columnResolvers;

		public ColumnResolversRegistry()
		{
			columnResolvers = new Dictionary<string, Func<T, KeyValuePair<string, object>>>();
		}

		public void Register(string name, Func<T, KeyValuePair<string, object>> columnResolver)
		{
			// Dictionary.Add throws when the name is already registered.
			columnResolvers.Add(name, columnResolver);
		}

		public Func<T, KeyValuePair<string, object>> Resolve(string name)
		{
			if (!columnResolvers.ContainsKey(name))
			{
				throw new InvalidOperationException(string.Format("Column {0} has not assigned resolver", name));
			}
			return columnResolvers[name];
		}
	}
}
