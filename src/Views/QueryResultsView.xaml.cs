/*
 * Dialog window for query results; double-clicking its title bar toggles the window state.
 */
using SolsaVels.Profiler.Client.Controls;

namespace SolsaVels.Profiler.Client.Views
{
	/// <summary>
	/// Interaction logic for QueryResultsView.xaml
	/// </summary>
	public partial class QueryResultsView : DialogWindow
	{
		public QueryResultsView()
		{InitializeComponent();
		}
        /// <summary>
        /// Overrides the dialog's title-bar double-click to call the inherited ToggleWindowState.
        /// </summary>
        protected override void OnDoubleClickTitleBar()
        {
            ToggleWindowState();
        }
    }
}
