/*
 * An empty ContentControl subclass, a distinct type for query plan step content with no added
 * behaviour.
 */
using System.Windows.Controls;

namespace SolsaVels.Profiler.Client.Controls
{
	public class QueryPlanStepControl : ContentControl
	{

	}
}
