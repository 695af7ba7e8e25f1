/*
 * Recurses into every child element of the operator. Its step is kept, named from the element,
 * with the nested elements below it; the empty subclasses take this behavior by element name.
 */
using System.Xml.Linq;

namespace SolsaVels.Profiler.Client.Services.QueryPlan.SqlServer.Operators
{
	public class IgnoredElementOperation : AbstractElementOperation
	{
		public override void Generate(XElement element, QueryPlanStep step, IElementOperationService service)
		{
			HandleElements(step, element, service);
		}
	}
	public class ComputeScalar : IgnoredElementOperation { }
	public class ConstantScan : IgnoredElementOperation {}
	public class ConstantScanType : IgnoredElementOperation {}
	public class LogRowScan : IgnoredElementOperation { }
	public class ParameterTableScan : IgnoredElementOperation { }
	public class PrintDataflow : IgnoredElementOperation { }
	public class SequenceProject : IgnoredElementOperation { }
}
