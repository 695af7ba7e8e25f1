/*
 * Maps each showplan element to the operator class of the same name in the Operators namespace,
 * found by reflection and created fresh for each element. The new step is named from the element
 * name split into words. It receives the element's attributes first so the operator can read them.
 * The operator then fills it, calling back here for nested elements.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using SolsaVels.Profiler.Client.Services.QueryPlan.SqlServer.Operators;

namespace SolsaVels.Profiler.Client.Services.QueryPlan.SqlServer
{

	public class ElementOperationService : AbstractElementOperation, IElementOperationService
	{
		private readonly HashSet<string> elementsToIgnore = new HashSet<string>
		{
			"OutputList",
			"MemoryFractions",
			"RunTimeInformation",
			"RunTimePartitionSummary",
			"InternalInfo",
			"Warnings",
			"DefinedValues",
			"StmtUseDb",
			"Values"
		};
		public QueryPlanStep Generate(XElement element)
		{
			if (elementsToIgnore.Contains(element.Name.LocalName))
				return null;

			string operatorType = GetType().Namespace + ".Operators." + element.Name.LocalName;
			Type type = Type.GetType(operatorType);
			// Any element without a matching class stops the whole plan with this exception.
			if (type == null)
				throw new InvalidOperationException("No processor for " + element.Name.LocalName);

			var operation = (IElementOperation)Activator.CreateInstance(type);
			var queryPlanStep = new QueryPlanStep
			{
				Name = PascalCaseToWords.Replace(element.Name.LocalName, "$1 ")
			};
			AddAttributes(element, queryPlanStep);
			operation.Generate(element, queryPlanStep, this);
			return queryPlanStep;
		}

		public override void Generate(XElement element, QueryPlanStep step, IElementOperationService service)
		{
			throw new NotSupportedException();
		}
	}
}
