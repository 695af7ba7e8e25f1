/*
 * Turns one statement into a step named by its StatementType. It merges in the attributes of its
 * QueryPlan and top RelOp, so the top operator's children hang directly below the statement. A
 * RelOp EstimatedTotalSubtreeCost replaces the StatementSubTreeCost shown as Cost.
 */
using System.Xml.Linq;

namespace SolsaVels.Profiler.Client.Services.QueryPlan.SqlServer.Operators
{
	public class StmtSimple : AbstractElementOperation
	{
		public override void Generate(XElement element, QueryPlanStep step, IElementOperationService service)
		{
			step.Name = step.AllProperties["StatementType"];
			step.VisibleProperties["Statement"] = step.AllProperties["StatementText"];
			step.VisibleProperties["Cost"] = step.AllProperties["StatementSubTreeCost"];
			var plan = element.Element(ns + "QueryPlan");
			AddAttributes(plan, step);
			var relOp = plan.Element(ns + "RelOp");
			 AddAttributes(relOp, step);
			HandleWarning(step,relOp);
			HandleElements(step, relOp, service);
		}
	}
}
