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
			string value;
			if(step.AllProperties.TryGetValue("Rows",out value))
				step.VisibleProperties["Rows"] = value;
			if (step.AllProperties.TryGetValue("IsPercent", out value))
				step.VisibleProperties["IsPercent"] = value;
		}
	}
	public class TopSort : Sort{}
}
