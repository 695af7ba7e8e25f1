/*
 * Adds all RelOp children as Concat does, then appends the Predicate's ScalarString to the step
 * name on a new line.
 */
using System;
using System.Xml.Linq;

namespace SolsaVels.Profiler.Client.Services.QueryPlan.SqlServer.Operators
{
	public class Switch : Concat
	{

		public override void Generate(XElement element, QueryPlanStep step, IElementOperationService service)
		{
			base.Generate(element, step, service);
			var condition = service.Generate(element.Element(ns+"Predicate"));
			step.Name = step.Name + Environment.NewLine + condition.Name;
		}
	}
}
