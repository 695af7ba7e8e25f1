/*
 * Lists the concrete IFilter implementations found in the assembly that defines IFilter.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace SolsaVels.Profiler.Client.Model.Filtering
{
	public class AvailableFiltersProvider
	{
		#region Constructor

		private readonly IEnumerable<Type> types;

		public AvailableFiltersProvider()
		{
			var target = typeof(IFilter);
			// Interfaces count as abstract, so IFilter itself is left out. The query is deferred
			// and rescans the assembly each time Items is enumerated.
			types = from type in target.Assembly.GetTypes()
					where target.IsAssignableFrom(type) && !type.IsAbstract
					select type;

			foreach (var type in types)
			{
				Debug.Assert(type.IsSerializable, type.Name + " is not serializable");
			}
		}

		#endregion

		public IEnumerable<Type> Items
		{
			get { return types; }
		}
	}
}
