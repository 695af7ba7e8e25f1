/*
 * Declares a context menu type that adds no members to the WPF ContextMenu it derives from.
 */
using SolsaVels.Profiler.Client.Model;
using SolsaVels.Profiler.Client.Model.Sessions;
using SolsaVels.Profiler.Client.Views;
using Microsoft.Practices.ServiceLocation;

namespace SolsaVels.Profiler.Client.Controls
{
	public class GoToSessionContextMenu : System.Windows.Controls.ContextMenu
	{
	}
}
