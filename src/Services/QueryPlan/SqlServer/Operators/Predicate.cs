/*
 * Names the step with the ScalarString of the ScalarOperator child, which callers then reuse as
 * condition text.
 */
using System.Xml.Linq;

namespace SolsaVels.Profiler.Client.Services.QueryPlan.SqlServer.Operators
{
	public class Predicate : AbstractElementOperation
	{
		public override void Generate(XElement element, QueryPlanStep step, IElementOperationService service)
		{
			var scalarOperator = element.Element(ns + "ScalarOperator");
			step.Name = scalarOperator.Attribute("ScalarString").Value;
		}
	}

}
