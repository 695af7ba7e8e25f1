/*
 * Shows the table or index an operator works on, read from its Object child, which must exist. An
 * IndexKind prefixes the name. Index joins the Database, Schema, Table and Index attributes that
 * are present with dots, so "[d].[s].[t]" results when Index is absent.
 */
using System.Linq;
using System.Xml.Linq;

namespace SolsaVels.Profiler.Client.Services.QueryPlan.SqlServer.Operators
{
	public class WithObject : AbstractElementOperation
	{
		public override void Generate(XElement element, QueryPlanStep step, IElementOperationService service)
		{
			var objElement = element.Element(ns + "Object");
			var indexKind = objElement.Attribute("IndexKind");
			if (indexKind != null)
				step.Name = indexKind.Value + " " + step.Name;
			step.VisibleProperties["Index"] = string.Join(".", new[]
			{
				GetAttributeValue(objElement, "Database"),
				GetAttributeValue(objElement, "Schema"),
				GetAttributeValue(objElement, "Table"),
				GetAttributeValue(objElement, "Index")
			}.Where(x => x != null).ToArray());
		}
	}

	public class DeletedScan : WithObject {}
	public class ScalarInsert : WithObject { }
	public class SimpleUpdate : WithObject { }
	public class TableValuedFunction : WithObject { }
}
