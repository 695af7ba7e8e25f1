/*
 * Fills the given step from a showplan element, calling back into the service for nested elements.
 */
using System.Xml.Linq;

namespace SolsaVels.Profiler.Client.Services.QueryPlan.SqlServer
{
	public interface IElementOperation
	{
		void Generate(XElement element, QueryPlanStep step, IElementOperationService service);
	}
}
