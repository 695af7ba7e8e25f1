/*
 * Adds the step for the single RelOp child and appends the Predicate's ScalarString to the name on
 * a new line; Assert behaves the same way.
 */
using System;
using System.Xml.Linq;

namespace SolsaVels.Profiler.Client.Services.QueryPlan.SqlServer.Operators
{
	public class Filter : AbstractElementOperation
	{
		public override void Generate(XElement element, QueryPlanStep step, IElementOperationService service)
		{
			var relOp = element.Element(ns + "RelOp");
			step.Add(service.Generate(relOp));

			QueryPlanStep condition = service.Generate(element.Element(ns + "Predicate"));
			step.Name = step.Name + Environment.NewLine + condition.Name;
		}
	}

	public class Assert : Filter{}
}
