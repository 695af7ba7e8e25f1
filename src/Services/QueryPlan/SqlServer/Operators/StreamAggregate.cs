/*
 * Adds only the step built from the first RelOp child; other child elements are not turned into
 * steps.
 */
using System.Xml.Linq;

namespace SolsaVels.Profiler.Client.Services.QueryPlan.SqlServer.Operators
{
	public class StreamAggregate : AbstractElementOperation
	{
		public override void Generate(XElement element, QueryPlanStep step, IElementOperationService service)
		{
			var relOp = element.Element(ns + "RelOp");
			step.Add(service.Generate(relOp));
		}
	}
}
