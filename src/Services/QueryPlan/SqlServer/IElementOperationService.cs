/*
 * Turns one showplan XML element into a step through the operator class of the same name; null
 * for ignored elements.
 */
using System.Xml.Linq;

namespace SolsaVels.Profiler.Client.Services.QueryPlan.SqlServer
{
	public interface IElementOperationService
	{
		QueryPlanStep Generate(XElement element);
	}
}
