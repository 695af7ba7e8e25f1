/*
 * Like WithObject, prefixes IndexKind and shows the dotted object path. It also shows the
 * operator's Predicate text as Condition when present; TableScan shares this.
 */
using System.Linq;
using System.Xml.Linq;

namespace SolsaVels.Profiler.Client.Services.QueryPlan.SqlServer.Operators
{
	public class IndexScan : AbstractElementOperation
	{
		public override void Generate(XElement element, QueryPlanStep step, IElementOperationService service)
		{
			var objElement = element.Element(ns + "Object");
			var indexKind = objElement.Attribute("IndexKind");
			if (indexKind != null)
				step.Name = indexKind.Value + " " + step.Name;

			step.VisibleProperties["Index"] = string.Join(".", new []
			{
				GetAttributeValue(objElement, "Database"),
				GetAttributeValue(objElement, "Schema"),
				GetAttributeValue(objElement, "Table"),
				GetAttributeValue(objElement, "Index")
			}.Where(x=>x!=null).ToArray());

			var predicate = element.Element(ns + "Predicate");
			if (predicate != null)
			{
				// The predicate step is used only for its name and is not added as a child.
				var queryPlanStep = service.Generate(predicate);
				step.VisibleProperties["Condition"] = queryPlanStep.Name;
			}


		}
	}

	public class TableScan : IndexScan {}
}
