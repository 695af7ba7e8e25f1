/*
 * Turns one statement into a step named by its StatementType. It merges in the attributes of its
 * QueryPlan and top RelOp, so the top operator's children hang directly below the statement. A
 * RelOp EstimatedTotalSubtreeCost replaces the StatementSubTreeCost shown as Cost. A statement
 * without a plan (SET, DECLARE) keeps only its name and text.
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
			string cost;
			if (step.AllProperties.TryGetValue("StatementSubTreeCost", out cost))
				step.VisibleProperties["Cost"] = cost;
			var plan = element.Element(ns + "QueryPlan");
			// SET and DECLARE statements have no plan.
			if (plan == null)
				return;
			AddAttributes(plan, step);
			var relOp = plan.Element(ns + "RelOp");
			 AddAttributes(relOp, step);
			HandleWarning(step,relOp);
			HandleElements(step, relOp, service);
		}
	}
}
