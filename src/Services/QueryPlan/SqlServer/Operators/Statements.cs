/*
 * Adds one child step per statement element, so the returned tree holds every statement in the
 * plan.
 */
using System.Xml.Linq;

namespace SolsaVels.Profiler.Client.Services.QueryPlan.SqlServer.Operators
{
	public class Statements : AbstractElementOperation
	{
		public override void Generate(XElement element, QueryPlanStep step, IElementOperationService service)
		{
			HandleElements(step, element, service);
		}
	}
}
