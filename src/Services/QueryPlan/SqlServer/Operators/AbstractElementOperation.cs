/*
 * Gives the SQL Server plan operators shared helpers: copying an element's attributes into a step,
 * dispatching child elements back through the service, and reading attributes. AddAttributes fills
 * AllProperties and shows EstimatedTotalSubtreeCost as Cost. HandleElements adds a step for each
 * child element, and QueryPlanStep.Add drops the null returned for ignored elements.
 */
using System;
using System.Xml.Linq;
using System.Text.RegularExpressions;

namespace SolsaVels.Profiler.Client.Services.QueryPlan.SqlServer.Operators
{
	public abstract class AbstractElementOperation : IElementOperation
	{
		protected readonly XNamespace ns = XNamespace.Get("http://schemas.microsoft.com/sqlserver/2004/07/showplan");

		public abstract void Generate(XElement element, QueryPlanStep step, IElementOperationService service);

		protected void AddAttributes(XElement element, QueryPlanStep queryPlanStep)
		{
			foreach (XAttribute attribute in element.Attributes())
			{
				// Dictionary.Add throws on a duplicate name, so elements whose attributes are
				// copied into one step must not share attribute names.
				queryPlanStep.AllProperties.Add(attribute.Name.LocalName, attribute.Value);
			}
			string subTreeCost;
			if (queryPlanStep.AllProperties.TryGetValue("EstimatedTotalSubtreeCost", out subTreeCost))
				queryPlanStep.VisibleProperties["Cost"] = subTreeCost;
		}

		protected void HandleElements(QueryPlanStep step, XElement relOp, IElementOperationService service)
		{
			foreach (XElement element in relOp.Elements())
			{
				QueryPlanStep planElement = service.Generate(element);
				step.Add(planElement);
			}
		}

		protected void HandleWarning(QueryPlanStep step, XElement relOp)
		{
			var warningsElement = relOp.Element(ns + "Warnings");
			if (warningsElement == null)
				return;
			var noJoinPredicate = warningsElement.Attribute("NoJoinPredicate");
			if (noJoinPredicate == null)
				return;
			step.VisibleProperties["No Join Predicate"] = noJoinPredicate.Value;
		}

		/// <summary>
		/// Inserts a space after a lowercase letter that comes before an uppercase one, or after an
		/// uppercase letter that starts a new word, so "NestedLoops" gives "Nested Loops" and
		/// "XMLPlan" gives "XML Plan".
		/// </summary>
		protected static readonly Regex
			PascalCaseToWords = new Regex("([a-z](?=[A-Z])|[A-Z](?=[A-Z][a-z]))", RegexOptions.Compiled);

		protected static string GetAttributeValue(XElement objElement, string name)
		{
			var attribute = objElement.Attribute(name);
			if (attribute == null)
				return null;
			return attribute.Value;
		}
	}
}
