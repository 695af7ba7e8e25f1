/*
 * Folds the operator element into the RelOp step. It then names the step from PhysicalOp, adding
 * LogicalOp in brackets on a second line when the two differ, e.g. "Hash Match" over "(Inner
 * Join)".
 */
using System;
using System.Xml.Linq;

namespace SolsaVels.Profiler.Client.Services.QueryPlan.SqlServer.Operators
{
	public class RelOp : AbstractElementOperation
	{
		public override void Generate(XElement element, QueryPlanStep step, IElementOperationService service)
		{
			HandleWarning(step,element);
			HandleElements(step,element, service);
			// Index 0 is the first child not in the ignore list, because ignored elements add no
			// step.
			step.MergeWithChild(0);
			if (step.AllProperties["PhysicalOp"] != step.AllProperties["LogicalOp"])
			{
				step.Name = step.AllProperties["PhysicalOp"] + Environment.NewLine + "(" + step.AllProperties["LogicalOp"] + ")";
			}
			else
			{
				step.Name = step.AllProperties["PhysicalOp"];
			}
		}
	}
}
