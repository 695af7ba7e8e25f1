/*
 * Adds RelOp children as WithRelOp does, then shows the Rows and IsPercent attributes when
 * present. TopSort derives from Sort and so skips this.
 */
using System.Xml.Linq;

namespace SolsaVels.Profiler.Client.Services.QueryPlan.SqlServer.Operators
{
	public class Top : WithRelOp
	{
		public override void Generate(XElement element, QueryPlanStep step, IElementOperationService service)
		{
			base.Generate(element, step, service);
			string valuString;
			if(step.AllProperties.TryGetValue("Rows",out valuString))
				step.VisibleProperties["Rows"] = valuString;
			if (step.AllProperties.TryGetValue("IsPercent", out valuString))
				step.VisibleProperties["IsPercent"] = valuString;
		}
	}
	public class TopSort : Sort{}
}
