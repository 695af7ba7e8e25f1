/*
 * Finds the layout entry whose Step equals the given model under ==, by a linear scan of the list.
 * It returns null when nothing matches, including for a null step.
 */
using System.Collections.Generic;
using System.Linq;
using SolsaVels.Profiler.Client.Model.QueryPlan;

namespace SolsaVels.Profiler.Client.Views.QueryPlan
{
	public static class LayoutDataExtensions
	{
		public static QueryPlanStepsPanel.LayoutData FromQueryPlanStepModel(this IList<QueryPlanStepsPanel.LayoutData> layouts, QueryPlanStepModel step)
		{
			return layouts.FirstOrDefault(x => x.Step==step);
		}
	}
}
