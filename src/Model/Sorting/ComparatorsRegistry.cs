/*
 * Keeps IComparer instances by column name. Registering a name that already exists is ignored, so
 * the first comparer wins, and resolving an unknown name throws InvalidOperationException.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace SolsaVels.Profiler.Client.Model.Sorting
{
	public class ComparatorsRegistry
	{
		private IDictionary<string, IComparer> comparators;

		public ComparatorsRegistry()
		{
			Comparators = new Dictionary<string, IComparer>();
		}

		public IDictionary<string, IComparer> Comparators
		{
			get { return comparators; }
			private set { comparators = value; }
		}

		public IComparer Resolve(string name)
		{
			// The entries are scanned in turn for a key equal to the name before the indexer is
			// used.
			foreach (var comparator in Comparators)
			{
				if (name == comparator.Key)
				{
					return Comparators[name];
				}
			}
			throw new InvalidOperationException(string.Format("Comparator for {0} does not exist", name));
		}

		public void Register(string name, IComparer comparator)
		{
			if (!Comparators.ContainsKey(name))
			{
				Comparators.Add(name, comparator);
			}
		}
	}
}
